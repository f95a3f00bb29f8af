/*
 * Builds the context menu for an entity clicked in the world: pick up and search entries from its
 * flags, then entries by type and subtype, campfire inspect and fire toggle or door open and
 * close, and a closing cancel entry. Each entry's callback acts on the stored entity through
 * Player.instance, the scene UI manager or the entity's Toggle.
 */
using UnityEngine;

namespace fs
{
	public class UIContextEntity: UIContext
	{
		private Entity m_pActiveEntity;
		
		public UIContextEntity(Entity entity)
		{
			// A null entity yields an empty menu without cancel.
			if (entity == null)
				return;
			
			m_pActiveEntity = entity;
			
			//pick up entity
			if (entity.canPickup)
				AddAction(Tr.T("ui.action.pick_up"), PickUpItem, true);
			
			//search lootable entity
			if (entity.isLootable)
				AddAction(Tr.T("ui.action.search"), Loot, true);
			
			switch (entity.type)
			{
			// Resting places and containers add nothing beyond pick up, search and cancel.
			case Types.ENTITY_PROPS:
				switch (entity.subType)
				{
				case Types.PROPS_RESTING_PLACE:
					break;
					
				case Types.PROPS_CAMPFIRE:
					Campfire campfire = m_pActiveEntity as Campfire;
					if (campfire != null)
					{
						AddAction(Tr.T("ui.action.inspect"), UseCampfire, true);
						// Both labels call the same Toggle, so the label picks the text and the
						// entity decides what happens.
						AddAction(Tr.T(campfire.isActivated ? "ui.action.snuff_out" : "ui.action.set_fire"), Toggle, true);
					}
					break;
					
				case Types.PROPS_CONTAINER:
					break;
				}
				break;
				
			case Types.ENTITY_BASE:
				switch (entity.subType)
				{
				case Types.BASE_DOOR:
					Door door = m_pActiveEntity as Door;
					if (door != null)
					{
						// A closing door counts as closed and an opening door as open, so exactly
						// one of the two entries appears for these four states.
						if (door.status == DoorStatus.Closed || door.status == DoorStatus.Closing)
							AddAction(Tr.T("ui.action.open_door"), Toggle, true);
						if (door.status == DoorStatus.Opened || door.status == DoorStatus.Opening)
							AddAction(Tr.T("ui.action.close_door"), Toggle, true);
					}
					break;
				}
				break;
			}
			
			//cancel
			AddAction(Tr.T("ui.action.cancel"), null, true);
		}
		
		private void PickUpItem()
		{
			Player.instance.PickupEntity(m_pActiveEntity);
		}
		
		private void Loot()
		{
			SceneUIManager.instance.OpenInteractionPanel("Loot");
		}
		
		private void UseCampfire()
		{
			SceneUIManager.instance.OpenInteractionPanel("Campfire");
		}
		
		private void GetInto()
		{
			Player.instance.ToEntity(m_pActiveEntity);
		}
		
		private void Toggle()
		{
			m_pActiveEntity.Toggle(Player.instance);
		}
	}
}
