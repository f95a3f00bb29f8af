/*
 * Manages one building floor: its static renderers, colliders, sun-cutting objects and linked base
 * entities, and shows or hides them together. Awake moves the inspector-set renderers and entities
 * into private sets, and parents entities under a created "Entities" container. Visibility changes
 * come from Building through SetVisible. A renderer belongs to one floor at a time, because taking
 * it on first releases it from every floor of the building.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    [AddComponentMenu("CyroZo/Building/Building Floor")]
    sealed public class BuildingFloor : Manager
    {
        #region methods
        // inits
        protected override void Awake()
        {
            base.Awake();

            // prepare containers
            GameObject containerHolder = new GameObject("Entities");
            // Two child containers are created under this floor; entities are parented to the
            // first. The second is only exposed through objectsContainer.
            containerHolder.transform.parent = transform;
            m_pBaseEntitiesContainer = containerHolder.transform;
            containerHolder = new GameObject("Objects");
            containerHolder.transform.parent = transform;
            m_pObjectsContainer = containerHolder.transform;

            // first of all - determinate all static objects
            if (m_staticObjects.Count > 0)
            {
                // The HashSet drops duplicate renderers. The serialized lists are cleared after
                // copying, so the private sets hold the working state.
                for (int i = 0; i < m_staticObjects.Count; ++i)
                    m_pStaticObjects.Add(m_staticObjects[i]);
            }
            m_staticObjects.Clear();

            // now add base entities
            if (m_baseEntities.Count > 0)
            {
                for (int i = 0; i < m_baseEntities.Count; ++i)
                    ManageBaseEntity(m_baseEntities[i]);
            }
            m_baseEntities.Clear();
        }

        protected override void OnDestroy()
        {
            PrepareOnDestroy();
            base.OnDestroy();
        }

        // overrides
        public override void OnDestroyLinks(List<ILinkable> links)
        {
            base.OnDestroyLinks(links);

            BaseEntity pEntity;
            foreach (var link in links)
            {
                pEntity = link as BaseEntity;
                // Entities whose link is destroyed are dropped from this floor and have their
                // parent cleared.
                if (pEntity != null)
                    if (m_pBaseEntities.Remove(pEntity))
                        pEntity.parent = null;
            }
        }

        // methods
        public BuildingFloor Activate(bool v, Collider actor)
        {
            // Requires building to be set, which Building.Awake does for the floors in its list.
            return building.ActivateFloor(this, v, actor);
        }

        public void SetVisible(bool v)
        {
            // Floors at level 0 or below, including the default -1, are never hidden: they only
            // report visible and toggle nothing.
            if (m_level > 0)
            {
                // Stored before the loops, so anything that reads visible during them, such as
                // entity updates, sees the new state.
                m_pVisible = v;
                foreach (var StaticObject in m_pStaticObjects)
                {
                    // Each toggle has its own try, so one broken entry is logged and the rest are
                    // still updated.
                    try { StaticObject.enabled = v; }
                    catch { Log.Error("Please check static objects for '" + building.name + "' building"); }
                }

                foreach (var VisibleCollider in m_visibleColliders)
                {
                    // Visible colliders are enabled while the floor is hidden, the inverse of the
                    // invisible colliders below.
                    try { VisibleCollider.enabled = !v; }
                    catch { Log.Error("Please check visible colliders for '" + building.name + "' building"); }
                }

                foreach (var InvisibleCollider in m_invisibleColliders)
                {
                    try { InvisibleCollider.enabled = v; }
                    catch { Log.Error("Please check invisible colliders for '" + building.name + "' building"); }
                }

                foreach (var baseEntity in m_pBaseEntities)
                {
                    try { baseEntity.UpdateVisible(); }
                    catch { Log.Error("One of the base entities crashed in '" + building.name + "' building"); }
                }

                if (DecalManager.instance != null)
                    DecalManager.instance.OnFloorVisibility(this, m_pVisible);
            }
            else
                m_pVisible = true;
        }

        public void ActivateSunCutters(bool v)
        {
            foreach (var pObject in m_sunCuttingObjects)
                pObject.SetActive(v);
        }

        public void ManageBaseEntity(BaseEntity baseEntity)
        {
            if (baseEntity == null) return;

            // HashSet.Add returns false for an entity already held, so it is not reparented or
            // linked twice.
            if (m_pBaseEntities.Add(baseEntity))
            {
                baseEntity.parent = m_pBaseEntitiesContainer;
                Tools.CreateLink(this, baseEntity);
            }
        }

        public void UnmanageBaseEntity(BaseEntity baseEntity)
        {
            if (baseEntity == null) return;

            if (m_pBaseEntities.Remove(baseEntity))
                ReleaseLink(baseEntity);
        }

        public void UnmanageBaseEntities(List<BaseEntity> baseEntities)
        {
            if (baseEntities == null) return;

            for (int i = 0; i < baseEntities.Count; ++i)
                UnmanageBaseEntity(baseEntities[i]);
        }

        private void PrepareOnDestroy()
        {
            // The set is swapped before iterating, so any removal from m_pBaseEntities during
            // ReleaseLink goes to the new set. Changing a HashSet while it is enumerated would
            // throw.
            HashSet<BaseEntity> pingEntities = m_pBaseEntities;
            m_pBaseEntities = new HashSet<BaseEntity>();

            foreach (var baseEntity in pingEntities)
                ReleaseLink(baseEntity);

            m_pBaseEntities.Clear();
            m_pStaticObjects.Clear();
        }

        public void ManageRenderer(Renderer r)
        {
            if (r == null) return;

            // Releasing the renderer from all floors first, which re-enables it on the floor that
            // held it, keeps it in one floor only. Its enabled state then follows this floor's
            // visibility.
            building.UnmanageRenderer(r);
            m_pStaticObjects.Add(r);
            if (visible != r.enabled)
                try { r.enabled = visible; }
                catch { Log.Error("Manage renderer error in '" + building.name + "' building"); }
        }

        public void ManageRenderers(List<Renderer> r)
        {
            if (r == null) return;

            building.UnmanageRenderers(r);

            for (int i = 0; i < r.Count; ++i)
            {
                m_pStaticObjects.Add(r[i]);
                if (visible != r[i].enabled)
                    try { r[i].enabled = visible; }
                    catch { Log.Error("Manage renderers error in '" + building.name + "' building"); }
            }
        }

        public void UnmanageRenderer(Renderer r)
        {
            if (r == null) return;

            // Only a renderer this floor held is re-enabled; others are left as they are.
            if (m_pStaticObjects.Remove(r))
                try { r.enabled = true; }
                catch { Log.Error("Unmanage renderer error in '" + building.name + "' building"); }
        }

        public void UnmanageRenderers(List<Renderer> r)
        {
            if (r == null) return;

            // Each renderer is handled as in UnmanageRenderer. Renderers this floor does not hold
            // are skipped.
            for (int i = 0; i < r.Count; ++i)
            {
                if (m_pStaticObjects.Remove(r[i]))
                    try { r[i].enabled = true; }
                    catch { Log.Error("Unmanage renderers error in '" + building.name + "' building"); }
            }
        }

        #endregion

        #region properties

        public override int type { get { return Types.MANAGER_BUILDING_FLOOR; } }
        public bool visible { get { return m_pVisible; } }
        public int level { get { return m_level; } }
        public Building building { get { return m_pBuilding; } set { m_pBuilding = value; } }
        public Transform baseEntitiesContainer { get { return m_pBaseEntitiesContainer; } }
        public Transform objectsContainer { get { return m_pObjectsContainer; } }

        #endregion

        #region members
        Transform m_pBaseEntitiesContainer, m_pObjectsContainer;
        Building m_pBuilding;
        /// <summary>
        /// The default -1 is not positive, so a floor whose level is not set in the inspector
        /// always stays visible.
        /// </summary>
        public int m_level = -1;

        public List<BuildingFloorArea> m_areas = new List<BuildingFloorArea>(8);
        public List<Renderer> m_staticObjects = new List<Renderer>();
        public List<BaseEntity> m_baseEntities = new List<BaseEntity>(32);
        public List<Collider> m_visibleColliders = new List<Collider>();
        public List<Collider> m_invisibleColliders = new List<Collider>();
        public List<GameObject> m_sunCuttingObjects = new List<GameObject>();

        HashSet<BaseEntity> m_pBaseEntities = new HashSet<BaseEntity>();
        HashSet<Renderer> m_pStaticObjects = new HashSet<Renderer>();

        bool m_pVisible = true;
        #endregion
    }
}
