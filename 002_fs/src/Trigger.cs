/*
 * Base for trigger objects. It caches its own collider on Awake, holds an optional related object,
 * and resolves which trigger should receive use or targeting. relatedTrigger is the related object
 * when that object is a Trigger. useTrigger falls back to this trigger when there is none, and
 * targetTrigger applies that fallback only for aim triggers, returning this trigger for every
 * other kind. Highlighting goes to a dedicated highlight object when one is set, otherwise to the
 * related object if it can highlight.
 */
using UnityEngine;

using Collider = UnityEngine.Collider;

namespace fs
{
    public abstract class Trigger : BaseObject
    {
        public CoreObject m_relatedObject;

        protected Collider m_collider;

        protected override void Awake()
        {
            base.Awake();

            // A collider assigned before Awake is kept; otherwise the one on this object is used.
            if (m_collider == null)
                m_collider = GetComponent<Collider>();
        }

        public override void Highlight()
        {
            if (m_highlightObject != null)
            {
                m_highlightObject.Highlight();
            }
            else
            {
                IHighlightable h = m_relatedObject as IHighlightable;

                if (h != null)
                    h.Highlight();
            }
        }

        #region Properties

        public CoreObject relatedObject
        {
            get
            {
                return m_relatedObject;
            }
        }

        public Trigger relatedTrigger
        {
            get
            {
                if (m_relatedObject != null)
                    return m_relatedObject as Trigger;

                return null;
            }
        }

        public Trigger useTrigger
        {
            get { return relatedTrigger ?? this; }
        }

        public Trigger targetTrigger
        {
            get
            {
                AimTrigger aim = this as AimTrigger;

                if (aim != null)
                {
                    return aim.useTrigger;
                }

                return this;
            }
        }

        public Collider collider
        {
            get { return m_collider; }
        }

        public override int objectType
        {
            get { return Types.OBJECT_TRIGGER; }
        }

        public abstract int type { get; }

        #endregion
    }
}
