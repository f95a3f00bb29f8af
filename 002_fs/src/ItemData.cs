/*
 * Abstract base for the per-instance state of an item on top of its ItemInfo definition: current
 * and maximum resource, stack quantity, energy charge, rot timer and applied upgrade levels.
 * Stackable items share one resource counter for the top unit of the stack, while items stored
 * separately keep one entry each. Serialize nests this state under an "item" key after the base
 * entity data, and Deserialize reads it back. Subclasses then rebuild their upgraded stats from
 * the restored levels. The upgrade helpers here report availability and next levels, and
 * subclasses override Upgrade to apply them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    public abstract class ItemData : EntityData
    {
        protected int m_pResource;
        protected int m_pMaxResource;
        protected int m_pQuantity;
        protected float m_pEnergyResource;
        protected float m_pMaxEnergyResource;
        protected bool m_pIsRotten;
        /// <summary>
        /// A value of -1 means the rot countdown has not started. A positive value is the game time
        /// at which the item turns rotten; it is set by the inventory setter or restored by
        /// Deserialize.
        /// </summary>
        protected float m_pTimeTillGetRotten = -1;
        /// <summary>
        /// Maps each upgrade type to its applied level; a missing key means level 0.
        /// </summary>
        protected Dictionary<string, int> m_pAppliedUpgrades = new Dictionary<string, int>();

        public ItemData(ItemInfo info) : base(info)
        {
            // Both current and maximum values start at the definition's values, so a new item is
            // full.
            m_pEnergyResource = m_pMaxEnergyResource = baseEnergyResource;
            m_pResource = m_pMaxResource = baseResource;
            m_pQuantity = 1;
        }

        public ItemData Clone()
        {
            // This is a shallow copy: the clone shares the same m_pAppliedUpgrades dictionary
            // instance, so an upgrade applied to one also shows on the other.
            return MemberwiseClone() as ItemData;
        }

        /// <summary>
        /// Spends v resource units, and returns false without changes when fewer remain. For
        /// stacked items the resource belongs to the top unit: with resource 3 of 10 and quantity
        /// 5, spending 3 refills the resource to 10 and drops the quantity to 4.
        /// </summary>
        public bool DecreaseResource(int v)
        {
            if (m_pResource >= v)
            {
                m_pResource -= v;
                if (!storedSeparately && m_pResource == 0)
                {
                    m_pResource = m_pMaxResource;
                    m_pQuantity--;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires v to be positive and no more than the stack; the quantity may reach 0 here.
        /// </summary>
        public bool DecreaseQuantity(int v)
        {
            if (v > 0 && m_pQuantity >= v)
            {
                m_pQuantity -= v;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes up to v units and returns how many were really taken: with quantity 3 and v 5 it
        /// returns 3 and leaves 0.
        /// </summary>
        public int DecreaseMaxQuantity(int v)
        {
            if (m_pQuantity >= v)
                m_pQuantity -= v;
            else
            {
                v = m_pQuantity;
                m_pQuantity = 0;
            }
            return v;
        }

        /// <summary>
        /// Does nothing for items stored separately, since each of those is its own entry.
        /// </summary>
        public void AddQuantity(int v)
        {
            if (itemInfo.storedSeparately)
                return;
            m_pQuantity += v;
        }

        public override Value Serialize()
        {
            ValueDictionary data = base.Serialize().ToDictionary();

            ValueDictionary subData = new ValueDictionary();
            subData["resource"] = m_pResource;
            subData["max_resource"] = m_pMaxResource;
            subData["energy_resource"] = m_pEnergyResource;
            subData["quantity"] = m_pQuantity;

            ValueDictionary upgrades = new ValueDictionary();
            foreach (KeyValuePair<string, int> kvpair in m_pAppliedUpgrades)
                upgrades[kvpair.Key] = new Value(kvpair.Value);
            subData["applied_upgrades"] = upgrades.ToValue();

            // Rot fields are written only for usable items with a positive best-before time, and
            // the deadline only while the item is still fresh.
            if (subType == Types.ITEM_USABLE && canGetRotten)
            {
                subData["is_rotten"] = m_pIsRotten;
                if (!m_pIsRotten)
                    subData["time_till_rot"] = m_pTimeTillGetRotten;
            }

            data["item"] = (Value)subData;

            return (Value)data;
        }

        public override bool Deserialize(Value value)
        {
            base.Deserialize(value);

            // Resource, max_resource, energy_resource and quantity are read without defaults,
            // while the upgrades and rot fields fall back to defaults when absent.
            ValueDictionary data = value["item"].ToDictionary();

            m_pResource = (int)data["resource"];
            m_pMaxResource = (int)data["max_resource"];
            m_pEnergyResource = (float)data["energy_resource"];
            m_pQuantity = (int)data["quantity"];

            ValueDictionary upgrades = data.GetValue("applied_upgrades", new ValueDictionary());
            // Entries are merged into the existing map, so levels already present but absent from
            // the data are kept.
            foreach (KeyValuePair<string, Value> kvpair in upgrades)
                m_pAppliedUpgrades[kvpair.Key] = kvpair.Value.ToInt();

            if (subType == Types.ITEM_USABLE && canGetRotten)
            {
                m_pIsRotten = data.GetValue("is_rotten", false);
                if (!m_pIsRotten)
                {
                    m_pTimeTillGetRotten = data.GetValue("time_till_rot", -1.0f);
					if (id == 603224)
						Debug.Log ("time_till_rot is " + data.ContainsKey ("time_till_rot"));
				}
            }

            return true;
        }

        public virtual void Recharge(float energy)
        {
            // The result is clamped into 0..maxEnergyResource, so a negative amount drains the
            // charge but never below empty.
            m_pEnergyResource = Mathf.Clamp(m_pEnergyResource + energy, 0, maxEnergyResource);
        }

        public virtual List<ItemResource> GetBreakResources(int quantity)
        {
            // The list is copied so the scaling below leaves the definition's list untouched. For
            // quantity 3, a stackable resource with quantity 2 becomes 6, while a separately
            // stored resource gets two extra copies appended, giving three entries.
            List<ItemResource> items = new List<ItemResource>(itemInfo.GetBreakResources());

            if (quantity > 1)
            {
                // The count is taken before the loop so the copies appended inside it are not
                // scaled again.
                int count = items.Count;
                ItemResource res;
                for (int i = 0; i < count; ++i)
                {
                    res = items[i];
                    if (res.item.storedSeparately)
                    {
                        for (int j = 1; j < quantity; ++j)
                            items.Add(res);
                    }
                    else
                    {
                        res.quantity *= quantity;
                        // The changed copy is written back into the list slot.
                        items[i] = res;
                    }
                }
            }

            return items;
        }

        public virtual ItemData CreateCookedItem()
        {
            return ObjectTools.CreateBaseEntityData(coockedItem) as ItemData;
        }

        /// <summary>
        /// Returns the 1-based level the next upgrade would reach, or 0 with a warning message when
        /// the type cannot be upgraded or is already at its maximum. With level 2 applied and
        /// maxLevel 3 it returns 3; with level 3 applied it returns 0.
        /// </summary>
        public virtual byte HasNextLevel(string upgradeType)
        {
            if (itemInfo.CanUpgrade(upgradeType))
            {
                int level = 0;
                // An absent key leaves the level at 0, so the first upgrade is level 1.
                m_pAppliedUpgrades.TryGetValue(upgradeType, out level);

                int maxLevel = itemInfo.availableUpgrades[upgradeType].maxLevel;
                if (level == maxLevel)
                {
                    SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.upgraded_to_max"), Tr.T(Consts.D_UPGRADE_TYPES[upgradeType]), itemInfo.name), 
                        LogType.Warning);
                    return 0;
                }

                return (byte)(level + 1);
            }
            SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.cant_upgrade"), itemInfo.name, Tr.T(Consts.D_UPGRADE_TYPES[upgradeType])), 
                LogType.Warning);
            return 0;
        }

        /// <summary>
        /// Base items have no upgradable stats; subclasses override this.
        /// </summary>
        public virtual bool Upgrade(string upgradeType, Inventory resourceInventory, byte craftingLvl)
        {
            return false;
        }

        public int baseWeight { get { return itemInfo.weight; } }
        public int baseResource { get { return itemInfo.resource; } }
        public bool storedSeparately { get { return itemInfo.storedSeparately; } }

        /// <summary>
        /// Total weight of the stack: a unit weight of 2 with quantity 5 gives 10.
        /// </summary>
        public override int weight { get { return baseWeight * m_pQuantity; } }
        public int resource 
        { 
            get { return m_pResource; } 
            set { m_pResource = Mathf.Clamp(value, 0, m_pMaxResource); } 
        }
        public int quantity 
        { 
            get { return m_pQuantity; }
            // The value is not clamped; a value of 0 only logs a debug message.
            set 
            { 
                m_pQuantity = value; 
                if (value == 0)
                    Debug.Log("Quantity set to 0");
            } 
        }

        public Inventory inventory
        {
            get { return m_pInventory; }
            // The rot countdown starts only once, when a fresh item that can rot first lands in
            // the player's own inventory. Moving it elsewhere afterwards does not reset the
            // deadline.
            set 
            {
				if (m_pInventory == value)
					return;

				m_pInventory = value; 
				if (m_pInventory != null && canGetRotten && !m_pIsRotten && !rotStarted && Player.instance != null
				    && Player.instance.inventory == m_pInventory)
					m_pTimeTillGetRotten = WeatherManager.gameTime + this.bestBefore;
            }
        }

        public int maxResource 
        { 
            get { return m_pMaxResource; }
            // Negative maxima become 0, and the current resource is trimmed so it never exceeds
            // the new maximum.
            set
            {
                m_pMaxResource = value;
                if (m_pMaxResource < 0)
                    m_pMaxResource = 0;

                if (m_pResource > m_pMaxResource)
                    m_pResource = m_pMaxResource;
            }
        }
        /// <summary>
        /// Returns 0 when the maximum is 0 or less, which avoids a division by zero.
        /// </summary>
        public float resourceNormalized { get { return m_pMaxResource <= 0 ? 0.0f : Mathf.Clamp01(m_pResource / (float)m_pMaxResource); } }

        /// <summary>
        /// Gives the fraction of resource left for separately stored items; stacked items always
        /// report 1.
        /// </summary>
        public float resourceFactor 
        { 
            get 
            {
                if (this.storedSeparately)
                    return this.resource / (float)this.maxResource; 
                return 1.0f;
            } 
        }

        public ItemInfo itemInfo { get { return entityInfo as ItemInfo; } }
        public Item item { get { return entity as Item; } }
        public bool isEmpty { get { return m_pQuantity < 1; } }
        public bool isDepleted { get { return m_pResource < 1; } }
        public override bool canPickup { get { return true; } }

        public virtual bool isTool { get { return itemInfo.isTool; } }
        public virtual int toolClass { get { return itemInfo.toolClass; } }
        public virtual bool isThrowable { get { return itemInfo.isThrowable; } }
        public virtual float throwMass { get { return itemInfo.throwMass; } }
        public virtual bool throwableIsBreakable { get { return itemInfo.throwableIsBreakable; } }
        public virtual float throwableBreakForce { get { return itemInfo.throwableBreakForce; } }
        public virtual float throwableBreakNoise { get { return itemInfo.throwableBreakNoise; } }
        public virtual EffectInfo throwableBreakImpact { get { return itemInfo.throwableBreakImpact; } }
        public virtual AudioItemInfo throwableBreakSound { get { return itemInfo.throwableBreakSound; } }
        public virtual bool isUsable { get { return itemInfo.isUsable; } }
        public virtual bool isBreakable { get { return itemInfo.isBreakable; } }
        public virtual bool isCookable { get { return itemInfo.isCookable; } }
        public bool requirePot { get { return itemInfo.requirePot; } }
        public ItemInfo[] requiredContainers { get { return itemInfo.requiredContainers; } }
        public virtual bool isRechargeable { get { return itemInfo.isRechargeable; } }
        public virtual bool isPlaceable { get { return itemInfo.isPlaceable; } }
        public virtual bool isActivated { get { return false; } }
        public virtual float cookingTime { get { return itemInfo.cookingTime; } }
        public virtual ItemInfo coockedItem { get { return itemInfo.coockedItem; } }
        public virtual float energyResource 
        {
            get { return m_pEnergyResource; }
            set { m_pEnergyResource = Mathf.Clamp(value, 0, maxEnergyResource); }
        }
        public virtual float maxEnergyResource { get { return m_pMaxEnergyResource; } }
        public virtual bool isCharged { get { return m_pEnergyResource > 0; } }
        public virtual float baseEnergyResource { get { return itemInfo.energyResource; } }
        public virtual float energyResourceNormalized { get { return maxEnergyResource <= 0 ? 0.0f : energyResource / maxEnergyResource; } }
        public virtual List<ItemInfo> energyItems { get { return itemInfo.energyItems; } }
        public virtual bool isRepairable { get { return itemInfo.isRepairable; } }
        public virtual bool canBeRapaired { get { return itemInfo.isRepairable && resource != maxResource && resource > 0; } }
        public virtual Vector2 repairResourceLoses { get { return itemInfo.repairResourceLoses; } }
        public virtual Vector2 repairBreakChance { get { return itemInfo.repairBreakChance; } }
        public virtual List<ItemResource> repairResources { get { return itemInfo.repairResources; } }
        public float bestBefore { get { return itemInfo.bestBefore; } }
        public bool canGetRotten { get { return bestBefore > 0; } }
        public bool isRotten { get { return m_pIsRotten; } set { m_pIsRotten = value; } }
        public float timeTillGetRotten { get { return m_pTimeTillGetRotten; } set { m_pTimeTillGetRotten = value; } }
        /// <summary>
        /// True once a positive deadline has been stored in m_pTimeTillGetRotten.
        /// </summary>
        public bool rotStarted { get { return m_pTimeTillGetRotten > 0; } }

        /// <summary>
        /// Fast path: more defined upgrade types than applied entries means at least one type is
        /// still at level 0 and can be raised. Otherwise each type's level is compared with its
        /// maximum.
        /// </summary>
        public virtual bool isUpgradable
        {
            get 
            {
                if (!itemInfo.isUpgradable)
                    return false;

                if (itemInfo.availableUpgrades.Count > m_pAppliedUpgrades.Count)
                    return true;

                int level;
                foreach (KeyValuePair<string, ItemUpgradeInfo> kvpair in itemInfo.availableUpgrades)
                {
                    if (!m_pAppliedUpgrades.TryGetValue(kvpair.Key, out level))
                        level = 0;

                    if (kvpair.Value.maxLevel > level)
                        return true;
                }

                return false; 
            }
        }

        /// <summary>
        /// Built anew on each call, holding only the types below their maximum, each with its next
        /// level: a type at level 1 of 3 yields an entry with next level 2.
        /// </summary>
        public virtual Dictionary<string, ItemUpgradeData> availableUpgrades
        {
            get 
            { 
                Dictionary<string, ItemUpgradeData> dict = new Dictionary<string, ItemUpgradeData>();
                int level;
                foreach (KeyValuePair<string, ItemUpgradeInfo> kvpair in itemInfo.availableUpgrades)
                {
                    if (!m_pAppliedUpgrades.TryGetValue(kvpair.Key, out level))
                        level = 0;

                    if (kvpair.Value.maxLevel > level)
                        dict.Add(kvpair.Key, new ItemUpgradeData(kvpair.Value, (byte)(level + 1)));
                }
                return dict;
            }
        }

        /// <summary>
        /// Subclasses replace this with their own category, such as a weapon or armor type.
        /// </summary>
        public virtual int itemType { get { return itemInfo.subType; } }
        public virtual int usableType { get { return itemInfo.usableType; } }

        public virtual UsageType usageType { get { return itemInfo.usageType; } }
    }
}
