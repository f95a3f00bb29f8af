using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	/// <summary>
	/// Handle over one ItemData stack in an inventory. The inventory is kept in the data itself, so
	/// that entering the player's inventory starts the spoilage timer; the slot is kept here.
	/// </summary>
	public class InventoryItem
	{
		private ItemData m_pData;
		private InventorySlot m_pSlot;

		/// <summary>
		/// A new handle belongs to no inventory until one adds it, even if the data (or the copy it
		/// was cloned from) had one.
		/// </summary>
		public InventoryItem(ItemData data) : this(data, null) { }

		public InventoryItem(ItemData data, Inventory inventory)
		{
			m_pData = data;
			m_pData.inventory = inventory;
		}

		#region Methods
		/// <summary>
		/// Fails without change when the stack holds fewer than v; a stack emptied here leaves its
		/// inventory.
		/// </summary>
		public bool DecreaseQuantity(int v = 1)
		{
			if (!m_pData.DecreaseQuantity(v))
				return false;

			Update();
			return true;
		}

		/// <summary>
		/// Wearing out the last unit of a stackable item takes it off the stack, so this also
		/// updates the inventory.
		/// </summary>
		public bool DecreaseResource(int v)
		{
			if (!m_pData.DecreaseResource(v))
				return false;

			Update();
			return true;
		}

		public void AddQuantity(int v)
		{
			m_pData.AddQuantity(v);
			Update();
		}

		/// <summary>
		/// Reports a change of the data to the inventory, which drops the stack when it is empty.
		/// </summary>
		public void Update()
		{
			Inventory.UpdateItem(this);
		}
		#endregion

		#region Properties
		public ItemData data { get { return m_pData; } }
		public ItemInfo info { get { return m_pData.itemInfo; } }
		public UsableItemData usableItem { get { return m_pData as UsableItemData; } }
		public int id { get { return m_pData.id; } }
		public string uid { get { return m_pData.uid; } }
		public string name { get { return m_pData.name; } }
		/// <summary>
		/// The item kind (Types.ITEM_*); subType is the kind's own class, e.g. the armour or weapon
		/// type, and falls back to the kind.
		/// </summary>
		public int type { get { return m_pData.subType; } }
		public int subType { get { return m_pData.itemType; } }
		public int quantity { get { return m_pData.quantity; } }
		public int weight { get { return m_pData.weight; } }
		public int resource { get { return m_pData.resource; } }
		public int maxResource { get { return m_pData.maxResource; } }
		public float resourceNormalized { get { return m_pData.resourceNormalized; } }
		public float energyResource { get { return m_pData.energyResource; } }
		public float energyResourceNormalized { get { return m_pData.energyResourceNormalized; } }
		public List<ItemInfo> energyItems { get { return m_pData.energyItems; } }
		public int toolClass { get { return m_pData.toolClass; } }
		public bool requirePot { get { return m_pData.requirePot; } }
		public ItemInfo[] requiredContainers { get { return m_pData.requiredContainers; } }

		public Inventory inventory { get { return m_pData.inventory; } set { m_pData.inventory = value; } }
		public InventorySlot slot { get { return m_pSlot; } set { m_pSlot = value; } }
		public bool isEquiped { get { return m_pSlot != null; } }

		public bool storedSeparately { get { return m_pData.storedSeparately; } }
		public bool isActivated { get { return m_pData.isActivated; } }
		public bool isBreakable { get { return m_pData.isBreakable; } }
		public bool isCharged { get { return m_pData.isCharged; } }
		public bool isCookable { get { return m_pData.isCookable; } }
		public bool isDepleted { get { return m_pData.isDepleted; } }
		public bool isPlaceable { get { return m_pData.isPlaceable; } }
		public bool isRechargeable { get { return m_pData.isRechargeable; } }
		public bool isThrowable { get { return m_pData.isThrowable; } }
		public bool isUsable { get { return m_pData.isUsable; } }

		public bool canGetRotten { get { return m_pData.canGetRotten; } }
		public bool isRotten { get { return m_pData.isRotten; } }
		public bool rotStarted { get { return m_pData.rotStarted; } }
		public float timeTillGetRotten { get { return m_pData.timeTillGetRotten; } set { m_pData.timeTillGetRotten = value; } }
		/// <summary>
		/// Freshness left in percent: 100 until spoilage starts, 0 once rotten. Stacks merge only
		/// at equal values.
		/// </summary>
		public int spoilPercentage
		{
			get
			{
				if (m_pData.isRotten)
					return 0;

				if (!m_pData.rotStarted || !m_pData.canGetRotten)
					return 100;

				return Mathf.Clamp(Mathf.CeilToInt((m_pData.timeTillGetRotten - WeatherManager.gameTime) * 100f / m_pData.bestBefore), 0, 100);
			}
		}
		#endregion
	}
}
