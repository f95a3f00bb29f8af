/*
 * Gives every prop a health value that starts at maxHealth, is reduced by ReceiveDamage and is
 * saved under a "props" section.
 */
using UnityEngine;

namespace fs
{
	public class PropsData : EntityData
	{
		protected float m_pHealth;

		public PropsInfo propsInfo { get { return entityInfo as PropsInfo; } }
		/// <summary>
		/// The setter clamps to 0..maxHealth: 10 health taking 15 damage ends at 0, and isBroken
		/// then reports true.
		/// </summary>
		public virtual float health { get { return m_pHealth; } protected set { m_pHealth = Mathf.Clamp(value, 0, maxHealth); } }
		public virtual float maxHealth { get { return propsInfo.maxHealth; } }
		public virtual bool isBreakable { get { return propsInfo.isBreakable; } }
		public virtual bool isBroken { get { return health <= 0f; } }


		public PropsData(PropsInfo info) : base(info)
		{
			m_pHealth = info.maxHealth;
		}

		public override Value Serialize()
		{
			var res = base.Serialize().ToDictionary();

			var props = new ValueDictionary();

			props["health"] = m_pHealth;

			res["props"] = props;
			return res;
		}

		public override bool Deserialize(Value value)
		{
			base.Deserialize(value);

			var src = (ValueDictionary)value;
			Value v;
			// A save without a "props" section keeps the full health set by the constructor; a
			// missing health key falls back to maxHealth.
			if (src.TryGetValue("props", out v))
			{
				var props = (ValueDictionary)v;

				m_pHealth = props.GetValue<float>("health", propsInfo.maxHealth);
			}
			return true;
		}

		public virtual void ReceiveDamage(DamageData damageData)
		{
			health -= damageData.damage;
		}
	}
}
