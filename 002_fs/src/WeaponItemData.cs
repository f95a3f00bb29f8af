/*
 * Weapon item data that keeps its combat stats per instance, starting from the WeaponItemInfo and
 * replaced by upgrades. It tracks a loaded-ammo counter against the matching ammo stack in the
 * weapon's own inventory. The counter is not a separate pool: Reload sets it to what the stack can
 * cover, Shot removes rounds from the stack and the counter together, and UpdateCounter trims the
 * counter when the stack shrinks. Every ammo method calls Find on m_pInventory, so the weapon must
 * be in an inventory first. Serialize adds only the counter, and upgraded stats are recomputed
 * from the restored levels.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    public class WeaponItemData : ItemData
    {
        protected float m_pDamage;
        protected float m_pRange;
        protected float m_pAccuracy;
        protected float m_pAccuracyMax;
        protected float m_pAttackRate;
        protected float m_pReloadTime;
        protected int m_pAmmoCapacity;
        protected float m_pPushBodyForce;
        /// <summary>
        /// Rounds currently loaded, kept no higher than the ammo found in the inventory.
        /// </summary>
        protected int m_pAmmoCounter;

        public WeaponItemData(WeaponItemInfo info) : base(info)
        {
            m_pDamage = info.damage;
            m_pRange = info.range;
            m_pAccuracy = info.accuracy;
            m_pAccuracyMax = info.accuracyMax;
            m_pAttackRate = info.attackRate;
            m_pReloadTime = info.reloadTime;
            // A new weapon starts fully loaded.
            m_pAmmoCapacity = m_pAmmoCounter = info.ammoCapacity;
            m_pPushBodyForce = info.pushBodyForce;
        }

        /// <summary>
        /// With 8 loaded and 5 in the stack, the counter drops to 5; with no stack found it becomes
        /// 0. The counter is never raised here.
        /// </summary>
        public void UpdateCounter()
        {
            InventoryItem item = m_pInventory.Find(ammoInfo, RottenType.Both);
            int avalaible = item == null ? 0 : item.quantity;

            if (avalaible == 0)
                m_pAmmoCounter = 0;
            else if (m_pAmmoCounter > avalaible)
                m_pAmmoCounter = avalaible;
        }

        /// <summary>
        /// Loads min(capacity, stack size) without moving ammo out of the stack: with capacity 10,
        /// a stack of 25 rounds loads 10 and a stack of 4 loads 4. With no stack, the counter is
        /// left as it was and returned.
        /// </summary>
        public int Reload()
        {
            InventoryItem item = m_pInventory.Find(ammoInfo, RottenType.Both);
            if (item != null)
            {
                AmmoItemData data = item.data as AmmoItemData;
                if (data.quantity > maxAmmoCounter)
                    ammoCounter = maxAmmoCounter;
                else
                    ammoCounter = data.quantity;
            }

            return ammoCounter;
        }

        /// <summary>
        /// True only when some ammo is in the inventory and the counter is below capacity.
        /// </summary>
        public bool CanReload()
        {
            int avalaible = 0;
            InventoryItem item = m_pInventory.Find(ammoInfo, RottenType.Both);
            if (item != null)
            {
                AmmoItemData data = item.data as AmmoItemData;
                avalaible = data.quantity;
            }
            return avalaible > 0 && ammoCounter < maxAmmoCounter;
        }

        /// <summary>
        /// Needs a positive resource, then both a loaded round and ammo in the inventory.
        /// </summary>
        public bool CanAttack()
        {
            if (resource <= 0)
                return false;

            if (weaponType == Types.WEAPON_MELEE && weaponType == Types.WEAPON_THROW)
                return true;

            return ammoCounter > 0 && AvailableAmmo() > 0;
        }

        /// <summary>
        /// Size of the matching ammo stack in the weapon's inventory, or 0 when none is found.
        /// </summary>
        public int AvailableAmmo()
        {
            int avalaible = 0;
            InventoryItem item = m_pInventory.Find(ammoInfo, RottenType.Both);
            if (item != null)
            {
                AmmoItemData data = item.data as AmmoItemData;
                avalaible = data.quantity;
            }

            return avalaible;
        }

        /// <summary>
        /// Returns the number of ammo units spent, or 0 when firing is not possible. With
        /// ammoOnOneBullet 1, a counter of 5 and a stack of 20, the stack drops to 19, the counter
        /// to 4 and the resource by 1.
        /// </summary>
        public int Shot()
        {
            if (!CanAttack())
                return 0;

            // CanAttack returning true means AvailableAmmo found a stack, so the item is not null
            // here.
            InventoryItem item = m_pInventory.Find(ammoInfo, RottenType.Both);
            AmmoItemData data = item.data as AmmoItemData;
            int bullets = 0;
            // Fails without spending anything when the stack holds fewer units than one shot
            // needs.
            if (data.DecreaseQuantity(ammoOnOneBullet))
            {
                bullets = ammoOnOneBullet;
                ammoCounter -= bullets;
                DecreaseResource(1);
            }
            // Runs even after a failed decrease, so the counter is brought back in line with the
            // stack and the inventory is told the stack changed.
            UpdateCounter();
            Inventory.UpdateItem(item);
            return bullets;
        }

        public override Value Serialize()
        {
            // Weapon state sits under its own "weapon" key beside the base "item" data.
            ValueDictionary data = base.Serialize().ToDictionary();

            ValueDictionary subData = new ValueDictionary();
            subData["ammo_counter"] = m_pAmmoCounter;

            data["weapon"] = (Value)subData;

            return (Value)data;
        }

        public override bool Deserialize(Value value)
        {
            // Base data goes first so m_pAppliedUpgrades is filled before each stat is reset from
            // its applied level. Stats without an applied level keep their constructor values.
            base.Deserialize(value);

            ValueDictionary data = value["weapon"].ToDictionary();

            int tLevel;
            if (m_pAppliedUpgrades.TryGetValue("damage", out tLevel))
                m_pDamage = itemInfo.availableUpgrades["damage"].GetLevelInfo(tLevel).valueAfterUpgrade.ToFloat();
            if (m_pAppliedUpgrades.TryGetValue("range", out tLevel))
                m_pRange = itemInfo.availableUpgrades["range"].GetLevelInfo(tLevel).valueAfterUpgrade.ToFloat();
            if (m_pAppliedUpgrades.TryGetValue("accuracy", out tLevel))
            {
                // Accuracy levels hold a pair: x becomes accuracy and y becomes accuracyMax.
                Vector2 accuracy = itemInfo.availableUpgrades["accuracy"].GetLevelInfo(tLevel).valueAfterUpgrade.ToVector2();
                m_pAccuracy = accuracy.x;
                m_pAccuracyMax = accuracy.y;
            }
            if (m_pAppliedUpgrades.TryGetValue("attack_rate", out tLevel))
                m_pAttackRate = itemInfo.availableUpgrades["attack_rate"].GetLevelInfo(tLevel).valueAfterUpgrade.ToFloat();
            if (m_pAppliedUpgrades.TryGetValue("reload_time", out tLevel))
                m_pReloadTime = itemInfo.availableUpgrades["reload_time"].GetLevelInfo(tLevel).valueAfterUpgrade.ToFloat();
            if (m_pAppliedUpgrades.TryGetValue("ammo_capacity", out tLevel))
                m_pAmmoCapacity = itemInfo.availableUpgrades["ammo_capacity"].GetLevelInfo(tLevel).valueAfterUpgrade.ToInt();
            if (m_pAppliedUpgrades.TryGetValue("push_body_force", out tLevel))
                m_pPushBodyForce = itemInfo.availableUpgrades["push_body_force"].GetLevelInfo(tLevel).valueAfterUpgrade.ToFloat();

            // The counter is restored last, as saved, without checking it against the inventory.
            m_pAmmoCounter = (int)data["ammo_counter"];

            return true;
        }

        /// <summary>
        /// Steps run in this order: check the next level (warn and fail when maxed), check the
        /// crafting level, take the required items from resourceInventory, roll for breaking, then
        /// apply the stat and record the level. A break after the items are taken returns false
        /// with the items still spent.
        /// </summary>
        public override bool Upgrade(string upgradeType, Inventory resourceInventory, byte craftingLvl)
        {
            if (resourceInventory == null)
                return false;

            byte level = HasNextLevel(upgradeType);
            if (level == 0)
                return false;
            ItemUpgradeLevelInfo upgrade = availableUpgrades[upgradeType].nextLevelInfo;
            if (upgrade.requiredCraftingLevel > craftingLvl)
            {
                SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.must_lvl_up_crafting"), upgrade.requiredCraftingLevel), 
                    LogType.Error);
                return false;
            }

            if (resourceInventory.Remove(upgrade.requiredItems, false, RottenType.Both))
            {
                if (ItemTools.TryBreakItem(this, craftingLvl))
                    return false;

                switch (upgradeType)
                {
                    case "damage":
                        m_pDamage = upgrade.valueAfterUpgrade.ToFloat();
                        break;
                    case "range":
                        m_pRange = upgrade.valueAfterUpgrade.ToFloat();
                        break;
                    case "accuracy":
                        Vector2 accuracy = upgrade.valueAfterUpgrade.ToVector2();
                        m_pAccuracy = accuracy.x;
                        m_pAccuracyMax = accuracy.y;
                        break;
                    case "attack_rate":
                        m_pAttackRate = upgrade.valueAfterUpgrade.ToFloat();
                        break;
                    case "reload_time":
                        m_pReloadTime = upgrade.valueAfterUpgrade.ToFloat();
                        break;
                    case "ammo_capacity":
                        m_pAmmoCapacity = upgrade.valueAfterUpgrade.ToInt();
                        break;
                    case "push_body_force":
                        m_pPushBodyForce = upgrade.valueAfterUpgrade.ToFloat();
                        break;
                    default:
                        // For an unknown type, the items just removed are returned before failing,
                        // and no level is recorded.
                        resourceInventory.AddImmediately(ItemTools.CreateInventoryItems(upgrade.requiredItems));
                        Log.Error(string.Format(Tr.T("ui.message.unknown_weapon_upgrade"), upgradeType));
                        return false;
                }
                // The level is recorded only after the stat changed, so Deserialize can rebuild
                // this stat from the level.
                m_pAppliedUpgrades[upgradeType] = level;
                return true;
            }
            SceneUIManager.ShowMessage(Tr.T("ui.message.not_enough_res_to_upgrade"), LogType.Error);
            return false;
        }

        public WeaponItemInfo weaponInfo { get { return entityInfo as WeaponItemInfo; } }
        public AmmoItemInfo ammoInfo { get { return weaponInfo.ammoInfo; } }
        public float range { get { return m_pRange; } private set { m_pRange = value; } }
        public float damage { get { return m_pDamage; } private set { m_pDamage = value; } }
        public float accuracy { get { return m_pAccuracy; } private set { m_pAccuracy = value; } }
        public float accuracyMax { get { return m_pAccuracyMax; } private set { m_pAccuracyMax = value; } }
        public float attackRate { get { return m_pAttackRate; } private set { m_pAttackRate = value; } }
        public bool autoAttack { get { return weaponInfo.autoAttack; } }
        public float reloadTime { get { return m_pReloadTime; } private set { m_pReloadTime = value; } }
        public int weaponClass { get { return weaponInfo.weaponClass; } }
        public int weaponType { get { return weaponInfo.weaponType; } }
        public bool isMelee { get { return weaponClass == Types.WEAPON_CLASS_MELEE; } }
        public int ammoCapacity { get { return m_pAmmoCapacity; } private set { m_pAmmoCapacity = value; } }
        public bool multiBullets { get { return weaponInfo.multiBullets; } }
        public int multiBulletsCount { get { return weaponInfo.multiBulletsCount; } }
        public int ammoOnOneBullet { get { return weaponInfo.ammoOnOneBullet; } }
        public float pushBodyForce { get { return m_pPushBodyForce; } private set { m_pPushBodyForce = value; } }
        public float staminaConsumption { get { return weaponInfo.staminaConsumption; } }
        public float aiDamageMultiplier { get { return weaponInfo.aiDamageMultiplier; } }

        public override int itemType { get { return weaponType; } }

        public int ammoCounter { get { return m_pAmmoCounter; } set { m_pAmmoCounter = value; } }
        /// <summary>
        /// Capacity, including any ammo_capacity upgrade, caps Reload and CanReload.
        /// </summary>
        public int maxAmmoCounter { get { return this.ammoCapacity; } }
        public bool autoAttackEnabled { get { return autoAttack; } }
        public AudioItemInfo shotSound { get { return weaponInfo.shotSound; } }
        public int shotSoundId { get { return weaponInfo.shotSoundId; } }
        public AudioItemInfo reloadSound { get { return weaponInfo.reloadSound; } }
        public int reloadSoundId { get { return weaponInfo.reloadSoundId; } }
        public EffectInfo muzzleInfo { get { return weaponInfo.muzzleInfo; } }
    }
}
