/*
 * One fog-of-war cell: its grid coordinate, its state, and the rectangle it covers in world space,
 * which WorldData.SetCellState uses to reveal locations inside it.
 */
using UnityEngine;

namespace fs
{
    public sealed class WorldMapCell : ISerializable
    {
        private WorldMapCellState   m_pState;
                                    
        private Rectangle           m_pRect;
        private Vector2i            m_pCoord = new Vector2i(-1, -1);
        //--------------------------------------------------------------------------
        public WorldMapCell(Vector2i pos)
        {
            m_pCoord = pos;

            // The rectangle starts at the coordinate times the cell size and spans one cell; cell
            // (2, 3) starts at (2 * width, 3 * height).
            Vector2 wpos = new Vector2(pos.x * WorldInfo.MapCellWidth, pos.y * WorldInfo.MapCellHeight);
            Vector2 wsize = new Vector2(WorldInfo.MapCellWidth, WorldInfo.MapCellHeight);

            m_pRect = new Rectangle(wpos, wsize);
        }
        //------------------------------------------------------------------------------------
        public Value Serialize()
        {
            ValueDictionary _mdict = new ValueDictionary();
            _mdict["position"] = m_pCoord;
            _mdict["state"] = (int)m_pState;
            return _mdict.ToValue();
        }
        //------------------------------------------------------------------------------------
        public bool Deserialize(Value data)
        {
            // Overwrites coordinate and state but not the rectangle, which stays as the
            // constructor built it; missing keys give (0, 0) and Hidden.
            ValueDictionary _mdict = data.ToDictionary();
            m_pCoord = _mdict.GetValue<Vector2i>("position", Vector2i.zero);
            m_pState = (WorldMapCellState)_mdict.GetValue<int>("state", (int)WorldMapCellState.Hidden);
            return true;
        }
        //------------------------------------------------------------------------------------
        public Vector2i coord       { get{ return m_pCoord; } }
        public Rectangle worldRect  { get { return m_pRect; } }
        //------------------------------------------------------------------------------------
        public WorldMapCellState state
        {
            get { return m_pState; }
            set { m_pState = value; }
        }
    }
}
