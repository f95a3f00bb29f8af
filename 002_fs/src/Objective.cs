/*
 * Runtime state of one quest objective, pairing its static ObjectiveInfo with the ObjectiveBlock
 * that owns it and tracking finished and successful flags. Finish runs the info's success or fail
 * commands through QuestTools and records the outcome only if they succeed. It then notifies
 * QuestManager and, for a main objective, asks the owning block to finish. Serialization persists
 * only the two flags, while block and info always come from the constructor.
 */
namespace fs
{
    public class Objective : ISerializable 
    {
        #region Constructors

        public Objective(ObjectiveBlock b, ObjectiveInfo i)
        {
            m_pBlock = b;
            m_pInfo = i;
        }

        #endregion // Constructors

        #region ISerializable

        public Value Serialize()
        {
            ValueDictionary objectiveData = new ValueDictionary();
            objectiveData["is_finished"] = (Value)m_pIsFinished;
            objectiveData["is_successful"] = (Value)m_pIsSuccessful;
            return objectiveData.ToValue();
        }

        /// <summary>
        /// Returns false and leaves state unchanged when data is not a dictionary; absent keys fall
        /// back to false.
        /// </summary>
        public bool Deserialize(Value data)
        {
            ValueDictionary l_pData = data.ToDictionary();
            if(l_pData == null)
                return false;

            m_pIsFinished = l_pData.GetValue<bool>("is_finished", false);
            m_pIsSuccessful = l_pData.GetValue<bool>("is_successful", false);
            
            return true;
        }

        #endregion // ISerializable

        /// <summary>
        /// Returns false when already finished or when a non-empty command list fails; in both
        /// cases the flags stay untouched, so a failed call can be repeated later.
        /// </summary>
        public bool Finish(bool success)
        {
            if (m_pIsFinished)
                return false;

            var l_pCommands = success ? info.successCommands : info.failCommands;

            if (l_pCommands.Count > 0)
            {
                if (!QuestTools.ExecuteCommands(l_pCommands))
                {
                    return false;
                }
            }

            m_pIsFinished = true;
            m_pIsSuccessful = success;

            // The flags are set before notifying, so ObjectiveBlock.Finish sees this objective as
            // finished; it refuses to finish while any main objective is unfinished.
            QuestManager.instance.OnObjectiveFinish(this);
            if (info.isMain)
                m_pBlock.Finish();

            return true;
        }

        #region Properties

        public ObjectiveBlock block                   { get { return m_pBlock; } }
        public ObjectiveInfo info                     { get { return m_pInfo; } }
        public bool isValid                           { get { return m_pInfo != null; } }
        public bool isFinished                        { get { return m_pIsFinished; } }
        public bool isSuccessful                      { get { return m_pIsSuccessful; } }

        /// <summary>
        /// These forward to info and throw when info is null, so check isValid first.
        /// </summary>
        public int id                                 { get { return info.id; } }
        public string description                    { get { return info.description; } }
        public bool isMain                            { get { return info.isMain; } }
        public ObjectiveType type                     { get { return info.objectiveType; } }

        #endregion // Properties

        #region Members

        private ObjectiveBlock m_pBlock;
        private ObjectiveInfo m_pInfo;

        private bool m_pIsFinished;
        private bool m_pIsSuccessful;

        #endregion // Members
    }
}
