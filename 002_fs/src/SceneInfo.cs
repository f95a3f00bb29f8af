/*
 * Configuration of one scene. The constructor reads name, size and type, which are required, plus
 * the optional random flag. Prepare then resolves the listed entry point uids through
 * InfoManager.worldInfo and, for random scenes, the listed child scenes. That world info must
 * therefore be available before Prepare runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    public sealed class SceneInfo
    {
        private string m_pId;
        private string m_pName;
        private bool m_pRandom;
        private float m_pSize = 1024f;
        private WorldMapElementType m_pType;
        private List<SceneInfo> m_pScenes;
        private Dictionary<string, EntryPointInfo> m_pEntryPoints = new Dictionary<string, EntryPointInfo>();
        private List<EntryPointInfo> m_pEntryPointsList = new List<EntryPointInfo>();
        private ValueDictionary m_pParameters;

        public string id { get { return m_pId; } }
        public string name { get { return m_pName; } }
        public bool isRandom { get { return m_pRandom; } }
        public float size { get { return m_pSize; } }
        public WorldMapElementType type { get { return m_pType; } }
        public List<SceneInfo> scenes { get { return m_pScenes; } }
        /// <summary>
        /// Returns a copy, so callers cannot change the scene's own list.
        /// </summary>
        public List<EntryPointInfo> entryPoints { get { return new List<EntryPointInfo>(m_pEntryPointsList); } }

        public SceneInfo(string id, ValueDictionary parameters)
        {
            m_pParameters = parameters;
            m_pId = id;
            m_pName = (string)m_pParameters["name"];
            m_pSize = (float)m_pParameters["size"];
            m_pType = (WorldMapElementType)m_pParameters["type"].ToInt();
            m_pRandom = m_pParameters.GetValue("random", false);
        }

        public void Prepare()
        {
            Value e;
            if (m_pParameters.TryGetValue("entry_points", out e))
            {
                EntryPointInfo ei;
                foreach(string uid in e.ToList().ToList<string>())
                {
                    // GetEntryPoint returns null for an empty uid, and that null is stored like
                    // any other result.
                    ei = InfoManager.worldInfo.GetEntryPoint(uid);
                    m_pEntryPoints[uid] = ei;
                    m_pEntryPointsList.Add(ei);
                }
            }

            if (isRandom)
            {
                string[] keys = m_pParameters["scenes"].ToList().ToList<string>().ToArray();
                m_pScenes = new List<SceneInfo>();
                SceneInfo si;
                for (int i = 0; i < keys.Length; ++i)
                {
                    // GetScene falls back to the scene with id "default" for unknown ids, so a
                    // random scene may list the default scene; only a null result is skipped.
                    si = InfoManager.worldInfo.GetScene(keys[i]);
                    if (si != null)
                        m_pScenes.Add(si);
                }
            }
        }

        public Vector3 GetRandomPlayerPosition()
        {
            return Vector3.zero;
        }

        public EntryPointInfo GetRandomEntryPoint()
        {
            // Uniform pick among the entry points; Range's upper bound is exclusive, and the list
            // must be non-empty.
            return m_pEntryPointsList[UnityEngine.Random.Range(0, m_pEntryPointsList.Count)];
        }
    }
}
