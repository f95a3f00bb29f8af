/*
 * Models a campfire that burns a stored energy resource and cooks the item in its input slot. The
 * constructor builds the cookable input, pot, container and output slots and fills the resource to
 * its maximum. Update, run each logic tick, drains energy while the fire is lit and advances
 * cooking. Activate, Recharge and the CanRecieve checks light the fire, refuel it and check what
 * may be placed, and equipping a new input item resets progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	public class CampfireData : PropsData
	{
		protected float m_pResource = 1f;
		protected bool m_pActivated;
		protected InventorySlot m_pIn;
		protected float m_pInProgress;
		protected InventorySlot m_pPot;
		protected InventorySlot m_pContainer;
		protected InventorySlot m_pOut = new InventorySlot();

		public CampfireInfo campfireInfo { get { return entityInfo as CampfireInfo; } }
		public Campfire campfire { get { return entity as Campfire; } }
		public bool isActivated { get { return m_pActivated; } }
		public bool destroyOnOutOfResource { get { return campfireInfo.destroyOnOutOfResource; } }
		/// <summary>
		/// Fraction of fuel left: for example, 30 remaining of an energyResource of 60 gives 0.5.
		/// </summary>
		public float energyResourceNormalized { get { return m_pResource / campfireInfo.energyResource; } }
		public bool isCharged { get { return m_pResource > 0f; } }
		public Vector3 temperatureBonus { get { return campfireInfo.temperatureBonus; } }
		public Vector3 burnsDamage { get { return campfireInfo.burnsDamage; } }
		public float damage { get { return campfireInfo.damage; } }
		public float cookingProgress { get { return m_pInProgress; } }
		/// <summary>
		/// Update clamps progress to 1, so reaching exactly 1 marks the item as cooked and stops
		/// further advancement.
		/// </summary>
		public bool isCooked { get { return m_pInProgress >= 1f; } }

		public InventorySlot inSlot { get { return m_pIn; } }
		public InventorySlot potSlot { get { return m_pPot; } }
		public InventorySlot containerSlot { get { return m_pContainer; } }
		public InventorySlot outSlot { get { return m_pOut; } }

		public CampfireData(CampfireInfo info) : base(info)
		{
			var @params = new ValueDictionary();
			@params["cookable"] = true;
			m_pIn = new InventorySlot(@params);

			m_pPot = new InventorySlot(Types.ITEM_POT);
			m_pContainer = new InventorySlot(Types.ITEM_CONTAINER);

			m_pInventory = new Inventory(this);
			// Starts fully charged, replacing the field initializer of 1.
			m_pResource = campfireInfo.energyResource;
		}

		public override Value Serialize()
		{
			var res = base.Serialize().ToDictionary();

			res["inventory"] = m_pInventory.Serialize();

			var camp = new ValueDictionary();
			camp["resource"] = m_pResource;
			camp["activated"] = m_pActivated;
			camp["in_item"] = m_pIn.uid;
			camp["in_progress"] = m_pInProgress;
			camp["pot_item"] = m_pPot.uid;
			camp["container_item"] = m_pContainer.uid;

			camp["out_item"] = m_pOut.uid;
			res["campfire"] = camp;
			return res;
		}

		public override bool Deserialize(Value value)
		{
			base.Deserialize(value);

			m_pInventory.Deserialize(value["inventory"]);

			var camp = value["campfire"].ToDictionary();

			m_pResource = (float)camp["resource"];
			m_pActivated = (bool)camp["activated"];
			m_pInProgress = (float)camp["in_progress"];
			return true;
		}

		public override void Update()
		{
			if (m_pActivated)
			{
				// Fuel drops by the per-tick amount Tools.DeltaValue01 derives from
				// energyConsumptionTime and the logic delta, clamped to 0..energyResource; at zero
				// the fire switches itself off.
				m_pResource = Mathf.Clamp(m_pResource - Tools.DeltaValue01(campfireInfo.energyConsumptionTime, CoreManager.logicDeltaTime), 0, campfireInfo.energyResource);

				if (!isCharged) m_pActivated = false;
			}

			// Cooking advances only while lit, not yet finished and holding an input item; an item
			// that requires a pot also needs the pot slot filled.
			if (m_pActivated && !isCooked && m_pIn.isEquiped)
			{
				if (!m_pIn.inventoryItem.requirePot || m_pPot.isEquiped)
					m_pInProgress = Mathf.Clamp01(m_pInProgress + Tools.DeltaValue01(m_pIn.itemData.cookingTime, CoreManager.logicDeltaTime));
			}
		}

		public void ResetProgress() { m_pInProgress = 0f; }

		public void Recharge(float energy)
		{
			m_pResource = Mathf.Clamp(m_pResource + energy, 0, campfireInfo.energyResource);
		}

		public override void OnEquipInventorySlot(InventorySlot slot, InventoryItem item)
		{
			// A new item in the input slot starts cooking from zero before the change is passed on
			// to the entity.
			if (slot == m_pIn)
				ResetProgress();

			base.OnEquipInventorySlot(slot, item);
		}

		public bool Activate(bool v, EntityData activator)
		{
			// An empty campfire can be neither lit nor put out.
			if (!isCharged) return false;

			if (v)
			{
				if (activator == null) return false;
				if (activator.inventory == null) return false;

				// When activation needs resources, they are taken from the activator's inventory,
				// and the fire lights only if Remove reports success.
				if (!campfireInfo.needResourcesToActivate || activator.inventory.Remove(new List<ItemResource>(campfireInfo.GetActivateResources()), false, RottenType.Both))
				{
					m_pActivated = true;
					return true;
				}
				else return false;
			}
			else
			{
				m_pActivated = v;
				return true;
			}

		}

		public bool CanRecieveIn(InventoryItem item)
		{
			if (item != null)
			{
				// A null item skips this check, so it passes whenever no container or pot is
				// equipped.
				if (!item.isCookable || item.isRotten)
					return false;
			}

			if (m_pContainer.inventoryItem != null)
			{
				if (item == null || !item.requiredContainers.Contains(m_pContainer.inventoryItem.info))
				{
					SceneUIManager.ShowMessage(string.Format(Tr.T("ui.hint.remove_from_slot"), m_pContainer.inventoryItem.name, Tr.T("string.container")), LogType.Warning);
					return false;
				}
			}

			if (m_pPot.inventoryItem != null)
			{
				if (item == null || !item.requirePot)
				{
					SceneUIManager.ShowMessage(string.Format(Tr.T("ui.hint.remove_from_slot"), m_pPot.inventoryItem.name, Tr.T("string.pot")), LogType.Warning);
					return false;
				}
			}

			// Placing an item with the same id as the current input is accepted without asking the
			// slot.
			return item == null || ((m_pIn.inventoryItem != null && m_pIn.inventoryItem.id == item.id) || m_pIn.CanEquip(item));
		}

		public bool CanRecieveContainer(InventoryItem item)
		{
			// A container fits only when the current input item lists that container's info among
			// its requiredContainers.
			return m_pIn.inventoryItem != null && m_pIn.inventoryItem.requiredContainers.Contains(item.info);
		}
	}
}
