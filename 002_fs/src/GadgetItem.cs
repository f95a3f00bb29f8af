using UnityEngine;

namespace fs
{
	public class GadgetItem : Item
	{
		public override int subType { get { return Types.ITEM_GADGET; } }
	}

	/// <summary>
	/// Held flashlight: its light shines while the gadget's data is switched on and the item is
	/// visible. The charge drains each frame and an empty battery switches it off.
	/// </summary>
	public class FlashlightItem : GadgetItem
	{
		public Light m_light;

		protected override void Awake()
		{
			base.Awake();

			if (m_light == null)
				m_light = GetComponentInChildren<Light>();
		}

		/// <summary>
		/// Toggle flips the current state; switching on without charge is refused.
		/// </summary>
		public override bool Activate(ActivationData data)
		{
			flashlightData.Activate(data.type == ActivationType.Toggle ? !isActivated : data.isActivate);
			UpdateLight();
			return isActivated;
		}

		protected void Update()
		{
			if (flashlightData == null)
				return;

			flashlightData.Update();
			UpdateLight();
		}

		private void UpdateLight()
		{
			if (m_light != null)
				m_light.enabled = isActivated && visible;
		}

		public FlashlightItemData flashlightData { get { return itemData as FlashlightItemData; } }
		public override bool isActivated { get { return flashlightData != null && flashlightData.isActivated; } }
	}
}
