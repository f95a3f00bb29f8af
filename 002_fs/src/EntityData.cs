/*
 * Base for world entities that may own an Inventory and pass inventory events on to the attached
 * Entity behaviour. Subclasses that create an Inventory become lootable and report its weight. The
 * On... hooks forward changes to entity when one is attached, and subclasses override them to
 * react first, as CampfireData does.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	public abstract class EntityData : BaseEntityData
	{
		protected Inventory m_pInventory;

		public int type { get { return entityInfo.type; } }
		public int subType { get { return entityInfo.subType; } }
		/// <summary>
		/// Lootable simply means an inventory exists; containers, campfires and vehicles create one
		/// in their constructors.
		/// </summary>
		public bool isLootable { get { return m_pInventory != null; } }
		public virtual int weight { get { return m_pInventory == null ? 0 : m_pInventory.weight; } }
		public virtual int carriedWeight { get { return entityInfo.carriedWeight; } }
		public virtual bool canPickup { get { return false; } }

		public EntityInfo entityInfo { get { return baseEntityInfo as EntityInfo; } }
		public Inventory inventory { get { return m_pInventory; } set { m_pInventory = value; } }
		public Entity entity { get { return baseEntity as Entity; } }
		public bool canHide { get { return entityInfo.canHide; } }

		public EntityData(EntityInfo info) : base(info)
		{
		}

		public override void SetBaseEntity(BaseEntity baseEntity)
		{
			base.SetBaseEntity(baseEntity);

			if (m_pInventory != null)
			{

			}
		}

		public override Value Serialize()
		{
			return base.Serialize().ToDictionary();
		}

		public override bool Deserialize(Value value)
		{
			return base.Deserialize(value);
		}		

		public virtual bool UseItem(InventoryItem item) { return false; }

		public virtual void OnRemoveInventoryItems(List<InventoryItem> items) { if (entity != null) entity.OnRemoveInventoryItems(items); }
		public virtual void OnUpdateInventoryItems(List<InventoryItem> items) { if (entity != null) entity.OnUpdateInventoryItems(items); }
		public virtual void OnEquipInventorySlot(InventorySlot slot, InventoryItem item) { if (entity != null) entity.OnEquipInventorySlot(slot, item); }
		/// <summary>
		/// Null or empty lists are dropped here, so the entity hears only about items that actually
		/// turned rotten.
		/// </summary>
		public virtual void OnItemsGetRotten(List<InventoryItem> items) { if (entity != null && items != null && items.Count > 0) entity.OnItemsGetRotten(items); }
	}
}
