/*
 * Base data for every item kind. The constructor reads the parameter map: icon, weight,
 * stored_separately and resource are required, and the rest get defaults. Prepare, which runs
 * later, resolves cross references through InfoManager: break and repair resources, cooked item,
 * energy items, required containers, and break impact and sound. The subclasses shown call
 * base.Prepare before their own lookups, and armor and weapon fill the upgrade table that
 * isUpgradable and CanUpgrade read. Reference fields stay null or empty until Prepare runs, and
 * atlas data is set only from outside.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    public class ItemInfo : EntityInfo
    {
		// Item kinds (the info's sub type), as InfoManager builds the infos.
		public const int SUBTYPE_WEAPON = Types.ITEM_WEAPON;
		public const int SUBTYPE_GADGET = Types.ITEM_GADGET;
		public const int SUBTYPE_USABLE = Types.ITEM_USABLE;
		public const int SUBTYPE_AMMO = Types.ITEM_AMMO;
		public const int SUBTYPE_ARMOR = Types.ITEM_ARMOR;
		public const int SUBTYPE_BAG = Types.ITEM_BAG;
		public const int SUBTYPE_UNIQUE = Types.ITEM_UNIQUE;
		public const int SUBTYPE_MISC = Types.ITEM_MISC;
		public const int SUBTYPE_EXPLOSIVE = Types.ITEM_EXPLOSIVE;
		public const int SUBTYPE_NOTES = Types.ITEM_NOTE;
		public const int SUBTYPE_POT = Types.ITEM_POT;
		public const int SUBTYPE_CONTAINER = Types.ITEM_CONTAINER;

		protected int m_pWeight;
		protected bool m_pStoredSeparately;
		protected int m_pResource;
		protected string m_pIcon;
		/// <summary>
		/// The atlas fields are not read from parameters; only the public setters fill them.
		/// </summary>
		protected Rect m_pAtlasCoords;
		protected Texture2D m_pAtlas;
		protected bool m_pThrowable;
		protected bool m_pThrowableIsBreakable;
		protected float m_pThrowableBreakForce;
		protected float m_pThrowableBreakNoise;
		protected EffectInfo m_pThrowableBreakImpact;
		protected AudioItemInfo m_pThrowableBreakSound;
		protected float m_pThrowMass;
		protected bool m_pUsable;
		protected bool m_pBreakable;
		protected bool m_pCookable;
		protected bool m_pRequirePot;
		protected bool m_pRechargeable;
		protected bool m_pPlaceable;
		protected int m_pToolClass;
		protected float m_pCookingTime;
		protected ItemInfo m_pCookedItem;
		protected float m_pEnergyResource;
		protected float m_pEnergyConsumptionTime;
		protected float m_pBestBefore;
		protected bool m_pRepairable;
		protected UsageType m_pUsageType;
		/// <summary>
		/// No initializer: this stays null unless ParseItemResources assigns it in Prepare, and
		/// GetBreakResources handles the null case.
		/// </summary>
		protected List<ItemResource> m_pBreakResources;
		/// <summary>
		/// Energy items and required containers start empty and are filled only by Prepare.
		/// </summary>
		protected List<ItemInfo> m_pEnergyItems = new List<ItemInfo>(1);
		protected Vector2 m_pRepairResourceLoses = Vector2.zero;
		protected Vector2 m_pRepairBreakChance = Vector2.zero;
		protected List<ItemResource> m_pRepairResources = new List<ItemResource>();
		/// <summary>
		/// Empty in this class; the armor and weapon constructors add entries to it.
		/// </summary>
		protected Dictionary<string, ItemUpgradeInfo> m_pAvailableUpgrades = new Dictionary<string, ItemUpgradeInfo>();
		protected int m_pUsableType = -1;
		protected List<ItemInfo> m_pRequiredContainers = new List<ItemInfo>();
		
		public ItemInfo(int id, ValueDictionary parameters) : base(id, parameters) 
		{
			// These four keys are read by direct indexing with no default; every other key goes
			// through GetValue with the default shown.
			m_pIcon = (string)m_pParameters["icon"];
			m_pWeight = (int)m_pParameters["weight"];
			m_pStoredSeparately = (bool)m_pParameters["stored_separately"];
			m_pResource = (int)m_pParameters["resource"];

			m_pUsageType = (UsageType)(GetValue<int>("usage_type", 0));
			m_pUsableType = GetValue<int>("usable_type", -1);
			m_pBreakable = GetValue<bool>("breakable", false);
			m_pThrowable = GetValue<bool>("throwable", false);
			m_pThrowableIsBreakable = GetValue<bool>("throwable_is_breakable", false);
			m_pThrowableBreakForce = GetValue<float>("throwable_break_force", 0.0f);
			m_pThrowableBreakNoise = GetValue<float>("throwable_break_noise", 0.0f);
			m_pThrowMass = GetValue<float>("throw_mass", 0.0f);
			
			m_pUsable = GetValue<bool>("usable", false);
			m_pRechargeable = GetValue<bool>("rechargeable", false);
			
			m_pPlaceable = GetValue<bool>("placeable", false);

			m_pToolClass = GetValue<int>("tool_class", Types.TOOL_CLASS_NONE);

			m_pCookable = GetValue<bool>("cookable", false);
			// The value is stored after passing through Tools.HoursToSeconds, and
			// energy_consumption_time gets the same treatment, so the getters return the converted
			// value rather than the raw data.
			m_pCookingTime = Tools.HoursToSeconds(GetValue<float>("cooking_time", 0.0f));
			m_pRequirePot = GetValue<bool>("require_pot", false);
			
			m_pEnergyResource = GetValue<float>("energy_resource", 0.0f);
			m_pEnergyConsumptionTime = Tools.HoursToSeconds(GetValue<float>("energy_consumption_time", 0.0f));
			
			m_pRepairable = GetValue<bool>("repairable", false);
			// Repair vectors are read only for repairable items; otherwise they stay Vector2.zero
			// even when the data has them.
			if(m_pRepairable)
			{
				m_pRepairResourceLoses = GetValue<Vector2>("repair_resource_loses", Vector2.zero);
				m_pRepairBreakChance = GetValue<Vector2>("repair_break_chance", Vector2.zero);
			}

			// This is -1 when the key is absent, and UsableItemInfo reads its s_ values only when
			// it is positive.
			m_pBestBefore = GetValue<float>("best_before", -1.0f);
		}
		
		/// <summary>
		/// Turns ids into references to other infos through InfoManager, so those infos must
		/// already be retrievable there when this runs.
		/// </summary>
		public override void Prepare()
		{
            base.Prepare();
			
			// Each resource list is parsed only when its key exists. If the keys are absent, break
			// resources stay null and repair resources stay empty.
			ValueDictionary breakResIDs = null;
			if(TryGetValue<ValueDictionary>("break_resources", ref breakResIDs)) 
			   ItemTools.ParseItemResources(breakResIDs, ref m_pBreakResources);
			
			breakResIDs = null;
			if(TryGetValue<ValueDictionary>("repair_resources", ref breakResIDs)) 
			   ItemTools.ParseItemResources(breakResIDs, ref m_pRepairResources);
			
			// With no cooked_item key, id -1 is looked up, and the result for that id depends on
			// InfoManager.
			m_pCookedItem = InfoManager.GetItemInfo(GetValue<int>("cooked_item", -1));
			ValueList energyItemsIDs = null;
			if(TryGetValue<ValueList>("energy_items", ref energyItemsIDs))
			{
				List<int> eI = energyItemsIDs.ToList<int>();
				for(int i=0; i<eI.Count; ++i)
				{
					// The as-cast and null check drop ids that resolve to nothing or to a non-item
					// info, so the list can be shorter than the data.
					ItemInfo info = InfoManager.GetInfo(eI[i]) as ItemInfo;
					if(info!=null) 
						m_pEnergyItems.Add(info);
				}
			}
			
			energyItemsIDs = null;
			// Uses the same lookup and dropping rule as energy items and reuses the same local
			// variable.
			if(TryGetValue<ValueList>("required_containers", ref energyItemsIDs))
			{
				List<int> rC = energyItemsIDs.ToList<int>();
				for(int i=0; i<rC.Count; ++i)
				{
					ItemInfo info = InfoManager.GetInfo(rC[i]) as ItemInfo;
					if(info!=null) 
						m_pRequiredContainers.Add(info);
				}
			}
			 
			// Absent keys still reach InfoManager, as id 0 and as an empty sound name.
			int impactID = GetValue<int>("throwable_break_impact", 0);
			m_pThrowableBreakImpact = InfoManager.GetImpactInfo(impactID);

			m_pThrowableBreakSound = InfoManager.GetExplosionAudioInfo(GetValue<string>("throwable_break_sound", string.Empty));
		}

		public bool isThrowable
		{
			get
			{
				return m_pThrowable;
			}
		}

		public float throwMass
		{
			get
			{
				return m_pThrowMass;
			}
		}

		public bool isUsable
		{
			get
			{
				return m_pUsable;
			}
		}

		public bool isBreakable
		{
			get
			{
				return m_pBreakable;
			}
		}

		public bool isRechargeable
		{
			get
			{
				return m_pRechargeable;
			}
		}

		public bool isPlaceable
		{
			get
			{
				return m_pPlaceable;
			}
		}

		public bool throwableIsBreakable
		{
			get
			{
				return m_pThrowableIsBreakable;
			}
		}

		public float throwableBreakForce
		{
			get
			{
				return m_pThrowableBreakForce;
			}
		}

		public float throwableBreakNoise
		{
			get
			{
				return m_pThrowableBreakNoise;
			}
		}

		public EffectInfo throwableBreakImpact
		{
			get
			{
				return m_pThrowableBreakImpact;
			}
		}

		public AudioItemInfo throwableBreakSound
		{
			get
			{
				return m_pThrowableBreakSound;
			}
		}
		
		public bool isTool
		{
			get
			{
				// toolClass defaults to Types.TOOL_CLASS_NONE, so items with no tool_class key are
				// not tools.
				return Types.TOOL_CLASS_NONE != toolClass;
			}
		}
		
		public int toolClass
		{
			get
			{
				return m_pToolClass;
			}
		}
		
		public bool isCookable
		{
			get
			{
				return m_pCookable;
			}
		}
		
		public float cookingTime
		{
			get
			{
				return m_pCookingTime;
			}
		}
		
		public ItemInfo coockedItem
		{
			get
			{
				return m_pCookedItem;
			}
		}
		
		public bool requirePot
		{
			get
			{
				return m_pRequirePot;
			}
		}
		
		public ItemInfo[] requiredContainers
		{
			get
			{
				// Returns a fresh array on each call, so callers cannot change the stored list. By
				// contrast, energyItems, repairResources and availableUpgrades hand out the live
				// collections.
				return m_pRequiredContainers.ToArray();
			}
		}
		
		public float energyResource
		{
			get
			{
				return m_pEnergyResource;
			}
		}
		
		public float energyConsumptionTime
		{
			get
			{
				return m_pEnergyConsumptionTime;
			}
		}
		
		public List<ItemInfo> energyItems
		{
			get
			{
				return m_pEnergyItems;
			}
		}
		
		public bool isRepairable
		{
			get
			{
				return m_pRepairable;
			}
		}
		
		public Vector2 repairResourceLoses
		{
			get
			{
				return m_pRepairResourceLoses;
			}
		}
		
		public Vector2 repairBreakChance
		{
			get
			{
				return m_pRepairBreakChance;
			}
		}
		
		public List<ItemResource> repairResources
		{
			get
			{
				return m_pRepairResources;
			}
		}
		
		public bool isUpgradable
		{
			get 
			{
				// Only subclasses that add upgrades can make this true; in the classes shown, that
				// means armor and weapon.
				return m_pAvailableUpgrades.Count > 0;
			}
		}
		
		public Dictionary<string, ItemUpgradeInfo> availableUpgrades
		{
			get 
			{
				return m_pAvailableUpgrades;
			}
		}
		
		public float bestBefore
		{
			get 
			{
				return m_pBestBefore;
			}
		}

		public virtual bool CanUpgrade(string upgradeType)
		{
			// Null or empty names return false before the lookup, because Dictionary.ContainsKey
			// throws on a null key.
			if(string.IsNullOrEmpty(upgradeType))
				return false;

			return m_pAvailableUpgrades.ContainsKey(upgradeType);
		}

		public Rect atlasCoords 
		{
			get
			{
				return m_pAtlasCoords;
			}
			set
			{
				m_pAtlasCoords = value;
			}
		}

		public Texture2D atlas 
		{
			get
			{
				return m_pAtlas;
			}
			set
			{
				m_pAtlas = value;
			}
		}

		public int weight 
		{
            get
		    {
		        return m_pWeight;
		    }
		}

		public bool storedSeparately 
		{
            get
		    {
		        return m_pStoredSeparately;
		    }
		}

		public int resource 
		{
            get
		    {
		        return m_pResource;
		    }
		}

		public string icon 
		{
            get
		    {
		        return m_pIcon;
		    }
		}

        public ItemResource[] GetBreakResources()
        {
            if( m_pBreakResources == null 
                || m_pBreakResources.Count == 0)
            {
                // Returns an empty array rather than null when there are no break resources, and a
                // copy of the list otherwise.
                return new ItemResource[0];
            }
            
            return m_pBreakResources.ToArray();
        }

		public UsageType usageType
		{
			get 
			{
				return m_pUsageType;
			}
		}

		public int usableType
		{
			get 
			{
				return m_pUsableType;
			}
		}
	}
}
