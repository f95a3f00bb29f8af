/*
 * Parses the world configuration. WorldInfo's constructor builds tables of scenes, entry points,
 * story-mode random elements and world map elements, each wrapped in a small record class that
 * reads its own parameters. Prepare must run afterwards so that every scene can resolve its entry
 * points and child scenes, which it does through InfoManager.worldInfo. GetScene falls back to the
 * scene with id "default" when the lookup gives null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    public sealed class WorldRandomElement
    {
        private string m_pId;
        private int m_pType;
        private string m_pName;
        private string m_pDesciption;
        private Vector2i m_pDigits;
        private ValueDictionary m_pParameters;


        public string id { get { return m_pId; } }
        public int type { get { return m_pType; } }
        public Vector2i digits { get { return m_pDigits; } }
        public string name { get { return m_pName; } }
        public string desciption { get { return m_pDesciption; } }

        public WorldRandomElement(string id, ValueDictionary parameters)
        {
            m_pParameters = parameters;
            m_pId = id;
            m_pType = (int)m_pParameters["type"];
            m_pName = (string)m_pParameters["name"];
            m_pDesciption = (string)m_pParameters["description"];
            // Digits default to (1, 8) when the key is missing.
            m_pDigits = m_pParameters.GetValue("digits", new Vector2i(1, 8));
        }
    }

    public sealed class WorldMapElementInfo
    {
        private ValueDictionary m_pParameters;
        private string m_pSceneId = string.Empty;
        private WorldMapElementLockType m_pLockType;
        private string m_pUnlockTrigger = string.Empty;

        public string sceneId { get { return m_pSceneId; } }
        public WorldMapElementLockType lockType { get { return m_pLockType; } }
        public string unlockTrigger { get { return m_pUnlockTrigger; } }

        public WorldMapElementInfo(string sid, ValueDictionary parameters)
        {
            m_pParameters = parameters;
            m_pSceneId = sid;
            // lock_type defaults to 0 and is cast to the lock enum; unlock_trigger defaults to an
            // empty string.
            m_pLockType = (WorldMapElementLockType)m_pParameters.GetValue("lock_type", 0);
            m_pUnlockTrigger = m_pParameters.GetValue("unlock_trigger", string.Empty);
        }
    }

    public sealed class WorldInfo
    {
        /// <summary>
        /// The map dimensions are static and writable, so a change affects every caller, including
        /// the cell size properties below.
        /// </summary>
        public static int MAP_X_SIZE = 2000;
        public static int MAP_Y_SIZE = 2000;
        public static int MAP_GRID_SIZE_X = 20;
        public static int MAP_GRID_SIZE_Y = 20;
        public static int MAP_ELEMENT_SIZE_X = 60;
        public static int MAP_ELEMENT_SIZE_Y = 60;
        public static int MAP_ELEMENT_SPACING = 6;


        private ValueDictionary m_pParameters;
        private Dictionary<string, SceneInfo> m_pScenes = new Dictionary<string, SceneInfo>();
        private Dictionary<string, EntryPointInfo> m_pEntryPoints = new Dictionary<string, EntryPointInfo>();
        private Dictionary<string, WorldMapElementInfo> m_pWorldMapElements = new Dictionary<string, WorldMapElementInfo>();
        private Dictionary<string, WorldRandomElement> m_pWorldRandomElements = new Dictionary<string, WorldRandomElement>();

        private EntryPointInfo m_pStoryModeStartLocation;

        public EntryPointInfo storyModeStartLocation { get { return m_pStoryModeStartLocation; } }
        public List<WorldRandomElement> worldRandomElements { get { return new List<WorldRandomElement>(m_pWorldRandomElements.Values); } }
        public Dictionary<string, SceneInfo> scenes { get { return m_pScenes; } }
        public List<SceneInfo> scenesList { get { return new List<SceneInfo>(m_pScenes.Values); } }

        /// <summary>
        /// Integer division: 2000 / 20 gives cells 100 wide, while a grid of 30 would give 66 and
        /// drop the remainder.
        /// </summary>
        public static int MapCellWidth { get { return MAP_X_SIZE / MAP_GRID_SIZE_X; } }
        public static int MapCellHeight { get { return MAP_Y_SIZE / MAP_GRID_SIZE_Y; } }


        public WorldInfo(Value world)
        {
            // Scenes are built first but hold only their own fields here; links to entry points
            // and child scenes wait for Prepare.
            ValueDictionary scenes = world["scenes"].ToDictionary();
            ValueDictionary childParameters;
            SceneInfo scInfo;
            foreach(string id in scenes.Keys)
            {
                childParameters = scenes[id].ToDictionary();
                scInfo = new SceneInfo(id, childParameters);
                m_pScenes[id] = scInfo;
            }

            scenes = world["entry_points"].ToDictionary();
            EntryPointInfo epInfo;
            foreach (string id in scenes.Keys)
            {
                childParameters = scenes[id].ToDictionary();
                epInfo = new EntryPointInfo(id, childParameters);
                m_pEntryPoints[id] = epInfo;
            }
            

            ValueDictionary story_mode = (ValueDictionary)world["story_mode"];
            // start_location must name an entry point parsed just above, because the dictionary
            // indexer throws KeyNotFoundException for a missing key.
            m_pStoryModeStartLocation = m_pEntryPoints[(string)story_mode["start_location"]];

            // Random elements sit inside the story_mode section, not at the top level of the world
            // data.
            ValueDictionary randomElements = (ValueDictionary)story_mode["random_elements"];
            WorldRandomElement wre;
            foreach(string rre in randomElements.Keys)
            {
                childParameters = (ValueDictionary)randomElements[rre];
                wre = new WorldRandomElement(rre, childParameters);
                m_pWorldRandomElements[rre] = wre;
            }

            scenes = world["world_map"].ToDictionary();
            WorldMapElementInfo weInfo;
            foreach (string id in scenes.Keys)
            {
                // World map entries are keyed by scene id, which GetMapElement uses for lookup.
                childParameters = (ValueDictionary)scenes[id];
                weInfo = new WorldMapElementInfo(id, childParameters);
                m_pWorldMapElements[id] = weInfo;
            }
        }

        /// <summary>
        /// SceneInfo.Prepare resolves through whichever world InfoManager.worldInfo holds. Each
        /// call also appends to every scene's entry point list, so running it twice duplicates
        /// them.
        /// </summary>
        public void Prepare()
        {
            foreach (SceneInfo si in m_pScenes.Values)
                si.Prepare();
        }

        public SceneInfo GetScene(string id)
        {
            SceneInfo scene = m_pScenes.TryGetValue(id);
            // The result is null only when neither the id nor "default" is found.
            if (scene == null)
                scene = m_pScenes.TryGetValue("default");

            return scene;
        }

        public WorldRandomElement GetWorldRandomElement(string id)
        {
            return m_pWorldRandomElements.TryGetValue(id);
        }

        public WorldMapElementInfo GetMapElement(string sceneId)
        {
            return m_pWorldMapElements.TryGetValue(sceneId);
        }

        public EntryPointInfo GetEntryPoint(string uid)
        {
            // An empty uid returns null without touching the table.
            if (uid.IsEmpty())
                return null;

            return m_pEntryPoints.TryGetValue(uid);
        }

        private void SetNewLocation(WorldMapElementInfo mapElement)
        {
        }
    }
}
