/*
 * Keeps the in-game HUD in step with one linked Player. Init first caches every named widget under
 * the HUD in a name-to-widget map, and OnCreateLink then connects the player's signals to handlers
 * that refresh condition icons, weapon and item gadgets, hints and the vehicle panel. Update polls
 * the health and stamina bars, with their blink animation, plus the temperature tint and the time
 * and thermometer labels on every frame. Reload, action progress and vehicle readouts run as
 * coroutines started by name, so they can be stopped by name and restarted in OnEnable. Most
 * widget lookups go through the map, so a missing widget is simply skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace fs
{
	public class UIHUD : UIObject
	{
		[SerializeField]
		private UIHUDHint	m_pHUDHint = null; // Top container for notices

		/// <summary>
		/// Init replaces this with the "WeaponReloadProgress" widget whenever that child exists, so
		/// the serialized value is kept only when no such child is found.
		/// </summary>
		[SerializeField]
		private UITexture		m_pReloadingTexture = null;
		/// <summary>
		/// A serialized value takes priority; Init falls back to the "ActionProgressBar" child only
		/// while this is null. The health and stamina sliders below follow the same rule.
		/// </summary>
		[SerializeField]
		private UIProgressBar m_pActionProgressBar = null;
		[SerializeField]
		private UILabel		m_pLblTime = null;
		[SerializeField]
		private UILabel		m_pLblThermometer = null;
		[SerializeField]
		private UIStatusBar	m_pFuelStatus = null;
		[SerializeField]
		private UISlider	m_pHealthProgressBar;
		[SerializeField]
		private UISlider	m_pStaminaProgressBar;
		
		/// <summary>
		/// Normal is where a bar's first pulse starts and where it returns once the value has
		/// recovered; Mid is where later pulses start and return while the value is still low; End
		/// is the peak of each pulse.
		/// </summary>
		[SerializeField]
		private Color		m_pBlinkColorNormal;
		[SerializeField]
		private Color		m_pBlinkColorMid;
		[SerializeField]
		private Color		m_pBlinkColorEnd;

		/// <summary>
		/// Guard that lets only one ActionProgress coroutine run; it is set while the loop runs and
		/// cleared when the loop ends or the object is disabled.
		/// </summary>
		private bool					m_pIsInActionProgress = false;

		/// <summary>
		/// Set by OnPlayerChangeGadget and read on every frame by UpdateGadgetTime and
		/// UpdateGadgetThermometer to show or hide their labels.
		/// </summary>
		private bool m_pIsWatchEquiped = false;
		private bool m_pIsThermometerEquiped = false;

		/// <summary>
		/// Bar fraction at or below which a bar starts blinking, for example health 30 of max 100
		/// gives 0.3, which blinks.
		/// </summary>
		const float					C_BLINK_THRESHOLD = 0.3f;
		const float					C_BLINK_TIME = 1.6f;
		/// <summary>
		/// Blink clock shared by both bars. It grows by deltaTime while either bar blinks and
		/// resets at 1, so one pulse lasts about a second and turns at 0.5. It keeps its value
		/// while nothing blinks.
		/// </summary>
		private float				m_pBlinkProgress = 0f;

		/// <summary>
		/// Filled by BuildObjectsList; when two widgets share a name, the first one found is kept.
		/// </summary>
		private Dictionary<string, UIWidget> m_pObjects = new Dictionary<string, UIWidget>();

		private InventoryItem[] m_pHudInfoCache = new InventoryItem[2];  // 0 - item, 1 - weapon

		/// <summary>
		/// Set when a Player is linked and cleared when that link is destroyed; Update does nothing
		/// while it is null.
		/// </summary>
		private Player m_pPlayer = null;
		/// <summary>
		/// Keeps a bar blinking after its value has climbed above the threshold, until the current
		/// pulse reaches its end.
		/// </summary>
		private bool m_pBlinkingHealth = false;
		private bool m_pBlinkingStamina = false;

		/// <summary>
		/// True until a bar's blink passes its first midpoint; it picks Normal rather than Mid as
		/// the fade-in start color and is set back to true once that bar stops blinking.
		/// </summary>
		private bool m_pBlinkingFirstPassH = true;
		private bool m_pBlinkingFirstPassS = true;

		public UIHUDHint hint
		{
			get
			{
				return m_pHUDHint;
			}
		}
		
		private InventoryItem cachedHUDItem
		{
			get
			{
				return this.m_pHudInfoCache[0];
			}
			set
			{
				this.m_pHudInfoCache[0] = value;
			}
		}

		/// <summary>
		/// Remembers the weapon item last drawn, so OnChangeActiveWeapon reassigns the icon
		/// textures only when the item really changes.
		/// </summary>
		private InventoryItem cachedHUDWeapon
		{
			get
			{
				return this.m_pHudInfoCache[1];
			}
			set
			{
				this.m_pHudInfoCache[1] = value;
			}
		}

		/// <summary>
		/// A missing hint component is only logged; ShowHint later returns early when it is null.
		/// </summary>
		protected override void Awake()
		{
			if( this.m_pHUDHint == null )
			{
				Debug.LogError( "\"HUD Hint\" component is not set in editor for " + Tools.GetFullName(transform) );
			}
			
			base.Awake();
		}

		/// <summary>
		/// Anchors this widget to the panel with zero offsets on every side and renames the
		/// GameObject "HUD".
		/// </summary>
		protected override void Start()
		{
			base.Start();
			if (panel != null)
			{
				widget.SetAnchor(panel.gameObject, 0, 0, 0, 0);
			}

			name = "HUD";
		}

		/// <summary>
		/// While there is no player, the player is dead or the game is paused, the bars, tint and
		/// gadget labels keep their last values.
		/// </summary>
		private void Update()
		{
			if( m_pPlayer == null || m_pPlayer.isDead || CoreManager.isPaused )
			{
				return;
			}

			this.UpdateTemperatureMultiplier();

			this.UpdateHealth();

			this.UpdateGadgetTime();

			this.UpdateGadgetThermometer();
		}

		protected override void OnEnable()
		{                
			// Coroutines stop when the object is disabled, so the reload, vehicle and action
			// progress coroutines are restarted if their state is still active.
			if (m_pPlayer != null)
			{
				if( m_pPlayer.isInAlternativeAction )
				{
					this.StartCoroutine( "ActionProgress" );
				}
				if( m_pPlayer.isReloading )
				{
					this.StartCoroutine( "WeaponReloading" );
				}

				if (this.m_pPlayer.isInVehicle)
				{
					this.StartCoroutine("UpdateVehicleState");
				}
			}
		}

		/// <summary>
		/// Disabling stops every coroutine, so the guard flag must be cleared here; otherwise the
		/// ActionProgress restarted in OnEnable would find it still set and exit at once.
		/// </summary>
		protected override void OnDisable()
		{
			m_pIsInActionProgress = false;
			if( m_pActionProgressBar != null && m_pActionProgressBar.gameObject.activeSelf )
			{
				NGUITools.SetActive( m_pActionProgressBar.gameObject, false );
			}

			if( m_pPlayer != null && m_pPlayer.isReloading )
			{
				// A string-based StopCoroutine stops only coroutines started with the same string,
				// which matches how WeaponReloading is started.
				this.StopCoroutine( "WeaponReloading" );

				if( m_pReloadingTexture.gameObject.activeSelf )
				{
					NGUITools.SetActive( m_pReloadingTexture.gameObject, false );
				}
			}
		}

		/// <summary>
		/// Only Player links are handled: signals are connected first, then OnPlayerUpdate does a
		/// full refresh (which also calls Show), and finally the bar backgrounds are sized to the
		/// player's maxima.
		/// </summary>
		public override void OnCreateLink( ILinkable another )
		{
			base.OnCreateLink( another );

			if( another is Player )
			{
				m_pPlayer = another as Player;
				RegisterPlayer( m_pPlayer );

				// Update all
				OnPlayerUpdate( m_pPlayer, Player.ON_UPDATE, new Value[] { } );

				if( m_pHealthProgressBar != null )
				{
					// Background width follows max health, for example maxHealth 100 gives width
					// 104 and 87.6 rounds to 88, giving 92.
					m_pHealthProgressBar.backgroundWidget.width = Mathf.RoundToInt(m_pPlayer.maxHealth) + 4;
				}
				if( m_pStaminaProgressBar != null )
				{
					m_pStaminaProgressBar.backgroundWidget.width = Mathf.RoundToInt(m_pPlayer.maxStamina) + 4;
				}
			}
		}

		/// <summary>
		/// If any Player appears among the destroyed links, the reference is dropped before the
		/// base class handles the links.
		/// </summary>
		public override void OnDestroyLinks( List<ILinkable> links )
		{
			for( int i = 0; i < links.Count; ++i )
			{
				if( links[i] is Player )
				{
					m_pPlayer = null;
					break;
				}
			}

			base.OnDestroyLinks( links );
		}

		/// <summary>
		/// Must run before a player is linked, because signal handlers look up widgets in the map
		/// it builds. It hides the reload texture and the action bar and ends by hiding the whole
		/// HUD until OnPlayerUpdate shows it.
		/// </summary>
		public void Init()
		{
			// A repeat call clears the map first, so rebuilding does not report every widget as a
			// duplicate.
			if( m_pObjects.Count != 0 )
			{
				Debug.LogWarning( "Hmmm... Why are you initialize HUD more than once?..." );
				m_pObjects.Clear();
			}

			this.BuildObjectsList( this.transform );

			UIWidget w = null;
			if( m_pObjects.TryGetValue( "WeaponReloadProgress", out w ) )
			{
				m_pReloadingTexture = w as UITexture;
				if( m_pReloadingTexture.gameObject.activeSelf )
				{
					NGUITools.SetActive( m_pReloadingTexture.gameObject, false );
				}
			}
			if( m_pActionProgressBar == null )
			{
				if( m_pObjects.TryGetValue( "ActionProgressBar", out w ) )
				{
					m_pActionProgressBar = w.GetComponent<UIProgressBar>();
				}
			}
			if( m_pActionProgressBar != null && m_pActionProgressBar.gameObject.activeSelf )
			{
				NGUITools.SetActive( m_pActionProgressBar.gameObject, false );
			}
			if( m_pHealthProgressBar == null )
			{
				if( m_pObjects.TryGetValue( "HealthProgressBar", out w ) )
				{
					m_pHealthProgressBar = w.GetComponent<UISlider>();
				}
			}
			if( m_pStaminaProgressBar == null )
			{
				if( m_pObjects.TryGetValue( "StaminaProgressBar", out w ) )
				{
					m_pStaminaProgressBar = w.GetComponent<UISlider>();
				}
			}

			Hide();
		}

		/// <summary>
		/// A null entity clears the hint. Otherwise the first hint line is the entity name, plus a
		/// count for stackable items (for example "Rope" with quantity 3 gives "Rope x3"), followed
		/// by the action lines from SceneUIHandler.
		/// </summary>
		public void ShowHint( Entity e )
		{
			if( m_pHUDHint == null )
			{
				return;
			}

			if( e == null )
			{
				m_pHUDHint.Clear();
			}
			else
			{
				string name = string.Empty;
				// ENTITY_ITEM entities are cast to Item without a check. Quantity is appended only
				// for stackable items.
				if( e.type == Types.ENTITY_ITEM )
				{
					Item item = e as Item;
					if( !item.inventoryItem.storedSeparately )
					{
						name = " x" + item.inventoryItem.quantity;
					}
				}
				List<string> nodes = new List<string>();
				nodes.Add( e.name + name );
				nodes.AddRange(  SceneUIHandler.instance.GetActionHint( e ) );
				
				m_pHUDHint.ShowHint( nodes );
			}
		}

		/// <summary>
		/// Walks the hierarchy depth first and adds each child that has a UIWidget under its
		/// GameObject name. Children without a widget are still searched, but a "_Prefabs" child is
		/// skipped together with everything under it.
		/// </summary>
		private void BuildObjectsList( Transform t )
		{
			// Cache all widgets
			for( int i = 0; i < t.childCount; ++i )
			{
				Transform child = t.GetChild(i);

				if( child.name == "_Prefabs" ) // Prefab root. Don't search widgets into it
				{
					continue;
				}

				UIWidget w = child.GetComponent<UIWidget>();
				
				if( w != null )
				{
					// On a duplicate name the first widget stays in the map and a warning gives
					// the full paths of both objects.
					if( m_pObjects.ContainsKey( child.name ) )
					{
						Debug.LogWarning( string.Format( "HUD dictionary already contain name \"{0}\" corresponding to \"{1}\" gameObject." +
						                                  "\nGenerated by\"{2}\"", child.name, 
						                                  Tools.GetFullName( m_pObjects[child.name].transform ),
						                                  Tools.GetFullName( child ) ) );
					}
					else
					{
						m_pObjects.Add( child.name, w );
					}
				}

				if( child.childCount > 0 )
				{
					this.BuildObjectsList( child );
				}
			}
		}

		/// <summary>
		/// Recolors the icon on every frame from the player's temperature multiplier through
		/// Tools.TemperatureColor.
		/// </summary>
		void UpdateTemperatureMultiplier()
		{
			UIWidget t = null;
			if( m_pObjects.TryGetValue( "TemperatureMultiplierIcon", out t ) )
				t.color = Tools.TemperatureColor( m_pPlayer.temperatureMultiplier );
		}

		/// <summary>
		/// Public so other code can refresh the bars directly; Update also calls it on every frame.
		/// The slider value is current over max, for example stamina 45 of 150 gives 0.3, which is
		/// at the threshold and so starts a blink.
		/// </summary>
		public void UpdateHealth()
		{
			if( m_pHealthProgressBar != null )
			{
				m_pHealthProgressBar.value = m_pPlayer.health / m_pPlayer.maxHealth;
			}
			if( m_pStaminaProgressBar != null )
			{
				m_pStaminaProgressBar.value = m_pPlayer.stamina / m_pPlayer.maxStamina;
			}

			// Blinking starts once either bar is at or below 30% and keeps running until the
			// current pulse completes. Both bars are dereferenced here, so blinking runs only
			// when both are assigned.
			if( m_pHealthProgressBar != null && m_pStaminaProgressBar != null &&
			    ( m_pBlinkingHealth || m_pBlinkingStamina || 
			    m_pHealthProgressBar.value <= UIHUD.C_BLINK_THRESHOLD || m_pStaminaProgressBar.value <= UIHUD.C_BLINK_THRESHOLD ) )
			{
				m_pBlinkProgress += CoreManager.deltaTime;
				
				// The first half of a pulse ramps 0 to 1 toward End and the second half ramps 0 to
				// 1 back: at progress 0.25 lerpVal is 0.5 fading in, and at 0.75 it is (0.75 -
				// 0.5) / 0.5 = 0.5 fading out.
				float lerpVal = m_pBlinkProgress > 0.5f ? 
					Mathf.Clamp01( ( m_pBlinkProgress - 0.5f ) / 0.5f ) :
						( m_pBlinkProgress / 0.5f );
				if( m_pBlinkingHealth || m_pHealthProgressBar.value <= UIHUD.C_BLINK_THRESHOLD )
				{
					if( !m_pBlinkingHealth )
					{
						m_pBlinkingHealth = true;
					}
					
				    if( m_pBlinkProgress > 0.5f )
				    {
				        if( m_pBlinkingFirstPassH )
				        {
				            m_pBlinkingFirstPassH = false;
				        }
						
						// The fade-out ends at Normal if the value has recovered above the
						// threshold, otherwise at Mid, so a bar that stays low swings between Mid
						// and End after its first pulse.
						m_pHealthProgressBar.backgroundWidget.color = 
							Color.Lerp( m_pBlinkColorEnd, 
							            m_pHealthProgressBar.value > UIHUD.C_BLINK_THRESHOLD ? m_pBlinkColorNormal : m_pBlinkColorMid, lerpVal );
				    }
				    else
				    {
						// Only the first pulse starts from Normal; later pulses start from Mid,
						// where the previous fade-out ended.
						m_pHealthProgressBar.backgroundWidget.color = 
							Color.Lerp( ( m_pBlinkingFirstPassH ? m_pBlinkColorNormal : m_pBlinkColorMid ), 
							           m_pBlinkColorEnd, lerpVal );
				    }
					
					// Blinking stops only at the end of a pulse with the value above the
					// threshold, so the bar always finishes back on Normal.
					if( m_pBlinkProgress >= 1.0f && m_pHealthProgressBar.value > UIHUD.C_BLINK_THRESHOLD )
					{
						m_pBlinkingHealth = false;
					}
				}
				else
				{
				    // Re-arms the first pass so the next blink of this bar starts from Normal
				    // again.
				    if( !m_pBlinkingFirstPassH )
				    {
				        m_pBlinkingFirstPassH = true;
				    }
				}
				
				// Stamina follows the same pulse logic as health with its own flags, while sharing
				// the same clock.
				if( m_pBlinkingStamina || m_pStaminaProgressBar.value <= UIHUD.C_BLINK_THRESHOLD )
				{
					if( !m_pBlinkingStamina )
					{
						m_pBlinkingStamina = true;
					}
					
				    if( m_pBlinkProgress > 0.5f )
				    {
				        if( m_pBlinkingFirstPassS )
				        {
				            m_pBlinkingFirstPassS = false;
				        }

						m_pStaminaProgressBar.backgroundWidget.color = 
							Color.Lerp( m_pBlinkColorEnd, 
							           m_pStaminaProgressBar.value > UIHUD.C_BLINK_THRESHOLD ? m_pBlinkColorNormal : m_pBlinkColorMid, lerpVal );
				    }
				    else
				    {
						m_pStaminaProgressBar.backgroundWidget.color = 
							Color.Lerp( ( m_pBlinkingFirstPassS ? m_pBlinkColorNormal : m_pBlinkColorMid ), 
							m_pBlinkColorEnd, lerpVal );
				    }

					if( m_pBlinkProgress >= 1.0f && m_pStaminaProgressBar.value > UIHUD.C_BLINK_THRESHOLD )
					{
						m_pBlinkingStamina = false;
					}
				}
				else
				{
				    if( !m_pBlinkingFirstPassS )
				    {
				        m_pBlinkingFirstPassS = true;
				    }
				}

				// The reset comes after both bars have been processed, so both see the end of the
				// pulse in the same frame.
				if( m_pBlinkProgress >= 1.0f )
				{
					m_pBlinkProgress = 0f;
				}
			}
		}

		/// <summary>
		/// Resizes the stamina background after a change in max stamina, using the same +4 width
		/// rule as OnCreateLink, and refreshes the value.
		/// </summary>
		public void UpdateStaminaSize()
		{
			if( m_pStaminaProgressBar != null )
			{
				m_pStaminaProgressBar.backgroundWidget.width = Mathf.RoundToInt(m_pPlayer.maxStamina) + 4;
				m_pStaminaProgressBar.value = m_pPlayer.stamina / m_pPlayer.maxStamina;
			}
		}

		private void UpdateGadgetTime()
		{
			if (m_pLblTime == null)
			{
				return;
			}

			if (m_pIsWatchEquiped)
			{
				if (!m_pLblTime.gameObject.activeSelf)
				{
					NGUITools.SetActive(m_pLblTime.gameObject, true);
				}

				// dayTime scaled to hours; for curTime 13.75 the label shows hour 13 and minute
				// floor(0.75 × C_MINUTES_IN_HOUR), each passed through AddZeroes with 2.
				float	curTime = WeatherManager.dayTime * Consts.C_HOUR_IN_DAY;
				m_pLblTime.text = string.Format("{0}:{1}", UITools.AddZeroes( Mathf.FloorToInt(curTime), 2 ), UITools.AddZeroes( Mathf.FloorToInt( ( curTime % 1f ) * Consts.C_MINUTES_IN_HOUR ), 2 ) );
			}
			else if( m_pLblTime.gameObject.activeSelf )
			{
				NGUITools.SetActive(m_pLblTime.gameObject, false);
			}
		}

		private void UpdateGadgetThermometer()
		{
			if( m_pLblThermometer == null )
			{
				return;
			}

			if (m_pIsThermometerEquiped)
			{
				if( !m_pLblThermometer.gameObject.activeSelf )
				{
					NGUITools.SetActive(m_pLblThermometer.gameObject, true);
				}

				// Rounds to the nearest whole degree, for example 21.5 gives "22°C" and -3.6 gives
				// "-4°C".
				m_pLblThermometer.text = string.Format("{0}°C", Mathf.RoundToInt(m_pPlayer.playerData.surroundTemperature));
			}
			else if( m_pLblThermometer.gameObject.activeSelf )
			{
				NGUITools.SetActive(m_pLblThermometer.gameObject, false);
			}
		}

		/// <summary>
		/// Icon is green while the engine runs and red otherwise. The label fills the translated
		/// format with the opposite action (stop or start) and the control hint: "(X)" on a
		/// joystick, otherwise the quoted key text bound to "vehicle_engine_toggle".
		/// </summary>
		private void UpdateVehicleEngineStatus( Vehicle vehicle )
		{            
			UIWidget w = null;
			if( m_pObjects.TryGetValue( "EngineStatusIcon", out w ) )
			{
				w.color = vehicle.isEngineStarted ? Color.green : Color.red;
			}

			if( m_pObjects.TryGetValue( "EngineStatusLabel", out w ) )
			{
				(w as UILabel).text = string.Format( Tr.T( "ui.action.ss_engine_btn" ),  vehicle.isEngineStarted ? Tr.T( "ui.action.stop" ) :  Tr.T( "ui.action.start" ), Control.isJoystick ? "(X)" : string.Format( "\"{0}\"", Control.GetText( "vehicle_engine_toggle" ) ) );
			}
		}

		/// <summary>
		/// Both the inventory update and remove signals go to the same handler, since each needs
		/// only a count and overload refresh.
		/// </summary>
		private void RegisterPlayer( Player p )
		{
			if( p == null )
			{
				return;
			}

			Tools.ConnectSignal( p, Player.ON_CHANGE_CONDITION, this, UpdatePlayerConditions );
			Tools.ConnectSignal( p, Player.ON_CHANGE_ACTIVE_WEAPON, this, OnChangeActiveWeapon );
			Tools.ConnectSignal( p, Player.ON_CHANGE_USE_ITEM, this, OnPlayerChangeUseItem );
			Tools.ConnectSignal( p, Player.ON_CHANGE_PARENT_ENTITY, this, OnPlayerChangeParentEntity );
			Tools.ConnectSignal( p, Player.ON_CHANGE_AIM_TARGET, this, OnPlayerChangeAimTarget );
			Tools.ConnectSignal( p, Player.ON_WEAPON_START_RELOAD, this, OnWeaponStartReload );
			Tools.ConnectSignal( p, Player.ON_WEAPON_RELOADED, this, OnWeaponReloaded );
			Tools.ConnectSignal( p, Player.ON_START_ACTION, this, OnStartAction );
			Tools.ConnectSignal( p, Player.ON_ACTION_COMPLETED, this, OnActionCompleted );
			Tools.ConnectSignal( p, Player.ON_CHANGE_ACTION_TYPE, this, OnChangeActionType);
			Tools.ConnectSignal( p, Player.ON_SET_UP_OBJECT, this, OnSetUpObject);

			Tools.ConnectSignal( p, Entity.ON_UPDATE_INVENTORY_ITEMS, this, OnPlayerChangeInventory );
			Tools.ConnectSignal( p, Entity.ON_REMOVE_INVENTORY_ITEMS, this, OnPlayerChangeInventory );
			Tools.ConnectSignal( p, Entity.ON_EQUIP_INVENTORY_ITEM, this, OnEquipInventoryItem );
			Tools.ConnectSignal( p, Player.ON_CHANGE_GADGET, this, OnPlayerChangeGadget );
			Tools.ConnectSignal(p, Player.ON_UPDATE, this, this.OnPlayerUpdate);

		}		

		/// <summary>
		/// Full refresh run when the player is linked or sends ON_UPDATE; a sender that is not a
		/// Player hides the HUD. The aim-target hint is set before OnPlayerChangeParentEntity, so
		/// while inside an entity the parent-entity hint replaces it.
		/// </summary>
		private Value OnPlayerUpdate( CoreObject sender, int signalType, params Value[] optional )
		{
			if( sender == null || !( sender is Player ) )
			{
				Hide();
				return false;
			}

			Show();

			this.OnPlayerChangeAimTarget( sender, signalType );

			this.OnPlayerChangeUseItem( sender, signalType );

			this.OnChangeBleeding( sender, signalType );
			this.OnChangeBurns( sender, signalType );
			this.OnChangeDehydration( sender, signalType );
			this.OnChangeFatigue( sender, signalType );
			this.OnChangeFractures( sender, signalType );
			this.OnChangeHunger( sender, signalType );
			this.OnChangePoisoning( sender, signalType );
			this.OnChangeTemperature( sender, signalType );

			this.OnChangeActiveWeapon( sender, signalType );

			this.OnPlayerChangeGadget( sender, signalType );
            
            this.OnPlayerChangeParentEntity( sender, signalType );			

			this.OnPlayerChangeInventory( sender, signalType );

			return true;
		}

		/// <summary>
		/// The eight condition handlers below each pass the icon widget of that name and the
		/// matching status byte from playerData to ChangeStatusIcon.
		/// </summary>
		private Value OnChangeBleeding( CoreObject sender, int signalType, params Value[] optional )
		{
			return ChangeStatusIcon( m_pObjects.TryGetValue( "BleedingIcon" ), m_pPlayer.playerData.bleedingType );
		}

		private Value OnChangeBurns( CoreObject sender, int signalType, params Value[] optional )
		{
			return ChangeStatusIcon( m_pObjects.TryGetValue( "BurnsIcon" ), m_pPlayer.playerData.burnsType );
		}

		private Value OnChangeDehydration( CoreObject sender, int signalType, params Value[] optional )
		{
			return ChangeStatusIcon( m_pObjects.TryGetValue( "DehydrationIcon" ), m_pPlayer.playerData.dehydrationType );
		}

		private Value OnChangeFatigue( CoreObject sender, int signalType, params Value[] optional )
		{
			return ChangeStatusIcon( m_pObjects.TryGetValue( "FatigueIcon" ), m_pPlayer.playerData.fatigueType );
		}

		private Value OnChangeFractures( CoreObject sender, int signalType, params Value[] optional )
		{
			return ChangeStatusIcon( m_pObjects.TryGetValue( "FractureIcon" ), m_pPlayer.playerData.fracturesType );
		}

		private Value OnChangeHunger( CoreObject sender, int signalType, params Value[] optional )
		{
			return ChangeStatusIcon( m_pObjects.TryGetValue( "HungerIcon" ), m_pPlayer.playerData.hungerType );
		}

		private Value OnChangePoisoning( CoreObject sender, int signalType, params Value[] optional )
		{
			return ChangeStatusIcon( m_pObjects.TryGetValue( "PoisoningIcon" ), m_pPlayer.playerData.poisoningType );
		}

		private Value OnChangeTemperature( CoreObject sender, int signalType, params Value[] optional )
		{
			return ChangeStatusIcon( m_pObjects.TryGetValue( "TemperatureIcon" ), m_pPlayer.playerData.temperatureType );
		}

		/// <summary>
		/// Status 0 hides the icon, 1 tints it green, 2 yellow, and any other value red, for
		/// example 5 gives red. The return value is false only when no icon is passed.
		/// </summary>
		private bool ChangeStatusIcon( UIWidget icon, byte statusVal )
		{
			if (icon == null)
			{
				return false;
			}

			if (statusVal == 0) // Normal status
			{
				NGUITools.SetActive(icon.gameObject, false);
			}
			else
			{
				if( !icon.gameObject.activeSelf )
				{
					NGUITools.SetActive( icon.gameObject, true );
				}

				icon.color = (statusVal == 1) ? SceneUIConsts.C_GREEN :
					(statusVal == 2) ? SceneUIConsts.C_YELLOW : SceneUIConsts.C_RED;
			}

			return true;
		}

		/// <summary>
		/// The first optional value names the condition to refresh; an unknown name changes nothing
		/// but still returns true.
		/// </summary>
		private Value UpdatePlayerConditions( CoreObject sender, int signalType, params Value[] optional )
		{
			if( optional.Length == 0 )
			{
				return false;
			}

			string condition = (string)optional[0];
			if( string.IsNullOrEmpty( condition ) )
			{
				return false;
			}

			if( condition == "bleeding" )
			{
				OnChangeBleeding( sender, signalType );
			}
			else if( condition == "burns" )
			{
				OnChangeBurns( sender, signalType );
			}
			else if( condition == "dehydration" )
			{
				OnChangeDehydration( sender, signalType );
			}
			else if( condition == "fatigue" )
			{
				OnChangeFatigue( sender, signalType );
			}
			else if( condition == "fractures" )
			{
				OnChangeFractures( sender, signalType );
			}
			else if( condition == "hunger" )
			{
				OnChangeHunger( sender, signalType );
			}
			else if( condition == "poisoning" )
			{
				OnChangePoisoning( sender, signalType );
			}
			else if( condition == "temperature" )
			{
				OnChangeTemperature( sender, signalType );
			}

			return true;
		}

		private Value OnPlayerChangeAimTarget( CoreObject sender, int signalType, params Value[] optional )
		{
			if( m_pPlayer == null )
			{
				this.ShowHint(null);
				return false;
			}

			// An aim target that is not an Entity becomes null, which clears the hint.
			Entity e = m_pPlayer.aimTarget as Entity;
			ShowHint( e );

			return true;
		}

		/// <summary>
		/// Unarmed (no slot or no item) shows the unarmed icon, hides the weapon icon and ammo
		/// group, and clears the cache, so the next weapon counts as changed. Ammo labels are
		/// rewritten on every call, while icon textures change only with the item.
		/// </summary>
		private Value OnChangeActiveWeapon( CoreObject sender, int signalType, params Value[] optional )
		{
			InventorySlot weapon = m_pPlayer.activeWeapon;

			UIWidget w = null;

			// If weapon gadget is empty (unarmed), turn it off
			if( weapon == null || weapon.inventoryItem == null )
			{
				if( cachedHUDWeapon != null )
				{
					cachedHUDWeapon = null;
				}

				if( m_pObjects.TryGetValue( "WeaponIcon", out w ) )
				{
					NGUITools.SetActive( w.gameObject, false );
				}
				if( m_pObjects.TryGetValue( "UnarmedIcon", out w ) )
				{
					NGUITools.SetActive( w.gameObject, true );
				}
				if( m_pObjects.TryGetValue( "AmmoGroup", out w ) )
				{
					NGUITools.SetActive( w.gameObject, false );
				}

				return true;
			}


			bool invChanged = cachedHUDWeapon != weapon.inventoryItem;
			if( invChanged )
			{
				cachedHUDWeapon = weapon.inventoryItem;
			}

			// Show weapon gadget
			if( m_pObjects.TryGetValue( "UnarmedIcon", out w ) && w.gameObject.activeSelf )
			{
				NGUITools.SetActive( w.gameObject, false );
			}
			if( m_pObjects.TryGetValue( "WeaponIcon", out w  ) )
			{
				UITexture t = w as UITexture;
				if( !t.gameObject.activeSelf )
				{
					NGUITools.SetActive( t.gameObject, true );
				}

				if( invChanged )
				{
					t.mainTexture = weapon.inventoryItem.data.itemInfo.atlas;
					t.uvRect = weapon.inventoryItem.data.itemInfo.atlasCoords;
				}
			}

			// Check weapon type
			if( weapon.weaponData == null || weapon.weaponData.isMelee ) // Hide ammo for melee
			{
				if( m_pObjects.TryGetValue( "AmmoGroup", out w ) )
				{    
					NGUITools.SetActive( w.gameObject, false );
				}
			}
			else
			{
				if( m_pObjects.TryGetValue( "AmmoGroup", out w ) )
				{    
					NGUITools.SetActive( w.gameObject, true );
				}
				if( m_pObjects.TryGetValue( "AmmoCountLabel", out w ) )
				{
					(w as UILabel).text = weapon.weaponData.ammoCounter.ToString();
				}
				if( m_pObjects.TryGetValue( "AmmoAvailableLabel", out w ) )
				{
					(w as UILabel).text = weapon.weaponData.AvailableAmmo().ToString();
				}
				if( invChanged )
				{
					if( m_pObjects.TryGetValue( "AmmoIcon", out w ) )
					{
						UITexture t = w as UITexture;
						t.mainTexture = weapon.weaponData.ammoInfo.atlas;
						t.uvRect = weapon.weaponData.ammoInfo.atlasCoords;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Unlike the weapon path, this sets the icon texture and count on every call with no
		/// cache.
		/// </summary>
		private Value OnPlayerChangeUseItem( CoreObject sender, int signalType, params Value[] optional )
		{
			InventorySlot useItem = m_pPlayer.activeItem;

			UIWidget w = null;
		    if( useItem == null )
			{
				if( m_pObjects.TryGetValue( "ItemGroup", out w ) )
				{
					NGUITools.SetActive( w.gameObject, false );
				}
		    }
		    else
		    {
		        if( m_pObjects.TryGetValue( "ItemGroup", out w ) )
		        {
		        	NGUITools.SetActive( w.gameObject, true );
		        }
		        if( m_pObjects.TryGetValue( "ItemIcon", out w  ) )
		        {
					UITexture t = w as UITexture;
					t.mainTexture = useItem.itemData.itemInfo.atlas;
					t.uvRect = useItem.itemData.itemInfo.atlasCoords;
				}
				if( m_pObjects.TryGetValue( "ItemLabel", out w ) )
				{
					(w as UILabel).text = useItem.itemData.quantity.ToString();
				}
		    }

			return true;
		}

		/// <summary>
		/// Entering an entity hides the weapon group. The vehicle group is shown and its coroutine
		/// started only when it was hidden, so a second call does not start a second coroutine; in
		/// any other case the parent entity is shown as the hint. The "parentEntity" blocker is
		/// added on entry and removed on exit.
		/// </summary>
		private Value OnPlayerChangeParentEntity( CoreObject sender, int signalType, params Value[] optional )
		{
			UIWidget w = null;
			if( m_pPlayer.isInEntity )
			{
				if( m_pObjects.TryGetValue( "WeaponGroup", out w ) )
				{
					NGUITools.SetActive( w.gameObject, false );
				}

				if( m_pPlayer.isInVehicle && m_pObjects.TryGetValue( "VehicleGroup", out w ) && !w.gameObject.activeSelf )
				{
					NGUITools.SetActive( w.gameObject, true );
					this.StartCoroutine("UpdateVehicleState");
				}
				else
				{
					ShowHint( m_pPlayer.parentEntity );
				}

				UIHUDHint.AddBlocker( "parentEntity" );
			}
			else
			{ 
				if( m_pObjects.TryGetValue( "VehicleGroup", out w ) && w.gameObject.activeSelf )
				{
					this.StopCoroutine( "UpdateVehicleState" );
					NGUITools.SetActive( w.gameObject, false );
				}
				if( m_pObjects.TryGetValue( "WeaponGroup", out w ) )
				{
					NGUITools.SetActive( w.gameObject, true );
				}

				UIHUDHint.RemoveBlocker( "parentEntity" );
				// Leaving restores the aim-target hint that was replaced while inside.
				this.ResendAimTarget();
			}

			return true;
		}

		private Value OnWeaponReloaded( CoreObject sender, int signalType, params Value[] optional )
		{
			if( m_pReloadingTexture.gameObject.activeSelf )
			{
				NGUITools.SetActive( m_pReloadingTexture.gameObject, false );
			}

			// Refreshes the weapon gadget so the ammo counts match the reloaded magazine.
			OnChangeActiveWeapon( sender, Player.ON_CHANGE_ACTIVE_WEAPON );

			return true;
		}

		private Value OnWeaponStartReload( CoreObject sender, int signalType, params Value[] optional )
		{
			this.StartCoroutine( "WeaponReloading" );

			return true;
		}

		/// <summary>
		/// Duplicate starts are harmless because ActionProgress exits at once while its guard flag
		/// is set.
		/// </summary>
		private Value OnStartAction( CoreObject sender, int signalType, params Value[] optional )
		{
			this.StartCoroutine( "ActionProgress" );

			return true;
		}

		private Value OnActionCompleted( CoreObject sender, int signalType, params Value[] optional )
		{
			// At least two optional values are required, though their contents are not read here.
			if( optional.Length < 2 )
			{
				Debug.LogError( "Wrong optional params!" );
				return false;
			}

			this.ResendAimTarget();

			return true;
		}

		private Value OnSetUpObject( CoreObject sender, int signalType, params Value[] optional )
		{
			if( sender == null || signalType != Player.ON_SET_UP_OBJECT || optional.Length < 2 )
			{
				return false;
			}

			// Expects the object type as an int and the entity being set up as the second value.
			Player.UseObjectType setUpObjectType = (Player.UseObjectType)optional[0].ToInt();
			Entity setUpObject = optional[1].ToObject() as Entity;
			// A null entity ends set-up mode: the blocker is removed and the aim-target hint comes
			// back.
			if( setUpObject == null )
			{
				UIHUDHint.RemoveBlocker( "SetUpObject" );
				this.ResendAimTarget();
				return true;
			}
			// Type None with a non-null entity returns false and leaves the hint unchanged.
			if( setUpObjectType == Player.UseObjectType.None )
			{
				return false;
			}

			// Joystick players see fixed button names; others see the quoted text bound to each
			// control.
			string action = Control.isJoystick ? "(LB)" : string.Format( "\"{0}\"", Control.GetText( "action" ) );
			string rotate = Control.isJoystick ? "(RB)" : string.Format( "\"{0}\"", Control.GetText( "rotation" ) );
			string use = Control.isJoystick ? "(LT)" : string.Format( "\"{0}\"", Control.GetText( "use_item" ) );

			string settingUp = string.Format( Tr.T( "ui.action.set_up_obj" ), setUpObject.name );

			string strRotate = Tr.T( "ui.action.rotate" );

			string cancel = Tr.T( "ui.action.cancel" );

			List<string> showVals = SceneUIHandler.instance.FormatActionHint( action, rotate, settingUp, strRotate );
			showVals.Add( string.Format( Tr.T( "ui.hint.press_btn_action" ), use, cancel ) );
			m_pHUDHint.ShowHint( showVals );

			UIHUDHint.AddBlocker( "SetUpObject" );

			return true;
		}

		/// <summary>
		/// Returns false only when no player is linked and changes nothing on the HUD.
		/// </summary>
		private Value OnChangeActionType( CoreObject sender, int signalType, params Value[] optional )
		{
			if( m_pPlayer == null )
			{
				return false;
			}

            return true;
		}

		private Value OnPlayerChangeInventory( CoreObject sender, int signalType, params Value[] optional )
		{
			this.UpdateHUDItemCount();
			this.CheckPlayerOverload();

			return true;
		}

		/// <summary>
		/// The first optional value is the slot that changed. A bag slot rechecks overload; the
		/// active weapon slot refreshes the weapon gadget. Any other slot is ignored.
		/// </summary>
		private Value OnEquipInventoryItem( CoreObject sender, int signalType, params Value[] optional )
		{
			if( m_pPlayer == null || optional.Length < 2 )
			{
				return false;
			}

			InventorySlot slot = optional[0].ToObject() as InventorySlot;

			// Update overload icon
			if( slot == m_pPlayer.bag1Slot ||
			   slot == m_pPlayer.bag2Slot ||
			   slot == m_pPlayer.bag3Slot )
			{
				this.CheckPlayerOverload();
			}
			else if( slot == m_pPlayer.activeWeapon )
			{
				OnChangeActiveWeapon( sender, Player.ON_CHANGE_ACTIVE_WEAPON, null );
			}

			return true;
		}

		/// <summary>
		/// Sets each flag when any of the three gadget slots holds an item with that id; the labels
		/// then follow on the next frame through Update.
		/// </summary>
		private Value OnPlayerChangeGadget( CoreObject sender, int signalType, params Value[] optional )
		{
            if( m_pPlayer == null )
			{
				return false;
			}

			const int gpsId = 602002;
			this.m_pIsWatchEquiped = m_pPlayer.gadget1Slot.inventoryItem != null && m_pPlayer.gadget1Slot.inventoryItem.id == gpsId || 
									 m_pPlayer.gadget2Slot.inventoryItem != null && m_pPlayer.gadget2Slot.inventoryItem.id == gpsId || 
									 m_pPlayer.gadget3Slot.inventoryItem != null && m_pPlayer.gadget3Slot.inventoryItem.id == gpsId;

			const int thermometerId = 602003;
			this.m_pIsThermometerEquiped = m_pPlayer.gadget1Slot.inventoryItem != null && m_pPlayer.gadget1Slot.inventoryItem.id == thermometerId || 
										   m_pPlayer.gadget2Slot.inventoryItem != null && m_pPlayer.gadget2Slot.inventoryItem.id == thermometerId || 
										   m_pPlayer.gadget3Slot.inventoryItem != null && m_pPlayer.gadget3Slot.inventoryItem.id == thermometerId;

			return true;
		}
		#region Helpers
		void UpdateHUDItemCount()
		{
			if( m_pPlayer == null || m_pPlayer.activeItem == null )
			{
				return;
			}

			UIWidget w = null;
			if( m_pObjects.TryGetValue( "ItemLabel", out w ) )
			{
				(w as UILabel).text = m_pPlayer.activeItem.itemData.quantity.ToString();
			}
		}

		/// <summary>
		/// Toggles the overload icon only when its state differs from isOverload.
		/// </summary>
		void CheckPlayerOverload()
		{
			if( m_pPlayer == null )
			{
				return;
			}

			UIWidget w = null;

			if( m_pObjects.TryGetValue( "OverloadIcon", out w ) )
			{
				if( w.gameObject.activeSelf != m_pPlayer.isOverload )
				{
					NGUITools.SetActive( w.gameObject, m_pPlayer.isOverload );
				}
			}
		}
		#endregion Helpers

		/// <summary>
		/// Skipped while the player is inside an entity, so the parent-entity hint is not replaced.
		/// </summary>
		void ResendAimTarget()
		{
			if( m_pPlayer != null && !m_pPlayer.isInEntity )
			{
				OnPlayerChangeAimTarget( m_pPlayer, Player.ON_CHANGE_AIM_TARGET, new  Value( m_pPlayer.aimTarget ) );
			}
		}

				
		/// <summary>
		/// Does its one-time setup and then loops once per frame until the player leaves the
		/// vehicle or is unlinked. The engine display is redrawn only when the engine state flips.
		/// </summary>
		IEnumerator UpdateVehicleState()
		{
			if (this.m_pPlayer == null || this.m_pPlayer.parentVehicle == null)
			{
				yield break;
			}

			UIWidget w = null;

			if( m_pObjects.TryGetValue( "KmhLabel", out w ) )
			{
				(w as UILabel).text = Tr.T( "string.kmh" );
			}

			this.UpdateVehicleEngineStatus( m_pPlayer.parentVehicle );
			bool oldEngineStatus = m_pPlayer.parentVehicle.isEngineStarted;

			UILabel l = null;
			if( m_pObjects.TryGetValue( "SpeedLabel", out w ) )
			{
				l = w as UILabel;
			}

			while (this.m_pPlayer != null && this.m_pPlayer.parentVehicle != null)
			{
				if( oldEngineStatus != m_pPlayer.parentVehicle.isEngineStarted )
				{
					this.UpdateVehicleEngineStatus( m_pPlayer.parentVehicle );
					oldEngineStatus = m_pPlayer.parentVehicle.isEngineStarted;
				}
				
				if (l != null)
				{
					// The label truncates speedKmH × 1.5 to an int, for example 20.3 gives 30.45,
					// shown as 30.
					l.text = ((int)(m_pPlayer.parentVehicle.speedKmH * 1.5f)).ToString();
				}
				if (m_pFuelStatus != null)
				{
					m_pFuelStatus.SetValue(m_pPlayer.parentVehicle.fuelNormalized);
				}
				yield return null;			
			}   
		}

		/// <summary>
		/// Steps through a strip of 9 equal frames along the x axis of uvRect, driven by the
		/// player's reload progress, and hides the texture when reloading ends.
		/// </summary>
		private IEnumerator WeaponReloading()
		{
			if( m_pPlayer == null )
			{
				yield break;
			}

			if( !m_pReloadingTexture.gameObject.activeSelf )
			{
				NGUITools.SetActive( m_pReloadingTexture.gameObject, true );
			}

			int frames = 9;
			float frameXSize = 1f / frames;
			int curFrame = -1;

			while( m_pPlayer != null && m_pPlayer.isReloading )
			{
				if( CoreManager.isPaused )
				{
					yield return null;
					continue;
				}

				// Don't use delta time here
				float curValue = m_pPlayer.weaponActionProgress;

				// Progress 0.5 gives frame floor(0.5 / 0.111) = 4, so uvRect starts at 4/9;
				// progress 1.0 would give 9, clamped to the last frame 8.
				int newFrame = Mathf.FloorToInt( curValue / frameXSize );
				if( newFrame >= frames )
				{
					newFrame = frames - 1;
				}

				// uvRect is rewritten only when the frame index changes, not on every frame.
				if( curFrame != newFrame )
				{
					curFrame = newFrame;
					m_pReloadingTexture.uvRect = new Rect( curFrame * frameXSize, 0, frameXSize, 1 );
				}

				yield return null;
			}

			if( m_pReloadingTexture.gameObject.activeSelf )
			{
				NGUITools.SetActive( m_pReloadingTexture.gameObject, false );
			}
		}

		/// <summary>
		/// Runs while the player is in an alternative action. Below 0.25 progress the bar stays
		/// hidden; above that the range 0.25–1 is shown as 0–1, for example 0.625 gives (0.625 -
		/// 0.25) / 0.75 = 0.5.
		/// </summary>
		private IEnumerator ActionProgress()
		{
			if( m_pActionProgressBar == null || m_pPlayer == null )
			{
				yield break;
			}

			if( m_pIsInActionProgress )
			{ // Prevent multiple corotines in one frame
				yield break;
			}

			m_pIsInActionProgress = true;

			while( m_pPlayer != null && m_pPlayer.isInAlternativeAction )
			{
				if( m_pPlayer.alternativeActionProgress < 0.25f )
				{ // Do not show progress if it begin from ~0.25 or if action never happen
					if( m_pActionProgressBar.gameObject.activeSelf )
					{
						NGUITools.SetActive( m_pActionProgressBar.gameObject, false );
					}
				}
				else
				{
					if( !m_pActionProgressBar.gameObject.activeSelf )
					{
						NGUITools.SetActive( m_pActionProgressBar.gameObject, true );
					}

					// Display progress from 0 - 1
					m_pActionProgressBar.value = ( m_pPlayer.alternativeActionProgress - 0.25f ) / 0.75f;
				}
				yield return null;
			}

			if( m_pActionProgressBar.gameObject.activeSelf )
			{
				NGUITools.SetActive( m_pActionProgressBar.gameObject, false );
			}
			m_pIsInActionProgress = false;
		}
	}
}
