/*
 * Names the kind of pooled object to spawn. Each static property builds a new value for one common
 * pool type, with an empty name.
 */
using UnityEngine;

namespace fs
{
    // A data that is associated with a pool and is used
    // when the pool needs to spawn an object
    public struct PoolData
    {
        public PoolType type;
        public string name;

        /// <summary>
        /// name is set to an empty string here rather than left null.
        /// </summary>
        public PoolData(PoolType type)
        {
            this.type = type;
            this.name = string.Empty;
        }

        /// <summary>
        /// PoolType.None means no pool, and the none property returns exactly that.
        /// </summary>
        public bool isValid
        {
            get
            {
                return type != PoolType.None;
            }
        }

        public static PoolData none
        {
            get
            {
                return new PoolData(PoolType.None);
            }
        }

        public static PoolData bullet
        {
            get
            {
                return new PoolData(PoolType.Bullet);
            }
        }

        public static PoolData muzzle
        {
            get
            {
                return new PoolData(PoolType.Muzzle);
            }
        }

        public static PoolData impact
        {
            get
            {
                return new PoolData(PoolType.Impact);
            }
        }

        public static PoolData baseSound
        {
            get
            {
                return new PoolData(PoolType.BaseSound);
            }
        }
    }
}
