namespace fs
{
	public class ConstructionsCategory : CraftingCategory
	{
		private string m_pIcon;

		public ConstructionsCategory(int id, ValueDictionary parameters) : base(id, parameters)
		{
			m_pIcon = parameters.GetValue<string>("icon", string.Empty);
		}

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
