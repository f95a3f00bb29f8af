/*
 * Armor item data that keeps its own defence and temperature bonus values. Both start from the
 * ArmorItemInfo and are replaced by upgrade levels. Upgrade spends resources from an inventory and
 * records the new level in m_pAppliedUpgrades. Deserialize rebuilds both values from the restored
 * levels after the base state is loaded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    public class ArmorItemData : ItemData
    {
        protected float m_pDefence;
        protected float m_pTemperatureBonus;

        /// <summary>
        /// The values are copied per instance, so an upgrade changes this item only and not the
        /// shared definition.
        /// </summary>
        public ArmorItemData(ArmorItemInfo info) : base(info)
		{
            m_pDefence = info.defence;
            m_pTemperatureBonus = info.temperatureBonus;
		}

        public override bool Upgrade(string upgradeType, Inventory resourceInventory, byte craftingLvl)
        {
            if (resourceInventory == null)
                return false;

            byte level = HasNextLevel(upgradeType);
            if (level == 0)
                return false;
            // HasNextLevel returned nonzero, so this type is not maxed and appears in
            // availableUpgrades with the level about to be applied.
            ItemUpgradeLevelInfo upgrade = availableUpgrades[upgradeType].nextLevelInfo;
            if (upgrade.requiredCraftingLevel > craftingLvl)
            {
                SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.must_lvl_up_crafting"), upgrade.requiredCraftingLevel),
                    LogType.Error);
                return false;
            }

            if (resourceInventory.Remove(upgrade.requiredItems, false, RottenType.Both))
            {
                // If the item breaks here, the removed resources stay spent and no level is
                // recorded.
                if (ItemTools.TryBreakItem(this, craftingLvl))
                    return false;

                switch (upgradeType)
                {
                    case "defence":
                        m_pDefence = upgrade.valueAfterUpgrade.ToFloat();
                        break;
                    case "temperature_bonus":
                        m_pTemperatureBonus = upgrade.valueAfterUpgrade.ToFloat();
                        break;
                    default:
                        // For an unknown upgrade type, the resources just taken are given back
                        // before failing.
                        resourceInventory.AddImmediately(ItemTools.CreateInventoryItems(upgrade.requiredItems));
                        Log.Error(string.Format(Tr.T("ui.message.unknown_armor_upgrade"), upgradeType));
                        return false;
                }
                m_pAppliedUpgrades[upgradeType] = level;
                return true;
            }
            SceneUIManager.ShowMessage(Tr.T("ui.message.not_enough_res_to_upgrade"), LogType.Error);
            return false;
        }

        public override bool Deserialize(Value value)
        {
            base.Deserialize(value);

            // Base.Deserialize must run first because it fills m_pAppliedUpgrades, which these
            // lookups read.
            int tLevel;
            if (m_pAppliedUpgrades.TryGetValue("defence", out tLevel))
                m_pDefence = itemInfo.availableUpgrades["defence"].GetLevelInfo(tLevel).valueAfterUpgrade.ToFloat();
            if (m_pAppliedUpgrades.TryGetValue("temperature_bonus", out tLevel))
                m_pTemperatureBonus = itemInfo.availableUpgrades["temperature_bonus"].GetLevelInfo(tLevel).valueAfterUpgrade.ToFloat();

            return true;
        }

        public float defence { get { return m_pDefence; } }
        public float temperatureBonus { get { return m_pTemperatureBonus; } }
        public ArmorItemInfo armorInfo { get { return entityInfo as ArmorItemInfo; } }
        public int armorType { get { return armorInfo.armorType; } }

        public override int itemType { get { return armorType; } }
    }
}
