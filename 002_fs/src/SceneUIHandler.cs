/*
 * Handles the player's in-scene interactions: moving inventory items between UI slots by drag and
 * drop, running the use and alternative-use actions on world entities, and building the button
 * hint lines shown for an entity. A single instance is registered in Awake and reached through the
 * static instance property. Drag and drop starts in OnCreateLink, which subscribes OnSlotDragDrop
 * to each draggable item. OnSlotDragDrop checks the static drag state kept on UIDragableItem and
 * then either calls SlotDragDrop at once or opens AmountSelector with SlotDragDrop as the confirm
 * callback and CanAccept as the check. ProcessUseEntity and GetActionHint branch on the same
 * entity type and subtype values, and FormatActionHint turns the labels into press and hold lines.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs {

    // Игровые действия с сущностями, которые не требуют выхода из текущей сцены и затрагиваю только текущую локацию.
    public class SceneUIHandler : UIHandler {

        /// <summary>
        /// Static, so the scene shares one handler. It stays null until the first Awake runs, and
        /// duplicates never replace it.
        /// </summary>
        private static SceneUIHandler s_instance;
        public static SceneUIHandler instance { get { return s_instance; } }

        protected override void Awake() {

            // Base initialisation runs before the singleton check, so a duplicate still runs
            // base.Awake before it removes itself.
            base.Awake();

            if (s_instance == null) { s_instance = this; }
            else {
                Debug.LogError("There must be only one SceneUIHandler!!! This copy on gameObject:\n" + transform.GetFullName() + "\nwill be destroyed!");
                // Destroy(this) removes only this component; its GameObject stays in the scene.
                Destroy(this);
                return;
            }
        }

        protected override void Start() {

            // Adds nothing to the base Start.
            base.Start();
        }

        public override void OnCreateLink(ILinkable another) {

            // Only UIDragableItem links are handled. Any other ILinkable passed here is ignored
            // without error.
            UIDragableItem item = another as UIDragableItem;
            if (item != null) {
                // ON_DRAG_N_DROP from a draggable item is routed to the drag-drop handler.
                item.ConnectSignal(UIDragableItem.ON_DRAG_N_DROP, this, OnSlotDragDrop);
            }
        }

        // Действия с предметами.
        public Value OnSlotDragDrop(CoreObject sender, int eventType, params Value[] optional) {

            // The drag state lives in static fields on UIDragableItem. A drop is refused (false
            // converted to Value) unless the dragged item, its source slot and the target slot are
            // all set.
            if (UIDragableItem.sourceItem == null || UIDragableItem.sourceItem.item == null || UIDragableItem.sourceSlot == null || UIDragableItem.targetSlot == null) {
                return false;
            }

            // Even if the target slot accepts the item, an equipment slot also needs a backing
            // inventorySlot; without one, SlotDragDrop would have nothing to pass to EquipSlot.
            if (!UIDragableItem.targetSlot.CanRecieveItem(UIDragableItem.sourceItem.item)) { return false; }
            if (UIDragableItem.targetSlot.isInventoryItem) {
                if ((UIDragableItem.targetSlot as UISlotItem).inventorySlot == null) { return false; }
            }

            // Items stored separately cannot be split, so they skip the amount selector and move
            // as a whole.
            if (UIDragableItem.sourceItem.item.storedSeparately) {
                // Предмет нельзя делить на части.
                // Перемещаем все.
                SlotDragDrop();
            } else {
                // Stackable items need the selector even when it won't be opened. Without it the
                // drop is refused, even for a move inside one owner.
                if (AmountSelector.instance == null) { return false; }

                if (UIDragableItem.sourceSlot.ownerEntity == UIDragableItem.targetSlot.ownerEntity) {
                    // Если предметы перетаскиваются в одном контейнере, то выбор количества не требуется.
                    // Перетаскиваем сразу все.
                    SlotDragDrop();
                } else {
                    // Спросить какое количество предметов переместить.
                    AmountSelector.instance.Open(UIDragableItem.sourceItem.item, SlotDragDrop, CanAccept, null);
                }
            }
            // True means the drop was taken in hand, not that it finished. When the selector was
            // opened, the move happens later when the selector calls SlotDragDrop, and CanAccept
            // gates the confirm.
            return true;
        }

        /// <summary>
        /// Check used by AmountSelector before it confirms. Moves inside one owner pass with no
        /// capacity check. Otherwise the target owner's inventory is asked whether selectedAmount
        /// fits; e.g. dragging 4 from a stack of 10 calls CanAdd(item, 4).
        /// </summary>
        private bool CanAccept() {
            if (UIDragableItem.sourceItem == null || UIDragableItem.sourceItem.item == null || UIDragableItem.sourceSlot == null || UIDragableItem.targetSlot == null) {
                return false;
            }
            if (UIDragableItem.sourceSlot.ownerEntity == UIDragableItem.targetSlot.ownerEntity) { return true; }
            return UIDragableItem.targetSlot.ownerEntity.inventory.CanAdd(UIDragableItem.sourceItem.item, AmountSelector.instance.selectedAmount);
        }

        private void SlotDragDrop() {

            // SlotDragDrop may run from the selector's confirm callback after the drop, so it
            // checks the static drag state again at the moment it runs.
            if (UIDragableItem.sourceItem == null || UIDragableItem.sourceItem.item == null || UIDragableItem.sourceSlot == null || UIDragableItem.targetSlot == null) {
                return;
            }

            // Local copies let the rest of the method work on one snapshot of the static fields.
            UISlot sourceSlot = UIDragableItem.sourceSlot;
            UISlot targetSlot = UIDragableItem.targetSlot;
            InventoryItem item = UIDragableItem.sourceItem.item;

            if (!targetSlot.CanRecieveItem(item)) { return; }
            if (targetSlot.isInventoryItem) {
                UISlotItem targetItemSlot = targetSlot as UISlotItem;
                // Dropping an equipped item back onto the slot that already holds it does nothing.
                if (targetItemSlot.item != null && targetItemSlot.item == item) { return; }
            }

            int itemQuantity = 0;
            // Both owners are compared, not the windows or inventories. That decides whether the
            // amount chosen in the selector matters.
            bool addToAnotherInventory = sourceSlot.ownerEntity != targetSlot.ownerEntity;
            bool isPartial = false;
            // The whole stack moves inside one owner and for items that can't be split. Otherwise
            // the selected amount is used. E.g. with a stack of 10, choosing 3 gives
            // Subtract(item, 3) and isPartial = true, while choosing 10 keeps the original object
            // and isPartial stays false.
            if (!addToAnotherInventory || item.storedSeparately) {
                itemQuantity = item.quantity;
            } else {
                itemQuantity = AmountSelector.instance.selectedAmount;
                if (item.quantity > itemQuantity) {
                    // From here on the returned part is the item being moved. Each failure branch
                    // below with isPartial set gives it back to the source with AddImmediately.
                    item = Inventory.Subtract(item, itemQuantity);
                    isPartial = true;
                }
            }

            // Four cases are handled: inventory to inventory, inventory to equipment, equipment to
            // inventory, and equipment to equipment. Any other pairing goes straight to the sound
            // and refresh steps.
            if (sourceSlot.isInventory) {
                UISlotInventory sourceInventorySlot = sourceSlot as UISlotInventory;
                if (targetSlot.isInventory) {

                    // Из инвентаря в инвентарь.

                    UISlotInventory targetInventorySlot = targetSlot as UISlotInventory;
                    // When both slots share one inventory no Add is made, and control goes on to
                    // the sound and refresh steps.
                    if (sourceInventorySlot.inventory != targetInventorySlot.inventory) {
                        // The list overload of Add reports success as a bool. On failure only a
                        // split part is returned, because a whole stack was never detached. The
                        // "can't take more" message appears only when the player is the receiver.
                        if (!targetInventorySlot.inventory.Add(new List<InventoryItem> { item })) {
                            if (isPartial) {
                                sourceInventorySlot.inventory.AddImmediately(item);
                            }
                            if (targetInventorySlot.ownerEntity == Player.instance) { SceneUIManager.ShowMessage(Tr.T("player.cant_take_more"), LogType.Error); }
                            return;
                        }
                    }

                } else if (targetSlot.isInventoryItem) {

                    // Из инвентаря в надетый предмет.

                    UISlotItem targetItemSlot = targetSlot as UISlotItem;
                    // Without a backing inventorySlot there is no slot to equip into, so the move
                    // stops before anything changes.
                    if (targetItemSlot.inventorySlot == null) { return; }
                    // EquipSlot's result decides the sound. On failure a split part goes back to
                    // the source inventory before the method returns.
                    if (targetItemSlot.ownerEntity.EquipSlot(targetItemSlot.inventorySlot, item)) {
                        SceneUIManager.PlaySound("place_in_slot");
                    } else {
                        if (isPartial) {
                            sourceInventorySlot.inventory.AddImmediately(item);
                        }
                        SceneUIManager.PlaySound("wrong_slot");
                        return;
                    }
                }
            } else if (sourceSlot.isInventoryItem) {

                // This cast is used both to clear the equipment slot and, on failure, to reach the
                // inventory behind it.
                UISlotItem sourceItemSlot = sourceSlot as UISlotItem;

                // Из надетого предмета в инвентарь.
                if (targetSlot.isInventory) {

                    // Inside one owner the item is only unequipped by passing null to EquipSlot.
                    // It is not added to the target inventory here.
                    if (!addToAnotherInventory) {
                        sourceSlot.ownerEntity.EquipSlot(sourceItemSlot.inventorySlot, null);
                    } else {

                        UISlotInventory targetInventorySlot = targetSlot as UISlotInventory;

                        // The single-item Add overload reports success with a non-null result. It
                        // is tried only after CanAdd passes.
                        bool added = false;
                        if (targetInventorySlot.inventory.CanAdd(item)) {
                            added = targetInventorySlot.inventory.Add(item) != null;
                        }
                        if (added) {
                            // After a partial move the rest of the stack stays equipped, so the
                            // slot is cleared only when the whole quantity left.
                            if (!isPartial) {
                                sourceSlot.ownerEntity.EquipSlot(sourceItemSlot.inventorySlot, null);
                            }
                        } else {
                            if(targetInventorySlot.ownerEntity == Player.instance) { SceneUIManager.ShowMessage(Tr.T("player.cant_take_more"), LogType.Error); }
                            if (isPartial) {
                                // On failure a split part goes back into the inventory behind the
                                // equipment slot it came from.
                                sourceItemSlot.inventorySlot.inventory.AddImmediately(item);
                            }
                            return;
                        }
                    }
                    
                } else if (targetSlot.isInventoryItem) {

                    // Из надетого предмета в надетый предмет.

                    UISlotItem targetItemSlot = targetSlot as UISlotItem;

                    // Only the target is equipped here; the source equipment slot is not cleared
                    // in this branch.
                    if (targetItemSlot.ownerEntity.EquipSlot(targetItemSlot.inventorySlot, item)) {
                        SceneUIManager.PlaySound("place_in_slot");
                    } else {
                        if (isPartial) {
                            sourceItemSlot.inventorySlot.inventory.AddImmediately(item);
                        }
                        SceneUIManager.PlaySound("wrong_slot");
                        return;
                    }
                }
            }

            // Every early return above skips this point, so the looting sound plays only for a
            // finished move between owners.
            if (addToAnotherInventory) { SceneUIManager.PlaySound("looting"); }

            // The source window is always refreshed. The target window is refreshed too only when
            // it differs, so one shared window isn't refreshed twice.
            sourceSlot.parentWindow.UpdateSlotsInfo();
            if (sourceSlot.parentWindow != targetSlot.parentWindow) {
                targetSlot.parentWindow.UpdateSlotsInfo();
            }
        }


        // Действия с сущностями.
        public bool ProcessUseEntity(BaseEntity baseEntity, bool isAlternativeUse) {

            // Runs use (isAlternativeUse false) or alternative use and returns whether the action
            // was handled. IEntry is checked before the Entity cast, so an entry goes to
            // AcquireEntry even if it is also an Entity.
            if (baseEntity == null) { return false; }

            // Entry.
            if (baseEntity is IEntry) {
                SceneManager.instance.AcquireEntry(baseEntity as IEntry);
                return true;
            }

            Entity entity = baseEntity as Entity;
            if (entity == null) { return false; }

            // Dispatch is by entity.type first and then, for props and base objects, by subType.
            switch (entity.type) {
                case Types.ENTITY_NPC:
                case Types.ENTITY_ANIMAL:
                case Types.ENTITY_ENEMY:
                    NPC npc = entity as NPC;
                    if (npc == null) { return false; }

                    // Death is checked before canTalk, so a dead NPC that could talk is looted
                    // instead. A live NPC that can't talk returns false.
                    if (npc.isDead) {
                        SceneUIManager.instance.OpenInteractionPanel("Loot");
                        return true;
                    }

                    if (npc.canTalk) {
                        // The result of StartDialog is passed on as the handled result.
                        return QuestManager.instance.StartDialog(npc);
                    }

                    return false;


                case Types.ENTITY_ITEM:
                    Item item = entity as Item;
                    // The item is picked up whole if it fits. If it doesn't, a stack larger than
                    // one offers a partial pickup through the selector; otherwise a message is
                    // shown. All three paths return true.
                    if (Player.instance.inventory.CanAdd(item.inventoryItem)) {
                        Player.instance.PickupEntity(entity);
                    } else if (!item.inventoryItem.storedSeparately && item.inventoryItem.quantity > 1) {
                        // Взять только часть предметов.
                        InventoryItem inventoryItem = item.inventoryItem;
                        // The confirm lambda splits off the chosen amount and gives it to the
                        // player. The check lambda tests that amount first; e.g. in a stack of 20,
                        // choosing 5 asks CanAdd(item, 5) before moving a 5-item part.
                        AmountSelector.instance.Open(inventoryItem, () => {
                            InventoryItem part = Inventory.Subtract(inventoryItem, AmountSelector.instance.selectedAmount);
                            Player.instance.inventory.Add(part);
                        }, () => {
                            return Player.instance.inventory.CanAdd(inventoryItem, AmountSelector.instance.selectedAmount);
                        }, null);
                    } else {
                        SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.cant_pick_up"), item.name), LogType.Error);
                    }

                    return true;

                case Types.ENTITY_PROPS:
                    switch (entity.subType) {
                        case Types.PROPS_RESOURCE_SOURCE:
                            ResourceSource source = entity as ResourceSource;
                            InventoryItem tool = null;
                            // Every inner case returns, so control never falls into the next props
                            // case.
                            switch (source.resourceSourceType) {
                                case Types.RESOURCE_SOURCE_FISH_PLACE:
                                    PopupFishing.instance.Open(entity as ResourceSource);
                                    return true;

                                case Types.RESOURCE_SOURCE_TREE:
                                    // Trees do nothing on use here. GetActionHint shows chopping
                                    // with the equipped weapon on the fire button instead.
                                    return true;

                                default:
                                    // Other resource sources are worked only on alternative use;
                                    // plain use returns true without doing anything.
                                    if (isAlternativeUse) {
                                        // A resource with Types.TOOL_CLASS_NONE is extracted with a null
                                        // tool.
                                        if (source.toolClass != Types.TOOL_CLASS_NONE) {
                                            // The tool is looked up in the player's inventory by
                                            // tool class. If it is missing, a message names the
                                            // tool class and the action counts as handled.
                                            tool = Player.instance.inventory.FindByToolClass(source.toolClass);
                                            if (tool == null) {
                                                SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.you_dont_have"), StringTools.ToolClassToString(source.toolClass)));
                                                return true;
                                            }
                                        }
                                        // The tool stays null for sources whose tool class is
                                        // TOOL_CLASS_NONE.
                                        ExtractResourceData data = new ExtractResourceData(Player.instance, source, tool, Player.instance.gatheringSkill, 0f);
                                        Player.instance.ExtractResource(data);
                                    }
                                    return true;
                            }

                        case Types.PROPS_PORTABLE_RESTING_PLACE:
                            // Alternative use picks up the portable place; plain use opens the
                            // rest popup.
                            if (isAlternativeUse) {
                                Player.instance.PickupEntity(entity);
                            } else {
                                PopupRest.instance.Open(entity as RestingPlace);
                            }
                            return true;

                        case Types.PROPS_RESTING_PLACE:
                            // With no rest popup in the scene, resting starts directly with
                            // RestingData(6f). With the popup, the player chooses.
                            if (PopupRest.instance == null) {
                                SceneManager.instance.StartResting(new RestingData(6f));
                            } else {
                                PopupRest.instance.Open(entity as RestingPlace);
                            }
                            return true;

                        case Types.PROPS_HIDDEN_PLACE:
                            // The player is moved to the hiding place via ToEntity.
                            Player.instance.ToEntity(entity);
                            return true;

                        case Types.PROPS_CONTAINER:
                            // The cast gives null for a non-Container, and TryOpenLock returns at
                            // once on null.
                            TryOpenLock(entity as Container);
                            return true;

                        case Types.PROPS_CAMPFIRE:
                            // Alternative use toggles the fire; plain use opens the Campfire
                            // panel.
                            if (isAlternativeUse) {
                                entity.Toggle(Player.instance);
                            } else {
                                SceneUIManager.instance.OpenInteractionPanel("Campfire");
                            }
                            return true;

                        case Types.PROPS_RADIO:
                            // Here alternative use picks the radio up, and plain use switches it.
                            if (isAlternativeUse) {
                                Player.instance.PickupEntity(entity);
                            } else {
                                entity.Toggle(Player.instance);
                            }
                            return true;

                        case Types.PROPS_WORKBENCH:
                            SceneUIManager.instance.OpenInteractionPanel("Workbench");
                            return true;

                        default:
                            // On props that can't be picked up, alternative use falls back to the
                            // same toggle and hint as plain use.
                            if (isAlternativeUse && entity.canPickup) {
                                Player.instance.PickupEntity(entity);
                                return true;
                            }
                            entity.Toggle(Player.instance);
                            if (SceneUIManager.instance != null) { SceneUIManager.instance.ShowHint(entity); }
                            return true;
                    }


                case Types.ENTITY_OBJECT:
                    // Plain objects count as handled with no action.
                    return true;


                case Types.ENTITY_BASE:
                    switch (entity.subType) {
                        case Types.BASE_MISC:
                            return true;

                        case Types.BASE_DOOR:
                            Door door = entity as Door;
                            // Alternative use goes through the lock logic. Plain use only toggles
                            // the door, and if that fails on a blocked door it tells the player to
                            // hold the action button, shown as LB on a joystick.
                            if (isAlternativeUse) {
                                TryOpenLock(door);
                            } else {
                                if (!door.Toggle(Player.instance) && door.isBlocked) {
                                    SceneUIManager.ShowMessage(string.Format(Tr.T("ui.action.hold_to_examine"), Control.isJoystick ? "(LB)" : Control.GetText("action")));
                                }

                                if (SceneUIManager.instance != null) { SceneUIManager.instance.ShowHint(entity); }
                            }
                            return true;

                        case Types.BASE_UNDER_CONSTRUCTION_OBJECT:
                            // Plain use does nothing but counts as handled. Alternative use runs
                            // one build step, and a failed step shows the hint.
                            if (isAlternativeUse) {
                                UnderConstructionObject obj = entity as UnderConstructionObject;
                                bool success = obj.BuildIteration(Player.instance, Player.instance.buildingSkill, Player.instance.inventory);
                                if (!success && SceneUIManager.instance != null) { SceneUIManager.instance.ShowHint(obj); }
                            }
                            return true;

                        default:
                            return false;
                    }


                case Types.ENTITY_VEHICLE:
                    // Alternative use opens the Vehicle panel; plain use moves the player into the
                    // vehicle via ToEntity.
                    if (isAlternativeUse) {
                        SceneUIManager.instance.OpenInteractionPanel("Vehicle");
                    } else {
                        Player.instance.ToEntity(entity);
                    }
                    return true;

                default:
                    // Unknown types are toggled and then hinted, the same as the props fallback.
                    entity.Toggle(Player.instance);
                    if (SceneUIManager.instance != null) { SceneUIManager.instance.ShowHint(entity); }
                    return true;
            }
        }

        /// <summary>
        /// Checks run in order: broken, unlocked or no lock, key or simple lock, trigger lock. A
        /// broken lock shows its message and does not return, so a door is still toggled by the
        /// final step.
        /// </summary>
        private void TryOpenLock(ILockable l) {
            if (l == null) { return; }

            if (l.lockType == LockType.Broken) {
                SceneUIManager.ShowMessage(Tr.T("ui.hint.lock_broken"));
            } else if (l.lockedType == LockedType.Unlocked || l.lockType == LockType.NoLock) {
                if (l is Door) {
                    (l as Door).Toggle(Player.instance);
                } else if (l is Container) {
                    SceneUIManager.instance.OpenInteractionPanel("Loot");
                }
                return;
            }

            if (l.lockType == LockType.Key || l.lockType == LockType.Simple) {
                // Key and simple locks open the Lock panel and never reach the final door toggle.
                SceneUIManager.instance.OpenInteractionPanel("Lock");
                return;
            }

            // A trigger lock shows its message first, and the door toggle below still runs.
            if (l.lockType == LockType.Trigger) {
                SceneUIManager.ShowMessage(Tr.T("ui.message.locked_remotely"));
            }
            // Any case that reaches this point toggles a door; for a container nothing more
            // happens.
            if (l is Door) {
                (l as Door).Toggle(Player.instance);
            }
        }

        public bool LeaveGame() {
            // Passes on the result of StartLoadMainScene.
            return LoadManager.instance.StartLoadMainScene();
        }

        /// <summary>
        /// Builds the hint lines for an entity, following the same type and subtype branches as
        /// ProcessUseEntity. A null entity or an unhandled case gets an empty list.
        /// </summary>
        public List<string> GetActionHint(Entity entity) {

            List<string> res = new List<string> { };
            if (entity == null) { return res; }

            // btn1 is the use button (LB on a joystick) and btn2 the fire button (RT). On a
            // keyboard the bound key text is shown in quotes.
            string btn1 = Control.isJoystick ? "(LB)" : string.Format("\"{0}\"", Control.GetText("action"));
            string btn2 = Control.isJoystick ? "(RT)" : string.Format("\"{0}\"", Control.GetText("fire1"));
            switch (entity.type) {
                case Types.ENTITY_VEHICLE:
                    // In a vehicle only exit is offered. Outside, drive is shown as a press and
                    // search as a hold, matching plain and alternative use.
                    return Player.instance.isInVehicle ? FormatActionHint(btn1, btn1, Tr.T("ui.action.exit"), null) : FormatActionHint(btn1, btn1, Tr.T("ui.action.drive"), Tr.T("ui.action.search"));

                case Types.ENTITY_ITEM:
                    return FormatActionHint(btn1, btn1, Tr.T("ui.action.pick_up"), null);

                case Types.ENTITY_NPC:
                case Types.ENTITY_ANIMAL:
                case Types.ENTITY_ENEMY:
                    NPC npc = entity as NPC;
                    // Dead is checked before canTalk, as in ProcessUseEntity. A live NPC that
                    // can't talk breaks out to the empty list.
                    if (npc.isDead) { return FormatActionHint(btn1, btn1, Tr.T("ui.action.search"), null); }
                    if (npc.canTalk) { return FormatActionHint(btn1, btn1, Tr.T("ui.action.talk"), null); }
                    break;

                case Types.ENTITY_PROPS:
                    switch (entity.subType) {
                        case Types.PROPS_RESOURCE_SOURCE:
                            ResourceSource s = entity as ResourceSource;
                            ItemInfo resource = s.resource;
                            switch (s.resourceSourceType) {
                                case Types.RESOURCE_SOURCE_FISH_PLACE:
                                    // Fishing has no hold action, so only the press line is
                                    // produced.
                                    return FormatActionHint(btn1, string.Empty, Tr.T("ui.action.fishing"), null);

                                case Types.RESOURCE_SOURCE_TREE:
                                    InventorySlot weapon = Player.instance.activeWeapon;
                                    // Chopping needs an equipped active weapon whose tool class
                                    // matches the tree. A tree with TOOL_CLASS_NONE always gets
                                    // the "need axe" line instead.
                                    if (weapon == null || !weapon.isEquiped || s.toolClass == Types.TOOL_CLASS_NONE || weapon.toolClass != s.toolClass) {
                                        res.Add(string.Format(Tr.T("ui.message.you_need_axe"), resource.name));
                                        return res;
                                    }
                                    // Chopping is shown on btn2, the fire button, not on the use
                                    // button.
                                    return FormatActionHint(btn2, string.Empty, Tr.T("ui.action.chop_tree"), null);

                                default:
                                    // The same inventory tool search as ProcessUseEntity. A
                                    // missing tool turns the hint into a line naming the tool
                                    // class and the resource.
                                    if (s.toolClass != Types.TOOL_CLASS_NONE) {
                                        InventoryItem tool = Player.instance.inventory.FindByToolClass(s.toolClass);
                                        if (tool == null) {
                                            res.Add(string.Format(Tr.T("ui.hint.you_need_to_gather"), StringTools.ToolClassToString(s.toolClass), resource.name));
                                            return res;
                                        }
                                    }
                                    // Only a hold line is produced, because extraction runs only
                                    // on alternative use.
                                    return FormatActionHint(string.Empty, btn1, null, string.Format(Tr.T("ui.hint.extract"), resource.name));
                            }

                        case Types.PROPS_RESTING_PLACE:
                            return FormatActionHint(btn1, btn1, Tr.T("ui.action.rest"), null);

                        case Types.PROPS_PORTABLE_RESTING_PLACE:
                            return FormatActionHint(btn1, btn1, Tr.T("ui.action.rest"), Tr.T("ui.action.pick_up"));

                        case Types.PROPS_HIDDEN_PLACE:
                            return FormatActionHint(btn1, btn1, Player.instance.isHidden ? Tr.T("ui.action.unhide") : Tr.T("ui.action.hide"), null);

                        case Types.PROPS_LIGHT_SOURCE:
                            return FormatActionHint(btn1, btn1, entity.isActivated ? Tr.T("ui.action.choke_fire") : Tr.T("ui.action.kindle_fire"), null);

                        case Types.PROPS_CONTAINER:
                            Container cont = entity as Container;
                            // Examine is offered as a hold only when the container is blocked.
                            bool blocked = cont != null && cont.isBlocked;
                            return FormatActionHint(btn1, btn1, Tr.T("ui.action.search"), blocked ? Tr.T("ui.action.examine") : null);

                        case Types.PROPS_CAMPFIRE:
                            // Examine is the press action. The hold label depends on whether the
                            // fire is burning.
                            return FormatActionHint(btn1, btn1, Tr.T("ui.action.examine"), entity.isActivated ? Tr.T("ui.action.choke_fire") : Tr.T("ui.action.kindle_fire"));

                        case Types.PROPS_RADIO:
                            Radio radio = entity as Radio;
                            // The battery line comes first. On/off is shown only when the radio is
                            // charged, and pick up is always the hold action.
                            if (radio != null && !radio.isCharged) {
                                res.Add(Tr.T("ui.hint.replace_battery"));
                            }
                            res.AddRange(FormatActionHint(btn1, btn1, radio.isCharged ? (radio.isActivated ? Tr.T("ui.action.off") : Tr.T("ui.action.on")) : null, Tr.T("ui.action.pick_up")));
                            return res;

                        case Types.PROPS_WORKBENCH:
                            return FormatActionHint(btn1, btn1, Tr.T("ui.action.use"), null);

                        default:
                            return res;
                    }

                case Types.ENTITY_BASE:
                    switch (entity.subType) {
                        case Types.BASE_MISC:
                            return res;

                        case Types.BASE_DOOR:
                            Door d = entity as Door;
                            if (d != null) {
                                // Closing and opening states are grouped with closed and opened.
                                // Any other status leaves the list empty.
                                if (d.status == DoorStatus.Closed || d.status == DoorStatus.Closing) {
                                    return FormatActionHint(btn1, btn1, Tr.T("ui.hint.open"), Tr.T("ui.action.examine"));
                                } else if (d.status == DoorStatus.Opened || d.status == DoorStatus.Opening) {
                                    return FormatActionHint(btn1, btn1, Tr.T("ui.hint.close"), Tr.T("ui.action.examine"));
                                }
                            }
                            return res;

                        case Types.BASE_UNDER_CONSTRUCTION_OBJECT:
                            UnderConstructionObject c = entity as UnderConstructionObject;
                            // Build is shown as a hold only, then a cancel line using B or the
                            // bound key.
                            res.AddRange(FormatActionHint(string.Empty, btn1, null, Tr.T("ui.action.build")));
                            string cancelBtn = Control.isJoystick ? "(B)" : string.Format("\"{0}\"", Control.GetText("cancel_under_construction"));
                            res.Add(string.Format(Tr.T("ui.hint.press_btn_action"), cancelBtn, Tr.T("ui.action.cancel")));
                            // Progress is truncated to a whole percent, e.g. 0.456 gives (int)45.6
                            // = 45, followed by the text of the required materials from the
                            // player's inventory.
                            res.Add(string.Format(Tr.T("ui.hint.percent_required_material"), (int)(c.progress * 100), Player.instance.inventory.GetRequaredResourcesText(c.requiredConstructionResources, RottenType.Both)));
                            return res;

                        default:
                            return res;
                    }
            }

            return res;
        }

        /// <summary>
        /// Produces at most two lines: first becomes a press line with btn1 and second a hold line
        /// with btn2. A label that IsEmpty reports as empty is skipped, so FormatActionHint(btn1,
        /// btn1, rest, null) gives just one press line.
        /// </summary>
        public List<string> FormatActionHint(string btn1, string btn2, string first, string second) {

            List<string> res = new List<string>(2);
            if (!first.IsEmpty()) {
                res.Add(string.Format(Tr.T("ui.hint.press_btn_action"), btn1, first));
            }

            if (!second.IsEmpty()) {
                res.Add(string.Format(Tr.T("ui.hint.hold_btn_action"), btn2, second));
            }

            return res;
        }
    }

}
