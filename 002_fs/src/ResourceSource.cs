using UnityEngine;

namespace fs
{
	/// <summary>
	/// A place to gather a resource from: a tree, a fishing place, a snow drift. Limited sources
	/// lose stock with every extraction and, when renewable, regain it over game time
	/// (ResourceSourceData.Update, run by the scene through UpdateLogic).
	/// </summary>
	[AddComponentMenu("LansaRix Studio/Props/Resource Source")]
	public class ResourceSource : Props
	{
		public override void Highlight()
		{
			base.Highlight(Consts.HC_RESOURCE_SOURCE);
		}

		public override void Spawn(BaseEntityData data)
		{
			base.Spawn(data);

			if (SceneManager.instance != null)
				SceneManager.instance.ManageResourceSource(this);
		}

		public override void Despawn()
		{
			if (SceneManager.instance != null)
				SceneManager.instance.UnmanageResourceSource(this);

			base.Despawn();
		}

		/// <summary>
		/// Takes one unit, or longExtractionQuantity units with longExtractionProbability when the
		/// extraction lasts longer than longExtractionPeriod. A limited source gives no more than it
		/// holds. Returns null when nothing is left or there is no resource.
		/// </summary>
		public ItemData Extract(float duration)
		{
			ResourceSourceData data = resourceSourceData;
			if (data == null || data.resource == null)
				return null;

			int q = 1;
			if (duration > data.longExtractionPeriod && Probability.Occurrence(data.longExtractionProbability))
				q = data.longExtractionQuantity;

			if (!data.isUnlimited)
			{
				if (data.isOutOfResource)
					return null;

				q = Mathf.Min(q, data.resourceQuantity);
				data.resourceQuantity -= q;

				if (data.isOutOfResource)
					OnOutOfResource();
			}

			ItemData res = ObjectTools.CreateBaseEntityData(data.resource) as ItemData;
			if (res != null)
				res.quantity = q;

			return res;
		}

		/// <summary>
		/// Renews the stock; a hidden source shows again once it has stock.
		/// </summary>
		public void UpdateLogic()
		{
			ResourceSourceData data = resourceSourceData;
			if (data == null)
				return;

			bool wasOut = data.isOutOfResource;
			data.Update();

			if (wasOut && !data.isOutOfResource && data.outOfResourceAction == OutOfResourceAction.Hide)
			{
				visible = true;
				SetColliders(true);
			}
		}

		protected virtual void OnOutOfResource()
		{
			switch (resourceSourceData.outOfResourceAction)
			{
				case OutOfResourceAction.Despawn:
					ObjectTools.DespawnBaseEntity(this);
					break;

				case OutOfResourceAction.Hide:
					visible = false;
					SetColliders(false);
					break;
			}
		}

		public ResourceSourceData resourceSourceData { get { return entityData as ResourceSourceData; } }

		public override int subType { get { return Types.PROPS_RESOURCE_SOURCE; } }
		public override bool canHighlight { get { return isUnlimited || !resourceSourceData.isOutOfResource; } }
		public override bool canUse { get { return canHighlight; } }

		public int resourceQuantity { get { return resourceSourceData.resourceQuantity; } }
		public bool isUnlimited { get { return resourceSourceData.isUnlimited; } }
		public int toolClass { get { return resourceSourceData.toolClass; } }
		public int resourceSourceType { get { return resourceSourceData.resourceSourceType; } }
		public ItemInfo resource { get { return resourceSourceData.resource; } }
	}
}
