/*
 * Runtime state of one block of objectives within a quest. The constructor creates one Objective
 * per entry of its ObjectiveBlockInfo, keeps each in an id dictionary and an ordered list, and
 * reports it to QuestManager as started. Finish is reached when a main objective finishes: it
 * requires every main objective to be finished, picks success or fail commands by whether all
 * succeeded, then either moves the quest to nextBlock or finishes the quest. Blocks sort by order,
 * and serialization keeps only the blocked state, reason, finish flags and order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    public class ObjectiveBlock : System.IComparable<ObjectiveBlock>, ISerializable
    {
        #region Constructors

        /// <summary>
        /// With null info no objectives are created, so count is 0 and isValid is false.
        /// </summary>
        public ObjectiveBlock(Quest _quest, ObjectiveBlockInfo _info)
        {
            m_pQuest = _quest;
            m_pInfo = _info;

            if (m_pInfo == null)
                return;

            Objective objective;
            for (int i = 0; i < info.count; ++i)
            {
                objective = new Objective(this, info[i]);
                // Dictionary.Add throws on a duplicate objective id, before that objective reaches
                // the list or the start notification.
                m_pObjectives.Add(objective.id, objective);
                m_pObjectivesList.Add(objective);
                QuestManager.instance.OnObjectiveStart(objective);
            }
        }

        #endregion // Constructors

        #region ISerializable

        public Value Serialize()
        {
            ValueDictionary blockData = new ValueDictionary();
            blockData["is_blocked"] = (Value)m_pIsBlocked;
            blockData["block_reason"] = (Value)m_pBlockReason;
            blockData["is_finished"] = (Value)m_pIsFinished;
            blockData["is_successful"] = (Value)m_pIsSuccessful;
            blockData["order"] = (Value)m_pOrder;

            return blockData.ToValue();
        }

        /// <summary>
        /// Unlike Objective.Deserialize, each key is read directly with no default value.
        /// </summary>
        public bool Deserialize(Value data)
        {
            ValueDictionary l_pData = data.ToDictionary();
            if (l_pData == null) return false;

            m_pIsBlocked = (bool)l_pData["is_blocked"];
            m_pBlockReason = (string)l_pData["block_reason"];
            m_pIsFinished = (bool)l_pData["is_finished"];
            m_pIsSuccessful = (bool)l_pData["is_successful"];
            m_pOrder = (int)l_pData["order"];

            return true;
        }

        #endregion // ISerializable

        #region IComparable<ObjectiveBlock>

        /// <summary>
        /// Ascending by order, with null sorting first; for orders 5 and 2, block 5 compared to
        /// block 2 returns 1.
        /// </summary>
        public int CompareTo(ObjectiveBlock another)
        {
            if (another == null) return 1;
            if (another.m_pOrder < m_pOrder) return 1;
            if (another.m_pOrder > m_pOrder) return -1;
            return 0;
        }

        #endregion // IComparable<ObjectiveBlock>

        #region Management

        /// <summary>
        /// Only stores the flag and reason; Finish does not check them.
        /// </summary>
        public void Block(bool blockState, string reason = "")
        {
            m_pIsBlocked = blockState;
            m_pBlockReason = reason;
        }

        /// <summary>
        /// Optional objectives are skipped, and any unfinished main objective logs an error and
        /// aborts. A block with no main objectives counts as all successful. Example: two main
        /// objectives finished as success and fail give allObjectivesSuccess false, so failCommands
        /// run.
        /// </summary>
        public bool Finish()
        {
            if (m_pIsFinished) return false;

            bool allObjectivesSuccess = true;
            Objective objective;
            for (int i = 0; i < m_pObjectivesList.Count; ++i)
            {
                objective = m_pObjectivesList[i];
                if (!objective.isMain) continue;

                if (!objective.isFinished)
                {
                    Debug.LogError(string.Format("Can't finish block #{0}#{1} with unfinished main objective #{2}", m_pQuest.id, info.id, objective.id));
                    return false;
                }

                if (!objective.isSuccessful)
                {
                    allObjectivesSuccess = false;
                }
            }

            List<string> l_pCommands = allObjectivesSuccess ? info.successCommands : info.failCommands;
            if (l_pCommands.Count > 0)
            {
                // A command failure leaves the block unfinished, so Finish can be called again.
                if (!QuestTools.ExecuteCommands(l_pCommands))
                {
                    return false;
                }
            }

            // Flags are set before the manager callback and the block or quest transition, so
            // those see this block as finished.
            m_pIsFinished = true;
            m_pIsSuccessful = allObjectivesSuccess;

            QuestManager.instance.OnBlockFinish(this);
            // A nextBlock of 0 or less marks this as the last block, so the whole quest is
            // finished.
            if (info.nextBlock > 0)
            {
                quest.SetBlock(info.nextBlock);
            }
            else
            {
                QuestManager.instance.FinishQuest(quest.id);
            }

            return true;
        }

        /// <summary>
        /// Ids below 1 return null without a lookup; unknown ids return null from TryGetValue.
        /// </summary>
        public Objective GetObjectiveById(int id)
        {
            if (id < 1) return null;

            Objective objective;
            m_pObjectives.TryGetValue(id, out objective);

            return objective;
        }

        #endregion // Management

        #region Properties

        public Quest quest                              { get { return m_pQuest; } }
        public ObjectiveBlockInfo info                  { get { return m_pInfo; } }
        public bool isValid                             { get { return m_pInfo != null; } }
        public bool isBlocked                           { get { return m_pIsBlocked; } }
        public string blockReason                       { get { return m_pBlockReason; } }
        public bool isFinished                          { get { return m_pIsFinished; } }
        public bool isSuccessful                        { get { return m_pIsSuccessful; } }

        /// <summary>
        /// The index is the position in info order, not the objective id.
        /// </summary>
        public Objective this[int index]                { get { return m_pObjectivesList[index]; } }
        public int count                                { get { return m_pObjectivesList.Count; } }

        public int order
        {
            get
            {
                return m_pOrder;
            }
            set
            {
                m_pOrder = value;
            }
        }

        /// <summary>
        /// These forward to info and throw when info is null.
        /// </summary>
        public int id                                   { get { return info.id; } }
        public string description                      { get { return info.description; } }
        public bool isMain                              { get { return info.isMain; } }
        public int nextBlock                            { get { return info.nextBlock; } }
        public int secondaryBlockId                     { get { return info.secondaryBlockId; } }
        public string successText                       { get { return info.successText; } }

        #endregion // Properties

        #region Members

        private Quest m_pQuest;
        private ObjectiveBlockInfo m_pInfo;

        private bool m_pIsBlocked;
        private string m_pBlockReason = string.Empty;

        private bool m_pIsFinished;                                             //!< Флаг того, выполнен ли блок
        private bool m_pIsSuccessful;                                           //!< Флаг того, выполнен ли блок успешно
        private int m_pOrder;

        private Dictionary<int, Objective> m_pObjectives = new Dictionary<int, Objective>();
        private List<Objective> m_pObjectivesList = new List<Objective>();

        #endregion // Members
    }
}
