/*
 * Combines the hash codes of several values into one int by multiplying the running hash by 31 and
 * adding the next value's hash, so the order of arguments matters.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace fs
{
    /// <summary>
    /// 哈希函数
    /// </summary>
    public static class HashCode
    {
        #region Use(s)
        public static int GetHashCode<T1, T2>(T1 arg1, T2 arg2)
        {
            // For ints, whose hash is their own value, (2, 3) gives 31*2+3 = 65 while (3, 2) gives
            // 95.
            return 31 * arg1.GetHashCode() + arg2.GetHashCode();
        }

        public static int GetHashCode<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3)
        {
            int hash = arg1.GetHashCode();
            hash = 31 * hash + arg2.GetHashCode();
            return 31 * hash + arg3.GetHashCode();
        }

        public static int GetHashCode<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            int hash = arg1.GetHashCode();
            hash = 31 * hash + arg2.GetHashCode();
            hash = 31 * hash + arg3.GetHashCode();
            return 31 * hash + arg4.GetHashCode();
        }

        public static int GetHashCode<T>(T[] list)
        {
            // An empty sequence hashes to 0, and a null reference item throws when its GetHashCode
            // is called.
            int hash = 0;

            foreach (T item in list)
            {
                hash = 31 * hash + item.GetHashCode();
            }

            return hash;
        }

        public static int GetHashCode<T>(IEnumerable<T> list)
        {
            int hash = 0;

            foreach (T item in list)
            {
                hash = 31 * hash + item.GetHashCode();
            }

            return hash;
        }
        #endregion
    }
}
