/*
 * Loads the settings of an AI-controlled character on top of the character settings read by
 * ChrInfo, and exposes them as read-only properties. The constructor reads raw values from the
 * parameter dictionary. Prepare later resolves the weapon id into an item record through
 * InfoManager, so weaponItemInfo stays null until Prepare has run.
 */
using UnityEngine;

namespace fs
{
    public class AIInfo : ChrInfo
    {
        #region Variables Declaration

        protected int m_pWeaponItemId = -1;
        protected WeaponItemInfo m_pWeaponItemInfo;
        protected Vector2 m_pRunRange = Vector2.zero;
        protected bool m_pAlwaysIdle = false;
        protected bool m_pAlwaysVisible = false;

        protected float m_pRunMaxRange = 3;

        protected Vector4 m_pBleedingDamage = Vector4.zero;
        protected Vector4 m_pBurnsDamage = Vector4.zero;
        protected Vector4 m_pFractureDamage = Vector4.zero;
        protected Vector4 m_pPoisoningDamage = Vector4.zero;
        protected Vector4 m_pTemperatureDamage = Vector4.zero;

        protected float m_pStunBaseValue;

        #endregion

        #region Constructor

        /// <summary>
        /// The base constructor runs before this body, so m_pMaxHealth is already set when it
        /// serves as the fallback for stun_base_value. With max_health 80 and no stun_base_value
        /// key, stunBaseValue is 80.
        /// </summary>
        public AIInfo(int id,ValueDictionary parameters) : base(id, parameters)
        {
            // -1 is the default passed here, matching the field initializer.
            m_pWeaponItemId = GetValue<int>("weapon", -1);

            m_pRunRange = GetValue<Vector2>("run_range", Vector2.zero);

            m_pAlwaysIdle = GetValue<bool>("always_idle", false);
            m_pAlwaysVisible = GetValue<bool>("always_visible", false);

            m_pBleedingDamage = GetValue<Vector4>("bleeding_damage", Vector4.zero);
            m_pBurnsDamage = GetValue<Vector4>("burns_damage", Vector4.zero);
            m_pFractureDamage = GetValue<Vector4>("fracture_damage", Vector4.zero);
            m_pPoisoningDamage = GetValue<Vector4>("poisoning_damage", Vector4.zero);
            m_pTemperatureDamage = GetValue<Vector4>("temperature_damage", Vector4.zero);

            m_pStunBaseValue = GetValue<float>("stun_base_value", m_pMaxHealth);
        }

        #endregion

        public override void Prepare()
        {
            base.Prepare();
            // The as cast gives null when the item found is not a WeaponItemInfo, so readers of
            // weaponItemInfo need a null check even after Prepare.
            m_pWeaponItemInfo = InfoManager.GetItemInfo(m_pWeaponItemId) as WeaponItemInfo;
        }

        #region Properties

        public int weaponItemId
        {
            get { return m_pWeaponItemId; }
        }

        public WeaponItemInfo weaponItemInfo
        {
            get { return m_pWeaponItemInfo; }
        }

        public Vector2 runRange
        {
            get { return m_pRunRange; }
        }

        public bool alwaysIdle
        {
            get { return m_pAlwaysIdle; }
        }

        public bool alwaysVisible
        {
            get { return m_pAlwaysVisible; }
        }

        public Vector4 bleedingDamage
        {
            get { return m_pBleedingDamage; }
        }

        public Vector4 burnsDamage
        {
            get { return m_pBurnsDamage; }
        }

        public Vector4 fractureDamage
        {
            get { return m_pFractureDamage; }
        }

        public Vector4 poisoningDamage
        {
            get { return m_pPoisoningDamage; }
        }

        public Vector4 temperatureDamage
        {
            get { return m_pTemperatureDamage; }
        }

        public float stunBaseValue
        {
            get { return m_pStunBaseValue; }
        }

        #endregion
    }
}
