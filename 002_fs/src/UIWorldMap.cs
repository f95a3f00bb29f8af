/*
 * Runs the world map window, a scrollable and zoomable map grid with the player's portrait, name,
 * status bars and an explore button. Awake connects the zoom slider and the zoom and explore
 * buttons. It also computes a base scale from the scroll panel's height, and each zoom step
 * multiplies that base by one entry of a fixed factor table. While the window is enabled, a
 * coroutine refreshes the status bars at a fixed interval and holds while the game is paused. Open
 * records the location current at that moment. ExploreLocation compares its chosen target against
 * that record before handing the result to the scene manager.
 */
using System.Collections;
using UnityEngine;

namespace fs
{
	public class UIWorldMap : UIWindow
	{
		private const float ZOOMING_TIME = 1.0f;

		[SerializeField]
		private UIScrollView	m_pScrollView	= null;
		[SerializeField]
		private UIWidget		m_pMapObject	= null;
		[SerializeField]
		private UIMapGrid		m_pMapGrid		= null;

		[SerializeField]
		private UILabel			m_pCharName		= null;
		[SerializeField]
		private UISprite		m_pCharPic		= null;

		[SerializeField]
		private UISprite		m_pTemperatureMultiplier	= null;

		[SerializeField]
		private UIStatusBar		m_pBarHealth		= null;
		[SerializeField]
		private UIStatusBar		m_pBarHunger		= null;
		[SerializeField]
		private UIStatusBar		m_pBarDehydration	= null;
		[SerializeField]
		private UIStatusBar		m_pBarTemperature	= null;
		[SerializeField]
		private UIStatusBar		m_pBarFatigue		= null;
		[SerializeField]
		private UIStatusBar		m_pBarFuel			= null;

		[SerializeField]
		private UILabel			m_pLblLegendBlocked		= null;
		[SerializeField]
		private UILabel			m_pLblLegendTemporary	= null;
		[SerializeField]
		private UILabel			m_pLblLegendEvent		= null;

		[SerializeField]
		private UILabel			m_pLblExploreLocation	= null;

		[SerializeField]
		private UIButton		m_pBtnZoomIn	= null;
		[SerializeField]
		private UIButton		m_pBtnZoomOut	= null;

		[SerializeField]
		private UISlider		m_pZoomSlider		= null;

		[SerializeField]
		private UIButton		m_pBtnExploreLocation = null;


		/// <summary>
		/// Location current when Open ran. ExploreLocation compares against it by reference to tell
		/// whether the player stayed put.
		/// </summary>
		private WorldMapElementData		m_pStartLocation;

		/// <summary>
		/// Index into m_pZoomVariants. ZoomIn and ZoomOut change it through currentZoom so the
		/// buttons follow.
		/// </summary>
		private int			m_pCurZoom	= 0;
		private int			m_pStartZoom;
		private float		m_pZoomTimePassed	= 0.0f;
		private bool		m_pZoomingNow		= false;

		/// <summary>
		/// Scale factors relative to m_pDefaultZoom. Index 0 shows the map at its base size.
		/// </summary>
		private float[]	m_pZoomVariants = { 1.0f, 1.5f, 2.0f, 2.5f };
		/// <summary>
		/// Stays 1 when the grid or scroll view is missing from the inspector.
		/// </summary>
		private float	m_pDefaultZoom	= 1.0f;


		public UIMapGrid mapGrid
		{
			get { return m_pMapGrid; }
		}


		protected override void Awake()
		{
			if ( m_pScrollView == null )
			{
				Debug.Log( "ScrollView is not set in inspector!\n" + Tools.GetFullName( transform ) );
			}

			if ( m_pMapGrid == null )
			{
				Debug.Log( "MapGrid component is not set in inspector!\n" + Tools.GetFullName( transform ) );
			}
			else if ( m_pScrollView != null )
			{
				// The base scale fits the map's X extent to the panel height. For example, a view
				// 1024 high over a map size of 512 gives 2, so the zoom steps scale by 2, 3, 4 and
				// 5.
				m_pDefaultZoom = m_pScrollView.GetComponent< UIPanel >().GetViewSize().y / WorldInfo.MAP_X_SIZE;
			}

			if ( m_pZoomSlider != null )
			{
				// Starts at 0, the smallest factor in UpdateZoom's interpolation.
				m_pZoomSlider.value = 0.0f;
				m_pZoomSlider.onChange.Add( new EventDelegate( UpdateZoom ) );
			}

			if ( m_pBtnZoomIn == null )
			{
				Debug.Log( "\"ZoomIn\" button is not set in inspector!\n" + Tools.GetFullName( transform ) );
			}
			else
			{
				m_pBtnZoomIn.onClick.Add( new EventDelegate( ZoomIn ) );
			}

			if ( m_pBtnZoomOut == null )
			{
				Debug.Log( "\"ZoomOut\" button is not set in inspector!\n" + Tools.GetFullName( transform ) );
			}
			else
			{
				m_pBtnZoomOut.onClick.Add( new EventDelegate( ZoomOut ) );
			}

			if ( m_pBtnExploreLocation == null )
			{
				Debug.Log( "\"Explore Location\" button is not set in inspector!\n" + Tools.GetFullName( transform ) );
			}
			else
			{
				m_pBtnExploreLocation.onClick.Add( new EventDelegate( ExploreLocation ) );
			}

			// Applies the enabled states for the initial index 0, so zoom out starts disabled.
			UpdateZoomButtons();

			base.Awake();

			Tools.CreateLink( UIManager.instance, this );
		}

		protected override void OnEnable()
		{
			// Started by name so that OnDisable can stop it with the same string.
			StartCoroutine( "UpdateInfoCoroutine" );
			base.OnEnable();
		}
		protected override void OnDisable()
		{
			StopCoroutine( "UpdateInfoCoroutine" );
			base.OnDisable();
		}
		protected override void Update()
		{
			// The Y input does the same as the explore button, matching the "(Y)" prefix
			// UpdateLang adds for joysticks.
			if ( Control.xY )
			{
				ExploreLocation();
			}

			base.Update();
		}

		public override void Open()
		{
			base.Open();

			m_pMapGrid.Open();

			// Fetched with the same false argument ExploreLocation uses, so the two results can be
			// compared.
			m_pStartLocation = WorldData.instance.GetCurrentMapElement( false );

			if ( m_pCharPic != null )
			{
				// The first four characters of the name key pick the portrait. Any key not
				// starting with "ingv" or "stas" falls back to Maria.
				string abbreviation = Player.instance.entityInfo.nameKey.Substring( 0, 4 );
				m_pCharPic.spriteName = "TexIcon" + ( abbreviation == "ingv" ? "Ingvar" :
													( abbreviation == "stas" ? "Stas" : "Maria" ) );
			}

			// The fuel bar is shown only while the player is in a vehicle.
			if ( m_pBarFuel != null )
				NGUITools.SetActive( m_pBarFuel.gameObject, Player.instance.isInVehicle );

			if ( Control.isJoystick )
			{
				UIManager.gamepadHint.Show( Tr.T( "control.hint_map" ) );
				VirtualCursor.ResetPos();
			}
		}
		public override void Close()
		{
			if ( Control.isJoystick )
				UIManager.gamepadHint.HideImmediately();

			m_pMapGrid.Close();

			base.Close();
		}
		public override void UpdateLang()
		{
			if ( m_pCharName != null )
				m_pCharName.text = Player.instance.entityInfo.name;

			if ( m_pLblExploreLocation != null )
				m_pLblExploreLocation.text = ( Control.isJoystick ? "(Y) " : string.Empty ) + Tr.T( "ui.action.explore_location" );
		}


		private void ExploreLocation()
		{
			// Closes first, so the window is already shut even when no location can be resolved
			// below.
			Close();

			WorldMapElementData elementData = WorldData.instance.GetCurrentMapElement( false );
			// With no current location, a player in a vehicle gets a fixed temporary location and
			// anyone else gets a random one.
			if ( elementData == null )
			{
				if ( Player.instance != null && Player.instance.isInVehicle )
				{
					elementData = WorldData.instance.CreateTemporaryFixed();
				}
				else
				{
					elementData = WorldData.instance.GetRandomMapElement();
				}
			}

			if ( elementData == null )
			{
				Debug.LogError( "Can't determine current location and no random locations!" );
				return;
			}

			// If the target is still the start location, StopWorldMap receives null for permanent
			// and fixed temporary locations. A temporary location that is not fixed is passed on.
			if ( m_pStartLocation == elementData )
			{
				if ( elementData.scene.type != WorldMapElementType.Temporary || elementData.isTemporaryFixed )
				{
					elementData = null;
				}
			}
			SceneManager.instance.StopWorldMap( elementData );
		}

		private void ZoomIn()
		{
			// Does nothing at the last index.
			if ( m_pMapObject == null || m_pCurZoom == m_pZoomVariants.Length - 1 )
				return;

			// The pre-increment goes through currentZoom, which stores the index and refreshes the
			// buttons before the factor is read. For example, moving from index 1 to 2 gives a
			// scale of m_pDefaultZoom * 2.0.
			float zoom = m_pDefaultZoom * m_pZoomVariants[ ++currentZoom ];
			m_pMapObject.transform.localScale = new Vector3( zoom, zoom, 1.0f );

			if ( m_pScrollView != null )
				m_pScrollView.UpdatePosition();
		}
		private void ZoomOut()
		{
			if ( m_pMapObject == null || m_pCurZoom == 0 )
				return;

			float zoom = m_pDefaultZoom * m_pZoomVariants[ --currentZoom ];
			m_pMapObject.transform.localScale = new Vector3( zoom, zoom, 1.0f );
		}

		/// <summary>
		/// The setter ignores unchanged or out-of-range values, so the index always stays within
		/// m_pZoomVariants.
		/// </summary>
		private int currentZoom
		{
			get { return m_pCurZoom; }

			set
			{
				if ( m_pCurZoom == value || value < 0 || value >= m_pZoomVariants.Length )
					return;

				m_pCurZoom = value;

				UpdateZoomButtons();
			}
		}

		private void UpdateInfo()
		{
			if ( Player.instance == null )
				return;

			Player player = Player.instance;

			if ( m_pTemperatureMultiplier != null )
			{
				m_pTemperatureMultiplier.color = Tools.TemperatureColor( player.temperatureMultiplier );
			}

			if ( m_pBarHealth != null )
			{
				m_pBarHealth.maxValue = (int)player.maxHealth;
				// Health becomes a fraction of its maximum, with the maximum kept separately as an
				// integer. The other bars take the stored player values directly.
				m_pBarHealth.currentValue = player.health / player.maxHealth;
			}

			if ( m_pBarHunger != null )
				m_pBarHunger.currentValue = player.playerData.hunger;

			if ( m_pBarDehydration != null )
				m_pBarDehydration.currentValue = player.playerData.dehydration;

			if ( m_pBarTemperature != null )
				m_pBarTemperature.currentValue = player.playerData.temperature;

			if ( m_pBarFatigue != null )
				m_pBarFatigue.currentValue = player.playerData.fatigue;

			// Refreshed only in a vehicle, matching the visibility set in Open.
			if ( m_pBarFuel != null && player.isInVehicle )
				m_pBarFuel.currentValue = player.parentVehicle.fuelNormalized;
		}


		private void UpdateZoomButtons()
		{
			if ( m_pBtnZoomIn != null )
				m_pBtnZoomIn.isEnabled = !( m_pCurZoom == m_pZoomVariants.Length - 1 );

			if ( m_pBtnZoomOut != null )
				m_pBtnZoomOut.isEnabled = !( m_pCurZoom == 0 );
		}


		private void UpdateZoom()
		{
			if ( m_pMapObject == null )
				return;

			// Maps the slider's 0..1 range linearly onto factors 1.0 to 2.5 of the base. A slider
			// at 0.5 gives 1.75 × m_pDefaultZoom.
			float zoom = Mathf.Lerp( m_pZoomVariants[0], m_pZoomVariants[ m_pZoomVariants.Length - 1 ], m_pZoomSlider.value ) * m_pDefaultZoom;
			m_pMapObject.transform.localScale = new Vector3( zoom, zoom, 1.0f );

			if ( m_pScrollView != null )
				m_pScrollView.UpdatePosition();
		}


		private IEnumerator UpdateInfoCoroutine()
		{
			// While paused it waits frame by frame without refreshing. Otherwise it refreshes,
			// then waits UIConsts.STATUS_UPDATE_TIME through Coroutine.WaitForRealSeconds.
			while ( gameObject.activeSelf )
			{
				while ( CoreManager.isPaused ) yield return null;

				UpdateInfo();

				yield return StartCoroutine( Coroutine.WaitForRealSeconds( UIConsts.STATUS_UPDATE_TIME ) );
			}
		}
		private IEnumerator Zooming()
		{
			// A second start exits at once while m_pZoomingNow is set, so only one run animates
			// the scale.
			if ( m_pZoomingNow )
				yield break;
			else
				m_pZoomingNow = true;

			m_pZoomTimePassed += CoreManager.realDeltaTime;

			float zoomValue = 0.0f;
			// Interpolates from the m_pStartZoom factor to the currentZoom factor over
			// ZOOMING_TIME, accumulating CoreManager.realDeltaTime. For example, halfway from 1.0
			// to 2.0 gives 1.5 times the base.
			while ( m_pZoomTimePassed < ZOOMING_TIME )
			{
				zoomValue = Mathf.Lerp( m_pDefaultZoom * m_pZoomVariants[ m_pStartZoom ],
										m_pDefaultZoom * m_pZoomVariants[ currentZoom ],
										m_pZoomTimePassed / ZOOMING_TIME );

				m_pMapObject.transform.localScale = new Vector3( zoomValue, zoomValue, 1.0f );

				yield return null;

				m_pZoomTimePassed += CoreManager.realDeltaTime;
			}

			// Snaps to the exact target because the loop's last fraction stays below 1. It then
			// resets the timer and flag for the next run.
			zoomValue = m_pDefaultZoom * m_pZoomVariants[ currentZoom ];
			m_pMapObject.transform.localScale = new Vector3( zoomValue, zoomValue, 1.0f );

			m_pZoomTimePassed = 0.0f;
			m_pZoomingNow = false;
		}
	}
}
