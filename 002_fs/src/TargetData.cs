/*
 * Describes what an actor aims at or moves toward: nothing, an object, a point or a direction.
 * Each setter switches the type and clears the fields of the other kinds. SetTarget also caches
 * the object as Chr and as Entity, so size and visibility checks need no further casts. position
 * gives the point, the object's live position, or zero for a direction or no target. The none
 * property and the default constructor both give a new instance with the type at its default.
 */
using UnityEngine;

namespace fs
{
    // Complex data for describing target for move actor or something like that
    public class TargetData
    {
        public TargetType type
        {
            get
            {
                return m_pType;
            }
        }

        // Target
        public BaseObject target
        {
            get
            {
                return m_pTarget;
            }
        }

        public Vector3 direction
        {
            get
            {
                return m_pDirection;
            }
        }

        public Vector3 point
        {
            get
            {
                return m_pPoint;
            }
        }

        public TargetData()
        {
        }

        public TargetData(BaseObject obj)
        {
            SetTarget(obj);
        }

        public TargetData(Vector3 pos)
        {
            SetPointTarget(pos);
        }

        /// <summary>
        /// Matches only object targets; a point or direction target never equals another object.
        /// </summary>
        public bool IsSameTarget(BaseObject another)
        {
            return (type == TargetType.Target && target == another);
        }

        public void Reset()
        {
            m_pType = TargetType.None;
            m_pTarget = null;
            m_pChr = null;
            m_pEntity = null;
        }

        /// <summary>
        /// Each cast leaves chr or entity null when the object is not of that type.
        /// </summary>
        public void SetTarget(BaseObject obj)
        {
            m_pType = TargetType.Target;
            m_pDirection = Vector3.zero;
            m_pTarget = obj;
            m_pChr = m_pTarget as Chr;
            m_pEntity = m_pTarget as Entity;
        }

        public void SetPointTarget(Vector3 pos)
        {
            m_pType = TargetType.Point;
            m_pPoint = pos;
            m_pDirection = Vector3.zero;
            m_pTarget = null;
            m_pChr = null;
            m_pEntity = null;
        }

        public void SetDirectionTarget(Vector3 dir)
        {
            m_pType = TargetType.Direction;
            m_pPoint = Vector3.zero;
            m_pDirection = dir;
            m_pTarget = null;
            m_pChr = null;
            m_pEntity = null;
        }

        /// <summary>
        /// Entity targets give Tools.MaxXZ of their bounds; any other target, points and directions
        /// included, gives 1.
        /// </summary>
        public float GetHorizontalSize()
        {
            if (m_pEntity != null)
                return Tools.MaxXZ(m_pEntity.bounds);

            return 1f;
        }

        public bool isValid
        {
            get
            {
                return type != TargetType.None;
            }
        }

        public bool hasTarget
        {
            get
            {
                return type == TargetType.Target;
            }
        }

        public Vector3 position
        {
            get
            {
                // A direction target has no position and yields Vector3.zero, as does no target at
                // all.
                return type == TargetType.Point ? point : (type == TargetType.Target ? target.position : Vector3.zero);
            }
        }

        // Simple, fast visibility check (no raycasts)
        public bool IsVisible(BaseObject actor, int obstacles)
        {
            // This needs an object target. Once there is one, any of the character, entity or
            // center checks passing counts as visible. The non-short-circuit | runs all three
            // checks every time.
            return (hasTarget && (ChrTools.CheckVisibility(actor as Chr, m_pChr, obstacles)
                | ObjectTools.SimpleVisibleCheck(actor as Entity, m_pEntity, obstacles)
                | ObjectTools.SimpleVisibleCheck(actor.center, m_pTarget.center, obstacles)));
        }

        public Chr chr
        {
            get
            {
                return m_pChr;
            }
        }

        public Entity entity
        {
            get
            {
                return m_pEntity;
            }
        }

        public static TargetData none
        {
            get
            {
                return new TargetData();
            }
        }

        private TargetType m_pType = new TargetType();
        private BaseObject m_pTarget;
        private Chr m_pChr;
        private Entity m_pEntity;

        private Vector3 m_pDirection = Vector3.zero;
        private Vector3 m_pPoint = Vector3.zero;
    }
}
