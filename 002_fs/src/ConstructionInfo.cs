/*
 * Describes one buildable construction read from a parameter dictionary. The constructor keeps
 * only the category id, the icon and the under-construction object id, using -1 or an empty string
 * when a key is missing. Prepare then resolves the two ids through InfoManager into the category
 * and the object info. name and description read from that resolved info, so Prepare has to run
 * before they are used.
 */
using UnityEngine;

namespace fs
{
    public class ConstructionInfo
    {
        public int id
        {
            get
            {
                return m_pId;
            }
        }

        public string name
        {
            get
            {
                return m_pObjectInfo.name;
            }
        }

        public string description
        {
            get
            {
                return m_pObjectInfo.description;
            }
        }

        public string icon
        {
            get
            {
                return m_pIcon;
            }
        }

        public ConstructionsCategory category
        {
            get
            {
                return m_pCategory;
            }
        }

        public int categoryId
        {
            get
            {
                return m_pCategoryId;
            }
        }

        public int objectInfoId
        {
            get
            {
                return m_pObjectInfoId;
            }
        }

        public UnderConstructionObjectInfo objectInfo
        {
            get
            {
                return m_pObjectInfo;
            }
        }

        public ConstructionInfo(int id, ValueDictionary parameters)
        {
            m_pParameters = parameters;
            m_pId = id;

            // -1 marks a missing category or object id, and Prepare passes it on to InfoManager
            // unchanged.
            m_pCategoryId = m_pParameters.GetValue<int>("category", -1);
            m_pIcon = m_pParameters.GetValue<string>("icon", string.Empty);
            m_pObjectInfoId = m_pParameters.GetValue<int>("under_construction_object", -1);
        }

        public void Prepare()
        {
            m_pCategory = InfoManager.GetConstructionsCategory(m_pCategoryId);
            // The as cast leaves objectInfo null when the id resolves to info of another kind.
            m_pObjectInfo = InfoManager.GetInfo(m_pObjectInfoId) as UnderConstructionObjectInfo;
        }

        private int m_pId;
        private ValueDictionary m_pParameters;
        private string m_pIcon;
        private int m_pCategoryId = -1;
        private int m_pObjectInfoId = -1;

        // internal
        private ConstructionsCategory m_pCategory = null;
        private UnderConstructionObjectInfo m_pObjectInfo = null;
    }
}
