/*
 * Owns the root UI objects of one NGUI hierarchy and keeps their panel depths ordered, with one
 * shared collider widget that is placed under the active modal object. Every manager registers in
 * a static list sorted by priority, and CheckIsBlocked walks that list from the highest priority
 * down, so a modal in a higher-priority manager blocks all lower ones. New objects are
 * instantiated from prefabs into freshly created panels, linked as roots or children, and raised
 * to the top depth. NormalizePanelDepths repacks every panel under the base panel after each raise
 * or removal.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace fs
{

    public class UIObjectManager : Manager
    {
        public override int type { get { return Types.UI_OBJECT_MANAGER; } }
        public int priority { get { return m_pPriority; } }
        /// <summary>
        /// Each priority step reserves a block of 100 depths; priority 3 gives a base panel depth
        /// of 300.
        /// </summary>
        public int panelStartDepth { get { return m_pPriority * 100; } }
        public int topPanelDepth { get { return m_pTopPanelDepth; } }
        public UIObject[] rootObjects { get { return m_pRootObjects.ToArray(); } }
        public UIObject activeModal { get { return m_pActiveModal; } }


        private static List<UIObjectManager> s_managers; // used for blocking state check

        [SerializeField] private int m_pPriority;
        [SerializeField] private UIRoot m_pUIRoot;

        private UIPanel m_pBasePanel;
        private int m_pTopPanelDepth;
        private UIWidget m_pModalBlocker;
        private UIObject m_pActiveModal;

        private List<UIObject> m_pRootObjects = new List<UIObject>();


        public UIObjectManager() { }



        protected override void Awake()
        {
            base.Awake();

            if (s_managers == null)
                s_managers = new List<UIObjectManager>();

            s_managers.Add(this);
            // The list is resorted on each registration so its order matches CompareFunc, which
            // CheckIsBlocked relies on.
            s_managers.Sort(CompareFunc);

            if (m_pUIRoot == null)
            {
                Debug.LogError("UIRoot is not assigned in inspector! Script will not work correctly!\n" + Tools.GetFullName(transform));
            }
            else
            {
                m_pBasePanel = m_pUIRoot.GetComponent<UIPanel>();
                m_pBasePanel.depth = panelStartDepth;
            }
            

            // The blocker is a widget anchored to the base panel's edges, with a collider and
            // depth -1. It is created inactive and is only moved under a modal panel and shown
            // while a modal is active.
            GameObject newObj = new GameObject();

            newObj = NGUITools.AddChild(m_pBasePanel.gameObject, newObj);
            newObj.name = "modalBlocker";

            m_pModalBlocker = newObj.AddComponent<UIWidget>();
            m_pModalBlocker.depth = -1;
            m_pModalBlocker.SetAnchor(m_pBasePanel.gameObject, 0, 0, 0, 0);
            NGUITools.AddWidgetCollider(newObj);

            NGUITools.SetActive(newObj, false, false);

            Debug.Log("UIObjectManager awakened!");
        }
        protected override void Start()
        {
            base.Start();
            NormalizePanelDepths();
        }
        /// <summary>
        /// Orders by ascending priority and breaks ties by instance id, so two distinct managers
        /// never compare equal; for priorities 2 and 5 the result is -1.
        /// </summary>
        public static int CompareFunc(UIObjectManager a, UIObjectManager b)
        {
            if (a != b && a != null && b != null)
            {
                if (a.m_pPriority < b.m_pPriority)
                    return -1;
                else if (a.m_pPriority > b.m_pPriority)
                    return 1;
                else
                    return a.GetInstanceID() < b.GetInstanceID() ? -1 : 1;
            }

            return 0;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            s_managers.Remove(this);
        }



        public override void OnCreateLink(ILinkable another)
        {
            base.OnCreateLink(another);

            if (another is UIObject)
            {
                UIObject uiobj = another as UIObject;

                // Keeps root objects sorted by ascending panel depth by inserting before the first
                // object with a greater depth. With roots at 101 and 103, a new root at 102 lands
                // at index 1, and one with an equal depth goes after the existing ones.
                int i = 0;
                for (; i < m_pRootObjects.Count; ++i)
                {
                    if (m_pRootObjects[i].panel.depth > uiobj.panel.depth)
                        break;
                }

                m_pRootObjects.Insert(i, uiobj);
            }
        }
        public override void OnDestroyLinks(List<ILinkable> linkList)
        {
            base.OnDestroyLinks(linkList);

            for (int i = 0; i < linkList.Count; ++i)
            {
                var another = linkList[i];

                if (another is UIObject)
                {
                    m_pRootObjects.Remove(another as UIObject);
                }
            }
        }



        public T AddRootObject<T>(string resourcePath) where T : UIObject
        {
            return AddUIObject<T>(resourcePath, null);
        }
        /// <summary>
        /// A parent from another manager, or one blocked by a modal, gets no new child, and null is
        /// returned.
        /// </summary>
        public T AddObject<T>(string resourcePath, UIObject parentObj) where T : UIObject
        {
            if (parentObj != null)
            {
                if (parentObj.manager != this || parentObj.isBlocked)
                    return null;
            }

            return AddUIObject<T>(resourcePath, parentObj);
        }

        private T AddUIObject<T>(string resourcePath, UIObject parentObj) where T : UIObject
        {
            if (m_pBasePanel == null || string.IsNullOrEmpty(resourcePath))
                return null;

            // The prefab's component is fetched only to check that the resource carries a T; the
            // returned object is taken from the instance further down.
            T newObj = GetUIObject<T>(resourcePath);
            if (newObj == null)
                return null;
            
            // Every new object gets its own panel, created under the UIRoot for roots or under the
            // parent object's GameObject. The prefab is instantiated inside that panel, which is
            // then raised to the top depth.
            UIPanel parentPanel = CreatePanel(parentObj == null ? m_pUIRoot.gameObject : parentObj.gameObject);
            GameObject newGO = NGUITools.AddChild(parentPanel.gameObject, newObj.gameObject);
            SetOnTop(parentPanel);

            newObj = newGO.GetComponent<T>();
            // OnCreateLink reads panel.depth, so the panel is assigned before the object is
            // linked.
            newObj.panel = parentPanel;

            if (parentObj == null)
            {
                newObj.UseManager(this);
                Tools.CreateLink(newObj, this);
            }
            else
                newObj.UseParent(parentObj);

            return newObj;
        }



        /// <summary>
        /// Only root objects of this manager qualify. The panel is detached from the hierarchy but
        /// not destroyed, and the remaining depths are repacked.
        /// </summary>
        public bool RemoveRootObject(UIObject uio)
        {
            if (uio == null || !uio.isRootObject || uio.manager != this)
                return false;

            DestroyLink(uio);
            uio.panel.gameObject.transform.parent = null;
            NormalizePanelDepths();

            return true;
        }
        /// <summary>
        /// For objects made by AddUIObject, destroying the panel GameObject also destroys the
        /// object, since it was instantiated inside that panel.
        /// </summary>
        public bool DestroyRootObject(UIObject uio)
        {
            if (!RemoveRootObject(uio))
                return false;

            Destroy(uio.panel.gameObject);
            return true;
        }

        /// <summary>
        /// Requires isModal to be set already. The manager subscribes to the object's visibility
        /// signal so that hiding it can hand the modal role back. The blocker moves under the
        /// modal's panel, where its depth of -1 keeps it below widgets with non-negative depth.
        /// </summary>
        public bool SetModal(UIObject uio)
        {
            if (uio == null || !uio.isModal || uio.manager != this)
                return false;

            uio.ConnectSignal(UIObject.ON_VISIBILITY_CHANGE, this, OnUIObjVisibilityChange);
            m_pModalBlocker.transform.parent = uio.panel.transform;

            if (!m_pModalBlocker.gameObject.activeSelf)
                NGUITools.SetActive(m_pModalBlocker.gameObject, true, false);

            m_pActiveModal = uio;
            return true;
        }

        /// <summary>
        /// Managers are scanned from the highest priority down, and any higher-priority manager
        /// with an active modal blocks the object. In its own manager, no modal means not blocked,
        /// and a modal in another root tree means blocked. Otherwise the object is free only when
        /// the modal is the object itself or one of its ancestors. For example, with modal M
        /// holding child C, C is free, but a sibling of M under the same root is blocked.
        /// </summary>
        public static bool CheckIsBlocked(UIObject uio)
        {
            if (uio == null)
                return false;

            UIObjectManager manager = uio.manager;
            // An object without a manager, or any object when no managers are registered, counts
            // as blocked.
            if (manager == null || s_managers.Count == 0)
                return true;

            for(int i = s_managers.Count - 1; i >= 0; --i)
            {
                if(s_managers[i] == manager)
                {
                    if (manager.activeModal == null)
                        return false;

                    if(manager.activeModal.rootUIObject != uio.rootUIObject)
                        return true;

                    while (uio != null)
                    {
                        if (manager.activeModal == uio)
                            return false;
                        
                        uio = uio.parent;
                    }
                    
                    return true;
                }
                else if(s_managers[i].activeModal != null)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Refused for blocked objects and those of another manager. The object's root moves to the
        /// end of the root list and its panel is raised first, then the object's own panel is
        /// raised above it.
        /// </summary>
        public bool SetOnTop(UIObject uio)
        {
            if (uio == null || uio.manager != this || uio.isBlocked)
                return false;

            UIObject rootObj = uio.rootUIObject;
            if (rootObj == null)
                return false;

            if (m_pRootObjects.Count > 0 && rootObj != m_pRootObjects[m_pRootObjects.Count - 1])
            {
                if (!m_pRootObjects.Remove(rootObj))
                    return false;
                
                m_pRootObjects.Add(rootObj);
                SetOnTop(rootObj.panel);
            }

            SetOnTop(uio.panel);
            return true;
        }

        /// <summary>
        /// A panel already at the top depth is left alone. Otherwise it takes the next depth and
        /// its child panels are packed above it, then the whole tree is repacked. For example, with
        /// the top at 105, a panel at 102 becomes 106 and its children start at 107 before the
        /// repack.
        /// </summary>
        private void SetOnTop(UIPanel p)
        {
            if (p == null || p.depth == m_pTopPanelDepth)
                return;

            p.depth = ++m_pTopPanelDepth;
            m_pTopPanelDepth += NormalizeInnerPanelsDepths(p);

            NormalizePanelDepths();
        }

        private T GetUIObject<T>(string resourcePath) where T : UIObject
        {
            GameObject go = InfoManager.GetUIPrefab(resourcePath);

            if (go == null)
                return null;

            return go.GetComponent<T>();
        }
        private void NormalizePanelDepths()
        {
            // Recomputes the top depth from scratch as the start depth plus the steps used by all
            // panels under the base panel.
            m_pTopPanelDepth = panelStartDepth + NormalizeInnerPanelsDepths(m_pBasePanel);
        }

        /// <summary>
        /// Lifts the child panels above the start depth, sorts them, and packs them into consecutive
        /// depths. Panels that had equal depths stay equal. Returns how many depth steps were used
        /// above the start. For example, with a start of 5 and children at 0, 0 and 2, the children
        /// become 6, 6 and 7, and the method returns 2.
        /// </summary>
        private int NormalizeInnerPanelsDepths(UIPanel startPanel)
        {
            if (startPanel == null)
                return 0;

            // Passing true includes panels on inactive objects. The result contains startPanel
            // itself, which is skipped when offsetting.
            UIPanel[] panels = startPanel.GetComponentsInChildren<UIPanel>(true);
            int pcount = panels.Length;

            if (pcount > 0)
            {
                int newDepth = startPanel.depth;
                for (int i = 0; i < pcount; ++i)
                {
                    if (panels[i] == startPanel)
                        continue;

                    // Adding the start depth plus one lifts each child above the start, as long as
                    // its own depth is not negative.
                    panels[i].depth += newDepth + 1;
                }

                Array.Sort(panels, UIPanel.CompareFunc);

                int lastDepth = startPanel.depth;
                for (int i = 0; i < pcount; ++i)
                {
                    UIPanel p = panels[i];

                    if (p.depth == lastDepth)
                        p.depth = newDepth;
                    else
                    {
                        lastDepth = p.depth;
                        p.depth = ++newDepth;
                    }
                }

                return newDepth - startPanel.depth;
            }

            return 0;
        }

        /// <summary>
        /// Adds an empty GameObject under parentObj through NGUITools.AddChild and gives it a
        /// UIPanel. No depth is set here, because the caller raises the panel afterwards.
        /// </summary>
        private UIPanel CreatePanel(GameObject parentObj)
        {
            if (m_pBasePanel == null)
                return null;

            GameObject newGO = new GameObject();
            newGO = NGUITools.AddChild(parentObj, newGO);

            UIPanel newPanel = newGO.AddComponent<UIPanel>();

            return newPanel;
        }

        /// <summary>
        /// Reacts only to a hide. It unsubscribes from the hidden object, then hands the modal role
        /// to the nearest modal ancestor, which is registered again through SetModal. With no such
        /// ancestor, the blocker returns under the UIRoot and is deactivated, and the active modal
        /// is cleared.
        /// </summary>
        Value OnUIObjVisibilityChange(CoreObject sender, int signal, params Value[] data)
        {
            if (sender == null || !(sender is UIObject) || signal != UIObject.ON_VISIBILITY_CHANGE || data.Length != 1)
                return false;

            bool state = data[0].ToBool();
            if (state == true)
                return false;

            UIObject uio = (sender as UIObject);
            uio.DisconnectSignal(UIObject.ON_VISIBILITY_CHANGE, this);

            uio = uio.parent;
            while (uio != null)
            {
                if (uio.isModal)
                    break;

                uio = uio.parent;
            }

            if (uio != null)
                SetModal(uio);
            else
            {
                m_pModalBlocker.transform.parent = m_pUIRoot.transform;
                NGUITools.SetActive(m_pModalBlocker.gameObject, false, false);
                m_pActiveModal = null;
            }

            return true;
        }
    }
}
