/*
 * Reads the settings that character types share from a parameter dictionary: vision, movement
 * speeds, melee and ranged reach, health and defence, movement noise and faction. It exposes them
 * as read-only properties. Everything is read once in this constructor, and AIInfo and PlayerInfo
 * call it through base before reading their own keys. AIInfo also uses maxHealth as a fallback.
 * Most keys are read through the indexer and cast with no default, and the rest go through
 * GetValue with an explicit default.
 */
using UnityEngine;

namespace fs
{
    public class ChrInfo : EntityInfo
    {
        #region Variables Declaration

        /// <summary>
        /// Vision reach, cone angle and near radius are copied as read, with no unit conversion or
        /// validation.
        /// </summary>
        protected float m_pVisionDistance;
        protected float m_pVisionAngle;
        protected float m_pVisionNearRadius;

        protected float m_pPhaseVisionDistanceLimit;
        protected float m_pPhaseVisionAngleLimit;
        protected float m_pPhaseVisionNearRadiusLimit;

        protected float m_pMinSpeedThreshold;

        protected float m_pWalkSpeed;
        protected float m_pRunSpeed;
        protected float m_pCrouchSpeed;

        protected float m_pMeleeAttackAngle;
        protected float m_pMeleeAttackRange;
        protected float m_pMeleeAttackNoiseDistance;
        protected float m_pMeleeHitRange;
        protected float m_pMeleePivotHitRadius;

        protected float m_pPushBodyForce;
        protected float m_pMeleePushBodyForce;

        protected float m_pRangedAttackRange;
        protected float m_pRangedAttackRangeMin;

        protected float m_pThrowRange;

        protected float m_pMaxHealth;
        protected float m_pDefence;
        protected float m_pUnarmedDamage;
        protected float m_pDefenceSkillFactor;
        protected float m_pDamageAbsorption;

        /// <summary>
        /// Both zero initializers are overwritten in the constructor, where GetValue passes
        /// Vector3.zero again as the default.
        /// </summary>
        protected Vector3 m_pMoveNoise = Vector3.zero;
        protected Vector3 m_pPhaseMoveNoiseLimit = Vector3.zero;

        /// <summary>
        /// m_pFaction is the character's own faction, and m_pEnemies is read as a separate Faction
        /// value that defaults to Faction.None.
        /// </summary>
        protected Faction m_pFaction;
        protected Faction m_pEnemies;

        #endregion

        #region Constructor

        public ChrInfo(int id,ValueDictionary parameters) : base(id, parameters)
        {
            // These keys go through the indexer and are cast to float with no fallback value
            // supplied, unlike the GetValue reads further down.
            m_pVisionDistance = (float)(m_pParameters["vision_distance"]);
            m_pVisionAngle = (float)(m_pParameters["vision_angle"]);
            m_pVisionNearRadius = (float)(m_pParameters["vision_near_radius"]);

            m_pPhaseVisionDistanceLimit = (float)(m_pParameters["phase_vision_distance_limit"]);
            m_pPhaseVisionAngleLimit = (float)(m_pParameters["phase_vision_angle_limit"]);
            m_pPhaseVisionNearRadiusLimit = (float)(m_pParameters["phase_vision_near_radius_limit"]);

            m_pMinSpeedThreshold = (float)(m_pParameters["min_speed_threshold"]);

            m_pWalkSpeed = (float)(m_pParameters["walk_speed"]);
            m_pRunSpeed = (float)(m_pParameters["run_speed"]);
            m_pCrouchSpeed = (float)(m_pParameters["crouch_speed"]);

            m_pMeleeAttackAngle = (float)(m_pParameters["melee_attack_angle"]);
            m_pMeleeAttackRange = (float)(m_pParameters["melee_attack_range"]);
            // This is an optional read with a default of 0, unlike the melee keys around it, which
            // are read without one.
            m_pMeleeAttackNoiseDistance = m_pParameters.GetValue<float>("melee_attack_noise_distance", 0.0f);
            m_pMeleeHitRange = (float)(m_pParameters["melee_hit_range"]);

            m_pMeleePushBodyForce = (float)(m_pParameters["melee_push_body_force"]);
            m_pPushBodyForce = (float)(m_pParameters["push_body_force"]);

            // The default here is 0.25, the only non-zero fallback in this constructor.
            m_pMeleePivotHitRadius = m_pParameters.GetValue<float>("melee_pivot_hit_radius", 0.25f);

            m_pThrowRange = m_pParameters.GetValue<float>("throw_range", 0.0f);

            // Ranged reach and its minimum both default to 0, so characters without these entries
            // get zero range.
            m_pRangedAttackRange = m_pParameters.GetValue<float>("ranged_attack_range", 0.0f);
            m_pRangedAttackRangeMin = m_pParameters.GetValue<float>("ranged_attack_range_min", 0.0f);

            // maxHealth is set here, before any derived constructor body runs, which is what lets
            // AIInfo use it as its stun fallback.
            m_pMaxHealth = (float)(m_pParameters["max_health"]);
            m_pDefence = (float)(m_pParameters["defence"]);
            m_pDefenceSkillFactor = (float)(m_pParameters["defence_skill_factor"]);
            m_pDamageAbsorption = (float)(m_pParameters["damage_absorption"]);

            m_pUnarmedDamage = (float)(m_pParameters["unarmed_damage"]);

            // Movement noise is kept as a Vector3 and read through the inherited GetValue helper,
            // with a zero vector as the default.
            m_pMoveNoise = GetValue<Vector3>("move_noise_distance", Vector3.zero);
            m_pPhaseMoveNoiseLimit = GetValue<Vector3>("phase_move_noise_distance_limit", Vector3.zero);

            // faction is required and converted with ToInt before the enum cast. enemies goes
            // through GetValue<Faction> and falls back to Faction.None.
            m_pFaction = (Faction)(m_pParameters["faction"].ToInt());
            m_pEnemies = GetValue<Faction>("enemies", Faction.None);
        }

        #endregion

        #region Properties

        /// <summary>
        /// No property has a setter, so the values stay as the constructor read them unless a
        /// subclass writes the protected fields.
        /// </summary>
        public float visionDistance
        {
            get { return m_pVisionDistance; }
        }

        public float visionAngle
        {
            get { return m_pVisionAngle; }
        }

        public float visionNearRadius
        {
            get { return m_pVisionNearRadius; }
        }

        public float phaseVisionDistanceLimit
        {
            get { return m_pPhaseVisionDistanceLimit; }
        }

        public float phaseVisionAngleLimit
        {
            get { return m_pPhaseVisionAngleLimit; }
        }

        public float phaseVisionNearRadiusLimit
        {
            get { return m_pPhaseVisionNearRadiusLimit; }
        }

        public float minSpeedThreshold
        {
            get { return m_pMinSpeedThreshold; }
        }

        public float walkSpeed
        {
            get { return m_pWalkSpeed; }
        }

        public float runSpeed
        {
            get { return m_pRunSpeed; }
        }

        public float crouchSpeed
        {
            get { return m_pCrouchSpeed; }
        }

        public float meleeAttackAngle
        {
            get { return m_pMeleeAttackAngle; }
        }

        public float meleeAttackRange
        {
            get { return m_pMeleeAttackRange; }
        }

        public float meleeAttackNoiseDistance
        {
            get { return m_pMeleeAttackNoiseDistance; }
        }

        public float meleeHitRange
        {
            get { return m_pMeleeHitRange; }
        }

        public float meleePivotHitRadius
        {
            get { return m_pMeleePivotHitRadius; }
        }

        public float pushBodyForce
        {
            get { return m_pPushBodyForce; }
        }

        public float meleePushBodyForce
        {
            get { return m_pMeleePushBodyForce; }
        }

        public float rangedAttackRange
        {
            get { return m_pRangedAttackRange; }
        }

        public float rangedAttackRangeMin
        {
            get { return m_pRangedAttackRangeMin; }
        }

        public float throwRange
        {
            get { return m_pThrowRange; }
        }

        public float maxHealth
        {
            get { return m_pMaxHealth; }
        }

        public float defence
        {
            get { return m_pDefence; }
        }

        public float unarmedDamage
        {
            get { return m_pUnarmedDamage; }
        }

        public float defenceSkillFactor
        {
            get { return m_pDefenceSkillFactor; }
        }
        public float damageAbsorption
        {
            get { return m_pDamageAbsorption; }
        }

        public Vector3 moveNoise
        {
            get { return m_pMoveNoise; }
        }

        public Vector3 phaseMoveNoiseLimit
        {
            get { return m_pPhaseMoveNoiseLimit; }
        }


        public Faction faction
        {
            get { return m_pFaction; }
        }

        public Faction enemies
        {
            get { return m_pEnemies; }
        }

        #endregion
    }
}
