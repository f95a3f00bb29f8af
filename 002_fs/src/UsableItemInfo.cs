/*
 * Holds what using a consumable does: ten stat effects, each optional and 0 when its key is
 * absent. A second, s_-prefixed set is exposed through the spoiled getters, and it is read only
 * for items whose best_before is positive. In every other case the spoiled getters return 0. Here
 * usage_type and usable_type are read without defaults.
 */
using UnityEngine;

namespace fs
{
	public class UsableItemInfo : ItemInfo
    {
		// Usable types. Supplies are the drinks: InfoManager gives both food and drink a
		// SuppliesItemInfo.
		public const int SUBTYPE_MED = Types.USABLE_MED;
		public const int SUBTYPE_FOOD = Types.USABLE_FOOD;
		public const int SUBTYPE_CAMPFIRE = Types.USABLE_CAMPFIRE;
		public const int SUBTYPE_RADIO = Types.USABLE_RADIO;
		public const int SUBTYPE_PORTABLE_RESTING_PLACE = Types.USABLE_PORTABLE_RESTING_PLACE;
		public const int SUBTYPE_SUPPLIES = Types.USABLE_DRINK;
		public const int SUBTYPE_PORTABLE_TRAP = Types.USABLE_PORTABLE_TRAP;
		public const int SUBTYPE_FUEL = Types.USABLE_FUEL;

		protected float m_pHealth;
		protected float m_pBleeding;
		protected float m_pTemperature;
		protected float m_pPoisoning;
		protected float m_pBurns;
		protected float m_pFractures;
		protected float m_pHunger;
		protected float m_pDehydration;
		protected float m_pFatigue;
		protected float m_pStamina;

		/// <summary>
		/// These are the same ten stats under keys with the s_ prefix, filled only when bestBefore
		/// is positive.
		/// </summary>
		protected float m_pSHealth;
		protected float m_pSBleeding;
		protected float m_pSTemperature;
		protected float m_pSPoisoning;
		protected float m_pSBurns;
		protected float m_pSFractures;
		protected float m_pSHunger;
		protected float m_pSDehydration;
		protected float m_pSFatigue;
		protected float m_pSStamina;
		
		public UsableItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
			// Overwrites the values the base constructor already stored with defaults. Here both
			// keys are read by direct indexing, with no fallback.
			m_pUsageType = (UsageType)m_pParameters["usage_type"].ToInt();
			m_pUsableType = (int)m_pParameters["usable_type"];
			
			m_pHealth = m_pParameters.GetValue<float>("health", 0.0f);
			m_pBleeding = m_pParameters.GetValue<float>("bleeding", 0.0f);
			m_pTemperature = m_pParameters.GetValue<float>("temperature", 0.0f);
			m_pPoisoning = m_pParameters.GetValue<float>("poisoning", 0.0f);
			m_pBurns = m_pParameters.GetValue<float>("burns", 0.0f);
			m_pFractures = m_pParameters.GetValue<float>("fractures", 0.0f);
			m_pHunger = m_pParameters.GetValue<float>("hunger", 0.0f);
			m_pDehydration = m_pParameters.GetValue<float>("dehydration", 0.0f);
			m_pFatigue = m_pParameters.GetValue<float>("fatigue", 0.0f);
			m_pStamina = m_pParameters.GetValue<float>("stamina", 0.0f);

			// bestBefore comes from best_before in the base class and defaults to -1. An item with
			// no expiry, or with 0, keeps every spoiled value at 0 even when s_ keys exist. For
			// example, best_before 48 reads the s_ keys, while an absent best_before skips them.
			if(bestBefore > 0)
			{
				m_pSHealth = m_pParameters.GetValue<float>("s_health", 0.0f);
				m_pSBleeding = m_pParameters.GetValue<float>("s_bleeding", 0.0f);
				m_pSTemperature = m_pParameters.GetValue<float>("s_temperature", 0.0f);
				m_pSPoisoning = m_pParameters.GetValue<float>("s_poisoning", 0.0f);
				m_pSBurns = m_pParameters.GetValue<float>("s_burns", 0.0f);
				m_pSFractures = m_pParameters.GetValue<float>("s_fractures", 0.0f);
				m_pSHunger = m_pParameters.GetValue<float>("s_hunger", 0.0f);
				m_pSDehydration = m_pParameters.GetValue<float>("s_dehydration", 0.0f);
				m_pSFatigue = m_pParameters.GetValue<float>("s_fatigue", 0.0f);
				m_pSStamina = m_pParameters.GetValue<float>("s_stamina", 0.0f);
			}

		}

		public float health
		{
			get
			{
				return m_pHealth;
			}
		}

		public float bleeding
		{
			get
			{
				return m_pBleeding;
			}
		}

		public float temperature
		{
			get
			{
				return m_pTemperature;
			}
		}
		
		public float poisoning
		{
			get
			{
				return m_pPoisoning;
			}
		}

		public float burns
		{
			get
			{
				return m_pBurns;
			}
		}

		public float fractures
		{
			get
			{
				return m_pFractures;
			}
		}

		public float hunger
		{
			get
			{
				return m_pHunger;
			}
		}

		public float dehydration
		{
			get
			{
				return m_pDehydration;
			}
		}

		public float fatigue
		{
			get
			{
				return m_pFatigue;
			}
		}

		public float stamina
		{
			get
			{
				return m_pStamina;
			}
		}
		
		public float spoiledHealth
		{
			get
			{
				return m_pSHealth;
			}
		}
		
		public float spoiledBleeding
		{
			get
			{
				return m_pSBleeding;
			}
		}
		
		public float spoiledTemperature
		{
			get
			{
				return m_pSTemperature;
			}
		}
		
		public float spoiledPoisoning
		{
			get
			{
				return m_pSPoisoning;
			}
		}
		
		public float spoiledBurns
		{
			get
			{
				return m_pSBurns;
			}
		}
		
		public float spoiledFractures
		{
			get
			{
				return m_pSFractures;
			}
		}
		
		public float spoiledHunger
		{
			get
			{
				return m_pSHunger;
			}
		}
		
		public float spoiledDehydration
		{
			get
			{
				return m_pSDehydration;
			}
		}
		
		public float spoiledFatigue
		{
			get
			{
				return m_pSFatigue;
			}
		}

		public float spoiledStamina
		{
			get
			{
				return m_pSStamina;
			}
		}
	}
}
