/*
 * One location on the world map: ties an element id to its map element info and scene info and
 * holds the state that changes during play, namely lock type, position, visibility, visits, player
 * buildings and the fixed-temporary flag. WorldData creates these, places them through worldPos
 * and keeps them in a dictionary keyed by id, which is why Serialize writes the scene id but not
 * the element id.
 */
using UnityEngine;

namespace fs
{
    public sealed class WorldMapElementData
    {
        private string                  m_pId;
        private WorldMapElementInfo     m_pInfo;
        private SceneInfo               m_pScene;

        private WorldMapElementLockType m_pLockType;

        private bool                    m_pVisited;
        private bool                    m_pHasPlayerBuildings;

        /// <summary>
        /// Marks a temporary copy that has a place on the map, unlike the template it was made
        /// from.
        /// </summary>
        private bool                    m_pTemporaryFixed;

        /// <summary>
        /// Starts at (-1,-1), off the map, where the world position also starts, so an unplaced
        /// (start) location holds the player until he moves on the map. Assign through worldPos so
        /// that worldRect follows.
        /// </summary>
        private UnityEngine.Vector2     m_pWorldPos = -UnityEngine.Vector2.one;     //In unity world space
        /// <summary>
        /// Kept in step with m_pWorldPos by the worldPos setter; starts as an element-sized
        /// rectangle around (-1,-1).
        /// </summary>
        private Rectangle               m_pRect = Rectangle.CreateFromCenter(-UnityEngine.Vector2.one, new Vector2(WorldInfo.MAP_ELEMENT_SIZE_X, WorldInfo.MAP_ELEMENT_SIZE_Y));
        /// <summary>
        /// Locations start hidden until a fog cell over them opens or the player loads them.
        /// </summary>
        private bool                    m_pHidden = true;
        //-------------------------------------------------------
        public WorldMapElementData(string _id, WorldMapElementInfo info, SceneInfo scene)
        {
            // Without both info and scene the element starts Locked; otherwise it takes the
            // default lock type from the info.
            if (info == null || scene == null)
                m_pLockType = WorldMapElementLockType.Locked;
            else
                m_pLockType = info.lockType;

            m_pId = _id;
            m_pInfo = info;
            m_pScene = scene;
        }
        //------------------------------------------------------------------------------------
        public Value Serialize()
        {
            ValueDictionary _mdict = new ValueDictionary();

            // The scene id lets WorldData find the info again on load; an element without a scene
            // writes an empty id, which WorldData's Deserialize rejects.
            _mdict["scene"] = (m_pScene != null) ? m_pScene.id : string.Empty;

            _mdict["lock_type"] = (int)m_pLockType;
            _mdict["position"] = m_pWorldPos;

            _mdict["hidden"] = m_pHidden;
            _mdict["visited"] = m_pVisited;
            _mdict["has_player_buildings"] = m_pHasPlayerBuildings;
            _mdict["temporary_fixed"] = m_pTemporaryFixed;
            return _mdict;
        }
        //------------------------------------------------------------------------------------
        public void Deserialize(Value data)
        {
            // The value must already be a ValueDictionary. The lock default reads info, so info
            // must not be null, and WorldData only calls this after finding one. Missing keys
            // leave the element hidden, unvisited, unfixed and at (-1,-1).
            ValueDictionary _mdict = (ValueDictionary)data;
            m_pLockType = (WorldMapElementLockType)_mdict.GetValue<int>("lock_type", (int)info.lockType);
            // Goes through the setter so the rectangle is rebuilt around the loaded position.
            worldPos = _mdict.GetValue<Vector2>("position", -Vector2.one);
            m_pHidden = _mdict.GetValue<bool>("hidden", true);
            m_pVisited = _mdict.GetValue<bool>("visited", false);
            m_pHasPlayerBuildings = _mdict.GetValue<bool>("has_player_buildings", false);
            m_pTemporaryFixed = _mdict.GetValue<bool>("temporary_fixed", false);
        }
        //------------------------------------------------------------------------------------
        public string id                    { get { return m_pId;           } }
        public WorldMapElementInfo info     { get { return m_pInfo;         } }
        /// <summary>
        /// Taken from the map element info, not from the scene, and throws when info is null.
        /// </summary>
        public string sceneId               { get { return info.sceneId;    } }

        public Vector2 worldPos             
        { 
            get { return m_pWorldPos; }
            set 
            {
                m_pWorldPos = value;
                // Centred on the position with the fixed element size; GetMapElement and the
                // reveal check in SetCellState test against this rectangle.
                m_pRect = Rectangle.CreateFromCenter(m_pWorldPos, new Vector2(WorldInfo.MAP_ELEMENT_SIZE_X, WorldInfo.MAP_ELEMENT_SIZE_Y));
            }
        }
        public Rectangle worldRect { get { return m_pRect; } }
        //------------------------------------------------------------------------
        public SceneInfo scene              { get { return m_pScene; } }
        //------------------------------------------------------------------------------------
        public bool isTemporaryFixed
        {
            get { return m_pTemporaryFixed; }
            set { m_pTemporaryFixed = value;}
        }
        //------------------------------------------------------------------------------------
        public WorldMapElementLockType defaultLockType { get { return info.lockType; } }
        public string unlockTrigger { get { return info.unlockTrigger; } }
        //------------------------------------------------------------------------------------
        public WorldMapElementLockType lockType
        {
            get { return m_pLockType; }
            set { m_pLockType = value; }
        }
        //------------------------------------------------------------------------------------
        public bool hidden
        {
            get { return m_pHidden; }
            set { m_pHidden = value; }
        }
        //------------------------------------------------------------------------------------
        public bool visited
        {
            get { return m_pVisited; }
            set { m_pVisited = value; }
        }
        //------------------------------------------------------------------------------------
        public bool hasPlayerBuildings
        {
            get { return m_pHasPlayerBuildings; }
            set { m_pHasPlayerBuildings = value; }
        }
    }
}
