/*
 * Holds an explosive's data: timer, kind, damage, range, bleeding and burns vectors, and push
 * force. All are optional and are read in the constructor, with zero or timer defaults. Prepare
 * then looks up the explosion impact effect and explosion sound in InfoManager, so those two stay
 * null until it runs.
 */
using UnityEngine;

namespace fs
{
    public class ExplosiveItemInfo : ItemInfo
    {
		protected float m_pDamage;
		protected float m_pRange;
		protected float m_pTimerValue;
		protected EffectInfo m_pExplosionImpact;
		protected AudioItemInfo m_pExplosionSound;
		protected float m_pPushBodyForce;
		/// <summary>
		/// Field initializers run before the constructor, which writes the same defaults again when
		/// the keys are absent.
		/// </summary>
		protected Vector4 m_pBleeding = Vector4.zero;
		protected Vector4 m_pBurns = Vector4.zero;
		protected int m_pExplosiveType = Types.EXPLOSIVE_TIMER;

		public ExplosiveItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
			m_pTimerValue = GetValue<float>("timer_value", 0.0f);
			m_pExplosiveType = GetValue<int>("explosive_type", Types.EXPLOSIVE_TIMER);
			m_pDamage = GetValue<float>("damage", 0.0f);
			m_pRange = GetValue<float>("range", 0.0f);
			m_pBleeding = GetValue<Vector4>("bleeding", Vector4.zero);
			m_pBurns = GetValue<Vector4>("burns", Vector4.zero);
			m_pPushBodyForce = GetValue<float>("push_body_force", 0.0f);
		}

		public override void Prepare()
		{
            base.Prepare();

			// When the keys are absent, id 0 and an empty name are still passed to InfoManager,
			// and what comes back for those is up to InfoManager.
			int impactID = GetValue<int>("explosion_impact", 0);
			m_pExplosionImpact = InfoManager.GetImpactInfo(impactID);
			m_pExplosionSound = InfoManager.GetExplosionAudioInfo(GetValue<string>("explosion_sound", string.Empty));
		}
		
		public int explosiveType
		{
			get
			{
				return m_pExplosiveType;
			}
		}
		
		public float damage
		{
			get
			{
				return m_pDamage;
			}
		}

		public float range
		{
			get
			{
				return m_pRange;
			}
		}

		public Vector4 bleeding
		{
			get
			{
				return m_pBleeding;
			}
		}
		
		public Vector4 burns
		{
			get
			{
				return m_pBurns;
			}
		}

		public float timerValue
		{
			get
			{
				return m_pTimerValue;
			}
		}

		public EffectInfo explosionImpact
		{
			get
			{
				return m_pExplosionImpact;
			}
		}

		public AudioItemInfo explosionSound
		{
			get
			{
				return m_pExplosionSound;
			}
		}

		public float pushBodyForce
		{
			get
			{
				return m_pPushBodyForce;
			}
		}
	}
}
