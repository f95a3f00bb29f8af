/*
 * Fades one world-map grid cell's cover in or out to match the state of the WorldMapCell it is
 * bound to. Awake caches the widget, and Init binds the data cell by coordinates and applies its
 * opacity at once. SetState changes the shared data cell, asks the grid to reveal neighbours and
 * markers, then fades over half a second. The fade runs in a coroutine, and the two flags plus the
 * start and end opacities let a new state take over a fade that is already running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	public class UIMapCell : MonoBehaviour
	{	
		/*Constants*/

		private const float STATE_CHANGE_TIME = 0.5f;
		/// <summary>
		/// Cover opacity per state: Hidden and any other state use 0.7, Half uses 0.35 and Open
		/// uses 0.
		/// </summary>
		private const float OPACITY_CLOSED    = 0.7f;
        private const float OPACITY_OPENED    = 0;

        /*Variables*/
  
        [SerializeField] UIMapGrid m_pGrid = null;

		private WorldMapCell m_pCell;
    
		private UIWidget     m_pWidget     = null;

        /// <summary>
        /// Seconds into the current fade. A new fade request resets it, which restarts the running
        /// coroutine's interpolation from the current alpha.
        /// </summary>
        private float        m_pTimePassed = 0;
        /// <summary>
        /// True while a ChangeState loop is running. Clearing it makes that loop stop at its next
        /// check and snap to the end opacity.
        /// </summary>
        private bool         m_pChangingState = false;

        private float        m_pOpacityStart = OPACITY_CLOSED;
        private float        m_pOpacityEnd   = OPACITY_CLOSED;

        /*Methods*/

        private void Awake()
        {
        	m_pWidget = gameObject.GetComponent<UIWidget>();
        }

        /// <summary>
        /// Awake must already have run, because the widget is needed when the visual state is
        /// applied immediately.
        /// </summary>
        public void Init(int x, int y)
        {
        	if (x < 0 || y < 0)
        	{
                Debug.LogError(string.Format("Neither X nor Y coordinates can't be less than 0! ({0}, {1})", x, y));
        		return;
        	}

        	if (x > WorldInfo.MAP_GRID_SIZE_X || y > WorldInfo.MAP_GRID_SIZE_Y)
        	{
                Debug.LogError(string.Format("Neither X nor Y coordinates can't be more than correspond world size! ({0}, {1})", x, y));
        		return;
        	}

            // The object name puts the row (y) before the column (x).
            name = string.Format("{0}_{1}", UITools.AddZeroes(y, 2), UITools.AddZeroes(x, 2));

            m_pCell = WorldData.instance.GetMapCell(x, y);
            UpdateVisualState(true);
        }

        public void SetState(WorldMapCellState state, bool immediately = false)
        {
            if (m_pCell == null)
                return;

            // Setting the same state does nothing, not even a visual refresh.
            if (m_pCell.state == state)
                return;

            // This writes to the shared WorldMapCell, so the grid and any other reader see the new
            // state.
            m_pCell.state = state;

            if (state == WorldMapCellState.Open)
            {
                // Cell opening unhides the cells around

                m_pGrid.UnhideAround(this, false);
            }

            if (state != WorldMapCellState.Hidden)
            {
                // When cell becomes visible, then markers inside are visible aswell

                List<UIMapLocation> markers = m_pGrid.GetLocationsInCell(this);
                for (int i = 0; i < markers.Count; ++i)
                    markers[i].hidden = false;
            }

            UpdateVisualState(immediately);
        }

        /// <summary>
        /// With immediately false, the fade starts from whatever alpha the widget shows now. For
        /// example, a Closed to Open change goes from 0.7 to 0, and a cell changing again mid-fade
        /// continues from its partial alpha.
        /// </summary>
        private void UpdateVisualState(bool immediately = false)
        {
            if (m_pCell == null)
                return;

            // Set final opacity

            if (m_pCell.state == WorldMapCellState.Open)
                m_pOpacityEnd = OPACITY_OPENED;
            else if (m_pCell.state == WorldMapCellState.Half)
                m_pOpacityEnd = OPACITY_CLOSED / 2;
            else
                m_pOpacityEnd = OPACITY_CLOSED;

            // Change opacity

            if (immediately)
            {
                // If a fade is running, clearing the flag lets that coroutine write the new end
                // opacity on its next frame, instead of both writing alpha.
                if (m_pChangingState)
                    m_pChangingState = false;
                else
                    m_pWidget.alpha = m_pOpacityEnd;
                return;
            }

            m_pOpacityStart = m_pWidget.alpha;
            StartCoroutine("ChangeState");
        }

        /// <summary>
        /// A second start while a fade is running only resets the elapsed time and exits. The
        /// running loop then fades from the new start to the new end over a fresh 0.5 s. At 0.25 s,
        /// going from 0.7 to 0, the alpha is 0.35.
        /// </summary>
        private IEnumerator ChangeState()
        {
            if (m_pCell == null)
                yield break;

            m_pTimePassed = CoreManager.realDeltaTime;

            if (m_pChangingState)
                yield break;

            m_pChangingState = true;

            while(m_pChangingState && (m_pTimePassed < STATE_CHANGE_TIME))
            {
                m_pWidget.alpha = Mathf.Lerp(m_pOpacityStart, m_pOpacityEnd, m_pTimePassed / STATE_CHANGE_TIME);

                yield return null;
                m_pTimePassed += CoreManager.realDeltaTime;
            }

            m_pWidget.alpha = m_pOpacityEnd;
            
            if (m_pChangingState)
                m_pChangingState = false;
        }

        /*PROPERTIES*/

        public WorldMapCell cell { get { return m_pCell; } }

        /// <summary>
        /// Without a bound cell the state reads as Hidden and the coordinate as (-1, -1).
        /// </summary>
        public WorldMapCellState state { get { return (m_pCell == null ? WorldMapCellState.Hidden : m_pCell.state); } }

        public Vector2i coord { get { return (m_pCell == null ? new Vector2i(-1, -1) : m_pCell.coord); } }

        /// <summary>
        /// Unlike the two properties above, this reads the cell directly, so it needs a successful
        /// Init first.
        /// </summary>
        public Rectangle worldRect { get { return m_pCell.worldRect; } }
	}
}
