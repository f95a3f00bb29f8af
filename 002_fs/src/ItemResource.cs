namespace fs
{
	/// <summary>
	/// An amount of one item: a quantity, and for separately stored items the resource and maximum
	/// resource it carries (0 keeps the item's defaults). A value type, so list entries are
	/// changed by writing them back.
	/// </summary>
	public struct ItemResource
	{
		public ItemInfo item;
		public int quantity;
		public int resource;
		public int maxResource;
		public float resourceFactor;
		public float maxResourceFactor;

		public ItemResource(ItemInfo item, int quantity)
		{
			this.item = item;
			this.quantity = quantity;
			resource = maxResource = 0;
			resourceFactor = maxResourceFactor = 1f;
		}

		/// <summary>
		/// Reads what Serialize writes, the same keys ItemTools.ParseItemResources reads.
		/// </summary>
		public ItemResource(ItemInfo item, Value value) : this(item, value.GetValue<int>("quantity", 1))
		{
			resource = value.GetValue<int>("resource", 0);
			maxResource = value.GetValue<int>("max_resource", 0);
		}

		public Value Serialize()
		{
			ValueDictionary data = new ValueDictionary();
			data["quantity"] = quantity;
			data["resource"] = resource;
			data["max_resource"] = maxResource;
			return data;
		}

		public bool isValid { get { return item != null; } }
	}
}
