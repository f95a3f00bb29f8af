namespace fs
{
	public class ConstructionsCategory
	{
		private int m_pId;
		private string m_pNameKey;
		private string m_pIcon;

		public ConstructionsCategory(int id, ValueDictionary parameters)
		{
			m_pId = id;
			m_pNameKey = parameters.GetValue<string>("name_key", string.Empty);
			m_pIcon = parameters.GetValue<string>("icon", string.Empty);
		}

		public int id { get { return m_pId; } }
		public string nameKey { get { return m_pNameKey; } }
		public string icon { get { return m_pIcon; } }
	}

	/// <summary>
	/// What the player was asked to build, kept while its phantom is placed.
	/// </summary>
	public class ConstructionData
	{
		public ConstructionInfo construction;
	}
}
