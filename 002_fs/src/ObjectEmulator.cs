/*
 * A Unity component that holds per-object settings for a GameObject: whether it is saveable, an
 * integer id, a material type, bounds to update, an update-path flag and the renderers it owns. On
 * Awake it collects renderers itself when none were assigned in the inspector. A BuildingFloor can
 * be attached through floor, and on destroy the renderer list is handed back to that floor with
 * UnmanageRenderers. position and rotation read and write the transform directly.
 */
namespace fs
{
    using UnityEngine;
    using System.Collections.Generic;

    using System;

    [AddComponentMenu("Frostpeak Games/Objects/Object Emulator")]
    public class ObjectEmulator
    : MonoBehaviour
    {
        // Save
        public bool                m_isSaveable;

        // Updating
        public bool                m_updatePath;

        private BuildingFloor      m_pFloor;

        /// <summary>
        /// Can be filled in the inspector; if left empty, Awake replaces it with every renderer
        /// found on this object and its children.
        /// </summary>
        public List<Renderer>      m_renderers = new List<Renderer>(1);
        public MaterialType        m_materialType = MaterialType.Default;

        // ID
        public int                 m_id = -1;

        // Updating

        private List<Bounds>       m_pUpdateBounds = new List<Bounds>(1);

        private void Awake()
        {
            // GetComponentsInChildren with no argument includes this GameObject's own renderers
            // but only active ones. This list is what OnDestroy later passes to the floor.
            if(m_renderers.IsEmpty())
            {
                m_renderers = new List<Renderer>(gameObject.GetComponentsInChildren<Renderer>());
            }
        }

        /// <summary>
        /// Skipped when no floor was assigned. The reference is cleared afterwards so the component
        /// no longer points at the floor.
        /// </summary>
        private void OnDestroy()
        {
            if(m_pFloor != null)
            {
                m_pFloor.UnmanageRenderers(m_renderers);
            }

            m_pFloor = null;
        }

        #region Properties

        public BuildingFloor floor
        {
            set
            {
                m_pFloor = value;
            }
            get
            {
                return m_pFloor;
            }
        }

        public List<Renderer> renderers
        {
            get
            {
                return m_renderers;
            }
        }


        // Save
        public bool isSaveable
        {
            set
            {
                m_isSaveable = value;
            }
            get
            {
                return m_isSaveable;
            }
        }

        public int id
        {
            set
            {
                m_id = value;
            }
            get
            {
                return m_id;
            }
        }

        // Updating

        public List<Bounds> updateBounds
        {
            // Setting stores the caller's list reference, so later changes to that list show up
            // here and vice versa.
            set
            {
                m_pUpdateBounds = value;
            }
            get
            {
                return m_pUpdateBounds;
            }
        }

        public bool updatePath
        {
            set
            {
                m_updatePath = value;
            }
            get
            {
                return m_updatePath;
            }
        }

        /// <summary>
        /// World-space values via transform; rotation below is likewise world-space.
        /// </summary>
        public Vector3 position
        {
            set
            {
                transform.position = value;
            }
            get
            {
                return transform.position;
            }
        }

        public Quaternion rotation
        {
            set
            {
                transform.rotation = value;
            }
            get
            {
                return transform.rotation;
            }
        }
        
        #endregion

        /// <summary>
        /// Serializable holder for one Bounds, which starts with a zero center and zero extents.
        /// </summary>
        [Serializable]
        public class BoundsValue
        {
            public Bounds bounds = new Bounds();
        }
    }
}
