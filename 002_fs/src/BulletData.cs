/*
 * Holds the per-shot statistics of a bullet and carries them through the Value save format.
 * Serialize takes the dictionary built by BaseEntityData and nests nine stats under a "bullet"
 * key. Deserialize lets the base class read its part first and then reads the same nine keys back,
 * so the key names in both methods must stay identical.
 */
using PathologicalGames;
using UnityEngine;

namespace fs
{
	public class BulletData : BaseEntityData
	{
		/// <summary>
		/// The stats start at zero because the constructor only hands the info to the base class;
		/// callers fill them in through the properties below.
		/// </summary>
		protected float m_pDamage;
		protected float m_pRange;
		/// <summary>
		/// This class sets damping and its start value only in Deserialize, since they have no
		/// property here, yet both are still written by Serialize.
		/// </summary>
		protected float m_pDamping;
		protected float m_pDampingStart;
		protected float m_pSpeed;
		protected float m_pAccuracy;
		protected float m_pAccuracyMax;
		protected float m_pPushBodyForce;
		protected float m_pPushBodyRadius;

		public BulletInfo bulletInfo { get { return baseEntityInfo as BulletInfo; } }

		public float damage { get { return m_pDamage; } set { m_pDamage = value; } }
		public float range { get { return m_pRange; } set { m_pRange = value; } }
		public float accuracy { get { return m_pAccuracy; } set { m_pAccuracy = value; } }
		public float accuracyMax { get { return m_pAccuracyMax; } set { m_pAccuracyMax = value; } }
		public float speed { get { return m_pSpeed; } set { m_pSpeed = value; } }

		public float pushBodyForce { get { return m_pPushBodyForce; } set { m_pPushBodyForce = value; } }
		public float pushBodyRadius { get { return m_pPushBodyRadius; } set { m_pPushBodyRadius = value; } }

		public BulletData(BulletInfo info) : base(info)
		{
		}

		public override Value Serialize()
		{
			var res = base.Serialize().ToDictionary();

			var bullet = new ValueDictionary();

			bullet["damage"] = m_pDamage;
			bullet["range"] = m_pRange;
			bullet["damping"] = m_pDamping;
			bullet["damping_start"] = m_pDampingStart;
			bullet["speed"] = m_pSpeed;
			bullet["accuracy"] = m_pAccuracy;
			bullet["accuracy_max"] = m_pAccuracyMax;
			bullet["push_body_force"] = m_pPushBodyForce;
			bullet["push_body_radius"] = m_pPushBodyRadius;

			res["bullet"] = bullet;
			return res;
		}

		public override bool Deserialize(Value value)
		{
			base.Deserialize(value);

			var bullet = value["bullet"].ToDictionary();

			m_pDamage = (float)bullet["damage"];
			m_pRange = (float)bullet["range"];
			m_pDamping = (float)bullet["damping"];
			m_pDampingStart = (float)bullet["damping_start"];
			m_pSpeed = (float)bullet["speed"];
			m_pAccuracy = (float)bullet["accuracy"];
			m_pAccuracyMax = (float)bullet["accuracy_max"];
			m_pPushBodyForce = (float)bullet["push_body_force"];
			m_pPushBodyRadius = (float)bullet["push_body_radius"];

			return true;
		}
	}
}
