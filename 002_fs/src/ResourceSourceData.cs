/*
 * Tracks how much of a harvestable resource a source still holds and regrows it over game time.
 * The constructor starts at maxQuantity, and Update periodically adds renewed units up to that
 * cap. Only limited sources save and load their quantity and last renew time; unlimited sources
 * write no "resource_source" section.
 */
using UnityEngine;

namespace fs
{
	public class ResourceSourceData : PropsData
	{
		private float m_pLastRenewTime;
		private int m_pResourceQuantity;

		public ResourceSourceInfo resourceSourceInfo { get { return entityInfo as ResourceSourceInfo; } }
		public bool isOutOfResource { get { return m_pResourceQuantity <= 0; } }
		public int resourceQuantity { get { return m_pResourceQuantity; } set { m_pResourceQuantity = value; } }

		public bool isRenewable { get { return resourceSourceInfo.isRenewable; } }
		public bool isUnlimited { get { return resourceSourceInfo.isUnlimited; } }

		public float longExtractionPeriod { get { return resourceSourceInfo.longExtractionPeriod; } }
		public int longExtractionQuantity {  get { return resourceSourceInfo.longExtractionQuantity; } }
		public float longExtractionProbability { get { return resourceSourceInfo.longExtractionProbability; } }

		public float renewEveryTime {  get { return resourceSourceInfo.renewEveryTime; } }
		public float renewProbability {  get { return resourceSourceInfo.renewProbability; } }
		public int renewQuantity {  get { return resourceSourceInfo.renewQuantity; } }

		public int maxQuantity {  get { return resourceSourceInfo.maxQuantity; } }

		public int toolClass {  get { return resourceSourceInfo.toolClass; } }

		public int resourceSourceType { get { return resourceSourceInfo.resourceSourceType; } }

		public ItemInfo resource { get { return resourceSourceInfo.resource; } }
		public int resourceId { get { return resourceSourceInfo.resourceId; } }

		public OutOfResourceAction outOfResourceAction { get { return resourceSourceInfo.outOfResourceAction; } }

		public ResourceSourceData(ResourceSourceInfo info) : base(info)
		{
			m_pResourceQuantity = resourceSourceInfo.maxQuantity;
		}

		public override Value Serialize()
		{
			var res = base.Serialize().ToDictionary();
			// Deserialize checks the same flag, so a source's isUnlimited setting must match
			// between saving and loading.
			if (!isUnlimited)
			{
				var rs = new ValueDictionary();
				rs["last_renew_time"] = m_pLastRenewTime;
				rs["resource_quantity"] = m_pResourceQuantity;

				res["resource_source"] = rs;
			}
			return res;
		}

		public override bool Deserialize(Value value)
		{
			base.Deserialize(value);

			if (!isUnlimited)
			{
				var rs = value["resource_source"].ToDictionary();

				// Missing keys fall back to 0 and maxQuantity.
				m_pLastRenewTime = rs.GetValue("last_renew_time", 0f);
				m_pResourceQuantity = rs.GetValue("resource_quantity", resourceSourceInfo.maxQuantity);
			}
			return true;
		}

		public override void Update()
		{
			// Renewal runs only for limited, renewable sources below their cap, and at most once
			// per renewEveryTime of game time.
			if (!isUnlimited && isRenewable && resourceQuantity < maxQuantity && WeatherManager.gameTime - m_pLastRenewTime >= renewEveryTime)
			{
				m_pLastRenewTime = WeatherManager.gameTime;
				int q = 0;
				// Each of the renewQuantity rolls that Probability.Occurrence passes adds one
				// unit: with 3 rolls, 8 units and a cap of 10, three hits give 11, clamped to 10.
				for (int i = 0; i < renewQuantity; i++) if (Probability.Occurrence(renewProbability)) q++;
				m_pResourceQuantity = Mathf.Clamp(m_pResourceQuantity + q, 0, maxQuantity);
			}
		}
	}
}
