/*
 * Reads the player character's settings on top of the ChrInfo data: sex, base stamina, a fixed set
 * of skill levels, survival timers, per-condition health and accuracy effects, and a set of skill
 * factor values. The constructor does all the parsing and converts hour-based entries into
 * seconds. Skill levels live in a string-keyed dictionary read through GetSkill, and everything
 * else is exposed as read-only properties. Most keys are read through the indexer with no default.
 * Only sex, stamina, the two resting factors, the two hearing values and the run temperature bonus
 * have fallbacks.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    public class PlayerInfo : ChrInfo
    {
        #region Variables Declaration

        protected Sex m_pSex;

        protected float m_pBaseStamina;

        /// <summary>
        /// Hunger and dehydration each pair a duration in seconds with a resting factor that is
        /// stored unconverted.
        /// </summary>
        protected float m_pHungerTime;
        protected float m_pHungerRestingFactor;

        protected float m_pDehydrationTime;
        protected float m_pDehydrationRestingFactor;

        /// <summary>
        /// Both fatigue values are stored in seconds after the conversion in the constructor.
        /// </summary>
        protected float m_pFatigueRestingTime;
        protected float m_pFatigueTime;

        protected float m_pHealthRestingInHour;

        protected float m_pTemperatureTime;
        /// <summary>
        /// The threshold is stored as read, without the hours-to-seconds conversion applied to the
        /// temperature time.
        /// </summary>
        protected float m_pTemperatureThreshold;

        /// <summary>
        /// Hearing range and its phase limit come from optional keys and default to 0.
        /// </summary>
        protected float m_pHearingRange;
        protected float m_pPhaseHearingRangeLimit;

        protected float m_pExplosivesSkillFactor;
        protected float m_pFirearmSkillFactor;
        protected float m_pMeleeSkillFactor;
        protected float m_pBioSkillFactor;
        protected float m_pTechSkillFactor;
        protected float m_pUnarmedSkillFactor;

        protected float m_pHearingSkillFactor;

        protected float m_pVisionDistanceSkillFactor;
        protected float m_pVisionAngleSkillFactor;
        protected float m_pVisionNearSkillFactor;

        protected Vector3 m_pStealthMoveSkillFactor;

        protected Vector2 m_pEnduranceSkillFactor;

        protected float m_pStrengthWeightSkillFactor;
        protected float m_pStrengthUnarmedSkillFactor;
        protected float m_pStrengthMeleeSkillFactor;

        protected float m_pResistanceTemperatureMultiplierSkillFactor;

        /// <summary>
        /// All components of these Vector3 entries are scaled from hours to seconds in the
        /// constructor.
        /// </summary>
        protected Vector3 m_pInfluenceHungerHealthTime;
        protected Vector3 m_pInfluenceDehydrationHealthTime;
        protected Vector3 m_pInfluenceBleedingHealthTime;
        protected Vector3 m_pInfluencePoisoningHealthTime;
        protected Vector3 m_pInfluenceBurnsHealthTime;
        protected Vector3 m_pInfluenceTemperatureHealthTime;

        /// <summary>
        /// The same hours-to-seconds scaling is applied to both components of these Vector2 values.
        /// </summary>
        protected Vector2 m_pInfluencePoisoningDehydrationTime;
        protected Vector2 m_pInfluencePoisoningFatigueTime;

        /// <summary>
        /// The accuracy effects are copied with no unit conversion, unlike the influence timers.
        /// </summary>
        protected Vector3 m_pAccuracyAffectionBleeding;
        protected Vector3 m_pAccuracyAffectionBurns;
        protected Vector3 m_pAccuracyAffectionFatigue;
        protected Vector3 m_pAccuracyAffectionFractures;
        protected Vector3 m_pAccuracyAffectionTemperature;

        protected Vector3 m_pMeleeAffection;
        protected float m_pArmorAffection;

        /// <summary>
        /// The run temperature bonus defaults to 0 when the key is absent.
        /// </summary>
        protected float m_pRunTemperatureBonus;

        /// <summary>
        /// Skill levels keyed by name. The dictionary is created with the object so the constructor
        /// can fill it, and it holds byte values from 0 to 255.
        /// </summary>
        protected Dictionary<string, byte> m_pSkills = new Dictionary<string, byte>();

        #endregion

        #region Constructor

        public PlayerInfo(int id,ValueDictionary parameters) : base(id, parameters)
        {
            // sex is read as an int, 0 when absent, and cast to the Sex enum without a check that
            // it names a defined member.
            m_pSex = (Sex)parameters.GetValue<int>("sex", 0);

            // Stamina is optional with a default of 100 and is stored without conversion.
            m_pBaseStamina = parameters.GetValue<float>("stamina", 100.0f);

            // Skills come from a nested dictionary under the skills key. Each of the nineteen
            // names below is read through its indexer with no default and narrowed to a byte.
            ValueDictionary skills = parameters["skills"].ToDictionary();
            // In an unchecked context the (byte) cast keeps only the low eight bits, so a level of
            // 300 would be stored as 44 and -1 as 255.
            m_pSkills["stealth"] = (byte)skills["stealth"].ToInt();
            m_pSkills["lockpick"] = (byte)skills["lockpick"].ToInt();
            m_pSkills["crafting"] = (byte)skills["crafting"].ToInt();
            m_pSkills["armor"] = (byte)skills["armor"].ToInt();
            m_pSkills["explosives"] = (byte)skills["explosives"].ToInt();
            m_pSkills["tech_weapon"] = (byte)skills["tech_weapon"].ToInt();
            m_pSkills["bio_weapon"] = (byte)skills["bio_weapon"].ToInt();
            m_pSkills["firearm_weapon"] = (byte)skills["firearm_weapon"].ToInt();
            m_pSkills["melee_weapon"] = (byte)skills["melee_weapon"].ToInt();
            m_pSkills["unarmed"] = (byte)skills["unarmed"].ToInt();

            m_pSkills["luck"] = (byte)skills["luck"].ToInt();

            m_pSkills["resistance"] = (byte)skills["resistance"].ToInt();
            m_pSkills["endurance"] = (byte)skills["endurance"].ToInt();
            m_pSkills["strength"] = (byte)skills["strength"].ToInt();

            m_pSkills["intelligence"] = (byte)skills["intelligence"].ToInt();
            m_pSkills["vision"] = (byte)skills["vision"].ToInt();
            m_pSkills["hearing"] = (byte)skills["hearing"].ToInt();

            m_pSkills["gathering"] = (byte)skills["gathering"].ToInt();
            m_pSkills["building"] = (byte)skills["building"].ToInt();

            // Timer keys are given in hours and stored in seconds through Tools.HoursToSeconds.
            // The resting factors default to 1.0.
            m_pHungerTime = Tools.HoursToSeconds((float)(parameters["hunger_time"]));
            m_pHungerRestingFactor = parameters.GetValue<float>("hunger_resting_factor", 1.0f);
            m_pDehydrationTime = Tools.HoursToSeconds((float)(parameters["dehydration_time"]));
            m_pDehydrationRestingFactor = parameters.GetValue<float>("dehydration_resting_factor", 1.0f);

            m_pFatigueTime = Tools.HoursToSeconds((float)(parameters["fatigue_time"]));
            m_pFatigueRestingTime = Tools.HoursToSeconds((float)(parameters["fatigue_resting_time"]));

            m_pHealthRestingInHour = Tools.HoursToSeconds((float)(parameters["health_resting_in_hour"]));

            m_pTemperatureTime = Tools.HoursToSeconds((float)(parameters["temperature_time"]));
            m_pTemperatureThreshold = (float)(parameters["temperature_threshold"]);

            // Each component is multiplied by Consts.C_SECONDS_IN_HOUR, so an entry of (1, 2, 0.5)
            // is stored as 1, 2 and 0.5 times that constant.
            m_pInfluenceHungerHealthTime = parameters["influence_hunger_health_time"].ToVector3() * Consts.C_SECONDS_IN_HOUR;
            m_pInfluenceDehydrationHealthTime = parameters["influence_dehydration_health_time"].ToVector3() * Consts.C_SECONDS_IN_HOUR;
            m_pInfluenceBleedingHealthTime = parameters["influence_bleeding_health_time"].ToVector3() * Consts.C_SECONDS_IN_HOUR;
            m_pInfluencePoisoningHealthTime = parameters["influence_poisoning_health_time"].ToVector3() * Consts.C_SECONDS_IN_HOUR;
            m_pInfluenceBurnsHealthTime = parameters["influence_burns_health_time"].ToVector3() * Consts.C_SECONDS_IN_HOUR;
            m_pInfluenceTemperatureHealthTime = parameters["influence_temperature_health_time"].ToVector3() * Consts.C_SECONDS_IN_HOUR;
            // The two poisoning effects are Vector2 values, converted with ToVector2 and scaled
            // the same way.
            m_pInfluencePoisoningDehydrationTime = parameters["influence_poisoning_dehydration_time"].ToVector2() * Consts.C_SECONDS_IN_HOUR;
            m_pInfluencePoisoningFatigueTime = parameters["influence_poisoning_fatigue_time"].ToVector2() * Consts.C_SECONDS_IN_HOUR;

            // These values are cast straight to Vector3 rather than going through ToVector3, and
            // no time scaling is applied.
            m_pAccuracyAffectionBleeding = (Vector3)m_pParameters["accuracy_affection_bleeding"];
            m_pAccuracyAffectionBurns = (Vector3)m_pParameters["accuracy_affection_burns"];
            m_pAccuracyAffectionFatigue = (Vector3)m_pParameters["accuracy_affection_fatigue"];
            m_pAccuracyAffectionFractures = (Vector3)m_pParameters["accuracy_affection_fractures"];
            m_pAccuracyAffectionTemperature = (Vector3)m_pParameters["accuracy_affection_temperature"];

            m_pMeleeAffection = (Vector3)m_pParameters["melee_affection"];
            // Armor affection is a single float, unlike the Vector3 melee affection above it.
            m_pArmorAffection = (float)m_pParameters["armor_affection"];

            // Skill factors are read as plain floats with no default. How they combine with skill
            // levels is decided by whatever reads the properties.
            m_pExplosivesSkillFactor = (float)m_pParameters["explosives_skill_factor"];
            m_pFirearmSkillFactor = (float)m_pParameters["firearm_skill_factor"];
            m_pMeleeSkillFactor = (float)m_pParameters["melee_skill_factor"];
            m_pBioSkillFactor = (float)m_pParameters["bio_skill_factor"];
            m_pTechSkillFactor = (float)m_pParameters["tech_skill_factor"];
            m_pUnarmedSkillFactor = (float)m_pParameters["unarmed_skill_factor"];

            // Hearing and the three vision factors are read the same way, as required floats.
            m_pHearingSkillFactor = (float)m_pParameters["hearing_skill_factor"];

            m_pVisionDistanceSkillFactor = (float)m_pParameters["vision_distance_skill_factor"];
            m_pVisionAngleSkillFactor = (float)m_pParameters["vision_angle_skill_factor"];
            m_pVisionNearSkillFactor = (float)m_pParameters["vision_near_skill_factor"];

            // The stealth movement factor is a Vector3 and the endurance factor a Vector2, both
            // cast directly from the stored value.
            m_pStealthMoveSkillFactor = (Vector3)m_pParameters["stealth_move_skill_factor"];

            m_pEnduranceSkillFactor = (Vector2)m_pParameters["endurance_skill_factor"];

            // The three strength factors and the resistance factor follow the same required-float
            // pattern.
            m_pStrengthWeightSkillFactor = (float)m_pParameters["strength_weight_skill_factor"];
            m_pStrengthUnarmedSkillFactor = (float)m_pParameters["strength_unarmed_skill_factor"];
            m_pStrengthMeleeSkillFactor = (float)m_pParameters["strength_melee_skill_factor"];

            m_pResistanceTemperatureMultiplierSkillFactor = (float)m_pParameters["resistance_temperature_multiplier_skill_factor"];

            // These optional values are read through the inherited GetValue with 0 as the default.
            m_pHearingRange = GetValue<float>("hearing_range", 0.0f);
            m_pPhaseHearingRangeLimit = GetValue<float>("phase_hearing_range_limit", 0.0f);

            m_pRunTemperatureBonus = GetValue<float>("run_temperature_bonus", 0.0f);
        }

        #endregion

        /// <summary>
        /// Looks the name up in m_pSkills. Only the nineteen names filled in the constructor exist,
        /// so any other id throws KeyNotFoundException.
        /// </summary>
        public byte GetSkill(string id)
        {
            return m_pSkills[id];
        }

        #region Properties

        /// <summary>
        /// Values are fixed once the constructor finishes, and none of these properties has a
        /// setter.
        /// </summary>
        public Sex sex
        {
            get { return m_pSex; }
        }

        public float baseStamina
        {
            get { return m_pBaseStamina; }
        }

        /// <summary>
        /// The timer properties return seconds, because the constructor converted them from hours.
        /// </summary>
        public float hungerTime
        {
            get { return m_pHungerTime; }
        }

        public float dehydrationTime
        {
            get { return m_pDehydrationTime; }
        }

        public float hungerRestingFactor
        {
            get { return m_pHungerRestingFactor; }
        }

        public float dehydrationRestingFactor
        {
            get { return m_pDehydrationRestingFactor; }
        }

        public float fatigueTime
        {
            get { return m_pFatigueTime; }
        }

        public float fatigueRestingTime
        {
            get { return m_pFatigueRestingTime; }
        }

        public float healthRestingInHour
        {
            get { return m_pHealthRestingInHour; }
        }

        public float temperatureTime
        {
            get { return m_pTemperatureTime; }
        }

        public float temperatureThreshold
        {
            get { return m_pTemperatureThreshold; }
        }

        /// <summary>
        /// Each component of the influence timers is in seconds.
        /// </summary>
        public Vector3 influenceHungerHealthTime
        {
            get { return m_pInfluenceHungerHealthTime; }
        }

        public Vector3 influenceDehydrationHealthTime
        {
            get { return m_pInfluenceDehydrationHealthTime; }
        }

        public Vector3 influenceBleedingHealthTime
        {
            get { return m_pInfluenceBleedingHealthTime; }
        }

        public Vector3 influencePoisoningHealthTime
        {
            get { return m_pInfluencePoisoningHealthTime; }
        }

        public Vector3 influenceBurnsHealthTime
        {
            get { return m_pInfluenceBurnsHealthTime; }
        }

        public Vector3 influenceTemperatureHealthTime
        {
            get { return m_pInfluenceTemperatureHealthTime; }
        }

        public Vector2 influencePoisoningDehydrationTime
        {
            get { return m_pInfluencePoisoningDehydrationTime; }
        }

        public Vector2 influencePoisoningFatigueTime
        {
            get { return m_pInfluencePoisoningFatigueTime; }
        }

        /// <summary>
        /// The accuracy affections return the configured vectors unchanged.
        /// </summary>
        public Vector3 accuracyAffectionBleeding
        {
            get { return m_pAccuracyAffectionBleeding; }
        }

        public Vector3 accuracyAffectionBurns
        {
            get { return m_pAccuracyAffectionBurns; }
        }

        public Vector3 accuracyAffectionFatigue
        {
            get { return m_pAccuracyAffectionFatigue; }
        }

        public Vector3 accuracyAffectionFractures
        {
            get { return m_pAccuracyAffectionFractures; }
        }

        public Vector3 accuracyAffectionTemperature
        {
            get { return m_pAccuracyAffectionTemperature; }
        }

        public Vector3 meleeAffection
        {
            get { return m_pMeleeAffection; }
        }

        public float armorAffection
        {
            get { return m_pArmorAffection; }
        }

        public float hearingRange
        {
            get { return m_pHearingRange; }
        }

        public float runTemperatureBonus
        {
            get { return m_pRunTemperatureBonus; }
        }

        /// <summary>
        /// The skill factor properties return the raw configured floats.
        /// </summary>
        public float explosivesSkillFactor
        {
            get { return m_pExplosivesSkillFactor; }
        }
        public float firearmSkillFactor
        {
            get { return m_pFirearmSkillFactor; }
        }
        public float meleeSkillFactor
        {
            get { return m_pMeleeSkillFactor; }
        }
        public float bioSkillFactor
        {
            get { return m_pBioSkillFactor; }
        }
        public float techSkillFactor
        {
            get { return m_pTechSkillFactor; }
        }
        public float unarmedSkillFactor
        {
            get { return m_pUnarmedSkillFactor; }
        }
        public float hearingSkillFactor
        {
            get { return m_pHearingSkillFactor; }
        }

        public float visionDistanceSkillFactor
        {
            get { return m_pVisionDistanceSkillFactor; }
        }
        public float visionAngleSkillFactor
        {
            get { return m_pVisionAngleSkillFactor; }
        }
        public float visionNearSkillFactor
        {
            get { return m_pVisionNearSkillFactor; }
        }

        public Vector3 stealthMoveSkillFactor
        {
            get { return m_pStealthMoveSkillFactor; }
        }


        /// <summary>
        /// Returns the two-component endurance vector read in the constructor.
        /// </summary>
        public Vector2 enduranceSkillFactor
        {
            get { return m_pEnduranceSkillFactor; }
        }
        public float strengthWeightSkillFactor
        {
            get { return m_pStrengthWeightSkillFactor; }
        }
        public float strengthUnarmedSkillFactor
        {
            get { return m_pStrengthUnarmedSkillFactor; }
        }
        public float strengthMeleeSkillFactor
        {
            get { return m_pStrengthMeleeSkillFactor; }
        }

        public float resistanceTemperatureMultiplierSkillFactor
        {
            get { return m_pResistanceTemperatureMultiplierSkillFactor; }
        }

        #endregion
    }
}
