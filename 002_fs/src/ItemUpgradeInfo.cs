/*
 * Describes one item upgrade as an ordered list of levels built from the upgrade's parameter map.
 * Each nested dictionary becomes one level, numbered from 1 in enumeration order. The required
 * crafting level and the value after upgrade are read at construction, while required items are
 * parsed on first access.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
	public class ItemUpgradeInfo
	{
		private string m_pUpgradeType = string.Empty;
		private List<ItemUpgradeLevelInfo> m_pUpgradeLevels = new List<ItemUpgradeLevelInfo>();

		public ItemUpgradeInfo(string upgradeType, ValueDictionary parameters)
		{
			m_pUpgradeType = upgradeType;
			ValueDictionary vD = null;
			foreach(Value v in parameters.Values)
			{
				vD = v.ToDictionary();
				if(vD != null)
				{
					// Entries whose ToDictionary gives null are skipped without using up a number,
					// so levels stay contiguous: three dictionaries and one plain value give
					// levels 1, 2 and 3.
					m_pUpgradeLevels.Add(new ItemUpgradeLevelInfo((byte)(m_pUpgradeLevels.Count + 1), vD));
				}
			}
		}

		public ItemUpgradeLevelInfo GetLevelInfo(int lvl)
		{
			// Levels are 1-based, so lvl 1 maps to index 0; 0, negative values and anything above
			// maxLevel return null.
			if(lvl < 1 || m_pUpgradeLevels.Count < lvl)
				return null;

			return m_pUpgradeLevels[lvl - 1];
		}

		public string upgradeType 
		{
			get { return m_pUpgradeType; }
		}

		public int maxLevel 
		{
			get   { return m_pUpgradeLevels.Count; }
		}

		public List<ItemUpgradeLevelInfo> levels 
		{
			get { return m_pUpgradeLevels; }
		}
	}

	public class ItemUpgradeLevelInfo : System.IComparable<ItemUpgradeLevelInfo>
	{
		private byte m_pLevel = 0;
		private byte m_pRequiredCraftingLevel = 0;
		private ValueDictionary m_pRequiredItemsInfo = null;
		private Value m_pValueAfterUpgrade =  Value.invalid;
		private List<ItemResource> m_pRequiredItems = new List<ItemResource>();

		public ItemUpgradeLevelInfo(byte lvl, ValueDictionary data)
		{
			m_pLevel = lvl;
			m_pRequiredCraftingLevel = (byte)(int)data["required_level"];
			m_pValueAfterUpgrade = data["value"];
			m_pRequiredItemsInfo = data["required_items"].ToDictionary();

		}
		
		/// <summary>
		/// Orders by level only, and a null other sorts before this one.
		/// </summary>
		public int CompareTo(ItemUpgradeLevelInfo other)
		{
			if(other == null) return 1;
			if(other.level == m_pLevel) return 0;
			else if(other.level > m_pLevel) return -1;
			
			return 1;
		}

		public byte level
		{
			get { return m_pLevel; }
		}

		public byte requiredCraftingLevel
		{
			get { return m_pRequiredCraftingLevel; }
		}

		public Value valueAfterUpgrade
		{
			get { return m_pValueAfterUpgrade; }
		}

		public List<ItemResource> requiredItems
		{
			get {
				// Parsed lazily and only once: after the first parse the source dictionary is
				// dropped, so later calls return the cached list.
				if(m_pRequiredItemsInfo != null && m_pRequiredItems.Count < m_pRequiredItemsInfo.Count)
				{
					ItemTools.ParseItemResources(m_pRequiredItemsInfo, ref m_pRequiredItems);
					m_pRequiredItemsInfo = null;
				}

				return m_pRequiredItems;
			}
		}

	}
}
