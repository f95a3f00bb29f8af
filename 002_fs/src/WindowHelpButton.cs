/*
 * A clickable widget that opens the hint window on the hint with its configured id, and is shown
 * as soon as it wakes.
 */
using System;
using UnityEngine;

namespace fs
{
    public class WindowHelpButton : UIWindow
    {
        [SerializeField] string m_pHintID = null;

        public string   hintId           { get { return m_pHintID; }
                                           // Null or empty values are ignored, so the current id
                                           // is kept.
                                           set { if (!String.IsNullOrEmpty(value)) m_pHintID = value; } }

        protected override void Awake()
        {
            // NGUI sends OnClick only to objects with a collider.
            if (GetComponent<Collider>() == null)
                NGUITools.AddWidgetCollider(gameObject);

            base.Awake();

            Open();
        }

        private void OnClick()
        {
            if (String.IsNullOrEmpty(m_pHintID))
                return;

            SceneUIManager.instance.hintWindow.ShowHint(m_pHintID);
        }
    }
}
