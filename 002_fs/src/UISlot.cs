/*
 * Abstract base for inventory slots, which need a collider and belong to a UIEntityWindow whose
 * slotsEntity is the slot's owner. Subclasses choose the slot kind by overriding slotType, and
 * they provide refreshing and item acceptance through the abstract methods.
 */
using UnityEngine;

namespace fs
{
    [RequireComponent(typeof(Collider))]
    public abstract class UISlot : Translatable
    {
        public override int objectType { get { return Types.UI_SLOT; } }
        public virtual SlotType slotType { get { return SlotType.Default; } }
        public bool isInventory { get { return slotType == SlotType.Inventory; } }
        public bool isInventoryItem { get { return slotType == SlotType.Item; } }
        public UIEntityWindow parentWindow 
        { 
            get { return m_pParentWindow; }
            set { m_pParentWindow = value; }
        }
        /// <summary>
        /// Logs an error and returns null when no parent window is set.
        /// </summary>
        public Entity ownerEntity
        {
            get 
            {
                if (m_pParentWindow == null)
                {
                    Log.Error("Parent window must be not null!\n" + Tools.GetFullName(transform));
                    return null;
                }

                return m_pParentWindow.slotsEntity;
            }
        }

        [SerializeField] protected bool m_pCanReceiveItems = true;
        [SerializeField] protected UIEntityWindow m_pParentWindow;

        protected override void Awake()
        {
            base.Awake();

            // A missing collider or parent window is only logged; the component stays in place and
            // keeps running.
            if (!GetComponent<Collider>())
            {
                Log.Error("UISlot must have Collider attached!\n" + Tools.GetFullName(transform));
            }

            if (!m_pParentWindow)
            {
                Log.Error("Parent window must be not null!\n" + Tools.GetFullName(transform));
            }
        }

        public abstract void UpdateSlot();
        public abstract bool CanRecieveItem(InventoryItem item);
    }
}
