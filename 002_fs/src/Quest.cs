/*
 * Tracks the runtime state of one quest defined by a QuestInfo: the finished and success flags,
 * the start and finish logic times, every ObjectiveBlock entered so far and the current one. Start
 * enters the info's start block and stamps the start time. SetBlock advances only from a finished
 * block to the block it names as next. Finish requires the last block to be done with no further
 * block, picks success or fail commands depending on whether all blocks succeeded, runs them and
 * reports to QuestManager.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    public class Quest : System.IComparable<Quest>, ISerializable
    {
        #region Constructors

        public Quest(QuestInfo i)
        {
            m_pInfo = i;
        }

        /// <summary>
        /// If InfoManager yields null here, isValid reports false.
        /// </summary>
        public Quest(int _id)
        {
            m_pInfo = InfoManager.GetQuestInfo(_id);
        }

        #endregion // Constructors

        #region ISerializable

        public Value Serialize()
        {
            ValueDictionary questData = new ValueDictionary();
            questData["is_finished"] = (Value)m_pIsFinished;
            questData["is_successful"] = (Value)m_pIsSuccessful;
            questData["start_time"] = (Value)m_pStartTime;
            questData["finish_time"] = (Value)m_pFinishTime;
            // The current block is saved by id, and Deserialize matches it against the restored
            // blocks.
            questData["current_block"] = (Value)m_pCurrentBlock.id;

            if (m_pBlocks.Count > 0)
            {
                ValueDictionary blocks = new ValueDictionary();
                for (int i = 0; i < m_pBlocks.Count; ++i)
                {
                    // Blocks are keyed by their id as a string, and Deserialize parses the keys
                    // back with int.TryParse.
                    blocks.Add(m_pBlocks[i].id.ToString(), m_pBlocks[i].Serialize());
                }
                questData["blocks"] = blocks.ToValue();
            }

            return questData.ToValue();
        }

        public bool Deserialize(Value data)
        {
            ValueDictionary l_pData = data.ToDictionary();
            if (l_pData == null) return false;

            m_pIsFinished = (bool)l_pData["is_finished"];
            m_pIsSuccessful = (bool)l_pData["is_successful"];
            m_pStartTime = (float)l_pData["start_time"];
            m_pFinishTime = (float)l_pData["finish_time"];
            // m_pCurrentBlock is reassigned only when a restored block has this id; otherwise it
            // keeps its earlier value.
            int currentBlock = l_pData["current_block"].ToInt();

            m_pBlocks.Clear();
            Value q_pBlocks;
            if (l_pData.TryGetValue("blocks", out q_pBlocks))
            {
                ValueDictionary l_pBlocks = q_pBlocks.ToDictionary();
                int blockId;
                ObjectiveBlock block;
                foreach (var kvp in l_pBlocks)
                {
                    // Non-numeric keys are logged and skipped, and the other blocks still load.
                    if (!int.TryParse(kvp.Key, out blockId))
                    {
                        Debug.LogError(string.Format("Error on quest deserializing: ObjectiveBlock id can't be '{0}'", kvp.Key));
                        continue;
                    }

                    // A block whose definition lookup in info fails reports isValid false, and it
                    // is logged and skipped.
                    block = new ObjectiveBlock(this, info.GetBlockById(blockId));
                    if (!block.isValid)
                    {
                        Debug.LogError(string.Format("Error on quest deserializing: ObjectiveBlockInfo with ID #{0} not found", blockId));
                        continue;
                    }

                    block.Deserialize(kvp.Value);
                    m_pBlocks.Add(block);
                    if (block.id == currentBlock)
                        m_pCurrentBlock = block;
                }

                // Dictionary order is not fixed, so the restored blocks are re-sorted with
                // ObjectiveBlock's own comparison.
                m_pBlocks.Sort();
            }

            return true;
        }

        #endregion // ISerializable

        #region IComparable<Quest>

        /// <summary>
        /// This orders quests by start time descending: a later start sorts first, and quests not
        /// yet started (time 0) sort last.
        /// </summary>
        public int CompareTo(Quest another)
        {
            if (another == null) return 1;
            if (another.startTime < m_pStartTime) return -1;
            if (another.startTime > m_pStartTime) return 1;
            return 0;
        }

        #endregion // IComparable<Quest>

        #region Management

        public bool Start()
        {
            // A start time above zero is the only marker that the quest has started.
            if (m_pStartTime > 0)
            {
                Debug.Log(string.Format("This quest (with id #{0}) already started", id));
                return false;
            }

            // With no current block, SetBlock checks only that the id is at least 1 and that it
            // exists in info.
            if (!SetBlock(info.startBlockId))
            {
                return false;
            }

            // The time is set only after the block is entered, so a failed start leaves the quest
            // unstarted and lets it be tried again.
            m_pStartTime = CoreManager.logicTime;
            QuestManager.instance.OnQuestStart(this);
            return true;
        }

        public bool Finish()
        {
            if (m_pIsFinished) return false;

            if (m_pCurrentBlock == null)
                return false;

            if (!m_pCurrentBlock.isFinished)
            {
                Debug.LogError(string.Format("Can't finish quest #{0} with unfinished objective block #{1}", info.id, m_pCurrentBlock.id));
                return false;
            }

            // A positive nextBlock means the chain continues, so the quest cannot end yet.
            if (m_pCurrentBlock.nextBlock > 0)
            {
                Debug.LogError(string.Format("Can't finish quest #{0} with unfinished objective block #{1}", info.id, m_pCurrentBlock.nextBlock));
                return false;
            }

            // Success requires every entered block to have succeeded. For example, if blocks 1 and
            // 2 succeeded and block 3 failed, the fail commands run.
            bool success = true;
            for (int i = 0, imax = m_pBlocks.Count; i < imax; ++i)
            {
                if (!m_pBlocks[i].isSuccessful)
                {
                    success = false;
                    break;
                }
            }

            List<string> l_pCommands = success ? info.successCommands : info.failCommands;
            if (l_pCommands.Count > 0)
            {
                // If the commands fail, the quest stays unfinished and no finish time is recorded.
                if (!QuestTools.ExecuteCommands(l_pCommands))
                {
                    return false;
                }
            }

            m_pIsFinished = true;
            m_pFinishTime = CoreManager.logicTime;
            m_pIsSuccessful = success;
            QuestManager.instance.OnQuestFinish(this);
            return true;
        }

        public bool SetBlock(int blockId)
        {
            // The new id must be at least 1. When a current block exists, it must be finished and
            // name this id as its nextBlock. For example, if the current block is finished with
            // nextBlock 5, SetBlock(5) passes this check and SetBlock(4) returns false.
            if (blockId < 1 || (m_pCurrentBlock != null && (!m_pCurrentBlock.isFinished || m_pCurrentBlock.nextBlock != blockId)))
                return false;

            if (!info.ContainsKey(blockId))
            {
                Debug.Log(string.Format("Block #{0} doesn't exists in quest id #{1}", blockId, id));
                return false;
            }

            m_pCurrentBlock = new ObjectiveBlock(this, info.GetBlockById(blockId));
            m_pBlocks.Add(m_pCurrentBlock);
            // order is the block's 1-based position in entry order.
            m_pCurrentBlock.order = m_pBlocks.Count;
            QuestManager.instance.OnBlockStart(m_pCurrentBlock);
            return true;
        }

        #endregion // Management

        #region Properties

        public QuestInfo info                         { get { return m_pInfo; } }
        public bool isValid                           { get { return m_pInfo != null; } }
        public bool isFinished                        { get { return m_pIsFinished; } }
        public bool isSuccessful                      { get { return m_pIsSuccessful; } }
        public float startTime                        { get { return m_pStartTime; } }
        public float finishTime                       { get { return m_pFinishTime; } }
        public ObjectiveBlock currentBlock            { get { return m_pCurrentBlock; } }

        public int count                              { get { return m_pBlocks.Count; } }
        /// <summary>
        /// Indexes the entered blocks in entry order, or in sorted order after Deserialize.
        /// </summary>
        public ObjectiveBlock this[int index]         { get { return m_pBlocks[index]; } }

        /// <summary>
        /// id and name read through info, so they throw when info is null; check isValid first.
        /// </summary>
        public int id                                 { get { return info.id; } }
        public string name                            { get { return info.name; } }

        #endregion // Properties

        #region Members

        private QuestInfo m_pInfo;                                          //!< Информация о квесте

        private bool m_pIsFinished;                                         //!< Флаг того, выполнен ли квест
        private bool m_pIsSuccessful;                                       //!< Флаг того, выполнен ли квест успешно
        private float m_pStartTime;                                         //!< Время начала квеста
        private float m_pFinishTime;                                        //!< Время окончания квеста

        private ObjectiveBlock m_pCurrentBlock;                             //!< Текущий активный блок
        /// <summary>
        /// This list holds every entered block, including finished ones, and SetBlock makes each
        /// newly added block current.
        /// </summary>
        private List<ObjectiveBlock> m_pBlocks = new List<ObjectiveBlock>();//!< Блоки

        #endregion // Members
    }
}
