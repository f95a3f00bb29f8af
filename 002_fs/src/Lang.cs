using System.Collections.Generic;

namespace fs
{
	/// <summary>
	/// The strings of one language, read from its "lang" file (key to text).
	/// </summary>
	public class Lang
	{
		private LangInfo m_pInfo;
		private Dictionary<string, string> m_pStrings = new Dictionary<string, string>();

		public Lang(LangInfo info)
		{
			m_pInfo = info;

			Value v = info.isResource ? JSON.LoadResource(info.folder + "lang") : JSON.Load(info.folder + "lang.txt");
			if (!v.isValid)
				return;

			foreach (KeyValuePair<string, Value> pair in v.ToDictionary())
				m_pStrings[pair.Key] = pair.Value.ToString();
		}

		/// <summary>
		/// An unknown key comes back as it is.
		/// </summary>
		public string Translate(string key)
		{
			string res;
			return key != null && m_pStrings.TryGetValue(key, out res) ? res : key;
		}

		public LangInfo info { get { return m_pInfo; } }
	}
}

namespace Local { }
