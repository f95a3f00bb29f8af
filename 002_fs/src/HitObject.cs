/*
 * Pairs an object that was hit with a factor and a hit point. CompareTo orders entries by factor,
 * so a sorted list of hits runs from the smallest factor up.
 */
using UnityEngine;
using System;

namespace fs
{
    public struct HitObject<T> : IComparable where T : BaseObject
    {
        public T obj;
        public float factor;
        public Vector3 hitPoint;

        public bool isValid
        {
            get
            {
                return obj != null;
            }
        }

        public HitObject(T obj, float factor, Vector3 hitPoint)
        {
            this.obj = obj;
            this.factor = factor;
            this.hitPoint = hitPoint;
        }

        /// <summary>
        /// Factors that are equal under Mathf.Approximately, such as 0.5 and 0.5000001, compare as
        /// equal; otherwise the smaller factor sorts first. other must be a HitObject&lt;T&gt;, or
        /// the cast throws.
        /// </summary>
        public int CompareTo(object other)
        {
            HitObject<T> t = (HitObject<T>)other;
            if (Mathf.Approximately(factor, t.factor))
                return 0;
            else
            {
                if (factor < t.factor)
                    return -1;
                else
                    return 1;
            }
        }
    }
}
