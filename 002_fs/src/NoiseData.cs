/*
 * Describes a noise an actor may react to. It is either a one-off event with a fixed position and
 * distance, or a live source whose position and noise distance are read through INoiseSource each
 * time they are asked for. The type field decides which storage applies. Each constructor stamps
 * the time from CoreManager.time. CreateTarget turns the noise into TargetData.
 */
using UnityEngine;

namespace fs
{
    public struct NoiseData
    {
        public NoiseType type
        {
            get
            {
                return m_pType;
            }
        }

        public bool isValid
        {
            get
            {
                return type != NoiseType.None;
            }
        }

        public Vector3 position
        {
            get
            {
                // For a source this follows the source as it moves; the stored position is used
                // only for events.
                return m_pType == NoiseType.Source ? m_pSource.position : m_pPosition;
            }
        }

        public float distance
        {
            get
            {
                // For a source this reads its current noiseDistance, not the value copied at
                // construction.
                return m_pType == NoiseType.Source ? m_pSource.noiseDistance : m_pDistance;
            }
        }

        public INoiseSource source
        {
            get
            {
                return m_pSource;
            }
        }

        public float time
        {
            get
            {
                return m_pTime;
            }
        }

        public static NoiseData none
        {
            get
            {
                return new NoiseData();
            }
        }

        public NoiseData(Vector3 position, float distance)
        {
            m_pType = NoiseType.Event;
            m_pPosition = position;
            m_pDistance = distance;
            m_pSource = null;

            m_pTime = CoreManager.time;
        }

        public NoiseData(INoiseSource source)
        {
            m_pType = NoiseType.Source;
            m_pSource = source;
            m_pPosition = Vector3.zero;
            m_pDistance = source.noiseDistance;

            m_pTime = CoreManager.time;
        }

        public void Reset()
        {
            m_pType = NoiseType.None;
            m_pSource = null;
            m_pPosition = Vector3.zero;
            m_pDistance = 0f;

            m_pTime = 0f;
        }

        public float Distance(Vector3 actor)
        {
            return Vector3.Distance(position, actor);
        }

        /// <summary>
        /// Skips the square root, so a noise 3 units away gives 9; compare the result against
        /// squared radii.
        /// </summary>
        public float SquaredDistance(Vector3 actor)
        {
            return Vector3.SqrMagnitude(position - actor);
        }

        /// <summary>
        /// A source that is also a BaseObject becomes an object target. Other sources, and all
        /// events, become a point target at the current position.
        /// </summary>
        public TargetData CreateTarget()
        {
            if (m_pType == NoiseType.Source)
            {
                BaseObject obj = m_pSource as BaseObject;
                if (obj != null)
                    return new TargetData(obj);
            }

            return new TargetData(position);
        }

        // Data
        private NoiseType m_pType;

        // Noise from source
        private INoiseSource m_pSource;

        // Noise from event
        private Vector3 m_pPosition;
        private float m_pDistance;

        // Common
        private float m_pTime;
    }
}
