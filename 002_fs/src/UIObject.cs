/*
 * Base for UI elements that sit on an NGUI widget and form a tree of parent and child objects
 * under a UIObjectManager. Visibility is driven through Show, ShowForward, ShowModal and the hide
 * methods, which toggle the GameObject and then raise VisibilityChanged and the
 * ON_VISIBILITY_CHANGE signal. A root object holds its manager directly, and any other object
 * reaches it by walking up its parents. Show asks the manager to raise the object's panel and, for
 * modal display, to register it as the active modal. Hide is refused when the manager reports the
 * object as blocked.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{

    [RequireComponent(typeof(UIWidget))]
    public abstract class UIObject : Translatable
    {
        public delegate void StateChangeDelegate(UIObject o, bool state);

        /// <summary>
        /// Signal id emitted with the new visibility as its single value; the manager listens for
        /// it on modal objects.
        /// </summary>
        public const int ON_VISIBILITY_CHANGE = 4700;


        public override int objectType { get { return Types.UI_OBJECT; } }
        public UIWidget widget { get { return m_pWidget; } }
        /// <summary>
        /// Setting the current value does nothing, so the event and signal fire only on a real
        /// change. The GameObject is activated or deactivated before the flag and notifications are
        /// updated.
        /// </summary>
        public bool isVisible
        {
            get { return m_pVisible; }
            protected set
            {
                if (value == isVisible)
                    return;

                if (value == true)
                {
                    NGUITools.SetActive(gameObject, true);
                    m_pVisible = true;
                }
                else
                {
                    NGUITools.SetActive(gameObject, false);
                    m_pVisible = false;
                }

                OnVisibilityChange();
            }
        }
        public bool isAwakened
        { get { return m_pAwakened; } }

        /// <summary>
        /// A root object returns its own manager, any other object asks its parent recursively, and
        /// an object with neither gives null.
        /// </summary>
        public UIObjectManager manager
        { get { return m_pManager != null ? m_pManager : parent == null ? null : parent.manager; } }
        public bool isRootObject
        { get { return m_pManager != null ? true : false; } }

        public UIObject parent 
        { 
            get { return m_pParent; } 
            // Replacing the parent first breaks the link to the old one. A non-null parent clears
            // the stored manager, so the object stops being a root and takes its manager from the
            // new parent.
            protected set
            {
                if (m_pParent == value)
                    return;

                if (m_pParent != null)
                    DestroyLink(m_pParent);

                m_pParent = value;

                if (m_pParent == null)
                {
                    if (m_pManager == null)
                        m_pManager = manager;
                }
                else
                {
                    if (m_pManager != null)
                        m_pManager = null;

                    Tools.CreateLink(m_pParent, this);
                }
            }
        }
        public UIObject rootUIObject
        { get { return isRootObject ? this : (parent == null ? null : parent.rootUIObject); } }
        public UIObject[] children
        { get { return m_pChildren.ToArray(); } }

        public int depth
        { get { return m_pWidget.depth; } }
        public UIPanel panel 
        { 
            get { return m_pPanel; } 
            set { m_pPanel = value; } 
        }
        public bool isModal 
        { 
            get { return m_pIsModal; } 
            // Changes are ignored while the object is visible, which is why Show assigns isModal
            // before setting isVisible.
            protected set
            {
                if (m_pIsModal == value || isVisible)
                    return;

                m_pIsModal = value;
            }
        }
        public bool isStaticDepth
        { get { return m_pIsStaticDepth; } }
        public int staticDepth 
        { 
            get { return m_pStaticDepth; } 
        }
        /// <summary>
        /// Computed on every read from the managers' modal state, so it can change without this
        /// object changing.
        /// </summary>
        public bool isBlocked
        { get { return UIObjectManager.CheckIsBlocked(this); } }

        public new string name 
        { 
            get { return base.name; }
            // Renames the owning panel too, keeping its name as this name plus the suffix _panel.
            set
            {
                base.name = value;
                if (panel != null)
                    panel.name = value + "_panel";
            }
        }

        public event StateChangeDelegate VisibilityChanged;



        protected UIWidget m_pWidget;
        protected UIPanel m_pPanel;

        protected bool m_pVisible;
        protected bool m_pAwakened;

        protected UIObjectManager m_pManager;

        protected UIObject m_pParent;
        protected List<UIObject> m_pChildren = new List<UIObject>();

        protected bool m_pIsModal;
        protected bool m_pIsStaticDepth;
        protected int m_pStaticDepth;


        protected override void Awake()
        {
            base.Awake();

            // An object starts out counted as visible, so the first Show changes nothing and the
            // first hide raises the notifications.
            if (!m_pVisible)
                m_pVisible = true;

            // Without a UIWidget the component removes itself and m_pAwakened stays false.
            if ((m_pWidget = GetComponent<UIWidget>()) == null)
            {
                Debug.LogError("UIObject component can be added only to gameObjects with UIWidget component!\n" + Tools.GetFullName(transform));
                Destroy(this);
                return;
            }

            m_pAwakened = true;
        }
        protected override void Start()
        {
            base.Start();

            // If no manager was assigned before Start, the object first takes the nearest UIObject
            // above it as parent, and only if that still gives no manager does it take the nearest
            // UIObjectManager above it.
            if (manager == null)
            {
                parent = UITools.FindComponentUpwards<UIObject>(transform.parent);

                if (manager == null)
                {
                    m_pManager = UITools.FindComponentUpwards<UIObjectManager>(transform.parent);

                    if (manager == null)
                    {
                        Debug.LogError("UIObject can't find it's manager!" + Tools.GetFullName(transform));
                    }
                }
            }
        }
        public override void OnCreateLink(ILinkable another)
        {
            base.OnCreateLink(another);

            // The parent setter assigns the parent before creating the link, so links made there
            // pass this check and register the child.
            if (another is UIObject)
            {
                UIObject childUIObj = another as UIObject;

                if (childUIObj.parent == this)
                {
                    m_pChildren.Add(childUIObj);
                }
            }
        }
        protected virtual void OnEnable()
        {

        }
        protected virtual void OnDisable()
        {
            
        }

        public void UseParent(UIObject p)
        {
            if (p == null)
                return;

            parent = p;
        }
        /// <summary>
        /// Setting parent to null afterwards drops any old parent link while the stored manager
        /// survives, because the null branch of the parent setter keeps an existing manager.
        /// </summary>
        public void UseManager(UIObjectManager m)
        {
            if (m == null)
                return;

            m_pManager = m;
            parent = null;
        }




        public virtual bool Show()
        {
            return Show(false, false);
        }
        public virtual bool ShowForward()
        {
            return Show(false, true);
        }
        public virtual bool ShowModal()
        {
            return Show(true, true);
        }
        /// <summary>
        /// Fails with no manager, or when the manager refuses to bring the object on top, which is
        /// only asked for modal or forward display; a plain Show keeps the current depth order.
        /// SetModal checks isModal, so the flag is set first.
        /// </summary>
        protected virtual bool Show(bool modal, bool pushForward)
        {
            if (manager == null || ((modal || pushForward) && !manager.SetOnTop(this)))
                return false;

            isModal = modal;

            if (isModal)
                manager.SetModal(this);

            isVisible = true;
            return true;
        }


        /// <summary>
        /// Returns false when already hidden or when a modal elsewhere blocks this object;
        /// ForceHide skips both checks.
        /// </summary>
        public virtual bool Hide()
        {
            if (!isVisible || isBlocked)
                return false;

            InnerHide(false);
            return true;
        }
        public virtual void ForceHide()
        {
            InnerHide(false);
        }

        public virtual bool HideRecursive()
        {
            if (!isVisible || isBlocked)
                return false;

            InnerHide(true);
            return true;
        }
        public virtual void ForceHideRecursive()
        {
            InnerHide(true);
        }

        /// <summary>
        /// Children are hidden first with the forced variant, so a blocked child cannot stop the
        /// cascade, and this object is hidden last.
        /// </summary>
        protected virtual void InnerHide(bool recursive)
        {
            if (recursive)
            {
                for (int i = 0; i < m_pChildren.Count; ++i)
                    m_pChildren[i].ForceHideRecursive();
            }

            isVisible = false;
        }


        /// <summary>
        /// Event subscribers are notified before the signal is emitted; the manager's modal
        /// handling listens on the signal.
        /// </summary>
        protected virtual void OnVisibilityChange()
        {
            if (VisibilityChanged != null)
                VisibilityChanged(this, m_pVisible);

            EmitSignal(ON_VISIBILITY_CHANGE, m_pVisible);
        }
    }
}
