namespace fs
{
	/// <summary>
	/// One available language: from the "languages" resource (isResource) or from a folder under
	/// "translations" holding the language files. folder is where its files are read.
	/// </summary>
	public class LangInfo
	{
		private string m_pId;
		private string m_pNativeName;
		private string m_pFolder;
		private bool m_pIsResource;

		public LangInfo(string id, ValueDictionary parameters, bool isResource)
		{
			m_pId = id;
			m_pIsResource = isResource;
			m_pNativeName = parameters.GetValue<string>("native_name", id);
			m_pFolder = parameters.GetValue<string>("folder", "lang/" + id + "/");
		}

		public string id { get { return m_pId; } }
		public string nativeName { get { return m_pNativeName; } }
		public string folder { get { return m_pFolder; } }
		public bool isResource { get { return m_pIsResource; } }
	}
}
