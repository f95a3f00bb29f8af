/*
 * Gathers the snow dust areas found when it wakes and, on frames allowed by the four-frame gate,
 * updates each of them while the game is not paused and a weather manager exists. Reset clears
 * every area, and the manager publishes itself as a static instance.
 */
using System.Collections.Generic;
using UnityEngine;
using FSMaterials;

namespace fs
{
	[AddComponentMenu( "Example Labs/Weather/Snow Dust Manager" )]
	public sealed class SnowDustManager : Manager
	{
		List<SnowDustArea> m_pAreas = new List<SnowDustArea>();

		protected override void Awake()
		{
			base.Awake();

			// FindObjectsOfType returns only active objects, so areas that are inactive at this
			// point, or created later, are never updated.
			SnowDustArea[] areas = FindObjectsOfType<SnowDustArea>();

			m_pAreas.AddRange( areas );

			s_instance = this;
		}

		void Update()
		{
			if( CoreManager.isPaused ) return;

			if( CoreManager.FrameIsUpdatable( Consts.C_FRAME_4 ) && WeatherManager.instance != null )
			{
				for( int i = 0; i < m_pAreas.Count; i++ )
				{
					m_pAreas[i].UpdateState();
				}
			}
		}

		public override void Reset()
		{
			for( int i = 0; i < m_pAreas.Count; i++ )
			{
				m_pAreas[i].Reset();
			}
		}

		#region include
		private static SnowDustManager s_instance = null;
		#endregion

		#region properties
		public override int type { get { return Types.MANAGER_SNOW_DUST; } }
		public static SnowDustManager instance { get { return s_instance; } }
		#endregion
	}
}
