/*
 * Builds read-only descriptions of game objects from a ValueDictionary of parameters. Each
 * constructor reads its keys with defaults for optional ones, and each subclass adds the keys of
 * its kind: doors, construction, effects, props, traps, resource sources, campfires and light
 * sources. Cross-references are first stored as integer ids. Prepare resolves them to other infos
 * through InfoManager, and LatePrepare does the same for the random selector, so the referenced
 * infos must be reachable through InfoManager before those calls. Keys read with the indexer
 * rather than GetValue have no default and must be present. Overrides call the base first, so base
 * fields are set before subclass work.
 */
using System.Collections.Generic;

using UnityEngine;

namespace fs
{
    /// <summary>
    /// Root of every info here. It keeps the whole parameter dictionary, so callers and subclasses
    /// can read further keys after construction.
    /// </summary>
    public class ObjectInfo
    {
        public ObjectInfo(int id, ValueDictionary parameters)
        {
            m_pParameters = parameters;
            m_pId         = id;

            // name_key is required, and its string hash is computed once and cached.
            // string.GetHashCode is not guaranteed to match across runtimes, so nameKeyHash suits
            // in-memory lookups only.
            m_pNameKey     = (string)m_pParameters["name_key"];
            m_pNameKeyHash = m_pNameKey.GetHashCode();

            // prefab and uid default to empty strings, and saveable defaults to true, when the
            // keys are missing.
            m_pPrefab     = m_pParameters.GetValue<string>("prefab", string.Empty);

            m_pUid = m_pParameters.GetValue<string>("uid", string.Empty);

            m_pIsSaveable = m_pParameters.GetValue<bool>("saveable", true);
        }

        /// <summary>
        /// Reads any parameter from the stored dictionary, including keys this class never caches
        /// in a field.
        /// </summary>
        public T GetValue<T>(string name, T d)
        {
            return m_pParameters.GetValue<T>(name, d);
        }

        public bool TryGetValue<T>(string name, ref T value)
        {
            return Value.TryGetValue<T>(m_pParameters, name, ref value);
        }


        protected string m_pNameKey;
        protected int    m_pNameKeyHash;
        /// <summary>
        /// Not set by the constructor. It stays null until assigned through name, unlike nameKey,
        /// which comes from the parameters.
        /// </summary>
        protected string m_pName;

        protected string m_pPrefab;

        protected ValueDictionary m_pParameters;

        protected int m_pId = -1;

        protected string m_pUid = string.Empty;

        protected bool m_pIsSaveable = true;

        #region Properties

        public int id
        {
            get
            {
                return m_pId;
            }
        }


        public bool isSaveable
        {
            get
            {
                return m_pIsSaveable;
            }
        }


        public string nameKey
        {
            get
            {
                return m_pNameKey;
            }
        }

        public int nameKeyHash
        {
            get
            {
                return m_pNameKeyHash;
            }
        }

        public string name
        {
            set
            {
                m_pName = value;
            }
            get
            {
                return m_pName;
            }
        }


        public string prefab
        {
            get
            {
                return m_pPrefab;
            }
        }


        public string uid
        {
            get
            {
                return m_pUid;
            }
        }


        #endregion
    }

    public class BaseEntityInfo : ObjectInfo
    {
        public BaseEntityInfo(int id, ValueDictionary parameters)
        : base(id, parameters)
        {
            // type and sub_type are required and cast to int. description_key is optional,
            // defaults to empty and is hashed the same way as name_key.
            m_pType    = (int)m_pParameters["type"];
            m_pSubType = (int)m_pParameters["sub_type"];

            m_pDescriptionKey = this.GetValue<string>("description_key", string.Empty);
            m_pDescriptionKeyHash = m_pDescriptionKey.GetHashCode();

            m_pPoolName = this.GetValue<string>("pool_name", string.Empty);

            // -1 means no transform target; Prepare looks up only ids above -1, so these
            // references stay null otherwise.
            m_pTransformOnUseId     = this.GetValue<int>("transform_on_use", -1);
            m_pTransformOnDespawnId = this.GetValue<int>("transform_on_despawn", -1);

            m_pNoiseDistance = this.GetValue<float>("noise_distance", 0.0f);
        }

        /// <summary>
        /// Turns stored ids into info references. Until it runs, transformOnUse, transformOnDespawn
        /// and the activation resources are null.
        /// </summary>
        public virtual void Prepare()
        {
            if(m_pTransformOnUseId > -1)
            {
                m_pTransformOnUse = InfoManager.GetInfo(m_pTransformOnUseId);
            }

            if(m_pTransformOnDespawnId > -1)
            {
                m_pTransformOnDespawn = InfoManager.GetInfo(m_pTransformOnDespawnId);
            }

            ValueDictionary valueDictionary = null;
            // When activate_resources is absent the list stays null, which GetActivateResources
            // and needResourcesToActivate treat exactly like an empty list.
            if(this.TryGetValue<ValueDictionary>("activate_resources", ref valueDictionary))
            {
                ItemTools.ParseItemResources(valueDictionary, ref m_pResourcesToActivate);
            }
        }

        /// <summary>
        /// Empty here; EntityInfo overrides it to resolve its random selector, so deeper overrides
        /// should still call the base.
        /// </summary>
        public virtual void LatePrepare()
        {}

        protected int    m_pType    = -1;
        protected int    m_pSubType = -1;

        protected string m_pDescriptionKey     = string.Empty;
        protected int    m_pDescriptionKeyHash;
        /// <summary>
        /// Display text kept apart from descriptionKey. It starts empty and is filled only through
        /// the description setter.
        /// </summary>
        protected string m_pDescription        = string.Empty;

        protected string m_pPoolName;

        // Transforming
        protected int        m_pTransformOnUseId     = -1;
        protected ObjectInfo m_pTransformOnUse;

        protected int        m_pTransformOnDespawnId = -1;
        protected ObjectInfo m_pTransformOnDespawn;

        protected float m_pNoiseDistance;

        protected List<ItemResource> m_pResourcesToActivate;

        public int type
        {
            get
            {
                return m_pType;
            }
        }

        public int subType
        {
            get
            {
                return m_pSubType;
            }
        }

        public string descriptionKey
        {
            get
            {
                return m_pDescriptionKey;
            }
            set
            {
                m_pDescriptionKey = value;
            }
        }

        public int descriptionKeyHash
        {
            get
            {
                return m_pDescriptionKeyHash;
            }
        }

        public string description
        {
            get
            {
                return m_pDescription;
            }
            set
            {
                m_pDescription = value;
            }
        }

        public string poolName
        {
            get
            {
                return m_pPoolName;
            }
        }

        // Transforming

        public int transformOnUseId
        {
            get
            {
                return m_pTransformOnUseId;
            }
        }

        public ObjectInfo transformOnUse
        {
            get
            {
                return m_pTransformOnUse;
            }
        }


        public int transformOnDespawnId
        {
            get
            {
                return m_pTransformOnDespawnId;
            }
        }

        public ObjectInfo transformOnDespawn
        {
            get
            {
                return m_pTransformOnDespawn;
            }
        }


        public float noiseDistance
        {
            get
            {
                return m_pNoiseDistance;
            }
        }


        /// <summary>
        /// Returns null rather than an empty array when there are no activation resources.
        /// Otherwise it returns a fresh array, so callers cannot change the stored list through it.
        /// </summary>
        public ItemResource[] GetActivateResources()
        {
            if(m_pResourcesToActivate == null || m_pResourcesToActivate.Count == 0)
            {
                return null;
            }
            
            return m_pResourcesToActivate.ToArray();
        }

        /// <summary>
        /// True exactly when GetActivateResources would return a non-null array.
        /// </summary>
        public bool needResourcesToActivate
        {
            get
            {
                return m_pResourcesToActivate != null && m_pResourcesToActivate.Count > 0;
            }
        }
    }

    // ---------------------------------------------------
    // Doors

    public class DoorInfo
    : EntityInfo
    {
        public DoorInfo(int id, ValueDictionary parameters)
        : base(id, parameters)
        {
            // All door keys are optional: a door is not breakable, has 0 health and has door type
            // -1 when they are absent.
            m_pBreakable = this.GetValue<bool>("breakable", false);
            m_pHealth    = this.GetValue<float>("health", 0.0f);

            m_pDoorType = this.GetValue<int>("door_type", -1);
        }

        protected int m_pDoorType = -1;

        protected bool m_pBreakable;
        protected float m_pHealth;

        #region Properties

        public bool isBreakable
        {
            get
            {
                return m_pBreakable;
            }
        }

        public float health
        {
            get
            {
                return m_pHealth;
            }
        }


        public int doorType
        {
            get
            {
                return m_pDoorType;
            }
        }
        #endregion
    }

    // ---------------------------------------------------
    // Objects

    public class UnderConstructionObjectInfo
    : EntityInfo
    {
        public UnderConstructionObjectInfo(int id, ValueDictionary parameters)
        : base(id, parameters)
        {
            // place_distance falls back to 3.0, the same value as the field initializer.
            m_pPlaceDistance = m_pParameters.GetValue<float>("place_distance", 3.0f);
            m_pAllowedPlacingInBuilding = m_pParameters.GetValue<bool>("allowed_placing_in_building", false);
        }

        /// <summary>
        /// construction_object is required and is read only here, not in the constructor. The `as`
        /// cast leaves constructionObject null if the id resolves to an info of another type.
        /// construction_resources is optional, so constructionResources may stay null.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();

            ValueDictionary valueDictionary = null;
            if(this.TryGetValue<ValueDictionary>("construction_resources", ref valueDictionary))
            {
                ItemTools.ParseItemResources(valueDictionary, ref m_pConstructionResources);
            }

            m_pConstructionObject = InfoManager.GetInfo((int)m_pParameters["construction_object"]) as ConstructionObjectInfo;
        }


        protected List<ItemResource>                m_pConstructionResources;
        protected bool                              m_pAllowedPlacingInBuilding;
        protected float                             m_pPlaceDistance = 3.0f;
        protected ConstructionObjectInfo            m_pConstructionObject;

        #region Properties

        public List<ItemResource> constructionResources
        {
            get
            {
                return m_pConstructionResources;
            }
        }


        public float placeDistance
        {
            get
            {
                return m_pPlaceDistance;
            }
        }


        public bool allowedPlacingInBuilding
        {
            get
            {
                return m_pAllowedPlacingInBuilding;
            }
        }


        public ConstructionObjectInfo constructionObject
        {
            get
            {
                return m_pConstructionObject;
            }
        }


        /// <summary>
        /// Recomputed on every read by summing quantities; for example, resources with quantities 2
        /// and 3 give 5. The loop reads Count directly, so constructionResources must already have
        /// been filled by Prepare.
        /// </summary>
        public int resourceCount
        {
            get
            {
                int endValue = 0;

                for(int i = 0; i < m_pConstructionResources.Count; ++i)
                {
                    endValue += m_pConstructionResources[i].quantity;
                }

                return endValue;
            }
        }


        #endregion
    }


    public class ConstructionObjectInfo
    : EntityInfo
    {
        /// <summary>
        /// Aliases of the Types construction constants, for comparing with constructionType.
        /// </summary>
        public const int MISC = Types.CONSTRUCTION_MISC;
        public const int BUILDING = Types.CONSTRUCTION_BUILDING;
        public const int BARRAGE = Types.CONSTRUCTION_BARRAGE;

        public ConstructionObjectInfo(int id, ValueDictionary parameters)
        : base(id, parameters)
        {
            m_pAllowedPlacingInBuilding = m_pParameters.GetValue<bool>("allowed_placing_in_building", false);

            // constructionType is -1 when construction_type is missing.
            m_pConstructionType = m_pParameters.GetValue<int>("construction_type", -1);
        }

        public override void Prepare()
        {
            base.Prepare();
        }


        protected bool m_pAllowedPlacingInBuilding;

        protected int  m_pConstructionType = -1;

        #region Properties

        public bool allowedPlacingInBuilding
        {
            get
            {
                return m_pAllowedPlacingInBuilding;
            }
        }


        public int constructionType
        {
            get
            {
                return m_pConstructionType;
            }
        }


        #endregion
    }

    // ---------------------------------------------------
    // Effects

    public class EffectInfo
    : BaseEntityInfo
    {
        /// <summary>
        /// Derives from BaseEntityInfo rather than EntityInfo, so it has no carried weight, hiding
        /// flag or random selector. pre_load_amount defaults to 1.
        /// </summary>
        public EffectInfo(int id, ValueDictionary parameters)
        : base(id, parameters)
        {
            m_pPreloadAmount = this.GetValue<int>("pre_load_amount", 1);
        }

        protected int m_pPreloadAmount = 1;

        #region Properties

        public int preloadAmount
        {
            get
            {
                return m_pPreloadAmount;
            }
        }

        #endregion
    }

    // ---------------------------------------------------
    // Entities

    public class EntityInfo
    : BaseEntityInfo
    {
        public EntityInfo(int id, ValueDictionary parameters)
        : base(id, parameters)
        {
            // carried_weight defaults to -1 and can_hide to false.
            m_pCarriedWeight = this.GetValue<int>("carried_weight", -1);

            m_pCanHide = this.GetValue<bool>("can_hide", false);

            m_pBaseRandomSelectorId = this.GetValue<int>("base_random_selector", -1);
            // The int is cast straight to RandomMode: a missing key gives the member with value 0,
            // and an out-of-range int is kept as is without an error.
            m_pBaseRandomMode       = (RandomMode)this.GetValue<int>("base_random_mode", 0);
        }

        /// <summary>
        /// Runs the base hook first, then resolves the selector only for ids of 0 or more;
        /// otherwise baseRandomSelector stays null.
        /// </summary>
        public override void LatePrepare()
        {
            base.LatePrepare();

            if(m_pBaseRandomSelectorId >= 0)
            {
                m_pBaseRandomSelector = InfoManager.GetItemRandomSchemeSelector(m_pBaseRandomSelectorId);
            }
        }


        protected int m_pCarriedWeight = -1;

        protected bool m_pCanHide;

        protected int m_pBaseRandomSelectorId = -1;

        protected ItemRandomSchemeSelector m_pBaseRandomSelector;

        protected RandomMode m_pBaseRandomMode;


        #region Properties

        public int carriedWeight
        {
            get
            {
                return m_pCarriedWeight;
            }
        }


        public bool canHide
        {
            get
            {
                return m_pCanHide;
            }
        }

         public RandomMode baseRandomMode
        {
            get
            {
                return m_pBaseRandomMode;
            }
        }

        public int baseRandomSelectorId
        {
            get
            {
                return m_pBaseRandomSelectorId;
            }
        }

        public ItemRandomSchemeSelector baseRandomSelector
        {
            get
            {
                return m_pBaseRandomSelector;
            }
        }

        #endregion

        /// <summary>
        /// Raw parameter access by key with no default; nothing here checks that param exists.
        /// </summary>
        public Value this[string param]
        {
            get
            {
                return m_pParameters[param];
            }
        }
    }

    // ---------------------------------------------------
    // Props

    public class PropsInfo
    : EntityInfo
    {
        public PropsInfo(int id, ValueDictionary parameters)
        : base(id, parameters)
        {
            // max_health defaults to 0 and breakable to false.
            m_pMaxHealth = m_pParameters.GetValue<float>("max_health", 0.0f);
            m_pBreakable = m_pParameters.GetValue<bool>("breakable", false);
        }


        protected bool m_pBreakable;

        protected float m_pMaxHealth;

        #region Properties

        public bool isBreakable
        {
            get
            {
                return m_pBreakable;
            }
        }


        public float maxHealth
        {
            get
            {
                return m_pMaxHealth;
            }
        }


        #endregion
    }

    public class HiddenPlaceInfo
    : PropsInfo
    {
        public HiddenPlaceInfo(int id, ValueDictionary parameters)
        : base(id, parameters)
        {
            // Set after the base constructors have read can_hide, so it overrides whatever that
            // key held and canHide reads true for hidden places.
            m_pCanHide = true;
        }
    }

    public class RestingPlaceInfo
    : PropsInfo
    {
        public RestingPlaceInfo(int id, ValueDictionary parameters)
        : base(id, parameters)
        {
            // temperature_bonus is required and read as a float here, while CampfireInfo and
            // LightSourceInfo read the same key as a Vector3.
            m_pTemperatureBonus = (float)m_pParameters["temperature_bonus"];
        }


        protected float m_pTemperatureBonus;

        #region Properties

        public float temperatureBonus
        {
            get
            {
                return m_pTemperatureBonus;
            }
        }

        #endregion
    }

    public class TrapInfo
    : PropsInfo
    {
        public TrapInfo(int id, ValueDictionary parameters)
        : base(id, parameters)
        {
            // Each effect is a Vector2 defaulting to zero; this class stores the pairs without
            // interpreting their components.
            m_pDamage     = this.GetValue<Vector2>("damage",      Vector2.zero);
            m_pBleeding   = this.GetValue<Vector2>("bleeding",    Vector2.zero);
            m_pBurns      = this.GetValue<Vector2>("burns",       Vector2.zero);
            m_pFractures  = this.GetValue<Vector2>("fractures",   Vector2.zero);
            m_pPoisoning  = this.GetValue<Vector2>("poisoning",   Vector2.zero);
            m_pTemperature = this.GetValue<Vector2>("temperature", Vector2.zero);

            // life_time defaults to 0 when missing.
            m_pLifeTime = this.GetValue<float>("life_time", 0.0f);
        }

        protected Vector2 m_pDamage     = Vector2.zero;
        protected Vector2 m_pBleeding   = Vector2.zero;
        protected Vector2 m_pBurns      = Vector2.zero;
        protected Vector2 m_pFractures  = Vector2.zero;
        protected Vector2 m_pPoisoning  = Vector2.zero;
        protected Vector2 m_pTemperature = Vector2.zero;

        protected float m_pLifeTime;

        #region Properties

        public Vector2 damage
        {
            get
            {
                return m_pDamage;
            }
        }

        public Vector2 bleeding
        {
            get
            {
                return m_pBleeding;
            }
        }

        public Vector2 burns
        {
            get
            {
                return m_pBurns;
            }
        }

        public Vector2 fractures
        {
            get
            {
                return m_pFractures;
            }
        }

        public Vector2 poisoning
        {
            get
            {
                return m_pPoisoning;
            }
        }

        public Vector2 temperature
        {
            get
            {
                return m_pTemperature;
            }
        }


        public float lifeTime
        {
            get
            {
                return m_pLifeTime;
            }
        }

        #endregion
    }

    public class ResourceSourceInfo
    : PropsInfo
    {
        /// <summary>
        /// Extracted by hand, with no tool.
        /// </summary>
        public const int TOOL_HANDS = Types.TOOL_CLASS_NONE;

        public ResourceSourceInfo(int id, ValueDictionary parameters)
        : base(id, parameters)
        {
            // extracted_resource is required; Prepare later resolves it to an ItemInfo.
            m_pResourceId = (int)m_pParameters["extracted_resource"];

            m_pUnlimited = this.GetValue<bool>("unlimited", false);

            m_pRenewable = this.GetValue<bool>("renewable", false);

            // Each GetValue default here equals the matching field initializer, so a source
            // missing these keys renews every 1.0 with quantity 1, probability 1.0 and max 1. Long
            // extraction defaults to period 1.0, quantity 2 and probability 1.0.
            m_pRenewEveryTime = this.GetValue<float>("renew_every_time", 1.0f);
            m_pRenewQuantity = this.GetValue<int>("renew_quantity", 1);
            m_pRenewProbability = this.GetValue<float>("renew_probability", 1.0f);
            m_pMaxQuantity = this.GetValue<int>("max_quantity", 1);

            // tool_class defaults to TOOL_CLASS_NONE, the value TOOL_HANDS also names, so a source
            // without this key counts as extracted by hand.
            m_pToolClass = this.GetValue<int>("tool_class", Types.TOOL_CLASS_NONE);

            m_pLongExtractionPeriod = this.GetValue<float>("long_extraction_period", 1.0f);
            m_pLongExtractionQuantity = this.GetValue<int>("long_extraction_quantity", 2);
            m_pLongExtractionProbability = this.GetValue<float>("long_extraction_probability", 1.0f);

            m_pResourceSourceType = this.GetValue<int>("resource_source_type", Types.RESOURCE_SOURCE_STANDART);

            // Cast from int like baseRandomMode, so a missing key gives the OutOfResourceAction
            // member with value 0.
            m_pOutOfResourceAction = (OutOfResourceAction)this.GetValue<int>("out_of_resource_action", 0);
        }

        public override void Prepare()
        {
            base.Prepare();

            // resource is null if the id names an info that is not an ItemInfo, while resourceId
            // keeps the raw id either way.
            m_pResource = InfoManager.GetInfo(m_pResourceId) as ItemInfo;
        }


        /// <summary>
        /// These fields are private, unlike those of the other infos here, so subclasses can reach
        /// them only through the properties.
        /// </summary>
        private ItemInfo    m_pResource;
        private int         m_pResourceId = -1;

        private bool        m_pRenewable;
        private float       m_pRenewEveryTime = 1.0f;
        private float       m_pRenewProbability = 1.0f;
        private int         m_pRenewQuantity = 1;
        private int         m_pMaxQuantity = 1;

        private bool        m_pUnlimited;

        private int         m_pToolClass;

        private float       m_pLongExtractionPeriod = 1.0f;
        private int         m_pLongExtractionQuantity = 2;
        private float       m_pLongExtractionProbability = 1.0f;
        
        private int         m_pResourceSourceType;

        private OutOfResourceAction m_pOutOfResourceAction;

        #region Properties

        public bool isRenewable
        {
            get
            {
                return m_pRenewable;
            }
        }

        public bool isUnlimited
        {
            get
            {
                return m_pUnlimited;
            }
        }

        // Renewing

        public float renewEveryTime
        {
            get
            {
                return m_pRenewEveryTime;
            }
        }

        public int renewQuantity
        {
            get
            {
                return m_pRenewQuantity;
            }
        }

        public float renewProbability
        {
            get
            {
                return m_pRenewProbability;
            }
        }

        public int maxQuantity
        {
            get
            {
                return m_pMaxQuantity;
            }
        }


        public int toolClass
        {
            get
            {
                return m_pToolClass;
            }
        }


        public float longExtractionPeriod
        {
            get
            {
                return m_pLongExtractionPeriod;
            }
        }

        public int longExtractionQuantity
        {
            get
            {
                return m_pLongExtractionQuantity;
            }
        }

        public float longExtractionProbability
        {
            get
            {
                return m_pLongExtractionProbability;
            }
        }


        public int resourceSourceType
        {
            get
            {
                return m_pResourceSourceType;
            }
        }


        public ItemInfo resource
        {
            get
            {
                return m_pResource;
            }
        }

        public int resourceId
        {
            get
            {
                return m_pResourceId;
            }
        }


        public OutOfResourceAction outOfResourceAction
        {
            get
            {
                return m_pOutOfResourceAction;
            }
        }

        #endregion
    }

    // ---------------------------------------------------
    // Tools

    public class CampfireInfo
    : PropsInfo
    {
        public CampfireInfo(int id, ValueDictionary parameters)
        : base(id, parameters)
        {
            // temperature_bonus is required and read as a Vector3.
            m_pTemperatureBonus = (Vector3)m_pParameters["temperature_bonus"];

            m_pBurnsDamage = m_pParameters.GetValue<Vector3>("burns_damage", Vector3.zero);
            // Only the x component goes through HoursToSeconds; y and z are kept as read.
            m_pBurnsDamage.x = Tools.HoursToSeconds(m_pBurnsDamage.x);

            // damage is also converted. energy_consumption_time is converted too, and it has no
            // default, so it is required.
            m_pDamage = Tools.HoursToSeconds(m_pParameters.GetValue<float>("damage", 0.0f));

            m_pEnergyConsumptionTime = Tools.HoursToSeconds((float)m_pParameters["energy_consumption_time"]);

            // destroy_on_out_of_resource defaults to true and energy_resource to 1.0.
            m_pDestroyOnOutOfResource = m_pParameters.GetValue<bool>("destroy_on_out_of_resource", true);

            m_pEnergyResource = m_pParameters.GetValue<float>("energy_resource", 1.0f);
        }

        /// <summary>
        /// energy_items is required. Any id that does not resolve to an ItemInfo is skipped without
        /// error. The list is appended to and never cleared, so calling Prepare twice would
        /// duplicate entries.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();

            // List<int>
            var energyItems = m_pParameters["energy_items"].ToList().ToList<int>();
            for(int i = 0; i < energyItems.Count; ++i)
            {
                ItemInfo info = InfoManager.GetInfo(energyItems[i]) as ItemInfo;
                if(info != null)
                {
                    m_pEnergyItems.Add(info);
                }
            }
        }


        protected float             m_pDamage;
        protected float             m_pEnergyConsumptionTime;
        protected Vector3           m_pTemperatureBonus = Vector3.zero;
        protected Vector3           m_pBurnsDamage = Vector3.zero;

        protected float             m_pEnergyResource = 1.0f;

        protected bool              m_pDestroyOnOutOfResource = true;

        protected List<ItemInfo>    m_pEnergyItems = new List<ItemInfo>(1);

        #region Properties

        public bool destroyOnOutOfResource
        {
            get
            {
                return m_pDestroyOnOutOfResource;
            }
        }

        public float energyResource
        {
            get
            {
                return m_pEnergyResource;
            }
        }

        /// <summary>
        /// Already in the units HoursToSeconds produced in the constructor.
        /// </summary>
        public float energyConsumptionTime
        {
            get
            {
                return m_pEnergyConsumptionTime;
            }
        }


        public Vector3 temperatureBonus
        {
            get
            {
                return m_pTemperatureBonus;
            }
        }

        /// <summary>
        /// x holds the converted value; y and z are as configured.
        /// </summary>
        public Vector3 burnsDamage
        {
            get
            {
                return m_pBurnsDamage;
            }
        }


        public float damage
        {
            get
            {
                return m_pDamage;
            }
        }


        /// <summary>
        /// Returns the stored list itself, so changes made by callers affect this info.
        /// </summary>
        public List<ItemInfo> energyItems
        {
            get
            {
                return m_pEnergyItems;
            }
        }

        #endregion
    }

    public class LightSourceInfo
    : PropsInfo
    {
        /// <summary>
        /// Same energy setup as CampfireInfo but without burns or damage, plus an optional
        /// activation_sound that defaults to empty.
        /// </summary>
        public LightSourceInfo(int id, ValueDictionary parameters)
        : base(id, parameters)
        {
            m_pTemperatureBonus = (Vector3)m_pParameters["temperature_bonus"];

            m_pEnergyConsumptionTime = Tools.HoursToSeconds((float)m_pParameters["energy_consumption_time"]);

            m_pDestroyOnOutOfResource = m_pParameters.GetValue<bool>("destroy_on_out_of_resource", true);

            m_pEnergyResource = m_pParameters.GetValue<float>("energy_resource", 1.0f);

            m_pActivationSound = this.GetValue<string>("activation_sound", string.Empty);
        }

        /// <summary>
        /// Same rules as CampfireInfo.Prepare: energy_items is required, unresolvable ids are
        /// skipped, and entries are appended without clearing.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();

            // List<int>
            var energyItems = m_pParameters["energy_items"].ToList().ToList<int>();
            for(int i = 0; i < energyItems.Count; ++i)
            {
                ItemInfo info = InfoManager.GetInfo(energyItems[i]) as ItemInfo;
                if(info != null)
                {
                    m_pEnergyItems.Add(info);
                }
            }
        }


        protected Vector3 m_pTemperatureBonus;
        protected float   m_pEnergyConsumptionTime;

        protected float   m_pEnergyResource = 1.0f;

        protected bool    m_pDestroyOnOutOfResource = true;

        protected string  m_pActivationSound = string.Empty;

        protected List<ItemInfo> m_pEnergyItems = new List<ItemInfo>(1);

        #region Properties

        public string activationSound
        {
            get
            {
                return m_pActivationSound;
            }
        }


        public bool destroyOnOutOfResource
        {
            get
            {
                return m_pDestroyOnOutOfResource;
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


        public Vector3 temperatureBonus
        {
            get
            {
                return m_pTemperatureBonus;
            }
        }

        public List<ItemInfo> energyItems
        {
            get
            {
                return m_pEnergyItems;
            }
        }

        #endregion
    }
}
