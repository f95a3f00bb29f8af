/*
 * Builds an armor item's data. Defence, temperature bonus and armor type are required and read by
 * direct indexing with no default. Upgrades are optional: each entry under upgrades becomes an
 * ItemUpgradeInfo if its name passes a filter.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    public class ArmorItemInfo : ItemInfo
    {
		protected float m_pDefence;
		protected float m_pTemperatureBonus;
		protected int m_pArmorType;

		public ArmorItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
			m_pDefence = (float)m_pParameters["defence"];
			m_pTemperatureBonus = (float)m_pParameters["temperature_bonus"];
			m_pArmorType = (int)m_pParameters["armor_type"];

			ValueDictionary upgrades = GetValue<ValueDictionary>("upgrades", new ValueDictionary());
			foreach(KeyValuePair<string, Value> kv in upgrades)
			{
				// Only names listed in Consts.ARMOR_UPGRADES are kept; any other upgrade entry is
				// skipped without error.
				if(Consts.ARMOR_UPGRADES.Contains(kv.Key))
				{
					m_pAvailableUpgrades.Add(kv.Key, new ItemUpgradeInfo(kv.Key, kv.Value.ToDictionary())); 
				}
			}
		}

		public float defence
		{
			get
			{
				return m_pDefence;
			}
		}

		public float temperatureBonus
		{
			get
			{
				return m_pTemperatureBonus;
			}
		}

		public int armorType
		{
			get
			{
				return m_pArmorType;
			}
		}
	}
}
