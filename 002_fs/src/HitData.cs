using UnityEngine;

namespace fs
{
    // Hit data for classic bullets
    public class HitData
    {
        // Information about a hit action
        public HitType type;
        /// <summary>
        /// The shooter or source of the hit.
        /// </summary>
        public BulletData bulletData;
        public Entity sender;

        public Vector3 normal;
        public Vector3 point;
        public Vector3 direction;

        /// <summary>
        /// Push applied to bodies around the hit, with its radius.
        /// </summary>
        public float pushBodyForce;
        public float pushBodyRadius;

        // Calculated new damage, bleeding, fractures, pain and other values
        public DamageData damageData = new DamageData();

        /// <summary>
        /// Only HitType.None is invalid.
        /// </summary>
        public bool isValid
        {
            get
            {
                return type != HitType.None;
            }
        }
    }
}
