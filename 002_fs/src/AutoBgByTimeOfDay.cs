/*
 * Shows a day or night texture on this object's UITexture, chosen from the local clock hour each
 * time the component is enabled; the day runs from m_dayStart up to but not including m_dayEnd.
 */
using System;
using UnityEngine;


namespace fs
{
	public class AutoBgByTimeOfDay : MonoBehaviour
	{
		public Texture2D m_dayBackground;
		public Texture2D m_nightBackground;
		[SerializeField]
		private UITexture m_pBackground;

        [Range(0, 23)]
        public int m_dayStart = 6;
		
		[Range(0, 23)]
        public int m_dayEnd = 19;

        private void Awake()
        {
            m_pBackground = transform.GetComponent<UITexture>();
        }

        void OnEnable()
		{
			UpdateBackground();
		}

		void UpdateBackground()
		{
            // Reversed bounds are swapped in the fields themselves, so 20 and 5 become 5 and 20.
            if (m_dayStart > m_dayEnd)
            {
                int tempDay = m_dayEnd;
                m_dayEnd = m_dayStart;
                m_dayStart = tempDay;
            }

			DateTime now = DateTime.Now;
			// With the defaults 6 and 19, hours 5 and 19 show night and hour 12 shows day.
			if (now.Hour < m_dayStart || m_dayEnd <= now.Hour)
			{
				m_pBackground.mainTexture = m_nightBackground;
			}
			else
			{
				m_pBackground.mainTexture = m_dayBackground;
			}
		}
	}
}
