/*
 * Caches assets in dictionaries that record when each entry was last read or written, so that
 * ClearCache can drop entries that have been idle too long. Cache stores values as object and
 * hands them out through Get and Set, which stamp the time. ResourceCache and
 * ObjectInfoPrefabCache turn a miss into a Resources.Load call and cache only what loads.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    /// <summary>
    /// 缓存基类
    /// </summary>
    public class Cache<Tkey, Tvalue> : Dictionary<Tkey, object> where Tvalue : class
    {
        /// <summary>
        /// Holds the last access time for each key, stored under the key's hash code and read from
        /// Time.realtimeSinceStartup, which keeps running while Time.timeScale is zero.
        /// </summary>
        protected Dictionary<int, float> timer = new Dictionary<int, float>();

        #region Public
        public virtual Tvalue Get(Tkey name)
        {
            object result;
            if (TryGetValue(name, out result) == true)
            {
                timer[name.GetHashCode()] = Time.realtimeSinceStartup;
                // Values are stored as object, so the as cast yields null for a null entry or one
                // that is not a Tvalue.
                return result as Tvalue;
            }

            return null;
        }

        public virtual void Set(Tkey name, Tvalue v)
        {
            base[name] = v;
            timer[name.GetHashCode()] = Time.realtimeSinceStartup;
        }

        public void Set(Tkey name)
        {
            // Stores a null entry, so Get returns null for this key and ResourceCache.Get treats
            // it as a miss and loads.
            Set(name, null);
        }

        public new void Clear()
        {
            base.Clear();
            timer.Clear();
        }

        public virtual void ClearCache(float t = 180)
        {
            if (Count == 0) return;

            float time = Time.realtimeSinceStartup;
            // The keys are copied first because removing entries while enumerating Keys would
            // throw.
            Tkey[] keys = new Tkey[Count];
            Keys.CopyTo(keys, 0);

            foreach (Tkey k in keys)
            {
                int key = k.GetHashCode();
                // With t = 180, an entry last touched at 100 s is removed by a call at 290 s (190
                // > 180) but kept by a call at 250 s.
                if (time - timer[key] > t)
                {
                    timer.Remove(key);
                    Remove(k);
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Hides the base indexer so reads and writes go through Get and Set and update the timer.
        /// Reading a missing key returns null instead of throwing.
        /// </summary>
        public new Tvalue this[Tkey key]
        {
            get
            {
                return Get(key);
            }

            set
            {
                Set(key, value);
            }
        }
        #endregion
    }

    public class ResourceCache<Tvalue> : Cache<string, Tvalue> where Tvalue : class
    {
        #region Override Cache
        public override Tvalue Get(string name)
        {
            return Get(name, true);
        }
        #endregion

        #region Public
        public Tvalue Get(string name, bool load)
        {
            Tvalue result = base.Get(name);
            if (result == null && load)
            {
                // A miss or a cached null loads from a Resources path. A failed load is not
                // cached, so the next call tries again.
                result = Resources.Load(name, typeof(Tvalue)) as Tvalue;

                if (result != null)
                    base.Set(name, result);
            }

            return result;
        }
        #endregion
    }

    /// <summary>
    /// 预置缓存
    /// </summary>
    public class ObjectInfoPrefabCache : Cache<ObjectInfo, Transform>
    {
        #region Override Cache
        public override Transform Get(ObjectInfo info)
        {
            return Get(info, true);
        }
        #endregion

        public Transform Get(ObjectInfo info, bool load)
        {
            Transform result = base.Get(info);
            if (result == null && load)
            {
                // The load path is taken from the info's prefab field, while the cache key is the
                // info object itself.
                result = Resources.Load(info.prefab, typeof(Transform)) as Transform;

                if (result != null)
                    base.Set(info, result);
            }

            return result;
        }
    }

    /// <summary>
    /// 预置缓存
    /// </summary>
    public class PrefabCache : ResourceCache<Transform>
    { }

    /// <summary>
    /// UI界面缓存
    /// </summary>
    public class UICache : ResourceCache<GameObject>
    { }

    /// <summary>
    /// 纹理缓存
    /// </summary>
    public class TextureCache : ResourceCache<Texture>
    { }

    /// <summary>
    /// 声音缓存
    /// </summary>
    public class AudioCache : ResourceCache<AudioClip>
    { }

    /// <summary>
    /// 物理材质缓存
    /// </summary>
    public class PhysicMaterialCache : ResourceCache<PhysicMaterial>
    { }

    /// <summary>
    /// 材质缓存
    /// </summary>
    public class MaterialCache : ResourceCache<Material> {}
}
