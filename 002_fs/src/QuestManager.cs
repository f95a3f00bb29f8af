/*
 * Keeps one scene-wide QuestManager that tracks active and finished quests, each as a dictionary
 * keyed by quest id plus a list holding the same Quest objects. StartQuest adds to the active
 * pair, and FinishQuest moves a quest from the active pair to the finished pair. A separate map
 * redirects NPC dialogs, and StartDialog uses up each redirection once. Serialize and Deserialize
 * turn all three collections into a nested Value dictionary and back. The On* callbacks turn
 * quest, block and objective transitions into signals and player messages.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs {
    public class QuestManager : Manager, ISerializable {
        /// <summary>
        /// Signal ids come in groups of three (start, complete, fail) for quests, blocks and
        /// objectives. The matching On* method emits them with the affected object wrapped in a
        /// Value.
        /// </summary>
        public const int ON_QUEST_START = 5000;
        public const int ON_QUEST_COMPLETE = 5001;
        public const int ON_QUEST_FAIL = 5002;
        
        public const int ON_BLOCK_START = 5010;
        public const int ON_BLOCK_COMPLETE = 5011;
        public const int ON_BLOCK_FAIL = 5012;

        public const int ON_OBJECTIVE_START = 5020;
        public const int ON_OBJECTIVE_COMPLETE = 5021;
        public const int ON_OBJECTIVE_FAIL = 5022;

        private static QuestManager s_instance;

        /// <summary>
        /// The dictionary gives lookup by id, and the paired list gives an ordered enumeration.
        /// Every method that changes one of them changes the other too.
        /// </summary>
        private Dictionary<int, Quest> m_pActiveQuests = new Dictionary<int, Quest> ();
        private List<Quest> m_pActiveQuestsList = new List<Quest> ();

        private Dictionary<int, Quest> m_pFinishedQuests = new Dictionary<int, Quest> ();
        private List<Quest> m_pFinishedQuestsList = new List<Quest> ();

        /// <summary>
        /// Maps a dialog id to the dialog id that should open in its place. StartDialog removes an
        /// entry once it has been applied.
        /// </summary>
        private Dictionary<int, int> m_pDialogReplacements = new Dictionary<int, int> ();

        public static QuestManager instance {
            get { return s_instance; }
        }

        public override int type {
            get { return Types.MANAGER_QUESTS; }
        }

        /// <summary>
        /// Returns a new list, so callers can change the result without touching the manager's own
        /// list.
        /// </summary>
        public List<Quest> activeQuests {
            get { return new List<Quest> (m_pActiveQuestsList); }
        }

        public List<Quest> finishedQuests {
            get { return new List<Quest> (m_pFinishedQuestsList); }
        }

        protected override void Awake () {
            // A second instance logs an error and destroys itself before base.Awake runs, so only
            // the first instance gets registered.
            if ( s_instance != null ) {
                Log.Error ( string.Format ( "There is already exists an instance of QuestManager on '{0}' GameObject", Tools.GetFullName ( s_instance.transform ) ) );
                Destroy ( this );
                return;
            }

            s_instance = this;

            base.Awake ();
        }

        protected override void OnDestroy () {
            base.OnDestroy ();

            // The static field is cleared only when it points to this object, so a destroyed
            // duplicate does not unregister the real instance.
            if ( s_instance == this ) {
                s_instance = null;
            }
        }

        public override void Reset () {
            base.Reset ();

            m_pActiveQuests.Clear ();
            m_pActiveQuestsList.Clear ();

            m_pFinishedQuests.Clear ();
            m_pFinishedQuestsList.Clear ();

            m_pDialogReplacements.Clear ();
        }

        /// <summary>
        /// Writes three sub-dictionaries: "active", "finished" and "dialog_replacements". Each is
        /// keyed by the id as a string. A quest entry holds that quest's own serialized state, and
        /// a redirection 3→7 is stored as "3": 7.
        /// </summary>
        public Value Serialize () {
            ValueDictionary vRet = new ValueDictionary ();

            var vActives = new ValueDictionary ();

            for ( int i = 0; i < m_pActiveQuestsList.Count; ++i ) {
                vActives.Add ( m_pActiveQuestsList[i].id.ToString (), m_pActiveQuestsList[i].Serialize () );
            }

            vRet["active"] = vActives.ToValue ();

            var vFinisheds = new ValueDictionary ();

            for ( int i = 0; i < m_pFinishedQuestsList.Count; ++i ) {
                vFinisheds.Add ( m_pFinishedQuestsList[i].id.ToString (), m_pFinishedQuestsList[i].Serialize () );
            }

            vRet["finished"] = vFinisheds.ToValue ();

            var vReplacements = new ValueDictionary ();

            foreach ( var kv in m_pDialogReplacements ) {
                vReplacements.Add ( kv.Key.ToString (), new Value ( kv.Value ) );
            }

            vRet["dialog_replacements"] = vReplacements.ToValue ();

            return vRet.ToValue ();
        }

        public bool Deserialize ( Value data ) {
            var vData = data.ToDictionary ();

            // Reset runs first, so the loaded data replaces the current state instead of merging
            // with it.
            Reset ();

            int vLoadingId;
            Quest vLoadingQuest;

            var vActiveQuests = vData["active"].ToDictionary ();

            foreach ( var kv in vActiveQuests ) {
                // A key that does not parse as an integer is logged and skipped, and loading goes
                // on with the remaining entries. The method still returns true.
                if ( !int.TryParse ( kv.Key, out vLoadingId ) ) {
                    Log.Error ( string.Format ( "Active quests loading error: ID '{0}' is not integer", kv.Key ) );
                    continue;
                }

                // Each quest is rebuilt from its static info looked up by id, and then its saved
                // progress is applied on top.
                vLoadingQuest = new Quest ( InfoManager.GetQuestInfo ( vLoadingId ) );

                vLoadingQuest.Deserialize ( kv.Value );

                m_pActiveQuests[vLoadingId] = vLoadingQuest;
                m_pActiveQuestsList.Add ( vLoadingQuest );
            }

            // Sorting uses Quest's default comparison, so the list order after loading comes from
            // that comparison and not from the order of the saved keys.
            m_pActiveQuestsList.Sort ();

            var vFinishedQuests = vData["finished"].ToDictionary ();

            foreach ( var kv in vFinishedQuests ) {
                if ( !int.TryParse ( kv.Key, out vLoadingId ) ) {
                    Log.Error ( string.Format ( "Finished quests loading error: ID '{0}' is not integer", kv.Key ) );
                    continue;
                }

                vLoadingQuest = new Quest ( InfoManager.GetQuestInfo ( vLoadingId ) );

                vLoadingQuest.Deserialize ( kv.Value );

                m_pFinishedQuests[vLoadingId] = vLoadingQuest;
                m_pFinishedQuestsList.Add ( vLoadingQuest );
            }

            m_pFinishedQuestsList.Sort ();

            int vId;

            var vDReplacements = vData["dialog_replacements"].ToDictionary ();

            foreach ( var kv in vDReplacements ) {
                if ( !int.TryParse ( kv.Key, out vId ) ) {
                    Log.Error ( string.Format ( "Replaced dialogs loading error: ID '{0}' is not integer", kv.Key ) );
                    continue;
                }

                m_pDialogReplacements.Add ( vId, kv.Value.ToInt () );
            }

            return true;
        }

        /// <summary>
        /// Both ids must be at least 1 and must name existing dialogs. If some entry already
        /// redirects to from, that entry is rewritten to point at to, so chains collapse. For
        /// example, with {2→5}, RedirectDialog(5, 9) gives {2→9}. Otherwise from→to is added, or
        /// overwrites an existing key from.
        /// </summary>
        public bool RedirectDialog ( int from, int to ) {
            if ( from < 1 || to < 1 || InfoManager.GetDialogInfo(from) == null || InfoManager.GetDialogInfo(to) == null ) {
                return false;
            }

            bool vFounded = false;

            foreach ( var kv in m_pDialogReplacements ) {
                if ( kv.Value == from ) {
                    m_pDialogReplacements[kv.Key] = to;

                    vFounded = true;

                    // Leaving the loop right after the write means the enumerator never advances
                    // past a changed dictionary. Only the first matching entry is rewritten.
                    break;
                }
            }

            if ( !vFounded ) {
                m_pDialogReplacements[from] = to;
            }

            return true;
        }

        public bool StartDialog ( NPC npc ) {
            if ( npc == null || npc.dialogId < 1 ) {
                return false;
            }

            // The NPC's dialogId itself is changed, and the redirection is dropped after one use.
            // With {2→9}, an NPC with dialog 2 now keeps 9, and the map becomes empty.
            if ( m_pDialogReplacements.ContainsKey ( npc.dialogId ) ) {
                var vID = npc.dialogId;

                npc.dialogId = m_pDialogReplacements[npc.dialogId];
                m_pDialogReplacements.Remove ( vID );
            }

            SceneUIManager.instance.winDialog.StartDialog ( npc );

            return true;
        }

        public bool StartQuest ( int id ) {
            // An id that is already active or already finished is rejected, so a quest cannot be
            // started twice, even after it has ended.
            if ( m_pFinishedQuests.ContainsKey ( id ) || m_pActiveQuests.ContainsKey ( id ) ) {
                return false;
            }

            var vQuest = new Quest ( id );

            // The quest is only stored after it is valid and its Start call succeeds. A failed
            // start leaves the manager unchanged.
            if ( !vQuest.isValid || !vQuest.Start () ) {
                return false;
            }

            m_pActiveQuests.Add ( id, vQuest );
            m_pActiveQuestsList.Add ( vQuest );

            return true;
        }

        public bool FinishQuest ( int id ) {
            Quest vQuest;

            if ( !m_pActiveQuests.TryGetValue ( id, out vQuest ) ) {
                return false;
            }

            // The quest stays active if its own Finish refuses. After that, both the dictionary
            // and the list removal must succeed before the quest is added to the finished pair.
            if ( !vQuest.Finish () ) {
                return false;
            }

            if ( !m_pActiveQuests.Remove ( id ) || !m_pActiveQuestsList.Remove ( vQuest ) ) {
                return false;
            }

            m_pFinishedQuests.Add ( id, vQuest );
            m_pFinishedQuestsList.Add ( vQuest );

            return true;
        }

        /// <summary>
        /// Ids below 1 are rejected. Only the current block of an active quest can be finished, and
        /// a mismatched blockId is logged. The block's own Finish decides the result.
        /// </summary>
        public bool FinishBlock ( int questId, int blockId ) {
            if ( questId < 1 || blockId < 1 ) {
                return false;
            }

            Quest vQuest;

            if ( !m_pActiveQuests.TryGetValue ( questId, out vQuest ) ) {
                Debug.LogError ( string.Format ( "There is no active quest with id#{0}", questId ) );

                return false;
            }

            var vBlock = vQuest.currentBlock;

            if ( vBlock.id != blockId ) {
                Debug.LogError ( string.Format ( "Current block id of quest #{0} is '{1}', NOT {2}", questId, vBlock.id, blockId ) );

                return false;
            }

            if ( !vBlock.Finish () ) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the same active-quest and current-block checks as FinishBlock, then looks up the
        /// objective inside that block. The success flag is passed straight to the objective's
        /// Finish.
        /// </summary>
        public bool FinishObjective ( int questId, int blockId, int objectiveId, bool success ) {
            if ( questId < 1 || blockId < 1 || objectiveId < 1 ) {
                return false;
            }

            Quest vQuest;

            if ( !m_pActiveQuests.TryGetValue ( questId, out vQuest ) ) {
                Debug.LogError ( string.Format ( "There is no active quest with id#{0}", questId ) );

                return false;
            }

            var vBlock = vQuest.currentBlock;

            if ( vBlock.id != blockId ) {
                Debug.LogError ( string.Format ( "Current block id of quest #{0} is '{1}', NOT {2}", questId, vBlock.id, blockId ) );

                return false;
            }

            var vObj = vBlock.GetObjectiveById ( objectiveId );

            if ( vObj == null ) {
                Debug.LogError ( string.Format ( "Objective with Quest/Block/Objective ID #{0}#{1}#{2} doesn't exists!", questId, blockId, objectiveId ) );

                return false;
            }

            if ( !vObj.Finish ( success ) ) {
                return false;
            }

            return true;
        }

        public void OnQuestStart ( Quest q ) {
            if ( q == null ) {
                return;
            }

            // Null is ignored. The signal is emitted before the player message is shown.
            EmitSignal ( ON_QUEST_START, new Value ( q ) );

            SceneUIManager.ShowMessage ( string.Format ( Tr.T("ui.message.quest_achieved"), q.name ) );
        }

        public void OnQuestFinish ( Quest q ) {
            if ( q == null ) {
                return;
            }

            // isSuccessful picks between the complete and fail signal ids, and also between the
            // localized "completed" and "failed" words in the message.
            EmitSignal ( q.isSuccessful ? ON_QUEST_COMPLETE : ON_QUEST_FAIL, new Value ( q ) );

            SceneUIManager.ShowMessage ( string.Format ( Tr.T("ui.message.quest_is"), q.isSuccessful ? Tr.T("string.completed") : Tr.T("string.failed"), q.name ) );
        }

        public void OnBlockStart ( ObjectiveBlock b ) {
            if ( b == null ) {
                return;
            }

            EmitSignal ( ON_BLOCK_START, new Value ( b ) );
        }

        public void OnBlockFinish ( ObjectiveBlock b ) {
            if ( b == null ) {
                return;
            }

            EmitSignal ( b.isSuccessful ? ON_BLOCK_COMPLETE : ON_BLOCK_FAIL, new Value ( b ) );

            // Format arguments are the quest name, the block id and then the status word, so the
            // localized template must use them in that index order.
            SceneUIManager.ShowMessage ( string.Format ( Tr.T("ui.message.quest_part_is"), b.quest.name, b.id, (b.isSuccessful ? Tr.T("string.completed") : Tr.T("string.failed")) ) );
        }

        public void OnObjectiveStart ( Objective o ) {
            if ( o == null ) {
                return;
            }

            EmitSignal ( ON_OBJECTIVE_START, new Value ( o ) );

            // An objective start only writes to the Unity console, while an objective finish shows
            // a message to the player.
            Debug.Log ( string.Format ( Tr.T("ui.message.objective_started"), o.description, o.block.quest.id, o.block.id, o.id ) );
        }

        public void OnObjectiveFinish ( Objective o ) {
            if ( o == null ) {
                return;
            }

            EmitSignal ( o.isSuccessful ? ON_OBJECTIVE_COMPLETE : ON_OBJECTIVE_FAIL, new Value ( o ) );

            // Format arguments are the quest name, block id, objective id, description and status
            // word, in that index order.
            SceneUIManager.ShowMessage ( string.Format ( Tr.T("ui.message.objective_is"), o.block.quest.name, o.block.id, o.id, o.description, o.isSuccessful ? Tr.T("string.completed") : Tr.T("string.failed") ) );
        }
    }
}
