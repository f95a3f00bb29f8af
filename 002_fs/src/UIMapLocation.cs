/*
 * Shows one world-map element as a sprite on the map grid, wrapping the WorldMapElementData it
 * gets in Init. Init picks the sprite by element type, sizes it and places it at the element's
 * rectangle, then UpdateState sets visibility, tint and the camp icon. The hidden and visited
 * setters write into the data object and refresh the marker. Clicks and scrolls on the marker are
 * passed to the grid, so the grid can still be used when the pointer is over a marker.
 */
using UnityEngine;


namespace fs
{
    [RequireComponent(typeof(UISprite))]
	public class UIMapLocation : MonoBehaviour
	{
		[SerializeField] private UIMapGrid m_pMapGrid;
        [SerializeField] private UISprite m_pSprCamp;

        private static Color s_colorVisited = new Color(0.34117648f, 0.6627451f, 0.12941177f);
        private static Color s_colorNotVisited = new Color(0.12941177f, 0.34117648f, 0.6627451f);

        /// <summary>
        /// The data-backed properties below read this field, so they need Init to have run with
        /// non-null data.
        /// </summary>
        private WorldMapElementData m_pData = null;
        public WorldMapElementData data { get { return m_pData; } }

        public SceneInfo scene { get { return m_pData.scene; } }

		public string id { get { return m_pData.id; } }
		public string sceneId { get { return m_pData.sceneId; } }

		public bool hidden { get { return m_pData.hidden; } 
			set 
			{
				if(m_pData.hidden == value) return;
				m_pData.hidden = value;
				UpdateState();
			}
		}
		public bool visited { get { return m_pData.visited; }
			set 
			{
				if(m_pData.visited == value) return;
				m_pData.visited = value;
				UpdateState();
			}
		}

        private bool m_pHasPlayerBuildings = false;
        public bool hasPlayerBuildings { get { return m_pHasPlayerBuildings; }
            set
            {
                if(m_pHasPlayerBuildings == value)
                    return;
                m_pHasPlayerBuildings = value;
                UpdateState();
            }
        }

		public Vector2 worldPos { get { return m_pData.worldPos; }}
		public Rectangle worldRect { get { return m_pData.worldRect; }}
		
        private UISprite m_pSprite = null;
        /// <summary>
        /// Looks up the UISprite component on first access and caches it; RequireComponent
        /// guarantees one exists.
        /// </summary>
        private UISprite sprite
        {
            get
            {
                if(m_pSprite == null)
                    m_pSprite = GetComponent<UISprite>();
                return m_pSprite;
            }
        }

		public void Init(WorldMapElementData _data)
		{
            if(_data == null)
                return;

            m_pData = _data;
			name = m_pData.sceneId;
            // Set on the field, not through the setter, because UpdateState runs once at the end
            // of Init anyway.
            m_pHasPlayerBuildings = m_pData.hasPlayerBuildings;

            switch(m_pData.scene.type)
            {
                case WorldMapElementType.City:
                    sprite.spriteName = "m_city";
                    break;
                case WorldMapElementType.Forest:
                    sprite.spriteName = "m_forest";
                    break;
                case WorldMapElementType.Industrial:
                    sprite.spriteName = "m_industrial";
                    break;
                case WorldMapElementType.Lake:
                    sprite.spriteName = "m_lake";
                    break;
                case WorldMapElementType.Ruins:
                    sprite.spriteName = "m_ruins";
                    break;
                case WorldMapElementType.Start:
                    sprite.spriteName = "m_start";
                    break;
                case WorldMapElementType.Village:
                    sprite.spriteName = "m_village";
                    break;
                case WorldMapElementType.Temporary:
                    // Fixed temporary elements show a car icon; unfixed ones fall back to the
                    // plain frame.
                    sprite.spriteName = (m_pData.isTemporaryFixed)? "m_car" : "frame";
                    break;
                case WorldMapElementType.Tractor:
                    sprite.spriteName = "m_truck";
                    // Tractor elements are always unhidden in the data itself, not only on screen.
                    if(m_pData.hidden) m_pData.hidden = false;
                    break;
                default:
                    sprite.spriteName = "frame";
                    break;
            }
			
            sprite.SetDimensions(WorldInfo.MAP_ELEMENT_SIZE_X, WorldInfo.MAP_ELEMENT_SIZE_Y);
            // Anchored at the rectangle's first corner, with y negated to match the grid's
            // downward layout.
            transform.localPosition = new Vector3(m_pData.worldRect.x1, -m_pData.worldRect.y1, 0f);
			UpdateState();
        }

		public void UpdateState()
		{
			// Hidden markers become fully transparent instead of being deactivated, so they stay
			// in the grid's dictionary.
			if(m_pData.hidden)
            {
                sprite.alpha = 0f;
            }
            else
            {
                sprite.alpha = 1f;
                // Fixed temporary markers keep their own colour; every other visible marker is
                // tinted by whether it has been visited.
                if(!m_pData.isTemporaryFixed)
                    sprite.color = m_pData.visited? s_colorVisited : s_colorNotVisited;
            }
            
            // The camp icon is toggled only when its state differs from the buildings flag.
            if(m_pSprCamp.gameObject.activeSelf != m_pHasPlayerBuildings)
                NGUITools.SetActive(m_pSprCamp.gameObject, m_pHasPlayerBuildings, false);
		}

        private void OnClick()
        {
            if(m_pMapGrid != null)
                m_pMapGrid.OnClick();         
        }

		private void OnScroll(float delta)
		{
			if(m_pMapGrid != null)
				m_pMapGrid.OnScroll(delta);            
		}

		private void OnTooltip(bool show)
		{
			if(show)
			{
				// The tooltip shows the scene's translated name only for visited locations;
				// unvisited ones show nothing.
				if(visited)
				{
					UITooltip.Show(Tr.T("scene." + scene.id));
				}
			}
			else if(UITooltip.isVisible)
			{
				UITooltip.Hide();
			}
		}
    }
}
