/*
 * Base data for every character: health, death state, faction, enemy factions and an inventory
 * created with the character. Serialize nests the character fields under a "chr" dictionary beside
 * the inventory, and Deserialize reads them back in the same shape. Damage lowers health through
 * the clamping setter. Update then notices a character with no health left that is not yet dead
 * and calls Die once, which marks it dead and notifies the scene entity.
 */
using Pathfinding.Serialization.JsonFx;

using UnityEngine;
namespace fs
{
    public abstract class ChrData : EntityData
    {
        protected bool m_pDead;
        protected float m_pHealth;            
        protected Faction m_pFaction;
        protected Faction m_pEnemies;

        public ChrData(ChrInfo info) : base(info)
        {
            m_pHealth = info.maxHealth;            
            m_pFaction = info.faction;
            // Enemies of None means the faction's default enemies are used.
            m_pEnemies = info.enemies == Faction.None ? ChrTools.GetDefaultEnemiesOf(m_pFaction) : info.enemies;
            m_pInventory = new Inventory(this);
        }

        public override Value Serialize()
        {
            ValueDictionary _out = base.Serialize().ToDictionary();
            _out["inventory"] = m_pInventory.Serialize();

            ValueDictionary _chr = new ValueDictionary();
            _chr["dead"] = m_pDead;
            _chr["health"] = m_pHealth;
            _chr["faction"] = (int)m_pFaction;
            _chr["enemies"] = (int)m_pEnemies;
            // The character fields are saved as one nested dictionary, which Deserialize expects
            // under the "chr" key.
            _out["chr"] = _chr;

            return _out;
        }

        public override bool Deserialize(Value value)
        {
            base.Deserialize(value);            
            // Restores the inventory that the constructor already created, rather than making a
            // new one.
            m_pInventory.Deserialize(value["inventory"]);

            ValueDictionary _chr = value["chr"].ToDictionary();
            m_pDead = (bool)_chr["dead"];
            m_pHealth = (float)_chr["health"];
            m_pFaction = (Faction)_chr["faction"].ToInt();
            m_pEnemies = (Faction)_chr["enemies"].ToInt();
            return true;
        }
        
        public virtual void ReceiveDamage(DamageData damageData)
        {
            // The health setter then clamps the value into 0..maxHealth. For example, 30 health
            // taking 50 damage is stored as 0, which makes isDying true for the next Update.
            health = Tools.ClampNoneZero(health - damageData.damage);
        }

        public virtual BulletData CreateBulletData(WeaponItemData weapon = null)
        {
            return null;
        }

        /// <summary>
        /// Setting m_pDead makes isDying false, so Update calls Die only once. Overrides call this
        /// first and then add their own behaviour.
        /// </summary>
        public virtual bool Die()
        {
            m_pDead = true;
            m_pHealth = 0f;
            chr.OnDie();
            return isDead;
        }

        public override bool UseItem(InventoryItem item)
        {
            return false;
        }

        /// <summary>
        /// Death is deferred to the update step rather than run inside ReceiveDamage.
        /// </summary>
        public override void Update()
        {
            //is it time to die?
            if (isDying)
                Die();
        }

        public ChrInfo chrInfo
        {
            get { return entityInfo as ChrInfo; }
        }

        public virtual float maxHealth
        {
            get { return chrInfo.maxHealth; }
        }

        public virtual float defence
        {
            get { return chrInfo.defence; }
        }

        public virtual float unarmedDamage
        {
            get { return chrInfo.unarmedDamage; }
        }

        public virtual float damage
        {
            get { return unarmedDamage; }
        }

        public virtual float defenceFactor
        {
            get { return 1f; }
        }

        public virtual float damageFactor
        {
            get { return 1f; }
        }
        
        public virtual float health
        {
            get { return m_pHealth; }
            // Keeps health in 0..maxHealth whatever value is assigned.
            set { m_pHealth = Mathf.Clamp(value, 0f, maxHealth); }
        }

        public virtual int money
        {
            get { return inventory.money; }
        }

        public virtual float visionDistance
        {
            get { return chrInfo.visionDistance; }
        }

        public virtual float visionAngle
        {
            get { return chrInfo.visionAngle; }
        }

        public virtual float visionNearRadius
        {
            get { return chrInfo.visionNearRadius; }
        }

        public virtual float phaseVisionDistanceLimit
        {
            get { return chrInfo.phaseVisionDistanceLimit; }
        }

        public virtual float phaseVisionAngleLimit
        {
            get { return chrInfo.phaseVisionAngleLimit; }
        }

        public virtual float phaseVisionNearRadiusLimit
        {
            get { return chrInfo.phaseVisionNearRadiusLimit; }
        }

        public virtual Vector3 moveNoise
        {
            get { return chrInfo.moveNoise; }
        }

        public virtual Vector3 phaseMoveNoiseLimit
        {
            get { return chrInfo.phaseMoveNoiseLimit; }
        }

        public virtual float throwRange
        {
            get { return chrInfo.throwRange; }
        }

        public virtual float rangedAttackRange
        {
            get { return chrInfo.rangedAttackRange; }
        }

        public virtual float rangedAttackRangeMin
        {
            get { return chrInfo.rangedAttackRangeMin; }
        }

        public virtual float meleeAttackAngle
        {
            get { return chrInfo.meleeAttackAngle; }
        }
        
        public virtual float meleeAttackRange
        {
            get { return chrInfo.meleeAttackRange; }
        }

        public virtual float meleeHitRange
        {
            get { return chrInfo.meleeHitRange; }
        }

        public virtual float meleePushBodyForce
        {
            get { return chrInfo.meleePushBodyForce; }
        }

        public virtual ArmedType armedType
        {
            get { return ArmedType.Unarmed; }
        }

        public virtual float attackNoiseDistance
        {
            get { return chrInfo.meleeAttackNoiseDistance; }
        }

        public bool isDying
        {
            // True only between health reaching zero and Die running.
            get { return m_pHealth <= 0f && !m_pDead; }
        }

        public bool isDead
        {
            get { return m_pDead; }
        }

        public bool inDieProcess
        {
            get { return isDying || isDead; }
        }

        public Faction faction
        {
            get { return m_pFaction; }
            set
            {
                if (m_pFaction == value)
                    return;

                // This check uses the old faction, so it must run before the assignment. Enemies
                // still at the old faction's defaults follow the new faction, while a custom enemy
                // set is kept.
                if (m_pEnemies == ChrTools.GetDefaultEnemiesOf(m_pFaction))
                    m_pEnemies = ChrTools.GetDefaultEnemiesOf(value);
                    
                m_pFaction = value;
            }
        }

        public Faction enemies
        {
            get { return m_pEnemies; }
            set { m_pEnemies = value; }
        }

        public Chr chr
        {
            get { return entity as Chr; }
        }
    }
}
