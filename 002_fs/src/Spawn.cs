/*
 * Marks a spawn point that gives spawners a position, a rotation that can be randomized around the
 * Y axis, and an optional random uniform scale. It also supplies the bounds for path updates
 * around spawned objects. When no update bounds are configured, those default to the point's own
 * volume.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    [AddComponentMenu("Example Games/Spawner/Spawn")]
    public class Spawn : Trigger
    {
        [System.Serializable]
        public class BoundsValue
        {
            public Bounds bounds = new Bounds();
        }

        public bool m_randomSpawnRotation;
        public Vector3 m_size = new Vector3(1.5f, 2.0f, 1.5f);
        public Vector3 m_offset = Vector3.zero;
        public bool m_randomizeScale;
        public Vector2 m_scaleRandomRange = Vector3.one;
        public List<BoundsValue> m_updateBounds = new List<BoundsValue>();

        public Spawn()
        {
        }

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Copies each configured bounds into a new list. When none are configured, it returns the
        /// spawn volume alone, so the result is never empty.
        /// </summary>
        public List<Bounds> GetUpdateBounds()
        {
            List<Bounds> bounds = new List<Bounds>();
            for (int i = 0; i < m_updateBounds.Count; ++i)
            {
                bounds.Add(m_updateBounds[i].bounds);
            }

            if (bounds.IsEmpty())
                bounds.Add(volumeBounds);

            return bounds;
        }

        public override int type
        {
            get { return Types.TRIGGER_SPAWN_POINT; }
        }

        public bool randomizeScale
        {
            get
            {
                return m_randomizeScale;
            }
        }

        public Vector3 randomScale
        {
            get
            {
                // A new random value is drawn on every read and used on all three axes. For
                // example, a range of (0.8, 1.2) might give (1.05, 1.05, 1.05).
                float scale = Random.Range(m_scaleRandomRange.x, m_scaleRandomRange.y);
                return new Vector3(scale, scale, scale);
            }
        }

        public Quaternion randomRotation
        {
            get
            {
                // When random rotation is enabled, a random yaw from 0 to 360 degrees is applied
                // on top of the point's transform rotation; otherwise the transform rotation is
                // used unchanged.
                return m_randomSpawnRotation ?
                       m_pTransform.rotation * Quaternion.Euler(0.0f, Random.Range(0.0f, 360.0f), 0.0f) :
                       m_pTransform.rotation;
            }
        }

        public Vector3 size
        {
            get
            {
                return m_size;
            }
        }

        public Bounds volumeBounds
        {
            get
            {
                // The volume is centered at the inherited center offset plus m_offset and sized by
                // m_size, which defaults to 1.5 by 2 by 1.5.
                return new Bounds(m_centerOffset + m_offset, m_size);
            }
        }
    }
}
