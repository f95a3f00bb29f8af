/*
 * Builds the context menu of actions for one inventory item the user has picked in the UI,
 * choosing entries from the item's flags, whether the controlled player owns or has equipped it,
 * and which interaction panel (Campfire, Loot, Vehicle) is open on top. The constructor stores the
 * item in m_pActiveItem and registers each entry through AddAction with a private callback, ending
 * with a cancel entry. The callbacks read the stored item when they run, and several open
 * AmountSelector first and act later on its selectedAmount. Most callbacks finish with
 * SceneUIManager.instance.UpdateAllSlots so the slot views show the new state.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
	public class UIContextDragable: UIContext
	{
		/// <summary>
		/// Item the menu was built for; every callback reads it when invoked, so it must stay set
		/// after construction.
		/// </summary>
		private fs.UIDragableItem m_pActiveItem;
		
		public UIContextDragable(fs.UIDragableItem dragableItem)
		{
			// Incomplete input leaves the menu without any action, not even cancel.
			if (dragableItem == null || dragableItem.item == null || dragableItem.slot == null)
				return;
			
			// Callbacks run later, after the constructor returns, so they need this reference.
			m_pActiveItem = dragableItem; //save for callback
			
			//this item is equiped by controlled player
			InventoryItem item = dragableItem.item;
			// Equipped items only get weapon or item activation and unequip, and only when the
			// player's own inventory holds them; the equip branch below is for unequipped items.
			if (item.isEquiped)
			{
				Player player = Player.instance;
				if (player != null && item.inventory == player.inventory) //player is owner
				{
					//Player is able to change weapon
					if (dragableItem.item.type == Types.ITEM_WEAPON || dragableItem.item.isThrowable)
					{
						InventorySlot slot = dragableItem.item.slot;
						// A weapon slot gets one toggle: deactivate if it is the active weapon,
						// otherwise activate it.
						if (slot == player.weapon1Slot || slot == player.weapon2Slot)
						{
							if (slot == player.activeWeapon)
							{
								// The second argument tells ChangeWeapon whether the full-screen
								// menu is open when the action runs, not when the menu was built.
								AddAction(Tr.T("ui.action.deactivate"), delegate { player.ChangeWeapon(null, SceneUIManager.state == UIState.FullScreenMenu); }, true);
							}
							else
							{
								AddAction(Tr.T("ui.action.activate"), delegate { player.ChangeWeapon(slot, SceneUIManager.state == UIState.FullScreenMenu); }, true);
							}
						}
						else if (slot == player.item1Slot || slot == player.item2Slot)
						{
							// Quick item slots offer activation only; the already active item gets
							// no entry here.
							if (slot != player.activeItem)
							{
								AddAction(Tr.T("ui.action.activate_item"), delegate { player.ActivateItemImmediately(slot); }, true);
							}
						}
					}
					
					//remove item
					AddAction(Tr.T("ui.action.unequip"), Unequip, true);
				}
			}
			//this item is stored in inventory
			else
			{
				//check compatible slots
				Dictionary<string, InventorySlot> slots = CheckSlots();
				
				//find slot which is empty
				bool foundEmpty = false;
				// One plain equip action goes to the first compatible slot whose isEquiped is
				// false, then the search stops.
				foreach (KeyValuePair<string, InventorySlot> pair in slots)
				{
					if (!pair.Value.isEquiped)
					{
						foundEmpty = true;
						AddAction(Tr.T("ui.action.equip"), EquipSlot(pair.Value), true);
						break;
					}
				}
				
				//else add for each slot
				if (!foundEmpty)
				{
					// When every compatible slot is taken, there is one action per slot, labelled
					// with its dictionary key (such as the gadget text plus " 2"); with no
					// compatible slot there is no equip action at all.
					foreach (KeyValuePair<string, InventorySlot> pair in slots)
					{
						AddAction(string.Format(Tr.T("ui.action.equip_slot_n"), pair.Key), EquipSlot(pair.Value), true);
					}
				}
			}
			
			//play able to take item only from storange closets and bags
			if (Player.instance != null && item.inventory != Player.instance.inventory)
				AddAction(Tr.T("ui.action.take"), Take, true);
			
			//campfire specific actions
			if (UIInteractionPanel.isOpened && UIInteractionPanel.activeTopPanel.panelName == "Campfire")
			{
				// The panel name was checked as "Campfire" above, and the branches below read its
				// rawSlot, potSlot and slotsEntity.
				UIPanelCampfire panel = UIInteractionPanel.activeTopPanel as UIPanelCampfire;
				// Cookable items take this branch first, so a cookable pot or container never gets
				// the placement actions below.
				if (item.isCookable)
				{
					AddAction(Tr.T("ui.action.cook"), CookItem, true);
				}
				//cooking pot
				else if (item.type == Types.ITEM_POT && panel.rawSlot.item != null && panel.rawSlot.item.requirePot && panel.potSlot.item == null)
				{
					// Offered only when the raw slot holds an item that requires a pot and the pot
					// slot is empty.
					AddAction(string.Format(Tr.T("ui.action.place_in_fireplace"), panel.slotsEntity.name), PlaceCookingPot, true);
				}
				//cooking container
				else if (item.type == Types.ITEM_CONTAINER && panel.rawSlot.item != null && panel.rawSlot.item.requiredContainers.Length > 0)
				{
					// The container fits when its id equals the id of any entry in the raw item's
					// requiredContainers.
					bool isCompatible = false;
					for (int i = 0; i < panel.rawSlot.item.requiredContainers.Length; i++)
					{
						if (panel.rawSlot.item.requiredContainers[i].id == item.id)
						{
							isCompatible = true;
							break;
						}
					}
					if (isCompatible)
						AddAction(string.Format(Tr.T("ui.action.place_in_fireplace"), panel.slotsEntity.name), PlaceCookingContainer, true);
				}
			}
			
			//usable items
			if (item.isUsable && !item.isPlaceable)
			{
				// Use and set-up are exclusive: isPlaceable picks set-up, otherwise use.
				AddAction(Tr.T("ui.action.use"), UseItem, true);
			}
			
			//usable items
			if (item.isUsable && item.isPlaceable)
			{
				AddAction(Tr.T("ui.action.set_up"), SetUpItem, true);
			}
			
			//if item is breakable
			if (item.isBreakable && !dragableItem.slot.isInventoryItem && Player.instance != null && item.inventory == Player.instance.inventory)
				AddAction(Tr.T("ui.action.break"), BreakItem, true);
			
			//if item is rechargeable
			if (item.isRechargeable)
			{
				// Recharge is offered whoever owns the item or wherever it lies.
				AddAction(Tr.T("ui.action.recharge"), Recharge, true);
			}
			
			//several items belong to specialized inventory (= Loot, Vehicle)
			if (UIInteractionPanel.isOpened)
			{
				if (UIInteractionPanel.activeTopPanel.panelName == "Loot" || UIInteractionPanel.activeTopPanel.panelName == "Vehicle")
				{
					// Not offered when the item already sits in that entity's inventory.
					if (UIInteractionPanel.activeTopPanel.slotsEntity != null && item.inventory != UIInteractionPanel.activeTopPanel.slotsEntity.inventory)
					{
						AddAction(string.Format(Tr.T("ui.action.put_in_container"), UIInteractionPanel.activeTopPanel.slotsEntity.name), PutInContainer, true);
					}
				}
			}
			
			//drop selected
			AddAction(Tr.T("ui.action.drop"), DropItem, true);
			
			//always add cancel (last)
			AddAction(Tr.T("ui.action.cancel"), null, true);
		}
		
		/// <summary>
		/// Maps display labels to the player's slots that accept the item, checked in the order
		/// bags, armor, weapons, gadgets, items; the map is empty without an item or a player.
		/// </summary>
		private Dictionary<string, InventorySlot> CheckSlots()
		{
			Dictionary<string, InventorySlot> slots = new Dictionary<string, InventorySlot>();
			
			if (m_pActiveItem == null || m_pActiveItem.item == null || Player.instance == null)
				return slots; 
			
			Player player = Player.instance;
			InventoryItem item = m_pActiveItem.item;
			
			//bags
			if (player.bag1Slot.CanEquip(item))
				slots.Add(Tr.T("string.bag") + " 1", player.bag1Slot);
			if (player.bag2Slot.CanEquip(item))
				slots.Add(Tr.T("string.bag") + " 2", player.bag2Slot);
			if (player.bag3Slot.CanEquip(item))
				slots.Add(Tr.T("string.bag") + " 3", player.bag3Slot);
			
			//armor
			if (player.armorHeadSlot.CanEquip(item))
				slots.Add(Tr.T("string.head"), player.armorHeadSlot);
			if (player.armorBodySlot.CanEquip(item))
				slots.Add(Tr.T("string.body"), player.armorBodySlot);
			
			//weapons
			if (player.weapon1Slot.CanEquip(item))
				slots.Add(Tr.T("string.weapon") + " 1", player.weapon1Slot);
			if (player.weapon2Slot.CanEquip(item))
				slots.Add(Tr.T("string.weapon") + " 2", player.weapon2Slot);
			
			//gadgets
			if (player.gadget1Slot.CanEquip(item))
				slots.Add(Tr.T("string.gadget") + " 1", player.gadget1Slot);
			if (player.gadget2Slot.CanEquip(item))
				slots.Add(Tr.T("string.gadget") + " 2", player.gadget2Slot);
			if (player.gadget3Slot.CanEquip(item))
				slots.Add(Tr.T("string.gadget") + " 3", player.gadget3Slot);
			
			//items (e.g. bandage, medkit...)
			if (player.item1Slot.CanEquip(item))
				slots.Add(Tr.T("string.item") + " 1", player.item1Slot);
			if (player.item2Slot.CanEquip(item))
				slots.Add(Tr.T("string.item") + " 2", player.item2Slot);
			
			return slots;
		}
		
		/// <summary>
		/// Returns a closure bound to the given slot, or null when slot or item is missing.
		/// </summary>
		private EventDelegate.Callback EquipSlot(InventorySlot slot)
		{
			//check data, return null if wrong
			if (slot == null || m_pActiveItem == null || m_pActiveItem.item == null)
				return null;
			
			//return callback
			return  delegate
			{
				// Reads m_pActiveItem when the action fires, not when the closure was made.
				Player.instance.EquipSlot(slot, m_pActiveItem.item);
				SceneUIManager.instance.UpdateAllSlots();
			};
		}
		
		/// <summary>
		/// Equips null into the item's own slot on the entity that owns the picked slot, which
		/// empties it.
		/// </summary>
		private void Unequip()
		{
			//unequip item in inventory
			m_pActiveItem.slot.ownerEntity.EquipSlot(m_pActiveItem.item.slot, null);
			
			//update slots
			SceneUIManager.instance.UpdateAllSlots();
		}
		
		private void Take()
		{
			// CanPlayerTake is passed as the check for the chosen amount and TakeImmediately runs
			// after it.
			AmountSelector.instance.Open(m_pActiveItem.item, TakeImmediately, CanPlayerTake, null);
		}
		
		/// <summary>
		/// Checks room in the player's inventory for the amount chosen in AmountSelector; on
		/// failure it shows a warning and returns false.
		/// </summary>
		private bool CanPlayerTake()
		{
			//don't allow player to take item if he has no empty space!
			if (Player.instance.inventory.CanAdd(m_pActiveItem.item, AmountSelector.instance.selectedAmount, true))
				return true;
			
			//show the message
			SceneUIManager.ShowMessage(Tr.T("player.cant_take_more"), LogType.Warning);
			return false;
		}
		
		private void TakeImmediately()
		{
			InventoryItem item = m_pActiveItem.item;
			// A partial amount of a stacked item goes through Inventory.Subtract first; separately
			// stored items and full stacks are passed unchanged.
			if (!item.storedSeparately && item.quantity != AmountSelector.instance.selectedAmount)
				item = Inventory.Subtract(item, AmountSelector.instance.selectedAmount);
			
			//add item to player inventory
			Inventory inv = Player.instance.inventory;
			List<InventoryItem> itemToAdd = new List<InventoryItem>();
			itemToAdd.Add(item);
			// Slots are refreshed only when Add reports success.
			if (inv.Add(itemToAdd, true))
			{
				//update all slots
				SceneUIManager.instance.UpdateAllSlots();
			}
		}
		
		private void CookItem()
		{
			// Starts a drag toward the open campfire panel's raw slot instead of moving the item
			// directly.
			m_pActiveItem.InitDragDrop((UIInteractionPanel.activeTopPanel as UIPanelCampfire).rawSlot);
		}
		
		private void PlaceCookingPot()
		{
			m_pActiveItem.InitDragDrop((UIInteractionPanel.activeTopPanel as UIPanelCampfire).potSlot);
		}
		
		private void PlaceCookingContainer()
		{
			m_pActiveItem.InitDragDrop((UIInteractionPanel.activeTopPanel as UIPanelCampfire).containerSlot);
		}
		
		private void PutInContainer()
		{
			// Chooses the Loot or Vehicle panel's inventorySlot by name, the same two names the
			// constructor tests before adding this action.
			m_pActiveItem.InitDragDrop(UIInteractionPanel.activeTopPanel.panelName == "Loot" ? (UIInteractionPanel.activeTopPanel as UIPanelLoot).inventorySlot : (UIInteractionPanel.activeTopPanel as UIPanelVehicle).inventorySlot);
		}
		
		private void UseItem()
		{
			//use this item
			if (Player.instance != null)
			{
				Player.instance.UseItem(m_pActiveItem.item);
			}
			
			//update all slots
			SceneUIManager.instance.UpdateAllSlots();
		}
		
		/// <summary>
		/// Same call as UseItem, then also runs CloseLuch on the scene UI manager.
		/// </summary>
		private void SetUpItem()
		{
			//use this item
			if (Player.instance != null)
			{
				Player.instance.UseItem(m_pActiveItem.item);
			}
			
			//update all slots
			SceneUIManager.instance.UpdateAllSlots();
			
			//close menu
			SceneUIManager.instance.CloseLuch();
		}
		
		private void BreakItem()
		{
			// No check callback is passed, so any amount chosen in AmountSelector goes straight to
			// BreakItemImmediately.
			AmountSelector.instance.Open(m_pActiveItem.item, BreakItemImmediately, null, null);
		}
		
		private void BreakItemImmediately()
		{
			//break this item
			List<InventoryItem> items;
			// Built before the break call: for a stacked item "Rope" with amount 3 it reads "Rope
			// x3", a separately stored item shows only its name.
			string brokenText = m_pActiveItem.item.name + (m_pActiveItem.item.storedSeparately ? string.Empty : " x" + AmountSelector.instance.selectedAmount);
			ItemTools.BreakItem(m_pActiveItem.item, AmountSelector.instance.selectedAmount, out items);
			
			//get string of items
			string receivedText = string.Empty;
			// Each received item is put on its own line, with " xN" only for stacked items.
			for (int i = 0; i < items.Count; i++)
				receivedText += "\n" + items[i].name + (items[i].storedSeparately ? string.Empty : " x" + items[i].quantity);
			
			//show message box
			SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.broken_received"), brokenText, receivedText));
			
			//update all slots
			SceneUIManager.instance.UpdateAllSlots();
		}
		
		private void DropItem()
		{
			Entity owner = m_pActiveItem.slot.ownerEntity;
			
			//check owner
			if (owner != null)
			{
				// Nothing opens when the picked slot has no owner entity.
				AmountSelector.instance.Open(m_pActiveItem.item, DropItemImmediately, null, null);
			}
		}
		
		private void DropItemImmediately()
		{
			// The owner is checked again because the amount selector calls this later.
			Entity owner = m_pActiveItem.slot.ownerEntity;
			
			//check owner
			if (owner != null)
			{
				//drop this item
				InventoryItem item = m_pActiveItem.item;
				// A separately stored item is dropped whole; a stacked item drops only the amount
				// from Inventory.Subtract with the chosen amount.
				owner.DropItem(item.storedSeparately ? item : Inventory.Subtract(item, AmountSelector.instance.selectedAmount));
				
				//update slots
				SceneUIManager.instance.UpdateAllSlots();
			}
		}
		
		private void Recharge()
		{
			//recharge this item
			RechargeResult result = ItemTools.RechargeItem(m_pActiveItem.item, 1);
			
			//update slots
			if (result.success)
				SceneUIManager.instance.UpdateAllSlots();
			
			//show result
			if (result.success)
			{
				SceneUIManager.ShowMessage(result.message, LogType.Log);
			}
			else
			{
				SceneUIManager.ShowMessage(result.message, LogType.Error);
			}
		}
	}
}
