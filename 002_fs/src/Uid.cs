/*
 * Hands out GUID strings from a pool of pre-generated values kept on a stack. Init fills it to
 * 4096, New pops one and first adds 256 more when the stack is empty, and RefreshPreCreated tops
 * it back up to 4096.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace fs
{
    public sealed class Uid : Singleton<Uid>
    {
        public Uid()
        { }

        protected override void Init()
        {
            GenerateNewCount(PRE_CREATED_COUNT);
        }

        private void GenerateNewCount(int count)
        {
            while (count-- > 0)
            {
                m_pGuids.Push(Guid.NewGuid());
            }
        }

        public static void RefreshPreCreated()
        {
            // With 4000 left, diff is 96 and 96 are generated; at 4096 or more nothing happens.
            var diff = PRE_CREATED_COUNT - Uid.instance.m_pGuids.Count;
            if (diff > 0)
            {
                Uid.instance.GenerateNewCount(diff);
            }
        }

        public static string New()
        {
            if (Uid.instance.m_pGuids.Count == 0)
            {
                Uid.instance.GenerateNewCount(ADDING_COUNT);
            }
            return Uid.instance.m_pGuids.Pop().ToString();
        }

        /// <summary>
        /// Pushes a parsed id back onto the stack, so the next New returns it first. A string the
        /// Guid constructor rejects gives false instead.
        /// </summary>
        public static bool Add(string uid)
        {
            try
            {
                Uid.instance.m_pGuids.Push(new Guid(uid));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string Generate()
        {
            return Guid.NewGuid().ToString();
        }

        const int PRE_CREATED_COUNT = 4096;
        const int ADDING_COUNT = 256;

        private Stack<Guid> m_pGuids = new Stack<Guid>();
    }
}
