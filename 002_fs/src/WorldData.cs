/*
 * Holds the per-save world state: where map locations are, the fog-of-war grid, event and audio
 * triggers, journal notes and generated random values, and converts it to and from a Value tree. A
 * new world needs the constructor and then Generate, while a loaded one needs the constructor and
 * then Deserialize. Both create every grid cell before GenerateWorldMap adds elements for scenes
 * still lacking one, placing most on free pixels of three mask textures. Afterwards LoadScene,
 * SaveScene and the currentPosition setter move the player between locations, saving or deleting
 * scene files as locations are left, while SetCellState opens cells and reveals the locations
 * under them.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace fs
{
    public sealed class WorldData : ISerializable
    {
        /// <summary>
        /// Written as "version" at the top of every save by Serialize.
        /// </summary>
        private const int                           VERSION = 2;

        /// <summary>
        /// Placement grid step: map coordinates are divided by this to get cells of the placement
        /// masks, a grid separate from m_pWorldMapGrid.
        /// </summary>
        private const int                           STEP = 10;
        /// <summary>
        /// Free cells kept around a placed element when the exclusion square is sized in
        /// GenerateWorldMap.
        /// </summary>
        private const int                           SPACING_CELLS = 1;
        //----------------------------------------------------------------
        private WorldInfo                           m_pInfo;
        /// <summary>
        /// Scene being played; set by LoadScene and cleared when the player leaves its location
        /// through currentPosition.
        /// </summary>
        private SceneData                           m_pCurrentScene;

        /// <summary>
        /// Location the player is in, or null on the open map; GetCurrentMapElement also derives
        /// and caches it from the position.
        /// </summary>
        private WorldMapElementData                 m_pCurrentWorldLocation;
        /// <summary>
        /// Stored with y negated relative to currentPosition; (-1,-1) is the off-map start value
        /// and also the load default.
        /// </summary>
        private Vector2                             m_pCurrentWorldPosition = -Vector2.one;

        /// <summary>
        /// Placement grid size in cells, rounded down by integer division; the width also serves as
        /// the row length when mask pixel indices are decoded.
        /// </summary>
        private int m_pGridSizeX                    = WorldInfo.MAP_X_SIZE / STEP;
        private int m_pGridSizeY                    = WorldInfo.MAP_Y_SIZE / STEP;

        /// <summary>
        /// Element size in placement cells, rounded up: a size of 25 gives 25 / 10 = 2, plus 1 for
        /// the remainder 5, so 3 cells.
        /// </summary>
        private int m_pElementSizeX                 = (WorldInfo.MAP_ELEMENT_SIZE_X / STEP) + ((WorldInfo.MAP_ELEMENT_SIZE_X % STEP) > 0 ? 1 : 0);
        private int m_pElementSizeY                 = (WorldInfo.MAP_ELEMENT_SIZE_Y / STEP) + ((WorldInfo.MAP_ELEMENT_SIZE_Y % STEP) > 0 ? 1 : 0);

        /// <summary>
        /// Event and audio triggers live in separate maps keyed by uid and are saved under separate
        /// keys.
        /// </summary>
        private Dictionary<string, EventTriggerData> m_pEventTriggers = new Dictionary<string, EventTriggerData>();
        private Dictionary<string, EventTriggerData> m_pAudioEventTriggers = new Dictionary<string, EventTriggerData>();
        /// <summary>
        /// Journal notes keyed by int uid; saved with the uid as a string key and parsed back on
        /// load.
        /// </summary>
        private Dictionary<int, JournalRecord> m_pNotes = new Dictionary<int, JournalRecord>();

        /// <summary>
        /// Values generated once by Generate per world random element id, saved as they are and
        /// read through GetWorldRandomElementValue.
        /// </summary>
        private ValueDictionary                     m_pWorldRandomElements = new ValueDictionary();

        /// <summary>
        /// Every location keyed by element id: scene ids for generated ones, composite ids for the
        /// copies made by CreateTemporaryFixed.
        /// </summary>
        private Dictionary<string, WorldMapElementData> m_pWorldMapData = new Dictionary<string, WorldMapElementData>();
        /// <summary>
        /// Temporary elements used as templates; GetRandomMapElement picks from here.
        /// </summary>
        private List<WorldMapElementData> m_pRandomWorldMapData = new List<WorldMapElementData>();
        /// <summary>
        /// Fog-of-war cells; the slots are null until Generate or Deserialize fills them, so
        /// SetCellState and GetMapCell need one of those to have run.
        /// </summary>
        private WorldMapCell[,] m_pWorldMapGrid = new WorldMapCell[WorldInfo.MAP_GRID_SIZE_X, WorldInfo.MAP_GRID_SIZE_Y];
        //------------------------------------------------------------------------------------
        public WorldData(WorldInfo info)
        {
            // Only stores the info; no grid or locations exist until Generate or Deserialize is
            // called.
            m_pInfo = info;
        }
        //------------------------------------------------------------------------------------
        public Value Serialize()
        {
            // Builds one dictionary with every section, each copied into a new container rather
            // than stored as the live map.
            ValueDictionary _mdict = new ValueDictionary();
            _mdict["version"] = VERSION;

            ValueDictionary randomElements = new ValueDictionary();
            foreach (string id in m_pWorldRandomElements.Keys)
            {
                randomElements[id] = m_pWorldRandomElements[id];
            }
            _mdict["world_random_elements"] = randomElements;

            // Only Open cells are written; every other cell is rebuilt as a fresh cell on load, so
            // Open is the only state that survives a save.
            ValueList _marr = new ValueList();
            for (int i = 0; i < WorldInfo.MAP_GRID_SIZE_X; i++)
            {
                for (int j = 0; j < WorldInfo.MAP_GRID_SIZE_Y; j++)
                {
                    // Skips slots of a grid that was never filled.
                    if (m_pWorldMapGrid[i, j] != null)
                    {
                        if (m_pWorldMapGrid[i, j].state == WorldMapCellState.Open)
                            _marr.Add(m_pWorldMapGrid[i, j].Serialize());
                    }
                }
            }
            _mdict["world_map_grid"] = _marr;

            ValueDictionary elements = new ValueDictionary();
            foreach (string id in m_pWorldMapData.Keys)
                elements[id] = m_pWorldMapData[id].Serialize();
            _mdict["world_map_elements"] = elements;

            ValueDictionary _mdictit = new ValueDictionary();
            foreach (string id in m_pEventTriggers.Keys)
                _mdictit[id] = m_pEventTriggers[id].Serialize();
            _mdict["event_triggers"] = _mdictit;

            ValueDictionary _eventTriggers = new ValueDictionary();
            foreach (string id in m_pAudioEventTriggers.Keys)
                _eventTriggers[id] = m_pAudioEventTriggers[id].Serialize();
            _mdict["audio_event_triggers"] = _eventTriggers;

            ValueDictionary _notes = new ValueDictionary();
            foreach (int id in m_pNotes.Keys)
                _notes[id.ToString()] = m_pNotes[id].Serialize();
            _mdict["notes"] = _notes;

            // Quest state is nested here, so it is saved and loaded together with the world.
            _mdict["quests"] = QuestManager.instance.Serialize();

            // With no current location, the scene id of a random temporary template is written
            // instead, and Deserialize looks that string up as an element id; this needs at least
            // one template to exist.
            _mdict["current_world_location"] = m_pCurrentWorldLocation != null ? m_pCurrentWorldLocation.id : GetRandomMapElement().sceneId;
            _mdict["current_world_position"] = m_pCurrentWorldPosition;
            return _mdict;
        }
        //------------------------------------------------------------------------------------
        public bool Deserialize(Value data)
        {
            // event_triggers, notes, world_random_elements, world_map_grid and world_map_elements
            // are read with the indexer and cast, while audio_event_triggers, quests, the current
            // location and the current position fall back to defaults. Loaded entries are merged
            // into the existing maps, not swapped in.
            ValueDictionary _mdict = data.ToDictionary();

            ValueDictionary _triggers = (ValueDictionary)_mdict["event_triggers"];
            foreach (string uid in _triggers.Keys)
            {
                m_pEventTriggers[uid] = new EventTriggerData(uid, (ValueDictionary)_triggers[uid]);
            }

            ValueDictionary _eventTriggers = _mdict.GetValue<ValueDictionary>("audio_event_triggers", new ValueDictionary());
            if (_eventTriggers != null)
            {
                foreach (string uid in _eventTriggers.Keys)
                {
                    m_pAudioEventTriggers[uid] = new EventTriggerData(uid, (ValueDictionary)_eventTriggers[uid]);
                }
            }

            if (_mdict.ContainsKey("quests"))
                QuestManager.instance.Deserialize(_mdict["quests"]);

            // Keys that do not parse as int, and notes whose own Deserialize fails, are skipped
            // without error.
            ValueDictionary _notes = (ValueDictionary)_mdict["notes"];
            foreach (string uid in _notes.Keys)
            {
                int intUid;
                if (!int.TryParse(uid, out intUid))
                    continue;

                JournalRecord _note = new JournalRecord(intUid, null);
                if (!_note.Deserialize(_notes[uid]))
                    continue;
                m_pNotes[intUid] = _note;
            }

            ValueDictionary _we = (ValueDictionary)_mdict["world_random_elements"];
            foreach (string _id in _we.Keys)
            {
                m_pWorldRandomElements[_id]     = _we[_id];
            }

            // Cells must exist before SetCellState below, which reads the state of the cell it
            // indexes.
            for (int i = 0; i < WorldInfo.MAP_GRID_SIZE_X; i++)
            {
                for (int j = 0; j < WorldInfo.MAP_GRID_SIZE_Y; j++)
                {
                    m_pWorldMapGrid[i, j] = new WorldMapCell(new Vector2i(i, j));
                }
            }

            ValueList cells = _mdict["world_map_grid"].ToList();
            // Only Open entries with a position are applied. On a fresh instance no elements are
            // loaded yet, so opening cells here reveals nothing, and hidden flags come from the
            // saved element data instead.
            foreach (ValueDictionary item in cells)
            {
                if (item.GetValue<int>("state", (int)WorldMapCellState.Hidden) != (int)WorldMapCellState.Open)
                    continue;

                Value posv;
                if (!item.TryGetValue("position", out posv))
                    continue;
                SetCellState(posv.ToVector2i(), WorldMapCellState.Open);
            }

            ValueDictionary elements = _mdict["world_map_elements"].ToDictionary();

            // Elements whose scene id is empty, or that have no map element info or scene info in
            // the world info, are logged and dropped, so their saved place is lost.
            foreach (string id in elements.Keys)
            {
                ValueDictionary edata = elements[id].ToDictionary();

                string sceneId = edata.GetValue<string>("scene", string.Empty);
                if (sceneId.IsEmpty())
                {
                    Debug.LogError(string.Format("Can't deserialize world map element {0}: scene id is empty", id));
                    continue;
                }

                WorldMapElementInfo minfo = info.GetMapElement(sceneId);
                if (minfo == null)
                {
                    Debug.LogError(string.Format("Can't deserialize world map element {0}: WorldMapElementInfo with sceneID \"{1}\" not found", id,  sceneId));
                    continue;
                }

                SceneInfo sinfo = info.scenes.TryGetValue(sceneId);
                if (sinfo == null)
                {
                    Debug.LogError(string.Format("Can't deserialize world map element {0}: SceneInfo with sceneID \"{1}\" not found", id, sceneId));
                    continue;
                }

                // Built with the saved id and the scene's info, then filled from the saved data,
                // which also rebuilds its world rectangle.
                WorldMapElementData mapData = new WorldMapElementData(id, minfo, sinfo);
                mapData.Deserialize(edata);
                m_pWorldMapData[id] = mapData;
            }
            // Adds elements for any scene without a saved one, keeping away from saved positions,
            // and refills the template list with saved temporary elements.
            GenerateWorldMap();

            string curLoc = _mdict.GetValue<string>("current_world_location", string.Empty);
            // An unknown or empty id yields null, leaving the player on the open map.
            m_pCurrentWorldLocation = GetMapElement(curLoc);
            m_pCurrentWorldPosition = _mdict.GetValue<Vector2>("current_world_position", -Vector2.one);
            return true;
        }
        //------------------------------------------------------------------------------------
        public void Generate()
        {
            // Only random elements whose type is 3 get a value here; all others are skipped.
            List<WorldRandomElement> worldRandom = m_pInfo.worldRandomElements;

            for (int i = 0; i < worldRandom.Count; i++)
            {
                WorldRandomElement wre = worldRandom[i];
                switch (wre.type)
                {
                    case 3:
                        {
                            Value rndString = Tools.RandomInt(wre.digits, false);
                            m_pWorldRandomElements.Add(wre.id, rndString);
                            continue;
                        }
                }
            }
          
            // Fresh cells, each in its default state, for a new world.
            for (int i = 0; i < WorldInfo.MAP_GRID_SIZE_X; i++)
            {
                for (int j = 0; j < WorldInfo.MAP_GRID_SIZE_Y; j++)
                {
                    m_pWorldMapGrid[i, j] = new WorldMapCell(new Vector2i(i, j));
                }
            }

            GenerateWorldMap();
        }
        //------------------------------------------------------------------------------------
        private void GenerateWorldMap()
        {
            // Scenes that already have an element become obstacles, except Start and Secret ones;
            // Temporary ones only go back into the template list. Scenes without an element are
            // the ones to place.
            List<SceneInfo> scenes = this.info.scenesList;

            List<SceneInfo> cachedScenes = new List<SceneInfo>(scenes.Count);
            List<SceneInfo> randomScenes = new List<SceneInfo>();
            SceneInfo cur;
            for (int i = 0; i < scenes.Count; i++)
            {
                cur = scenes[i];
                if (m_pWorldMapData.ContainsKey(cur.id))
                {
                    if (cur.type == WorldMapElementType.Temporary)
                    {
                        m_pRandomWorldMapData.Add(m_pWorldMapData[cur.id]);
                        continue;
                    }

                    if (cur.type == WorldMapElementType.Start || cur.type == WorldMapElementType.Secret)
                        continue;

                    cachedScenes.Add(cur);
                }
                else
                    randomScenes.Add(cur);
            }

            // With nothing to place, the mask textures are not loaded at all.
            if (randomScenes.Count == 0)
                return;

            // Cities, forests and lakes each get their own candidate list of pixel indices.
            List<int> cities = GetAvailablePositions("world/map/cities");
            List<int> forests = GetAvailablePositions("world/map/forests");
            List<int> lakes = GetAvailablePositions("world/map/lakes");

            // This local info hides the info property, which is why the property is read as
            // this.info.
            WorldMapElementData elem;
            WorldMapElementInfo info;
            Thread cityThread;
            Thread forestThread;
            Thread lakeThread;
            // Exclusion square in placement cells, twice the element size plus spacing; an element
            // 3 cells wide with SPACING_CELLS 1 gives 8 by 8, centred on the element.
            Vector2 s = new Vector2((m_pElementSizeX + SPACING_CELLS) * 2, (m_pElementSizeY + SPACING_CELLS) * 2);
            // Removes candidates around every already placed element from all three lists, so new
            // elements cannot land on them.
            for (int i = 0; i < cachedScenes.Count; i++)
            {
                elem = m_pWorldMapData[cachedScenes[i].id];
                Rectangle rect = Rectangle.CreateFromCenter(GetGridCoordFromMapCoord(elem.worldPos), s);
                // Each thread swaps a different captured list through ref, so the three lists are
                // filtered in parallel; the Joins make all three swaps finish before the next
                // rectangle or any placement reads the lists.
                cityThread = new Thread(new ThreadStart(() => 
                {
                    ClearPosContaiments(ref cities, rect);
                }));

                forestThread = new Thread(new ThreadStart(() => 
                {
                    ClearPosContaiments(ref forests, rect);
                }));

                lakeThread = new Thread(new ThreadStart(() =>
                {
                    ClearPosContaiments(ref lakes, rect);
                }));

                cityThread.Start();
                forestThread.Start();
                lakeThread.Start();

                cityThread.Join();
                forestThread.Join();
                lakeThread.Join();
            }

            List<int> rndLst;
            for (int i = 0; i < randomScenes.Count; i++)
            {
                cur = randomScenes[i];
                // Scenes without map element info are skipped entirely and get no element.
                info = this.info.GetMapElement(cur.id);
                if (info == null)
                    continue;

                elem = new WorldMapElementData(cur.id, info, cur);
                // Temporary scenes get an element but no position and become templates; Start
                // scenes are added unplaced at (-1,-1).
                if (cur.type == WorldMapElementType.Temporary)
                {
                    m_pWorldMapData.Add(cur.id, elem);
                    m_pRandomWorldMapData.Add(elem);
                    continue;
                }

                if (cur.type == WorldMapElementType.Start)
                {
                    m_pWorldMapData.Add(cur.id, elem);
                    continue;
                }

                // Forest and Tractor scenes draw from the forest mask, Lake from the lake mask,
                // and every other type, Secret included, from the city mask; GenerateCoords
                // refuses Secret, so those stay unplaced.
                if (cur.type == WorldMapElementType.Forest || cur.type == WorldMapElementType.Tractor)
                    rndLst = forests;
                else if (cur.type == WorldMapElementType.Lake)
                    rndLst = lakes;
                else
                    rndLst = cities;

                // When a position was taken, the area around it is removed from all three lists so
                // later scenes keep their distance.
                if (GenerateCoords(elem, ref rndLst))
                {
                    Rectangle rect = Rectangle.CreateFromCenter(GetGridCoordFromMapCoord(elem.worldPos), s);
                    cityThread = new Thread(new ThreadStart(() => 
                    {
                        ClearPosContaiments(ref cities, rect);
                    }));

                    forestThread = new Thread(new ThreadStart(() => 
                    {
                        ClearPosContaiments(ref forests, rect);
                    }));

                    lakeThread = new Thread(new ThreadStart(() =>
                    {
                        ClearPosContaiments(ref lakes, rect);
                    }));

                    cityThread.Start();
                    forestThread.Start();
                    lakeThread.Start();

                    cityThread.Join();
                    forestThread.Join();
                    lakeThread.Join();

                }
                // Added even when no position was found, in which case it stays at (-1,-1).
                m_pWorldMapData.Add(cur.id, elem);
                // A Tractor opens the fog cell under it, which also reveals it through
                // SetCellState; an unplaced one maps to cell (-1,-1), which SetCellState ignores.
                if (cur.type == WorldMapElementType.Tractor)
                {
                    SetCellState(WorldToGridCoords(elem.worldPos), WorldMapCellState.Open);
                }
            }
        }
        //------------------------------------------------------------------------------------
        private bool GenerateCoords(WorldMapElementData elem, ref List<int> lst)
        {
            // Returns false, leaving the position untouched, for a null element, a Start or Secret
            // scene, or an empty candidate list.
            if (elem == null)
                return false;

            WorldMapElementType t = elem.scene.type;
            if (t == WorldMapElementType.Start || t == WorldMapElementType.Secret)
                return false;

            if (lst.Count == 0)
                return false;

            // Random.Range with ints excludes its upper bound, so any free pixel can be picked.
            int pos = lst[UnityEngine.Random.Range(0, lst.Count)];
            // The index splits into column pos % width and row pos / width, and the row is flipped
            // against the grid height; with a grid 50 wide and 40 high, index 123 gives column 23,
            // row 2, y 38, then map coordinates.
            Vector2i worldPos = GetMapCoordFromGridCoord(pos % m_pGridSizeX, m_pGridSizeY - (pos / m_pGridSizeX));
            elem.worldPos = new Vector2(worldPos.x, worldPos.y);

            if (t == WorldMapElementType.Start && m_pCurrentWorldPosition.x < 0)
                m_pCurrentWorldPosition = elem.worldPos;

            return true;
        }
        //------------------------------------------------------------------------------------
        private void ClearPosContaiments(ref List<int> l, Rectangle rect)
        {
            // Builds a new list of the positions outside rect, decoded as in GenerateCoords, and
            // swaps it into the caller's variable; a null rect leaves the list as it is.
            if (rect == null)
                return;
            List<int> ret = new List<int>(l.Count);
            for (int i = 0; i < l.Count; i++)
            {
                if (!rect.ContainPoint(l[i] % m_pGridSizeX, m_pGridSizeY - (l[i] / m_pGridSizeX)))
                    ret.Add(l[i]);
            }
            l = ret;
        }
        //------------------------------------------------------------------------------------
        private List<int> GetAvailablePositions(string resourceName)
        {
            // Throws if the resource is missing or is not a Texture2D. Index i follows GetPixels
            // order, rows upward from the bottom left, and only pixels with alpha exactly 1 count.
            Color[] pix = (Resources.Load(resourceName) as Texture2D).GetPixels();
            List<int> ret = new List<int>(m_pGridSizeX * m_pGridSizeY);
            for (int i = 0; i < pix.Length; i++)
            {
                if (pix[i].a == 1)
                    ret.Add(i);
            }
            return ret;
        }
        //------------------------------------------------------------------------------------
        Vector2i GetMapCoordFromGridCoord(int gridX, int gridY)
        {
            // Inverse of GetGridCoordFromMapCoord: grid 2 gives (2 + 1) * 10 - 5 - 1 = 24.
            return new Vector2i((gridX + 1) * STEP - 5 - 1, (gridY + 1) * STEP - 5 - 1);
        }
        //------------------------------------------------------------------------------------
        Vector2 GetGridCoordFromMapCoord(Vector2 mapCoord)
        {
           // Back to placement cells as floats: 24 gives (24 + 5 + 1) / 10 - 1 = 2, and values
           // between cell points give fractions.
           return new Vector2(((mapCoord.x + 5f + 1f) / STEP) - 1, ((mapCoord.y + 5f + 1f) / STEP) - 1);
        }
        //------------------------------------------------------------------------------------
        public Vector2i WorldToGridCoords(Vector2 worldCoords)
        {
            // Uses the fog-of-war cell size, not STEP, and floors, so negative coordinates such as
            // the unplaced (-1,-1) give negative indices that SetCellState rejects.
            return new Vector2i(Mathf.FloorToInt(worldCoords.x / WorldInfo.MapCellWidth), Mathf.FloorToInt(worldCoords.y / WorldInfo.MapCellHeight));
        }
        //------------------------------------------------------------------------------------
        public bool LoadScene(WorldMapElementData mapElem)
        {
            if (mapElem == null)
                return false;

            // Scene data is recreated on each call and loaded under the element id, so each
            // location, each fixed temporary copy included, keeps its own saved state.
            m_pCurrentScene = new SceneData(mapElem.scene);
            m_pCurrentWorldLocation = mapElem;
            m_pCurrentScene.Load(mapElem.id);

            // Temporary scenes are never marked as visited or unhidden. Other locations put the
            // world position at their place, so a location reached through an entry stays current.
            if (m_pCurrentScene.sceneType != WorldMapElementType.Temporary && m_pCurrentWorldLocation != null)
            {
                m_pCurrentWorldPosition = mapElem.worldPos;
                m_pCurrentWorldLocation.visited = true;
                m_pCurrentWorldLocation.hidden = false;
            }
            return true;
        }
        //------------------------------------------------------------------------------------
        public bool SaveScene()
        {
            // Returns false with no loaded scene; otherwise returns the result of saving under the
            // current location id.
            if (m_pCurrentScene == null)
                return false;

            return m_pCurrentScene.Save(m_pCurrentWorldLocation != null ? m_pCurrentWorldLocation.id : string.Empty);
        }
        //------------------------------------------------------------------------------------
        public void SetCellState(Vector2i pos, WorldMapCellState state)
        {
            // Out-of-range positions and unchanged states are ignored, so revealing only runs on a
            // real change.
            if (pos.x < 0 || pos.x >= WorldInfo.MAP_GRID_SIZE_X ||
                pos.y < 0 || pos.y >= WorldInfo.MAP_GRID_SIZE_Y ||
                m_pWorldMapGrid[pos.x, pos.y].state == state)
                return;

            m_pWorldMapGrid[pos.x, pos.y].state = state;

            // Any non-Hidden state reveals every hidden location whose centre lies inside the cell
            // rectangle; going back to Hidden does not hide them again.
            if (state != WorldMapCellState.Hidden)
            {
                WorldMapCell cell = m_pWorldMapGrid[pos.x, pos.y];
                foreach (WorldMapElementData element in m_pWorldMapData.Values)
                {
                    if (element.hidden)
                    {
                        if (cell.worldRect.ContainPoint(element.worldPos))
                            element.hidden = false;
                    }
                }
            }
        }
        //------------------------------------------------------------------------------------
        public WorldMapElementData GetCurrentMapElement(bool forceCreate = false)
        {
            // A temporary location stays current wherever the position is, and any other stays
            // while its rectangle contains the position. Otherwise the location is looked up by
            // position and cached, possibly as null.
            if(m_pCurrentWorldLocation != null)
            {
                if (m_pCurrentWorldLocation.scene.type == WorldMapElementType.Temporary || 
                    m_pCurrentWorldLocation.worldRect.ContainPoint(m_pCurrentWorldPosition))
                    return m_pCurrentWorldLocation;
            }
            m_pCurrentWorldLocation = GetMapElement(m_pCurrentWorldPosition);
            return m_pCurrentWorldLocation;
        }
        //------------------------------------------------------------------------------------
        public WorldMapElementData GetMapElement(string sid)
        {
            WorldMapElementData ret = null;
            // Returns null for an unknown id; a null id throws from the dictionary.
            return m_pWorldMapData.TryGetValue(sid, out ret) ? ret : null;
        }
        //------------------------------------------------------------------------------------
        public WorldMapElementData GetMapElement(SceneInfo scene)
        {
            return GetMapElement(scene.id);
        }
        //------------------------------------------------------------------------------------
        public WorldMapElementData GetMapElement(Vector2 xy)
        {
            // Non-fixed temporary elements have no place and are skipped; with overlapping
            // rectangles the first match in dictionary order wins, and that order is unspecified.
            foreach (WorldMapElementData data in m_pWorldMapData.Values)
            {
                if (data.scene.type == WorldMapElementType.Temporary && !data.isTemporaryFixed)
                    continue;
                if (data.worldRect.ContainPoint(xy))
                    return data;
            }
            return null;
        }
        //------------------------------------------------------------------------------------
        public WorldMapElementData GetMapElement(float x, float y)
        {
            return GetMapElement(new Vector2(x, y));
        }
        //------------------------------------------------------------------------------------
        public WorldMapElementData GetRandomMapElement()
        {
            // Null when there are no temporary templates.
            return m_pRandomWorldMapData.Count > 0 ? m_pRandomWorldMapData[UnityEngine.Random.Range(0, m_pRandomWorldMapData.Count)] : null;
        }
        //------------------------------------------------------------------------------------
        public WorldMapCell GetMapCell(int x, int y)
        {
            // No bounds check: out-of-range indices throw, and cells are null before Generate or
            // Deserialize.
            return m_pWorldMapGrid[x, y];
        }
        //------------------------------------------------------------------------------------
        public int GetTotalRandomizedItemQuantity(ItemInfo item)
        {
            return 0;
        }
        //------------------------------------------------------------------------------------
        public Value GetWorldRandomElementValue(string id)
        {
            // Returns the stored value as a string, or the id itself when none was generated.
            return m_pWorldRandomElements.GetValue<string>(id, id);
        }
        //------------------------------------------------------------------------------------
        public bool EventTriggerIsActivated(string uid)
        {
            EventTriggerData data = GetEventTrigger(uid);
            if (data == null)
                return false;

            return data.activated;
        }
        //------------------------------------------------------------------------------------
        public bool AudioEventTriggerIsActivated(string uid)
        {
            EventTriggerData data = GetAudioEventTrigger(uid);
            if (data == null)
                return false;

            return data.activated;
        }
        //------------------------------------------------------------------------------------
        public EventTriggerData GetEventTrigger(string uid)
        {
            return m_pEventTriggers.TryGetValue(uid);
        }
        //------------------------------------------------------------------------------------
        public EventTriggerData GetAudioEventTrigger(string uid)
        {
            return m_pAudioEventTriggers.TryGetValue(uid);
        }
        //------------------------------------------------------------------------------------
        public void SetEventTrigger(string uid, EventTriggerData data)
        {
            if (data == null)
                return;
            // A null data is ignored; an existing entry under uid is replaced.
            m_pEventTriggers[uid] = data;
        }
        //------------------------------------------------------------------------------------
        public void SetAudioEventTrigger(string uid, EventTriggerData data)
        {
            if (data == null)
                return;
            m_pAudioEventTriggers[uid] = data;
        }
        //------------------------------------------------------------------------------------
        public void SetEventTrigger(string uid, bool activated, float activationTime)
        {
            // Updates the existing trigger in place or creates one, and the object is then stored
            // again under uid.
            EventTriggerData data = GetEventTrigger(uid);
            if (data == null)
                data = new EventTriggerData(uid);

            data.activated      = activated;
            data.activationTime = activationTime;
            m_pEventTriggers[uid] = data;
        }
        //------------------------------------------------------------------------------------
        public void SetAudioEventTrigger(string uid, bool activated, float activationTime)
        {
            EventTriggerData data = GetAudioEventTrigger(uid);
            if (data == null)
                data = new EventTriggerData(uid);

            data.activated = activated;
            data.activationTime = activationTime;
            m_pAudioEventTriggers[uid] = data;
        }
        //------------------------------------------------------------------------------------
        public JournalRecord GetNote(int uid)
        {
            return m_pNotes.TryGetValue(uid);
        }
        //------------------------------------------------------------------------------------
        public void SetNote(int uid, JournalRecord data)
        {
            if (data == null)
                return;
            m_pNotes[uid] = data;
        }
        //------------------------------------------------------------------------------------
        public void SetNote(int uid, float activationTime, ValueDictionary options = null)
        {
            // An existing note only gets its options replaced; activationTime is used only when a
            // new note is created.
            JournalRecord data = GetNote(uid);
            if (data != null)
                data.options = options;
            else
            {
                data = new JournalRecord(uid, activationTime, options);
                m_pNotes[uid] = data;
            }
        }
        //------------------------------------------------------------------------------------
        public bool UnsetNote(int uid)
        {
            // True only when a note with that uid existed.
            return m_pNotes.Remove(uid);
        }
        //------------------------------------------------------------------------------------
        public List<JournalRecord> GetNotes()
        {
            // A new list, so callers can change it without touching the map, though the notes
            // themselves are shared.
            return new List<JournalRecord>(m_pNotes.Values);
        }
        //------------------------------------------------------------------------------------
        public SceneInfo GetScene(string id)
        {
            // Null when there is no world info; GetEntryPoint below has no such check.
            return m_pInfo == null ? null : m_pInfo.GetScene(id);
        }
        //------------------------------------------------------------------------------------
        public EntryPointInfo GetEntryPoint(string uid)
        {
            return m_pInfo.GetEntryPoint(uid);
        }
        //------------------------------------------------------------------------------------
        public WorldMapElementData CreateTemporaryFixed()
        {
            // The id joins the template's scene id with the rounded current position, so scene
            // camp at (12.4, -30.6) gives camp_12x-31. A second call at the same rounded position
            // gives the same id, and Dictionary.Add then throws. At least one template must exist.
            WorldMapElementData data = GetRandomMapElement();
            Vector2 pos = m_pCurrentWorldPosition;
            string id = string.Format("{0}_{1}x{2}", data.sceneId, Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y));


            // The copy shares the template's info and scene, is visible and visited, and is marked
            // fixed so position lookups find it.
            data = new WorldMapElementData(id, data.info, data.scene);
            data.hidden = false;
            data.visited = true;
            data.worldPos = pos;
            data.isTemporaryFixed = true;
            m_pWorldMapData.Add(id, data);

            // WorldManager turns this into a signal for listeners.
            WorldManager.instance.OnCreateTemporaryFixed(data);

            return data;
        }
        //------------------------------------------------------------------------------------
        public WorldInfo info { get { return m_pInfo;} }
        //------------------------------------------------------------------------------------
        public List<WorldMapElementData> locationsList { get { return new List<WorldMapElementData>(m_pWorldMapData.Values); } }
        //------------------------------------------------------------------------------------
        public bool isInLocation { get { return m_pCurrentWorldLocation != null;} }
        //------------------------------------------------------------------------------------
        public SceneData currentScene { get { return m_pCurrentScene; } }
        //------------------------------------------------------------------------------------
        public Vector2 currentPosition 
        {
            // Outside this class y is negated: setting (5, 3) stores (5, -3), and reading it
            // returns (5, 3) again.
            get { return new Vector2(m_pCurrentWorldPosition.x, -m_pCurrentWorldPosition.y); }
            set
            {
                m_pCurrentWorldPosition = new Vector2(value.x, -value.y);
                if(m_pCurrentWorldLocation != null)
                {
                    // A non-fixed temporary location is dropped on any position change, even
                    // inside it: its scene file is deleted, and location and scene are cleared
                    // without saving.
                    if(m_pCurrentWorldLocation.scene.type == WorldMapElementType.Temporary && !m_pCurrentWorldLocation.isTemporaryFixed)
                    {
                        Tools.FileRemove(PlayerProfile.instance.scenesPath + m_pCurrentWorldLocation.id + ".dat");
                        m_pCurrentWorldLocation = null;
                        m_pCurrentScene = null;
                        return;
                    }

                    // On leaving the rectangle, a fixed temporary location is removed, its file
                    // deleted and listeners notified, unless SceneManager reports empty vehicles;
                    // then, like any other location with a loaded scene, it is saved. Either way
                    // the player ends on the open map.
                    if (!m_pCurrentWorldLocation.worldRect.ContainPoint(m_pCurrentWorldPosition))
                    {
                        if (m_pCurrentWorldLocation.scene.type == WorldMapElementType.Temporary && !SceneManager.instance.hasEmptyVehicles)
                        {
                            m_pWorldMapData.Remove(m_pCurrentWorldLocation.id);
                            Tools.FileRemove(PlayerProfile.instance.scenesPath + m_pCurrentWorldLocation.id + ".dat");
                            m_pCurrentScene = null;

                            WorldManager.instance.OnDestroyTemporaryFixed(m_pCurrentWorldLocation);
                        }
                        else if (m_pCurrentScene != null)
                        {
                            SaveScene();
                            m_pCurrentScene = null;
                        }
                        m_pCurrentWorldLocation = null;
                    }
                }
            }
        }
        //------------------------------------------------------------------------------------
        public static WorldData instance { get { return PlayerGameData.instance == null ? null : PlayerGameData.instance.world; } }
    }
}
