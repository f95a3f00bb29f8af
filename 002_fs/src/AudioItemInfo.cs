/*
 * Builds named groups of audio clips from a parameter dictionary and loads each clip lazily the
 * first time it is asked for. The constructor reads a "clips" dictionary whose keys parse to
 * integer ids and whose values list clip paths. It stores each group both by id and in insertion
 * order. Lookups by id, by random pick or by position all go through the group's GetClip, which
 * loads from the given cache if there is one and otherwise from InfoManager, then keeps the
 * result. UnloadResources clears the kept clips so later calls load them again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    public sealed class AudioItemInfo
    {
        /// <summary>
        /// One group of paths with a clip array of the same length, where a null slot means the
        /// clip is not loaded yet.
        /// </summary>
        private class Element
        {
            public string[] paths;
            public AudioClip[] clips;

            public Element(string[] paths)
            {
                this.paths = paths;
                clips = new AudioClip[this.paths.Length];
            }

            /// <summary>
            /// i must lie in 0..count-1 or the array access throws; a loader that returns null
            /// leaves the slot empty, so the load is tried again on the next call.
            /// </summary>
            public AudioClip GetClip(int i, AudioCache cache)
            {
                if (clips[i] == null)
                {
                    if (cache == null)
                    {
                        clips[i] = InfoManager.GetSound(paths[i]);
                    }
                    else
                    {
                        clips[i] = cache.Get(paths[i]);
                    }
                }
                return clips[i];
            }

            /// <summary>
            /// Only drops the clip references; the paths stay, so GetClip reloads each clip on
            /// demand.
            /// </summary>
            public void UnloadResources()
            {
                for (int i = 0; i < clips.Length; i++)
                {
                    clips[i] = null;
                }
            }

            public int count
            {
                get {
                    return clips.Length;
                }
            }
        }

        private string m_pName;
        private float m_pMaxDistance;

        private AudioCache m_pCache;

        /// <summary>
        /// The cache is set after the chained constructor runs, which is harmless because no clip
        /// is loaded during construction.
        /// </summary>
        public AudioItemInfo(string name, ValueDictionary parameters, AudioCache cache)
            : this(name, parameters)
        {
            m_pCache = cache;
        }

        private float m_pVolumeFactor = 1f;

        private Dictionary<int, Element> m_pElements = new Dictionary<int, Element>(1);

        private List<Element> m_pElementsList = new List<Element>(1);

        public AudioItemInfo(string name, ValueDictionary parameters)
        {
            m_pName = name;
            ValueDictionary clips = (ValueDictionary)parameters["clips"];

            int id;
            Element element;

            foreach (string key in clips.Keys)
            {
                // Two keys that parse to the same number, such as "1" and "01", make the Add below
                // throw.
                id = int.Parse(key);

                element = new Element(clips[key].ToList().ToList<string>().ToArray());

                m_pElements.Add(id, element);
                m_pElementsList.Add(element);
            }

            m_pMaxDistance = parameters.GetValue<float>("max_distance", 0f);
            m_pVolumeFactor = parameters.GetValue<float>("volume_factor", 1f);
        }

        public AudioClip GetRandomClip(int id = 0)
        {
            Element element = m_pElements[id];
            if (element != null)
            {
                // Random.Range with int arguments excludes the upper bound, so a group of 3 yields
                // index 0, 1 or 2.
                return element.GetClip(UnityEngine.Random.Range(0, element.count), m_pCache);
            }
            return null;
        }

        public AudioClip GetClip(int id, int clipId)
        {
            Element element = m_pElements[id];
            if (element != null)
            {
                return element.GetClip(clipId, m_pCache);
            }
            return null;
        }

        public void UnloadResources()
        {
            for (int i = 0; i < m_pElementsList.Count; i++)
            {
                m_pElementsList[i].UnloadResources();
            }
        }

        public string name
        {
            get
            {
                return m_pName;
            }
        }

        public float maxDistance
        {
            get
            {
                return m_pMaxDistance;
            }
        }

        public float volumeFactor
        {
            get {
                return m_pVolumeFactor;
            }
        }

        public int count
        {
            get
            {
                return m_pElementsList.Count;
            }
        }

        /// <summary>
        /// index is a position in insertion order, not an id, and out-of-range values return null.
        /// Every clip of the group is loaded and copied into a new array, so writing to the
        /// returned array does not change the stored clips.
        /// </summary>
        public AudioClip[] this[int index]
        {
            get
            {
                if (index < 0 || m_pElementsList.Count == 0
                    || index > m_pElementsList.Count - 1)
                {
                    return null;
                }

                Element element = m_pElementsList[index];
                AudioClip[] array = new AudioClip[element.count];
                for (int i = 0; i < element.count; i++)
                {
                    array[i] = element.GetClip(i, m_pCache);
                }
                return array;
            }
        }
    }
}
