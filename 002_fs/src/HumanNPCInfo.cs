/*
 * Adds ranged-fire pacing settings to NPCInfo, and both are read with defaults.
 */
using UnityEngine;

namespace fs
{
    public class HumanNPCInfo : NPCInfo
    {
        protected Vector2i m_pShotsInRow;
        protected Vector2 m_pWaitBetweenShots;

        public HumanNPCInfo(int id, ValueDictionary parameters) : base(id, parameters)
        {
            // Shots in a row default to (1, 1), and the wait between shots defaults to (0.5, 2.0).
            m_pShotsInRow = parameters.GetValue<Vector2i>("ranged_shots_in_row", new Vector2i(1,1));
            m_pWaitBetweenShots = parameters.GetValue<Vector2>("wait_between_shots", new Vector2(0.5f,2.0f));
        }

        public Vector2i shotsInRow
        {
            get { return m_pShotsInRow; }
        }

        public Vector2 waitBetweenShots
        {
            get { return m_pWaitBetweenShots; }
        }
    }
}
