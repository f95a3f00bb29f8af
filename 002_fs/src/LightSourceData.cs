/*
 * Tracks the fuel and on/off state of a light source. Update drains the stored resource each logic
 * tick while the light is on and switches it off when empty, and Recharge refills it up to
 * energyResource. Activate decides whether the light may turn on, taking activation resources from
 * the activator when the info demands them. On top of PropsData, only resource and activated are
 * saved.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	public class LightSourceData : PropsData
	{
		protected float m_pResource = 1f;
		protected bool m_pActivated;

		public LightSourceInfo lightSourceInfo { get { return entityInfo as LightSourceInfo; } }
		public LightSource lightSource { get { return entity as LightSource; } }
		public bool isActivated { get { return m_pActivated; } }
		public bool destroyOnOutOfResource { get { return lightSourceInfo.destroyOnOutOfResource; } }
		/// <summary>
		/// For example, 25 remaining of an energyResource of 100 gives 0.25.
		/// </summary>
		public float energyResourceNormalized { get { return m_pResource / lightSourceInfo.energyResource; } }
		public bool isCharged { get { return m_pResource > 0f; } }
		public Vector3 temperatureBonus { get { return lightSourceInfo.temperatureBonus; } }

		public LightSourceData(LightSourceInfo info) : base(info)
		{
		}

		public override Value Serialize()
		{
			var res = base.Serialize().ToDictionary();

			var light = new ValueDictionary();
			light["resource"] = m_pResource;
			light["activated"] = m_pActivated;

			res["light_source"] = light;
			return res;
		}

		public override bool Deserialize(Value value)
		{
			base.Deserialize(value);

			var light = value["light_source"].ToDictionary();

			m_pResource = (float)light["resource"];
			m_pActivated = (bool)light["activated"];

			return true;
		}

		public override void Update()
		{
			if (m_pActivated)
			{
				// Clamped at 0, so once the light is empty isCharged fails and it switches itself
				// off.
				m_pResource = Mathf.Clamp(m_pResource-Tools.DeltaValue01(lightSourceInfo.energyConsumptionTime, CoreManager.logicDeltaTime), 0, lightSourceInfo.energyResource);

				if(!isCharged) m_pActivated = false;
			}
		}

		public void Recharge(float energy)
		{
			// Recharging past capacity is clipped: 90 plus 20 with an energyResource of 100 leaves
			// 100.
			m_pResource = Mathf.Clamp(m_pResource+energy, 0, lightSourceInfo.energyResource);
		}

		public bool Activate(bool v, EntityData activator)
		{
			// An empty light can be neither lit nor put out through this method.
			if (!isCharged) return false;

			if (v && activator != null)
			{
				if (activator.inventory == null)
					return false;


				if (!lightSourceInfo.needResourcesToActivate || (lightSourceInfo.needResourcesToActivate && activator.inventory.Remove(new List<ItemResource>(lightSourceInfo.GetActivateResources()), false, RottenType.Both)))
				{
					m_pActivated = true;
					return true;
				}
				else
					return false;
			}
			else
			{
				m_pActivated = v;
				return true;
			}
		}
	}
}
