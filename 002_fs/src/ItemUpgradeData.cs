/*
 * Pairs one upgrade definition with the next level to apply. It is built by
 * ItemData.availableUpgrades or from an inventory item, and SetNext steps the level forward up to
 * the definition's maximum.
 */
using System.Collections.Generic;

namespace fs
{
    public class ItemUpgradeData
    {
        private ItemUpgradeInfo m_pInfo;
        private byte m_pNextLevel;

        public ItemUpgradeData(InventoryItem invItem, string upgrType)
        {
            m_pInfo = invItem.info.availableUpgrades[upgrType];
            // HasNextLevel yields 0 and shows a warning when the type is maxed or cannot be
            // upgraded.
            m_pNextLevel = invItem.data.HasNextLevel(upgrType);
        }

        public ItemUpgradeData(ItemUpgradeInfo inf, byte nextLvl)
        {
            m_pInfo = inf;
            m_pNextLevel = nextLvl;
        }

        /// <summary>
        /// Returns false and leaves the level unchanged once it has reached maxLevel.
        /// </summary>
        public bool SetNext()
        {
            if (m_pNextLevel >= m_pInfo.maxLevel)
                return false;
            ++m_pNextLevel;
            return true;
        }

        public ItemUpgradeInfo info { get { return m_pInfo; } }
        public string upgradeType { get { return m_pInfo.upgradeType; } }
        public List<ItemUpgradeLevelInfo> levels { get { return m_pInfo.levels; } }
        public int maxLevel { get { return m_pInfo.maxLevel; } }
        public byte nextLevel { get { return m_pNextLevel; } }
        public ItemUpgradeLevelInfo nextLevelInfo { get { return m_pInfo.GetLevelInfo(m_pNextLevel); } }
    }
}
