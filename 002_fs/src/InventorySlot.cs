/*
 * Holds at most one inventory item, together with an optional spawned Item, and decides which
 * items may go in from allowed ids, types, sub types and flags. Equip checks CanEquip and then
 * links the item and this slot both ways. Unequip clears that link and despawns the spawned Item.
 * Most item-backed properties read straight through the held item and need the slot to be
 * equipped; only isActivated and uid check this themselves.
 */
using UnityEngine;

namespace fs
{
    public class InventorySlot
    {
        private InventoryItem m_pInventoryItem;
        private Item m_pItem;
        /// <summary>
        /// An empty list places no restriction; the same holds for the type and id lists below.
        /// </summary>
        private System.Collections.Generic.List<int> m_pAllowedSubTypes = new System.Collections.Generic.List<int>();
        private System.Collections.Generic.List<int> m_pAllowedTypes = new System.Collections.Generic.List<int>();
        private System.Collections.Generic.List<int> m_pAllowedIds = new System.Collections.Generic.List<int>();
        /// <summary>
        /// Maps each flag name to the value the item's matching property must equal.
        /// </summary>
        private ValueDictionary m_pAllowedFlags = new ValueDictionary();

        public InventorySlot() { }

        public InventorySlot(ValueDictionary flags)
        {
            SetFlags(flags);
        }

        public InventorySlot(int type)
        {
            SetType(type);
        }

        public InventorySlot(int type, int subType)
        {
            SetType(type);
            SetSubType(subType);
        }

        public InventorySlot(int[] types)
        {
            SetTypes(types);
        }

        public void SetType(int type)
        {
            m_pAllowedTypes.Clear();
            m_pAllowedTypes.Add(type);
        }

        public void SetTypes(int[] types)
        {
            m_pAllowedTypes.Clear();
            m_pAllowedTypes.AddRange(types);
        }

        public void SetSubType(int subType)
        {
            m_pAllowedSubTypes.Clear();
            m_pAllowedSubTypes.Add(subType);
        }

        public void SetSubTypes(int[] subTypes)
        {
            m_pAllowedSubTypes.Clear();
            m_pAllowedSubTypes.AddRange(subTypes);
        }

        public void SetId(int id)
        {
            m_pAllowedIds.Clear();
            m_pAllowedIds.Add(id);
        }

        public void SetIds(int[] ids)
        {
            m_pAllowedIds.Clear();
            m_pAllowedIds.AddRange(ids);
        }

        public void SetFlags(ValueDictionary flags)
        {
            m_pAllowedFlags = flags;
        }

        /// <summary>
        /// Returns false and changes nothing when CanEquip refuses. On success the slot and the
        /// item point at each other, and item, which may be null, replaces any spawned Item held.
        /// </summary>
        public bool Equip(InventoryItem inventoryItem, Item item = null)
        {
            if (CanEquip(inventoryItem) == false)
                return false;

            m_pInventoryItem = inventoryItem;
            m_pInventoryItem.slot = this;

            m_pItem = item;

            return true;
        }

        /// <summary>
        /// Each part is cleared only if set. The spawned Item goes back through Item.Despawn before
        /// the reference is dropped.
        /// </summary>
        public void Unequip()
        {
            if (m_pInventoryItem != null)
            {
                m_pInventoryItem.slot = null;
                m_pInventoryItem = null;
            }

            if (m_pItem != null)
            {
                Item.Despawn(m_pItem);
                m_pItem = null;
            }
        }

        /// <summary>
        /// Null always passes. If any of the id, type or sub type lists is set, an item matching
        /// every set list is accepted at once. Otherwise each flag present is tried in turn, and
        /// the first whose value equals the item's property accepts it. Returns true only when no
        /// list and no flag is set. For example, types {3} with usable set to true accepts a usable
        /// item of type 5 through the flag but refuses a non-usable one.
        /// </summary>
        public bool CanEquip(InventoryItem inventoryItem)
        {
            if (inventoryItem == null)
                return true;

            bool ok = true;
            bool ok2 = true;

            if (m_pAllowedIds.Count > 0)
            {
                ok = false;
                ok2 &= m_pAllowedIds.Contains(inventoryItem.id);
            }

            if (m_pAllowedTypes.Count > 0)
            {
                ok = false;
                ok2 &= m_pAllowedTypes.Contains(inventoryItem.type);
            }

            if (m_pAllowedSubTypes.Count > 0)
            {
                ok = false;
                ok2 &= m_pAllowedSubTypes.Contains(inventoryItem.subType);
            }

            // ok is false once any list was set, and ok2 stays true only if the item matched all
            // the set lists.
            if (ok == false && ok2 == true)
                return true;

            Value flagValue;

            if (m_pAllowedFlags.TryGetValue("breakable", out flagValue))
            {
                ok = false;

                if (flagValue.ToBool() == inventoryItem.isBreakable)
                    return true;
            }

            if (m_pAllowedFlags.TryGetValue("throwable", out flagValue))
            {
                ok = false;

                if (flagValue.ToBool() == inventoryItem.isThrowable)
                    return true;
            }

            if (m_pAllowedFlags.TryGetValue("usable", out flagValue))
            {
                ok = false;

                if (flagValue.ToBool() == inventoryItem.isUsable)
                    return true;
            }

            if (m_pAllowedFlags.TryGetValue("cookable", out flagValue))
            {
                ok = false;

                if (flagValue.ToBool() == inventoryItem.isCookable)
                    return true;
            }

            return ok;
        }

        /// <summary>
        /// True only for two different equipped slots holding the same item object.
        /// </summary>
        public static bool IsEquals(InventorySlot slot1, InventorySlot slot2)
        {
            return slot1.isEquiped && slot2.isEquiped && slot1 != slot2 && slot1.inventoryItem == slot2.inventoryItem;
        }


        /// <summary>
        /// Spawned-object views use as, so they return null for an empty slot or a different item
        /// kind.
        /// </summary>
        public WeaponItem weapon { get { return m_pItem as WeaponItem; } }
        /// <summary>
        /// Data views use as on the held item's data, returning null for other data types, but they
        /// need an equipped slot.
        /// </summary>
        public WeaponItemData weaponData { get { return m_pInventoryItem.data as WeaponItemData; } }
        public GadgetItem gadget { get { return m_pItem as GadgetItem; } }
        public GadgetItemData gadgetData { get { return m_pInventoryItem.data as GadgetItemData; } }
        public FlashlightItem flashlight { get { return m_pItem as FlashlightItem; } }
        public FlashlightItemData flashlightData { get { return m_pInventoryItem.data as FlashlightItemData; } }
        public ArmorItem armor { get { return m_pItem as ArmorItem; } }
        public ArmorItemData armorData { get { return m_pInventoryItem.data as ArmorItemData; } }

        public Inventory inventory { get { return m_pInventoryItem.inventory; } }
        public InventoryItem inventoryItem { get { return m_pInventoryItem; } }
        public Item item { get { return m_pItem; } }
        public ItemData itemData { get { return m_pInventoryItem.data; } }
        /// <summary>
        /// isActivated and uid check isEquiped first; the other item-backed properties here do not.
        /// </summary>
        public bool isActivated { get { return isEquiped == false ? false : m_pInventoryItem.isActivated; } }
        public string uid { get { return isEquiped == false ? string.Empty : inventoryItem.uid; } }
        public bool isEquiped { get { return m_pInventoryItem != null; } }
        public bool isThrowable { get { return m_pInventoryItem.isThrowable; } }
        public bool isBreakable { get { return m_pInventoryItem.isBreakable; } }
        public bool isUsable { get { return m_pInventoryItem.isUsable; } }
        public bool isCookable { get { return m_pInventoryItem.isCookable; } }
        public bool isCharged { get { return m_pInventoryItem.isCharged; } }
        public int toolClass { get { return m_pInventoryItem.toolClass; } }

        /// <summary>
        /// Lets a slot be used wherever an InventoryItem is expected, giving the held item, or null
        /// for an empty slot.
        /// </summary>
        public static implicit operator InventoryItem(InventorySlot slot)
        {
            return slot.inventoryItem;
        }
    }
}
