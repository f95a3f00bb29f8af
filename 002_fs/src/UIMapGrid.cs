/*
 * Shows the world map as a scrollable grid of fog cells with location markers, a player sprite and
 * a click-to-travel marker. Open builds the grid on first use, places the player and refreshes the
 * current location's marker; Reset rebuilds everything in place. A first click drops a marker, and
 * a second click near it starts the Move coroutine, which walks WorldData.currentPosition toward
 * the marker each frame. The moving flag is shared with SceneManager through the isPlayerMoving
 * property, so starting or stopping travel only takes effect when SceneManager accepts it.
 * Temporary locations are added and removed at runtime through WorldManager signals.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace fs
{

    public class UIMapGrid : Translatable
    {
        /// <summary>
        /// Speeds in map units per second, scaled by CoreManager.deltaTime in Move; the second one
        /// applies while the player is in a vehicle.
        /// </summary>
        private const float MOVE_SPEED = 100f;
        private const float MOVE_SPEED_CAR = 300f;

        [SerializeField] private UIScrollView m_pScrollView;
        [SerializeField] private UIMapCell m_pPrefabCell;
        [SerializeField] private UIMapLocation m_pPrefabLocation;
        [SerializeField] private UISprite m_pSpritePlayer;
        [SerializeField] private UISprite m_pSpriteMoveMarker;
        [SerializeField] private UIWidget m_pGridWidget;
        [SerializeField] private UILabel m_pLblLocName;

        /// <summary>
        /// Indexed [x, y] with y growing downward on screen, matching the negative y used for cell
        /// positions in InitMap.
        /// </summary>
        private UIMapCell[,] m_pCellGrid = new UIMapCell[WorldInfo.MAP_GRID_SIZE_X, WorldInfo.MAP_GRID_SIZE_Y];
        /// <summary>
        /// Keyed by location id; holds only locations that have a marker, i.e. non-temporary ones
        /// or fixed temporary ones.
        /// </summary>
        private Dictionary<string, UIMapLocation> m_pLocations = new Dictionary<string, UIMapLocation>();

		private Vector2 m_pLastClickPos = new Vector2(-1, 1);
        /// <summary>
        /// Largest per-axis distance, in local pixels, between two clicks for the second to count
        /// as confirming the first.
        /// </summary>
        private Vector2 m_pDoubleClickMaxOffset = new Vector2(6, 6);
        private Vector2 m_pMoveTargetPlace = new Vector2(-1, 1);
        private bool m_pMapInited = false;
        private bool m_pIsPlayerMoving = false;

        // Tranlastable //
        protected override void Awake()
        {
            base.Awake();

            if(m_pScrollView == null)
                m_pScrollView = UITools.FindComponentUpwards<UIScrollView>(this.transform);

            if(m_pPrefabCell == null)
                Debug.Log("Map Cell prefab is not set in inspector!\n" + Tools.GetFullName(this.transform));

            if(m_pPrefabLocation == null)
                Debug.Log("Map Location prefab is not set in inspector!\n" + Tools.GetFullName(this.transform));


            if(m_pSpritePlayer == null)
                Debug.Log("\"Player\" UISprite is not set in inspector!\n" + Tools.GetFullName(this.transform));

            if(m_pGridWidget == null)
                Debug.Log("\"Cells Grid\" UIWidget is not set in inspector!\n" + Tools.GetFullName(this.transform));

            if(m_pLblLocName == null)
                Debug.Log("\"Scene Name\" UILabel is not set in inspector!\n" + Tools.GetFullName(this.transform));

            // Sizes this widget to the full map so scroll-bar values map onto the whole map area.
            GetComponent<UIWidget>().SetDimensions(WorldInfo.MAP_X_SIZE, WorldInfo.MAP_Y_SIZE);

            // Creating the links leads to OnCreateLink, where the signal handlers for SceneManager
            // and WorldManager are connected; the UIManager link only gets the base handling.
            Tools.CreateLink(SceneManager.instance, this);
            Tools.CreateLink(UIManager.instance, this);
            Tools.CreateLink(WorldManager.instance, this);
        }

        public override void OnCreateLink(ILinkable another)
        {
            base.OnCreateLink(another);

            if(another is SceneManager)
                Tools.ConnectSignal(another as SceneManager, SceneManager.ON_WORLD_MAP_MOVE_CANCELED, this, OnMapMoveCanceled);
            else if(another is WorldManager)
            {
                WorldManager wm = another as WorldManager;
                Tools.ConnectSignal(wm, WorldManager.ON_CREATE_TEMPORARY_FIXED, this, OnCreateTemporaryFixed);
                Tools.ConnectSignal(wm, WorldManager.ON_DESTROY_TEMPORARY_FIXED, this, OnDestroyTemporaryFixed);
            }
        }

        protected override void OnDestroy()
        {
            // Going through the property lets SceneManager end its world-map move state before
            // this object is gone.
            isPlayerMoving = false;
            base.OnDestroy();
        }

        public override void UpdateLang()
        {
            if(m_pLblLocName != null)
            {
                // With no current location the label shows the wilderness text; otherwise the key
                // is built from the scene id.
                m_pLblLocName.text = (m_pCurrentLocation == null) ? Tr.T("scene.wilderness") : Tr.T("scene." + m_pCurrentLocation.scene.id);
            }
		}
		// Tranlastable //

		public void OnClick()
		{
            Vector2 clickPos;
            // With a joystick the virtual cursor's world position is turned into this transform's
            // local space; otherwise the last pointer position is converted to local pixels.
            if(Control.isJoystick)
                clickPos = transform.InverseTransformPoint(VirtualCursor.instance.transform.position);
            else
                clickPos = NGUIMath.ScreenToParentPixels(UICamera.lastEventPosition, this.transform);

			// While travelling, any click cancels: it hides the marker and stops the coroutine
			// through the flag, and does not place a new marker.
			if(isPlayerMoving)
            {
                m_pSpriteMoveMarker.alpha = 0;
                isPlayerMoving = false;
                return;
            }

            
            // The second click travels to the stored first-click point, not to clickPos, so the
            // player ends exactly under the marker.
            if(Mathf.Abs(m_pLastClickPos.x - clickPos.x) <= m_pDoubleClickMaxOffset.x && Mathf.Abs(m_pLastClickPos.y - clickPos.y) <= m_pDoubleClickMaxOffset.y)
            {
                MoveTo(m_pLastClickPos);
                return;
            }

            // Not near the previous click, so this becomes the new candidate target and the marker
            // is shown there.
            m_pLastClickPos = clickPos;
            m_pSpriteMoveMarker.alpha = 1;
            m_pSpriteMoveMarker.transform.localPosition = clickPos;                        
		}

        public void OnScroll(float delta)
        {
            if(!Control.isJoystick)
                return;
            
            // Joystick-only scrolling: each axis moves its scroll bar by stick value × real frame
            // time × 2, e.g. a full stick for 0.25 s shifts the bar by 0.5.
            m_pScrollView.horizontalScrollBar.value += Control.uiScrollX * CoreManager.realDeltaTime * 2f;
            m_pScrollView.verticalScrollBar.value += Control.uiScrollY * CoreManager.realDeltaTime * 2f;            
        }

		public void Open()
		{
            // The grid is built lazily here; if the prefabs are missing InitMap returns early and
            // m_pMapInited stays false, so the next Open tries again.
            if(!m_pMapInited)
                InitMap();

            UpdatePlayerPosition();

            if(m_pCurrentLocation != null)
            {
                // Same filter as in InitMap, so the dictionary lookup only happens for locations
                // that have a marker.
                if(m_pCurrentLocation.scene.type != WorldMapElementType.Temporary || m_pCurrentLocation.isTemporaryFixed)
                {
                    UIMapLocation uiLoc = m_pLocations[m_pCurrentLocation.id];
                    // The hasPlayerBuildings setter already calls UpdateState, so the else branch
                    // makes sure the marker refreshes exactly once either way.
                    if(uiLoc.hasPlayerBuildings != m_pCurrentLocation.hasPlayerBuildings)
                        uiLoc.hasPlayerBuildings = m_pCurrentLocation.hasPlayerBuildings;
                    else
                        uiLoc.UpdateState();
                }
            }
            

			if(Control.isJoystick)
            {
                VirtualCursor.Show();
                VirtualCursor.ResetPos();
            }
        }

		public void Close()
        {
            isPlayerMoving = false;

            if(Control.isJoystick)
                VirtualCursor.Hide();
        }

		public void Reset()
		{
            // Does nothing before the first build. Both cells and location markers are children of
            // the grid widget, so one DestroyChildren clears them before InitMap refills the
            // dictionary and overwrites every m_pCellGrid slot.
            if(m_pMapInited)
            {
                m_pLocations.Clear();
                NGUITools.DestroyChildren(m_pGridWidget.transform);
                m_pMapInited = false;

                InitMap();
                UpdatePlayerPosition();
            }
		}

		private void InitMap()
		{
            if(m_pMapInited || m_pPrefabCell == null || m_pPrefabLocation == null)
                return;            

            // Markers are created before the cells, and only for non-temporary or fixed temporary
            // locations.
            List<WorldMapElementData> locationsList = WorldData.instance.locationsList;
            for(int i = 0; i < locationsList.Count; i++)
            {
                if(locationsList[i].scene.type != WorldMapElementType.Temporary || locationsList[i].isTemporaryFixed)
                {
                    UIMapLocation uiLoc = UITools.AddChild(m_pGridWidget.gameObject, m_pPrefabLocation);
                    uiLoc.Init(locationsList[i]);
                    m_pLocations.Add(uiLoc.id, uiLoc);
                }
            }

            List<UIMapCell> openCells = new List<UIMapCell>();
			for(int x = 0 ; x < WorldInfo.MAP_GRID_SIZE_X; x++)
			{
				for(int y = 0; y < WorldInfo.MAP_GRID_SIZE_Y; y++)
				{
					UIMapCell uiCell = UITools.AddChild(m_pGridWidget.gameObject, m_pPrefabCell);
                    uiCell.Init(x, y);
                    // Cells are laid out left-to-right and top-to-bottom; e.g. with a cell size of
                    // 100×80, cell (2, 3) sits at (200, -240).
                    uiCell.transform.localPosition = new Vector3(x * WorldInfo.MapCellWidth, -y * WorldInfo.MapCellHeight, 0f);
					m_pCellGrid[x, y] = uiCell;

                    if(uiCell.state == WorldMapCellState.Open)
                        openCells.Add(uiCell);
				}
			}

            // HACK: unhide successed save data
            for(int i = 0; i < openCells.Count; i++)
                UnhideAround(openCells[i], true);

            m_pMapInited = true;
        }

        /// <summary>
        /// Linear scan of all markers, returning those whose world position lies in the cell's
        /// rectangle; a null cell gives an empty list, not null.
        /// </summary>
        public List<UIMapLocation> GetLocationsInCell(UIMapCell cell)
        {
            List<UIMapLocation> retLocs = new List<UIMapLocation>();
            
            if(cell == null)
                return retLocs;

            foreach(UIMapLocation loc in m_pLocations.Values)
            {
                if(cell.worldRect.ContainPoint(loc.worldPos))
                    retLocs.Add(loc);
            }

            return retLocs;
        }

        private void UpdatePlayerPosition()
        {
            Vector2 playerPos = WorldData.instance.currentPosition;
            m_pSpritePlayer.transform.localPosition = playerPos;

            // Centres the view on the player; y is negated because map coordinates grow downward
            // as negative values.
            m_pScrollView.horizontalScrollBar.value = GetCenterScrollPosition(WorldInfo.MAP_X_SIZE, m_pScrollView.panel.width, playerPos.x, 1f);
            m_pScrollView.verticalScrollBar.value = GetCenterScrollPosition(WorldInfo.MAP_Y_SIZE, m_pScrollView.panel.height, -playerPos.y, 1f);

            // Open current cell, if needed
            UIMapCell curCell = m_pCellGrid[Mathf.FloorToInt(playerPos.x / WorldInfo.MapCellWidth), Mathf.FloorToInt(-playerPos.y / WorldInfo.MapCellHeight)];
            if(curCell.state != WorldMapCellState.Open)
                curCell.SetState(WorldMapCellState.Open, false);

            // Make current location label
            currentLocation = WorldData.instance.GetCurrentMapElement(false);
        }

        /// <summary>
        /// Maps a coordinate to a 0–1 scroll value that centres it, clamped at the map edges. With
        /// mapSize 2000 and 500 visible pixels: halfVis is 250, so coordinate 1000 gives
        /// (1000-250)/1500 = 0.5, coordinates up to 250 give 0 and 1750 or more give 1. If the map
        /// fits in view it returns 0.5.
        /// </summary>
        private float GetCenterScrollPosition(float mapSize, float visiblePixels, float valueCoord, float zoom)
        {
            visiblePixels /= zoom;
            float halfVis = visiblePixels / 2f;

            if(mapSize <= visiblePixels)
                return 0.5f;

            if(valueCoord <= halfVis)
                return 0f;

            if(valueCoord >= mapSize - halfVis)
                return 1f;
            
            return (valueCoord - halfVis) / (mapSize - visiblePixels);
        }

        /// <summary>
        /// Called when SceneManager cancels world-map travel; clearing the flag ends the Move loop
        /// on its next check.
        /// </summary>
        private Value OnMapMoveCanceled(CoreObject sender, int signalType, params Value[] optional)
        {
            Debug.Log("OnMapMoveCanceled");
            isPlayerMoving = false;

            return true;
        }
        
        private Value OnCreateTemporaryFixed(CoreObject sender, int signalType, params Value[] optional)
        {
            Debug.Log("OnCreateTemporaryFixed");
            // The signal carries the element data as its first argument; anything that is not
            // WorldMapElementData is rejected with false.
            WorldMapElementData data = optional[0].ToObject() as WorldMapElementData;
            if(data == null)
                return false;
            
            UIMapLocation uiLoc = UITools.AddChild(m_pGridWidget.gameObject, m_pPrefabLocation);
            uiLoc.Init(data);
            // Dictionary.Add throws if a marker with this id already exists.
            m_pLocations.Add(data.id, uiLoc);

            return true;
        }

        private Value OnDestroyTemporaryFixed(CoreObject sender, int signalType, params Value[] optional)
        {
            Debug.Log("OnDestroyTemporaryFixed");
            WorldMapElementData data = optional[0].ToObject() as WorldMapElementData;
            if(data == null)
                return false;

            UIMapLocation loc;
            if(m_pLocations.TryGetValue(data.id, out loc))
            {
                m_pLocations.Remove(data.id);
                // Deactivating first hides the marker at once, since GameObject.Destroy only takes
                // effect at the end of the frame.
                loc.gameObject.SetActive(false);
                GameObject.Destroy(loc.gameObject);
                return true;
            }
            return false;
        }

		public void UnhideAround(UIMapCell uiCell, bool immediately = false)
		{
            if(uiCell == null || uiCell.cell == null)
                return;

            // Walks the 3x3 block around the cell, skipping out-of-range coordinates, and lifts
            // only hidden cells to Half so open cells are never downgraded.
            for(int x = -1; x < 2; x++)
            {
                for(int y = -1; y < 2; y++)
                {
                    int tX = uiCell.coord.x + x;
                    int tY = uiCell.coord.y + y;
                    if(tX >= 0 && WorldInfo.MAP_GRID_SIZE_X > tX && tY >= 0 && WorldInfo.MAP_GRID_SIZE_Y > tY 
                        && m_pCellGrid[tX, tY] != null && m_pCellGrid[tX, tY].state == WorldMapCellState.Hidden)
                    {
                        m_pCellGrid[tX, tY].SetState(WorldMapCellState.Half, immediately);
                    }
                }
            }
		}

        /// <summary>
        /// While already travelling this only changes the target, and the running coroutine picks
        /// it up on its next frame.
        /// </summary>
        private void MoveTo(Vector2 pos)
        {
            m_pMoveTargetPlace = pos;
            if(!isPlayerMoving)
                StartCoroutine("Move");
        }

        private IEnumerator Move()
        {
            // Also stops if the player is missing or dead. When SceneManager refuses the move, the
            // setter leaves the flag false and the loop below never runs.
            if(isPlayerMoving || Player.instance == null || Player.instance.isDead)
                yield break;
            
            isPlayerMoving = true;

            WorldData wd = WorldData.instance;
            Player player = Player.instance;
            
            while(isPlayerMoving && player != null && !player.isDead)
            {
                // E.g. at 100 units/s and a 0.02 s frame the player moves 2 units, or 6 in a
                // vehicle. Each step writes WorldData and re-centres the view, opening cells as
                // they are entered.
                float step = (player.isInVehicle? MOVE_SPEED_CAR : MOVE_SPEED) * CoreManager.deltaTime;
                Vector3 point = Vector3.MoveTowards(wd.currentPosition, m_pMoveTargetPlace, step);
                wd.currentPosition = point;
                UpdatePlayerPosition();

                // Arrival ends the loop. The loop also ends when the flag is cleared by a click,
                // Close, OnDestroy or the cancel signal.
                if(Mathf.Approximately(Vector3.Distance(point, m_pMoveTargetPlace), 0f))
                    break;

                yield return null;
            }

            // Releases SceneManager's move state on every exit path that reaches here, including
            // arrival.
            isPlayerMoving = false;
        }

        public override int objectType { get { return Types.UI_COMPONENT; } }
        public bool isInited { get { return m_pMapInited; } }

        /// <summary>
        /// Setter asks SceneManager to start or stop world-map travel and only changes the flag if
        /// that call returns true; a refusal leaves the old value and logs a warning.
        /// </summary>
        private bool isPlayerMoving
        {
            get { return m_pIsPlayerMoving; }
            set
            {
                if(value == m_pIsPlayerMoving)
                    return;

                if(value)
                {
                    if(SceneManager.instance.StartWorldMapMove())
                        m_pIsPlayerMoving = true;
                }
                else
                {
                    if(SceneManager.instance.StopWorldMapMove())
                        m_pIsPlayerMoving = false;
                }

                if(m_pIsPlayerMoving != value)
                    Debug.LogWarning("Can't change WorldMapMove state!");
            }
        }

        private WorldMapElementData m_pCurrentLocation = null;
        private WorldMapElementData currentLocation { get { return m_pCurrentLocation; } set { if(m_pCurrentLocation == value) return; m_pCurrentLocation = value; UpdateLang(); } }
	}
}
