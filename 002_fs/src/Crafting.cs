using System.Collections.Generic;

namespace fs
{
	/// <summary>
	/// A crafting recipe read from crafting.json: quantity of item made from resources, open from a
	/// crafting skill level. Item and resources are ids until Prepare resolves them.
	/// </summary>
	public class CraftingRecipe
	{
		private int m_pId;
		private ValueDictionary m_pParameters;
		private int m_pCategoryId;
		private int m_pCraftingSkill;
		private int m_pQuantity;
		private ItemInfo m_pItem;
		private List<ItemResource> m_pResources = new List<ItemResource>();

		public CraftingRecipe(int id, ValueDictionary parameters)
		{
			m_pId = id;
			m_pParameters = parameters;
			m_pCategoryId = parameters.GetValue<int>("category", -1);
			m_pCraftingSkill = parameters.GetValue<int>("crafting_skill", 0);
			m_pQuantity = parameters.GetValue<int>("quantity", 1);
		}

		/// <summary>
		/// Needs every item info loaded.
		/// </summary>
		public void Prepare()
		{
			m_pItem = InfoManager.GetItemInfo((int)m_pParameters["item"]);
			ItemTools.ParseItemResources(m_pParameters.GetValue<ValueDictionary>("resources", null), ref m_pResources);
		}

		public int id { get { return m_pId; } }
		public string name { get { return m_pItem != null ? m_pItem.name : string.Empty; } }
		public int categoryId { get { return m_pCategoryId; } }
		public int craftingSkill { get { return m_pCraftingSkill; } }
		public ItemInfo item { get { return m_pItem; } }
		public int quantity { get { return m_pQuantity; } }
		public List<ItemResource> resources { get { return m_pResources; } }
	}

	public class CraftingCategory
	{
		private int m_pId;
		private string m_pNameKey;

		public CraftingCategory(int id, ValueDictionary parameters)
		{
			m_pId = id;
			m_pNameKey = parameters.GetValue<string>("name_key", string.Empty);
		}

		public int id { get { return m_pId; } }
		public string nameKey { get { return m_pNameKey; } }
	}

	/// <summary>
	/// A recipe as the player's inventory stands: one ingredient per resource and how many times it
	/// can be crafted.
	/// </summary>
	public class CraftingData
	{
		public CraftingRecipe recipe;
		public List<CraftingIngredient> ingredients;
		public int maxQuantity;

		public bool isCraftable { get { return maxQuantity > 0; } }
	}

	/// <summary>
	/// One resource of a recipe: the amount held over all matching stacks and the amount one
	/// craft needs.
	/// </summary>
	public class CraftingIngredient
	{
		private ItemInfo m_pItemInfo;
		private int m_pQuantity;
		private int m_pRequiredQuantity;

		public CraftingIngredient(ItemInfo itemInfo, int requiredQuantity)
		{
			m_pItemInfo = itemInfo;
			m_pRequiredQuantity = requiredQuantity;
		}

		public CraftingIngredient(List<InventoryItem> items, int quantity, int requiredQuantity) : this(items[0].info, requiredQuantity)
		{
			m_pQuantity = quantity;
		}

		public ItemInfo itemInfo { get { return m_pItemInfo; } }
		public int quantity { get { return m_pQuantity; } }
		public int requiredQuantity { get { return m_pRequiredQuantity; } }
	}
}
