/*
 * Forwards activation to the related trigger and reports usability from the related object. When
 * no related object was assigned, Awake falls back to an Entity on this object, then to one on the
 * parent.
 */
using UnityEngine;

namespace fs
{
    [AddComponentMenu("CyroZo/Triggers/Aim")]
    public class AimTrigger : Trigger
    {
        protected override void Awake()
        {
            base.Awake();

            if (m_relatedObject == null)
                m_relatedObject = GetComponent<Entity>();

            if (m_relatedObject == null && m_pTransform.parent != null)
                m_relatedObject = m_pTransform.parent.gameObject.GetComponent<Entity>();
        }

        public override bool Activate(ActivationData data)
        {
            base.Activate(data);

            Trigger trigger = relatedTrigger;

            if (trigger != null)
                return trigger.Activate(data);

            // Returns false when the related object is missing or is not a Trigger, even though
            // the base activation has run.
            return false;
        }

        #region Properties

        public override int type
        {
            get { return Types.TRIGGER_AIM; }
        }
        public override bool canUse
        {
            get
            {
                BaseObject obj = relatedObject as BaseObject;

                if (obj != null)
                    return obj.canUse;

                return false;
            }
        }

        #endregion
    }
}
