/*
 * Controls a building's floor visibility from the actors standing on its floors. Each actor that
 * enters records its floor. The highest recorded level becomes the current floor: floors above it
 * are hidden and those at or below it are shown. Sun cutters are enabled only on that level. When
 * no actor remains, every floor is shown again and the building returns to its inactive collider
 * state. Renderer and entity release requests are passed to every floor, since any floor may hold
 * them.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    [AddComponentMenu("CyroZo/Building/Building")]
    sealed public class Building : Manager
    {
        [System.Serializable]
        public class Floor 
        {
            public BuildingFloor floor;
        }

        [System.Serializable]
        public class Entry
        {
            public BaseObject entry;
            public BaseObject outEntry;
        }

        // inits
        protected override void Awake()
        {
            base.Awake();

            // Sets each floor's back-reference before any floor can call Activate, which goes
            // through building.
            foreach (Floor floor in m_floors)
            {
                var buildingFloor = floor.floor;

                buildingFloor.building = this;

                m_pFloors.Add(buildingFloor);
            }
        }

        protected override void Start()
        {
            base.Start();

            // The building starts inactive: particle obstacles off and camera colliders on.
            ActivateBuilding(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        // methods
        public BuildingFloor ActivateFloor(BuildingFloor floor, bool v, Collider actor)
        {
            // Each actor maps to one floor. An actor that already has a floor recorded keeps it
            // and returns the current floor unchanged, so its first floor stays until it
            // deactivates.
            if (v)
            {
                var pActivetedFloor = m_pActivatedFloors.TryGetValue(actor);
                if (pActivetedFloor != null)
                    return m_pCurrentFloor;
                m_pActivatedFloors.Add(actor, floor);
            }
            else
                m_pActivatedFloors.Remove(actor);

            // The last actor leaving restores full visibility and returns null.
            if (m_pActivatedFloors.Count < 1)
            {
                ShowFloors();
                m_pCurrentFloor = null;
                ActivateBuilding(false);
                return m_pCurrentFloor;
            }

            // The highest level wins. For example, actors on levels 1 and 2 make level 2 current;
            // when the level-2 actor leaves, level 1 becomes current and level 2 is hidden.
            BuildingFloor pNewFloor = null;
            foreach (var buildingFloor in m_pActivatedFloors.Values)
            {
                if (pNewFloor == null || buildingFloor.level > pNewFloor.level)
                    pNewFloor = buildingFloor;
            }

            // Visibility is rebuilt only when the current floor changes, but sun cutters are
            // refreshed on every call.
            if (pNewFloor != null && pNewFloor != m_pCurrentFloor)
            {
                if (m_pCurrentFloor == null)
                    ActivateBuilding(true);

                m_pCurrentFloor = pNewFloor;
                // The current floor and every floor below it are shown again, as an earlier
                // actor on a lower level may have hidden them.
                foreach (var pFloor in m_pFloors)
                    if (pFloor.level <= m_pCurrentFloor.level && !pFloor.visible)
                        pFloor.SetVisible(true);

                HideUpperFloors(m_pCurrentFloor.level);
            }

            ShowSunCutters(m_pCurrentFloor.level);
            return m_pCurrentFloor;
        }

        public void UnmanageBaseEntity(BaseEntity baseEntity)
        { 
            for (int i = 0; i < m_pFloors.Count; ++i)
                m_pFloors[i].UnmanageBaseEntity(baseEntity);
        }

        public void UnmanageRenderer(Renderer r)
        {
            if (r == null) return;

            for (int i = 0; i < m_pFloors.Count; ++i)
                m_pFloors[i].UnmanageRenderer(r);
        }

        public void UnmanageRenderers(List<Renderer> r)
        {
            if (r == null) return;

            for (int i = 0; i < m_pFloors.Count; ++i)
                m_pFloors[i].UnmanageRenderers(r);
        }

        // privates
        void HideUpperFloors(int level)
        {
            foreach (var pFloor in m_pFloors)
                if (pFloor.level > level)
                    pFloor.SetVisible(false);
        }

        /// <summary>
        /// Particle obstacles and camera colliders are always set to opposite states.
        /// </summary>
        void ActivateBuilding(bool v)
        {
            if (m_particleObstacles != null)
            {
                for (int i = 0; i < m_particleObstacles.Count; ++i)
                    m_particleObstacles[i].enabled = v;
            }

            if (m_cameraColliders != null)
            {
                for (int i = 0; i < m_cameraColliders.Count; ++i)
                    m_cameraColliders[i].enabled = !v;
            }
        }

        void ShowSunCutters(int level)
        {
            foreach (var pFloor in m_pFloors)
            {
                if (pFloor.level == level)
                    pFloor.ActivateSunCutters(true);
                else
                    pFloor.ActivateSunCutters(false);
            }
        }

        void ShowFloors()
        {
            foreach (var pFloor in m_pFloors)
                pFloor.SetVisible(true);
        }

        // properties
        public override int type { get { return Types.MANAGER_BUILDING; } }
        /// <summary>
        /// Only the building's height is combined with the offset. For example, y = 10 and an
        /// offset of (2, 1, 3) give (2, 11, 3).
        /// </summary>
        public Vector3 minLimitPosition { get { return new Vector3(0.0f, position.y, 0.0f) + m_minLimitPosition; } }
        public List<BuildingFloor> floors { get { return m_pFloors;} } 
        public List<Entry> entries { get { return m_entries;} }
        public List<Collider> cameraColliders { get { return m_cameraColliders;} }

        // members
        public List<Floor> m_floors = new List<Floor>(1);
        public List<Entry> m_entries = new List<Entry>();
        public List<Collider> m_particleObstacles = new List<Collider>();
        public List<Collider> m_cameraColliders = new List<Collider>();

        public Vector3 m_minLimitPosition = Vector3.zero;
        BuildingFloor m_pCurrentFloor;
        Dictionary<Collider, BuildingFloor> m_pActivatedFloors = new Dictionary<Collider, BuildingFloor>();
        List<BuildingFloor> m_pFloors = new List<BuildingFloor>(1);
    }
}
