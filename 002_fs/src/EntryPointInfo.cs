/*
 * Read-only record of one configured entry point. The caller supplies the uid, and name, scene and
 * out_entry default to empty strings when their keys are missing from the parameters.
 */
namespace fs
{
    public sealed class EntryPointInfo
    {
        private string m_pUid;
        private string m_pName;
        private string m_pScene;
        private string m_pOutEntry;
        private ValueDictionary m_pParameters;

        public string uid { get { return m_pUid; } }
        public string name { get { return m_pName; } }
        public string scene { get { return m_pScene; } }
        public string outEntry { get { return m_pOutEntry; } }

        public EntryPointInfo(string uid, ValueDictionary parameters)
        {
            m_pParameters = parameters;
            m_pUid = uid;
            m_pName = m_pParameters.GetValue("name", string.Empty);
            m_pScene = m_pParameters.GetValue("scene", string.Empty);
            m_pOutEntry = m_pParameters.GetValue("out_entry", string.Empty);
        }
    }
}
