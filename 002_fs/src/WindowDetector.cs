using System;
using UnityEngine;

namespace fs
{
    /// <summary>
    /// Simple collider that triggers hover events when mouse is over only.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class WindowDetector
        : MonoBehaviour
    {
        /// <summary>
        /// Single instance of WindowDetector.
        /// </summary>
        private static WindowDetector s_instance = null;

        /// <summary>
        /// Is mouse hover collider.
        /// </summary>
        private bool m_pHovered = false;

        private void Awake()
        {
            if (s_instance == null)
                s_instance = this;
            else
            {
                Debug.LogError("Something wrong in your UI structure. This copy of WindowDetector on gameObject:\n" + Tools.GetFullName(transform) +
                               "\nis excess and will be destroyed! The first one is on the\n" + Tools.GetFullName(s_instance.transform) + "\ngameObject.");
                // Only this component is destroyed, not its game object.
                Destroy(this);
            }
            // RequireComponent already adds a collider when the script is added; this covers
            // objects where it is missing anyway.
            if (!this.GetComponent<Collider>())
                NGUITools.AddWidgetCollider(this.gameObject);
        }

        /// <summary>
        /// A disabled object gets no hover-out event, so the flag is cleared here to avoid a stuck
        /// hover.
        /// </summary>
        private void OnDisable()
        {
            m_pHovered = false;
        }

        /// <summary>
        /// NGUI sends OnHover to the object under the pointer, which is why this needs a collider.
        /// </summary>
        private void OnHover(bool isOver)
        {
            if (!isOver)
                this.m_pHovered = false;
            else 
                this.m_pHovered = true;
        }

        private void OnDestroy()
        {
            // An extra copy leaves the static to the first one.
            if (s_instance == this)
                s_instance = null;
        }

        #region Non-inherited Properties

        /// <summary>
        /// Get single instance.
        /// </summary>
        public static WindowDetector instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// True while mouse does not hover gameObject with WindowDetector component.
        /// </summary>
        public bool isMouseOverWindow
        {
            // Inverted: true while the pointer is not over this collider.
            get { return m_pHovered == false ? true : false; }
        }
        #endregion
    }
}
