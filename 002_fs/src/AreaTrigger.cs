/*
 * Tracks which objects are inside a collider volume, keeping each BaseObject once in a set and
 * linking it to this area while it stays inside. When m_relatedAreaIsMaster is set and the related
 * object is another AreaTrigger, enter and exit events are handed to that area and nothing is
 * recorded here. Subclasses can veto acquisition or release through the two event hooks, which
 * accept by default.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Collider = UnityEngine.Collider;

namespace fs
{
    [AddComponentMenu("CyroZo/Triggers/Area")]
    public class AreaTrigger : Trigger
    {
        ///<summary>
        /// If parent of AreaTrigger is AimTrigger
        /// consider AreaTrigger as master of AimTrigger
        ///</summary>
        public bool m_relatedAreaIsMaster;

        /// <summary>
        /// Objects currently inside; the objects property returns this same set, so callers see and
        /// share its live contents.
        /// </summary>
        protected HashSet<BaseObject> m_pAcquiredObjects = new HashSet<BaseObject>();

        #region Events

        protected virtual bool OnObjectAcquired(BaseObject obj)
        {
            return true;
        }

        protected virtual bool OnObjectReleased(BaseObject obj)
        {
            return true;
        }

        #endregion

        #region MonoBehaviour methods

        protected virtual void OnTriggerEnter(Collider other)
        {
            if (m_relatedAreaIsMaster)
            {
                Trigger trigger = relatedTrigger;

                if (trigger != null)
                {
                    AreaTrigger area = trigger as AreaTrigger;

                    if (area != null)
                    {
                        area.OnTriggerEnter(other);
                        return;
                    }
                }
            }

            // Colliders without a BaseObject component are ignored.
            BaseObject obj = other.GetComponent<BaseObject>();

            if (obj == null)
                return;

            if (OnObjectAcquired(obj))
            {
                // Checking Contains and the Add result keeps a repeated enter for the same object
                // from creating a second link.
                if (m_pAcquiredObjects.Contains(obj) == false)
                {
                    if (m_pAcquiredObjects.Add(obj))
                    {
                        Tools.CreateLink(this, obj);
                    }
                }
            }
        }

        protected virtual void OnTriggerExit(Collider other)
        {
            if (m_relatedAreaIsMaster)
            {
                Trigger trigger = relatedTrigger;

                if (trigger != null)
                {
                    AreaTrigger area = trigger as AreaTrigger;

                    if (area != null)
                    {
                        area.OnTriggerExit(other);
                        return;
                    }
                }
            }

            BaseObject obj = other.GetComponent<BaseObject>();

            if (obj == null)
                return;

            if (OnObjectReleased(obj))
            {
                // ReleaseLink runs only for objects that were actually in the set, so an exit with
                // no matching enter does nothing.
                if (m_pAcquiredObjects.Remove(obj))
                {
                    ReleaseLink(obj);
                }
            }
        }

        #endregion

        #region Properties

        public HashSet<BaseObject> objects
        {
            get { return m_pAcquiredObjects; }
        }

        public override int type
        {
            get { return Types.TRIGGER_AREA; }
        }

        #endregion
    }
}
