/*
 * Flashlight gadget data whose on/off state drains an energy charge that these methods keep within
 * 0..1 on each logic tick. Activate turns the light on only while it is charged. Update drains
 * energy and switches the light off once it is empty, and Recharge refills the charge within the
 * same range.
 */
using UnityEngine;

namespace fs
{
    public class FlashlightItemData : GadgetItemData
    {
        private bool m_pActivated;

        public FlashlightItemData(FlashlightItemInfo info) : base(info)
        {

        }

        public override void Update()
        {
            if (m_pActivated)
            {
                if (isCharged)
                    m_pEnergyResource = Mathf.Clamp01(m_pEnergyResource -
                        Tools.DeltaValue01(flashlightItemInfo.energyConsumptionTime, CoreManager.logicDeltaTime));
                // Reaching zero in this tick switches the light off, and it stays off until
                // Activate is called again with charge available.
                m_pActivated = isCharged;
            }
        }

        public override void Recharge(float energy)
        {
            m_pEnergyResource = Mathf.Clamp01(m_pEnergyResource + energy);
        }

        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        public bool Activate(bool v)
        {
            m_pActivated = (v && isCharged);
            return isActivated;
        }

        public FlashlightItem flashlightItem { get { return entity as FlashlightItem; } }
        public override bool isActivated { get { return m_pActivated; } }
        public FlashlightItemInfo flashlightItemInfo { get { return entityInfo as FlashlightItemInfo; } }
    }
}
