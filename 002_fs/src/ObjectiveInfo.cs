/*
 * Static description of a quest objective: id, type, main or optional flag, description, and the
 * command strings to run on success or failure. It converts to and from a Value dictionary, with
 * the id supplied by the caller rather than stored in the data. Instances sort by id, and
 * Objective reads the command lists when it finishes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    /// <summary>
    /// Информация об объекте OBJECTIVE (цели/задании).
    /// </summary>
    public class ObjectiveInfo : System.IComparable<ObjectiveInfo>, ISerializable
    {
        #region Constructor

        /// <summary>
        /// Leaves isMain true, the description empty and both command lists empty.
        /// </summary>
        public ObjectiveInfo(int _id, ObjectiveType _type)
        {
            m_pId = _id;
            m_pType = _type;
        }

        /// <summary>
        /// The result of Deserialize is ignored, so non-dictionary data leaves the type at its enum
        /// default along with the other defaults.
        /// </summary>
        public ObjectiveInfo(int _id, Value data)
        {
            m_pId = _id;
            Deserialize(data);
        }

        #endregion // Constructor

        #region ISerializable

        public Value Serialize()
        {
            ValueDictionary objectiveData = new ValueDictionary();

            objectiveData["type"] = (Value)(int)m_pType;
            objectiveData["is_main"] = (Value)m_pIsMain;
            objectiveData["description"] = (Value)m_pDescription;

            // An empty list writes no key, and null or empty strings are dropped, so a list
            // holding only empty strings still writes an empty list.
            if (m_pSuccessCommands.Count > 0)
            {
                ValueList l = new ValueList();
                for (int i = 0; i < m_pSuccessCommands.Count; ++i)
                {
                    if (string.IsNullOrEmpty(m_pSuccessCommands[i]))
                        continue;

                    l.Add(new Value(m_pSuccessCommands[i]));
                }
                objectiveData["success_commands"] = l.ToValue();
            }

            if (m_pFailCommands.Count > 0)
            {
                ValueList l = new ValueList();
                for (int i = 0; i < m_pFailCommands.Count; ++i)
                {
                    if (string.IsNullOrEmpty(m_pFailCommands[i]))
                        continue;

                    l.Add(new Value(m_pFailCommands[i]));
                }
                objectiveData["fail_commands"] = l.ToValue();
            }

            return objectiveData.ToValue();
        }

        public bool Deserialize(Value data)
        {
            ValueDictionary l_pData = data.ToDictionary();
            if (l_pData == null) return false;

            // Type is read by indexer with no default, unlike the other keys; isMain defaults to
            // true when absent.
            m_pType = (ObjectiveType)l_pData["type"].ToInt();
            m_pIsMain = l_pData.GetValue<bool>("is_main", true);
            m_pDescription = l_pData.GetValue<string>("description", string.Empty);

            // Clearing first makes a second Deserialize replace rather than append; an absent or
            // non-list key leaves the list empty.
            m_pSuccessCommands.Clear();
            if (l_pData.ContainsKey("success_commands"))
            {
                ValueList l = l_pData["success_commands"].ToList();
                if (l != null) {
                    for (int i = 0; i < l.Count; ++i) {
                        m_pSuccessCommands.Add(l[i].ToString());
                    }
                }
            }

            m_pFailCommands.Clear();
            if (l_pData.ContainsKey("fail_commands"))
            {
                ValueList l = l_pData["fail_commands"].ToList();
                if (l != null) {
                    for (int i = 0; i < l.Count; ++i) {
                        m_pFailCommands.Add(l[i].ToString());
                    }
                }
            }
        
            return true;
        }

        #endregion // ISerializable

        #region IComparable<ObjectiveInfo>

        /// <summary>
        /// Ascending by id with null first; equal ids compare as 0.
        /// </summary>
        public int CompareTo(ObjectiveInfo another)
        {
            if (another == null) return 1;
            if (another.m_pId < m_pId) return 1;
            if (another.m_pId == m_pId) return 0;
            return -1;
        }

        #endregion // IComparable<ObjectiveInfo>

        #region Public properties

        public int id                             { get { return m_pId; } }
        public ObjectiveType objectiveType        { get { return m_pType; } }
        public bool isMain                        { get { return m_pIsMain; } }
        public string description                { get { return m_pDescription; } }
        /// <summary>
        /// These return the live lists, so changes made by callers alter this info and what
        /// Serialize writes.
        /// </summary>
        public List<string> successCommands       { get { return m_pSuccessCommands; } }
        public List<string> failCommands          { get { return m_pFailCommands; } }

        #endregion // Public properties

        #region Members

        /// <summary>
        /// Set only by the constructors and never written by Serialize.
        /// </summary>
        private int m_pId;
        private ObjectiveType m_pType;                                      //!< Тип объекта

        private bool m_pIsMain = true;                                      //!< Главная / Опциональная цель, если цель главная, то она считается одной из основных задач квеста и к ее выполнению должно успешно завершиться выполнение ее родительского Блока
        private string m_pDescription = string.Empty;                       //!< Описание цели

        #region Actions
        private List<string> m_pSuccessCommands = new List<string>();       //!< Список команд, выполняющихся в случае успешного завершения цели
        private List<string> m_pFailCommands = new List<string>();          //!< Список команд, выполняющихся в случае провального завершения цели
        #endregion // Actions

        #endregion // Members
    }
}
