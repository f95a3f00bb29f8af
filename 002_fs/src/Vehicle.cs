/*
 * Simulates a hovering vehicle with an engine state machine, fuel, engine audio, lights, and a
 * search for a spot where the player can get out. Spawn restores the state, timer, fuel, velocity,
 * pitch and headlights from saved start parameters and resumes the matching sound. Each physics
 * step picks a driving state from input only while the engine runs, then advances the start and
 * stop timers and applies drag, force, fuel use and pitch. It then lifts the body at its hover
 * points and measures its speed from the change in position. Update derives light intensities and
 * light groups from the same state, and hits are forwarded to the player inside.
 */
using System.Collections.Generic;

using UnityEngine;

using FSDataBase;
using FSMaterials;

namespace fs
{
	public abstract class Vehicle : Entity, INoiseSource
	{
		/// <summary>
		/// EngineDisable is -1 and StartEngine is 0, and Spawn restores the state from an int.
		/// StartEngine and StopEngine are timed transitions; only the four later states count as
		/// running.
		/// </summary>
		public enum State
		{
			EngineDisable = -1,
			StartEngine = 0,
			StopEngine,
			FreeRunning,
			Forward,
			Back,
			Brake
		}

        /// <summary>
        /// The angle runs from 0 to 360 inclusive in this step, which gives 37 fallback candidates
        /// in FindOutPosition.
        /// </summary>
        private const int C_OUT_ANGLE_STEP = 10;
        /// <summary>
        /// Height above the ground hit at which the standing-room capsule starts; the capsule is 2
        /// units tall.
        /// </summary>
        private const float C_CAPSULE_CAST_START = 0.7f;
        private const float C_CAPSULE_CAST_RADIUS = 0.5f;
        /// <summary>
        /// The downward ground probe starts this far above the candidate point, so a point slightly
        /// below ground can still be found.
        /// </summary>
        private const float C_RAYOUT_DOWN_LEN = 1.5f;
        
        public AudioSource m_audio;

		public float m_engineStartTime = 1;
		public float m_engineStopTime = 2;
		public float m_hoverDistance = 1;
		public float m_hoverForce = 30000;
		public float m_turnSpeed = 25000;
		public float m_forwardSpeed = 50;
		public float m_backSpeed = 2;
		public float m_maxEngineSoundPitch = 1.3F;
		public float m_resetTime = 2;
	
		public GameObject[] m_hoverPoints;

		public float m_stopDrag;
		public float m_brakeDrag;
		public float m_moveDrag;

		public Vector3[] m_doors;

		public Light[] m_lights;
		public GameObject m_frontLightsGroup;
		public GameObject m_stopLightsGroup;
		public GameObject m_reverseLightsGroup;
		public Light[] m_engineLights;
		public AnimationCurve m_lightsStartCurve = new AnimationCurve();

        Vector2 m_pMovementDirection = Vector2.zero;

		State m_pState = State.EngineDisable;
		/// <summary>
		/// Seconds spent in the current StartEngine or StopEngine transition. Each transition
		/// resets it to 0.
		/// </summary>
		float m_pEngineTimer = 0;
		/// <summary>
		/// Seconds the body has stayed rolled past the flip limit; it returns to 0 as soon as the
		/// body is upright.
		/// </summary>
		float m_pResetTimer = 0;

		/// <summary>
		/// Set only when a pause actually interrupted a playing sound, so a resume restarts only
		/// that sound.
		/// </summary>
		bool m_pIsAudioPaused = false;

		AudioItemInfo m_pEngineStartSound;
		AudioItemInfo m_pEngineStopSound;
		AudioItemInfo m_pEngineWorkSound;

		float m_pCurrentHeight = 0;
		/// <summary>
		/// Drives the audio pitch and, in running states, the engine light intensity.
		/// </summary>
		float m_pCurrentPitch = 1;

		Vector3 m_pHoverForceApplied = new Vector3(0, 0, 0);
		float m_pHoverForceMultiplier = 0;

		float m_pFuel = 0;
		float m_pFuelConsumptionRate = 0;

		Vector3 m_pVelocity = Vector3.zero;
		Vector3 m_pLocalVelocity = Vector3.zero;
		Vector3 m_pLastPosition = Vector3.zero;
		float m_pSpeed = 0;

		float m_pDefaultLightIntensity = 0;
		float m_pDefaultEngineLightIntensity = 0;

		/// <summary>
		/// Ramp from 0 to 1 while starting and from 1 to 0 while stopping. It scales the hover
		/// forces, the engine lights and the headlight start curve.
		/// </summary>
		float m_pIntensityMultiplier = 0;

		bool m_pFrontLightsOn = true;

        #region override
        protected override void Awake()
		{
			base.Awake();
			Tools.CreateLink( CoreManager.instance, this );
			Tools.CreateLink( SceneManager.instance, this );
			
			// The intensity of the first non-null light becomes the default for every light; with
			// none, the default stays 0.
			for( int i = 0; i < m_lights.Length; i++ )
			{
				if( m_lights[i] != null )
				{
					m_pDefaultLightIntensity = m_lights[i].intensity;
					break;
				}
			}
			
			for( int i = 0; i < m_engineLights.Length; i++ )
			{
				if( m_engineLights[i] != null )
				{
				    m_pDefaultEngineLightIntensity = m_engineLights[i].intensity;
				    break;
				}
			}
		}
		
		protected override void Start()
		{
			base.Start();
			
			if( m_frontLightsGroup != null && m_frontLightsGroup.activeSelf != m_pFrontLightsOn )
			{
                m_frontLightsGroup.SetActive( m_pFrontLightsOn );
			}
						
			m_pFuelConsumptionRate = vehicleInfo.fuelRate;
			
			// Engine lights begin dark, so the start ramp brightens them from zero.
			for( int i = 0; i < m_engineLights.Length; i++ )
			{
				if( m_engineLights[i] != null )
				{
					m_engineLights[i].intensity = 0;
				}
			}
		}
		
		private void Update()
		{
			UpdateLights();
		}
		
		/// <summary>
		/// ProcessState runs only in running states, so input never overwrites a timed start or
		/// stop transition. Hover is skipped when the engine is disabled, which lets the body
		/// settle.
		/// </summary>
		private void FixedUpdate()
		{
			if( CoreManager.isPaused ) return;
			
			if( isEngineStarted )
			{
				ProcessState();
			}
			
			ProcessEngine();

			if( m_pState != State.EngineDisable ) Hover();
			
			// In FixedUpdate Time.deltaTime is the fixed step, so a move of 0.5 in 0.02 s gives 25
			// m/s. Local y is zeroed so climbing or falling does not count as speed, and the
			// result is capped at 40.
			m_pVelocity = ( m_pTransform.position - m_pLastPosition ) / Time.deltaTime;
			m_pLocalVelocity = m_pTransform.InverseTransformDirection( m_pVelocity );
			m_pLocalVelocity.y = 0;
			
			m_pSpeed = Mathf.Clamp( m_pLocalVelocity.magnitude, 0, 40 );
			m_pLastPosition = m_pTransform.position;
		}
		
		public override void Spawn( BaseEntityData data )
		{
			base.Spawn( data );
			
			m_pEngineStartSound = InfoManager.GetActionAudioInfo( "car_engine_start" );
			m_pEngineStopSound = InfoManager.GetActionAudioInfo( "car_engine_stop" );
			m_pEngineWorkSound = InfoManager.GetActionAudioInfo( "car_engine_loop" );
			
			m_pLastPosition = position;
			
			ValueDictionary startParams = vehicleData.startParams;
			// A missing state defaults to -1, which is EngineDisable. A missing pitch defaults to
			// 0; the running states reset it to 1 in their first step.
			m_pState = (State) startParams.GetValue<int>( "state", -1 );
			m_pEngineTimer = startParams.GetValue<float>( "engine_timer", 0 );
			m_pFuel = startParams.GetValue<float>( "fuel", 0 );
            GetComponent<Rigidbody>().velocity = startParams.GetValue<Vector3>( "velocity", Vector3.zero );
			m_pCurrentPitch = startParams.GetValue<float>( "pitch", 0 );
			m_pFrontLightsOn = startParams.GetValue<bool>( "headlights_on", true );

			// A vehicle saved mid-start replays the start clip with the elapsed timer as the
			// delay. Its light ramp resumes at the same fraction: 0.5 s of a 1 s start gives 0.5.
			// A vehicle saved while stopping gets no sound, and its ramp stays 0.
			if( state == State.StartEngine )
			{
				AudioManager.PlayEffect( m_audio, m_pEngineStartSound, delay : m_pEngineTimer, rolloffMode : AudioRolloffMode.Logarithmic );
				
				m_pIntensityMultiplier = Mathf.Clamp01( m_pEngineTimer / m_engineStartTime );
			}
			else if( isEngineStarted )
			{
				AudioManager.PlayEffect( m_audio, m_pEngineWorkSound, rolloffMode : AudioRolloffMode.Logarithmic );
				
				m_pIntensityMultiplier = 1;
			}

			Tools.CreateLink( AudioManager.instance, this );
			NoiseManager.ManageNoise( this );
		}
		
		public override void Despawn()
		{
			Tools.DestroyLink( AudioManager.instance, this );
			
			base.Despawn();
		}

        /// <summary>
        /// The pause and resume handlers are connected when the core link made in Awake arrives.
        /// </summary>
        public override void OnCreateLink( ILinkable another )
        {
            base.OnCreateLink( another );

            if( another is CoreManager )
            {
                Tools.ConnectSignal( CoreManager.instance, ( int ) CoreSignal.Pause, this, OnCorePause );
                Tools.ConnectSignal( CoreManager.instance, ( int ) CoreSignal.Resume, this, OnCoreResume );
            }
        }
		#endregion

        #region public
        /// <summary>
        /// During StartEngine or StopEngine, isEngineStarted is false and StartEngine returns at
        /// once, so toggling in a transition does nothing.
        /// </summary>
        public void EngineToggle()
		{
			if( isEngineStarted ) StopEngine();
			else StartEngine();
		}
		#endregion

		#region events
		public override void Highlight()
		{
			base.Highlight( Consts.HC_VEHICLE );
		}

        /// <summary>
        /// Damage, burns and temperature values are scaled by the in-car multiplier, bleeding and
        /// the other effects are zeroed, and the hit is passed to the player. isDead drops the hit
        /// when the player is not in this vehicle.
        /// </summary>
        public override void OnHit( HitData hit )
        {
            if( isDead ) return;

            DamageData damageData = hit.damageData;
            damageData.damage               *= Consts.C_IN_CAR_DAMAGE_MULTIPLIER;
            damageData.bleeding             *= 0;
            damageData.burns                *= Consts.C_IN_CAR_DAMAGE_MULTIPLIER;
            damageData.dehydration           = 0;
            damageData.fatigue               = 0;
            damageData.fractures             = 0;
            damageData.hunger                = 0;
            damageData.poisoning             = 0;
            damageData.temperature          *= Consts.C_IN_CAR_DAMAGE_MULTIPLIER;
            damageData.temperatureBonus     *= Consts.C_IN_CAR_DAMAGE_MULTIPLIER;

            Player.instance.OnHit( hit );
        }
		#endregion

		#region API
		/// <summary>
		/// The engine starts only when fully disabled and fuelled. Turning looping off keeps the
		/// one-shot start clip from repeating, and pitch returns to 1.
		/// </summary>
		public virtual void StartEngine()
		{
			if( m_pState != State.EngineDisable ) return;
			if( m_pFuel <= 0 ) return;
			
			m_pState = State.StartEngine;
			m_audio.loop = false;
			AudioManager.PlayEffect( m_audio, m_pEngineStartSound, rolloffMode : AudioRolloffMode.Logarithmic );
			
			m_pEngineTimer = 0;
			m_pCurrentPitch = 1;
		}
		
		/// <summary>
		/// Allowed only from a running state. Clearing the input stops drive force for the rest of
		/// the stop.
		/// </summary>
		public void StopEngine()
		{
			if( !isEngineStarted ) return;
			
			m_pState = State.StopEngine;

			m_pMovementDirection = Vector2.zero;
			
			if( m_audio.isPlaying ) m_audio.Stop();

            m_audio.loop = false;
			AudioManager.PlayEffect( m_audio, m_pEngineStopSound, rolloffMode : AudioRolloffMode.Logarithmic );

			m_pEngineTimer = 0;
		}

		/// <summary>
		/// Settings are reapplied using the clip that matches the state, and every running state
		/// uses the engine loop. The method returns true in every case.
		/// </summary>
		public override bool OnApplySettings( SettingsType settingsType, Value settings )
		{
			if( settingsType == SettingsType.Audio && m_audio.isPlaying )
			{
				switch( m_pState )
				{
					case State.StartEngine : 
						AudioManager.SetupAudioEffect( m_audio, m_pEngineStartSound );
						break;
						
					case State.StopEngine : 
						AudioManager.SetupAudioEffect( m_audio, m_pEngineStopSound );
						break;
						
					default :
						AudioManager.SetupAudioEffect( m_audio, m_pEngineWorkSound );
						break;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// The door offsets are tried first, using x to the right and z forward and ignoring y.
		/// Then points on an ellipse with half-axes 3.7 forward and 2.6 sideways are tried. The
		/// first point that passes CheckOutPosition wins; otherwise position is zero and the result
		/// is false.
		/// </summary>
		public virtual bool FindOutPosition( out Vector3 position )
		{
			position = Vector3.zero;
			
			for( int i = 0; i < m_doors.Length; i++ )
			{
				Vector3 endPoint = this.position + m_pTransform.right * m_doors[i].x + m_pTransform.forward * m_doors[i].z;
				
				if( CheckOutPosition( out position, endPoint ) )
				{
					return true;
				}
			}
			
			for( float angle = 0; angle <= 360; angle += C_OUT_ANGLE_STEP )
			{
				Vector3 endPoint = this.position + m_pTransform.forward * Mathf.Cos( angle ) * 3.7F + m_pTransform.right * Mathf.Sin( angle ) * 2.6F;

				if( CheckOutPosition( out position, endPoint ) )
				{
					return true;
				}
			}
			
			return false;
		}

        /// <summary>
        /// Clears the stored input so the vehicle does not keep driving on the last command when
        /// activated.
        /// </summary>
        public override bool Activate( ActivationData data )
        {
	        m_pMovementDirection = Vector2.zero;

            return true;
        }
		
		public virtual void UpdateControl( MovementData data )
		{
			// Movement x becomes the turn input, and movement z becomes the throttle stored in y.
			m_pMovementDirection = new Vector2( data.movementDirection.x, data.movementDirection.z );
		}
		#endregion
		
		#region virtual
		/// <summary>
		/// Engine lights are 0 when disabled, follow the ramp during transitions and follow the
		/// pitch when running; a default of 2 at pitch 1.3 gives 2.6. Headlights change here only
		/// during StartEngine. Stop lights show in Brake and reverse lights in Back, and they are
		/// switched off in every other state.
		/// </summary>
		protected virtual void UpdateLights()
		{
			switch( m_pState )
			{
				case State.EngineDisable :
					for( int i = 0; i < m_engineLights.Length; i++ )
					{
						m_engineLights[i].intensity = 0;
					}
					
					break;
					
				case State.StartEngine :
				case State.StopEngine :
				{
					for( int i = 0; i < m_engineLights.Length; i++ )
					{
						m_engineLights[i].intensity = m_pDefaultEngineLightIntensity * m_pIntensityMultiplier;
					}
				}
					break;
				
				case State.FreeRunning :
				case State.Forward :
				case State.Back :
				case State.Brake :
				{
					for( int i = 0; i < m_engineLights.Length; i++ )
					{
						m_engineLights[i].intensity = m_pDefaultEngineLightIntensity * m_pCurrentPitch;
					}
				}
					break;
				default : break;
			}
			
			if( m_pFrontLightsOn && m_pState == State.StartEngine ) {
				float lightIntensityMultiplier = m_lightsStartCurve.Evaluate( m_pIntensityMultiplier );
				for( int i = 0; i < m_lights.Length; i++ ) {
					m_lights[i].intensity = lightIntensityMultiplier * m_pDefaultLightIntensity;
				}
			}
			
			if( m_stopLightsGroup != null ) 
			{
				if( m_pState == State.Brake )
				{
					if( !m_stopLightsGroup.activeSelf )
					{
						m_stopLightsGroup.SetActive( true );
					}
				}
				else
				{
					m_stopLightsGroup.SetActive( false );
				}
			}
			
			if( m_reverseLightsGroup != null ) 
			{
				if( m_pState == State.Back )
				{
					if( !m_reverseLightsGroup.activeSelf )
					{
						m_reverseLightsGroup.SetActive( true );
					}
				}
				else
				{
					m_reverseLightsGroup.SetActive( false );
				}
			}
		}
		
		/// <summary>
		/// The value is the speed along the vehicle's forward axis. With input y of -1, a forward
		/// speed of 3 gives Brake and 0.1 gives Back. Forward input while rolling backward faster
		/// than 0.5 also brakes, and no input gives FreeRunning.
		/// </summary>
		protected virtual void ProcessState()
		{
			float verticalVelocity = Vector3.Dot( m_pRigidbody.velocity, m_pTransform.forward );
			
			if( m_pMovementDirection.y < 0 )
			{
				if( verticalVelocity > 0.2F )
				{
					m_pState = State.Brake;
				}
				else
				{
					m_pState = State.Back;
				}
			}
			else if( m_pMovementDirection.y > 0 )
			{
				if( verticalVelocity < -0.5F )
				{
					m_pState = State.Brake;
				}
				else
				{
					m_pState = State.Forward;
				}
			}
			else
			{
				m_pState = State.FreeRunning;
			}
		}
		
		protected virtual void ProcessEngine()
		{
			// h is the turn input times the turn speed. v stays the raw input until Forward or
			// Back scales it.
			float h = m_pMovementDirection.x * m_turnSpeed;
			float v = m_pMovementDirection.y;
			
			switch( m_pState )
			{
				case State.StartEngine :
				{
					m_pEngineTimer += Time.deltaTime;
					
					if( m_pEngineTimer >= m_engineStartTime )
					{
						m_pState = State.FreeRunning;
						m_audio.loop = true;
						AudioManager.PlayEffect( m_audio, m_pEngineWorkSound, rolloffMode : AudioRolloffMode.Logarithmic );
					}
					
					// With a start time of 1, after 0.5 s the ramp is 0.5. At the end the state
					// becomes FreeRunning and the engine loop plays looped.
					m_pIntensityMultiplier = Mathf.Clamp01( m_pEngineTimer / m_engineStartTime );
				}
					break;
					
				case State.StopEngine : 
				{
					m_pEngineTimer += Time.deltaTime;
					
					if( m_pEngineTimer >= m_engineStopTime )
					{
						m_pState = State.EngineDisable;
					}
					
					m_pRigidbody.drag = m_stopDrag;
					// The ramp falls from 1 to 0 over the stop time, fading the lift and the
					// engine lights together.
					m_pIntensityMultiplier = 1 - Mathf.Clamp01( m_pEngineTimer / m_engineStopTime );
					
					// The test is also true when pitch is below 1, so a low pitch snaps straight
					// to 1; a higher pitch eases back toward 1.
					if( m_pCurrentPitch - 1 < 0.001F )
					{
						m_pCurrentPitch = 1;
					}
					else
					{
						m_pCurrentPitch = Mathf.Lerp( m_pCurrentPitch, 1F, CoreManager.fixedDeltaTime );
					}
				}
					break;
					
				case State.Brake :
				{
					m_pRigidbody.drag = m_brakeDrag;
					
					AddForce( h, 0 );
					ProcessDisel();
					
					if( m_pCurrentPitch - 1 < 0.001F )
					{
						m_pCurrentPitch = 1;
					}
					else
					{
						m_pCurrentPitch = Mathf.Lerp( m_pCurrentPitch, 1F, CoreManager.fixedDeltaTime );
					}
				}
					break;
					
				case State.FreeRunning :
				{
					m_pRigidbody.drag = m_stopDrag;
					
					AddForce( h, 0 );
					ProcessDisel();
					
					if( m_pCurrentPitch - 1 < 0.001F )
					{
						m_pCurrentPitch = 1;
					}
					else
					{
						m_pCurrentPitch = Mathf.Lerp( m_pCurrentPitch, 1F, CoreManager.fixedDeltaTime );
					}
				}
					break;
					
				case State.Forward :
				{
					v *= m_forwardSpeed;
					m_pRigidbody.drag = m_moveDrag;
					
					AddForce( h, v );
					ProcessDisel();
					
					// Pitch follows the forward control magnitude: 0 gives 1 and 1 gives the
					// maximum pitch.
					m_pCurrentPitch = Mathf.Lerp( 1, m_maxEngineSoundPitch, Mathf.Abs( Control.vehicleForward ) );
				}
					break;
					
				case State.Back :
				{
					v *= m_backSpeed;
					m_pRigidbody.drag = m_moveDrag;
					
					// Turning is mirrored in reverse. Pitch uses speed over back speed, so speed 1
					// with back speed 2 gives 1.15 for a maximum of 1.3; Lerp clamps the pitch at
					// the maximum.
					AddForce( -h, v );
					ProcessDisel();
					
					m_pCurrentPitch = Mathf.Lerp( 1, m_maxEngineSoundPitch, m_pSpeed / m_backSpeed );
				}
					break;

				default : break;
			}
			
			// Written every physics step in all states, so the audio keeps the last computed
			// pitch.
			m_audio.pitch = m_pCurrentPitch;
		}
		#endregion

		#region auxiliary
		public override BuildingFloor ActivateFloor( BuildingFloorArea area, bool v )
		{
			return base.ActivateFloor( area, v );
		}
		
		public bool Refuel( InventoryItem energy, int quantity )
		{
			List<ItemInfo> energyItems = vehicleInfo.energyItems;
			// Only items whose id is on this vehicle's energy list are accepted.
			if( !energyItems.Exists( i => i.id == energy.id ) ) return false;

			if( energy.storedSeparately )
			{
				// Separately stored items always count as one unit, whatever quantity was asked
				// for. Other items need the full quantity removed or the refuel fails.
				quantity = 1;
				energy.DecreaseQuantity( quantity );
			}
			else if( !energy.DecreaseQuantity( quantity ) ) return false;
			
			// Adds the item's energyResource for each unit used, then clamps: fuel 90 + 20 with
			// capacity 100 gives 100, and the excess is lost.
			m_pFuel = Mathf.Clamp( m_pFuel + energy.energyResource * quantity, 0, vehicleData.fuelCapacity );
			
			return true;
		}

		public bool ToggleHeadlights()
		{
			m_pFrontLightsOn = !m_pFrontLightsOn;

			// The group is toggled only on change. When the lights turn on, the full intensity is
			// restored, or the curve value while starting.
			if( m_frontLightsGroup.activeSelf != m_pFrontLightsOn )
			{
				m_frontLightsGroup.SetActive( m_pFrontLightsOn );
			}

			if( isHeadlightsOn ) 
			{
				float lightIntensityMultiplier = m_pState == State.StartEngine ? m_lightsStartCurve.Evaluate( m_pIntensityMultiplier ) : 1;

				for( int i = 0; i < m_lights.Length; i++ )
				{
					m_lights[i].intensity = lightIntensityMultiplier * m_pDefaultLightIntensity;
				}
			}

			return m_pFrontLightsOn;
		}
		#endregion

		#region private
		/// <summary>
		/// Adds forward acceleration and yaw torque, then keeps only the forward part of the
		/// horizontal velocity while preserving y. A velocity of (3,0,4) with forward (0,0,1)
		/// becomes (0,0,4), so the body does not slide sideways.
		/// </summary>
		protected void AddForce( float h, float v )
		{

			m_pRigidbody.AddForce( m_pTransform.forward * v, ForceMode.Acceleration );
			m_pRigidbody.AddTorque( m_pTransform.up * h );

			Vector3 projectedVelocity = Vector3.Project( m_pRigidbody.velocity, m_pTransform.forward );
			m_pRigidbody.velocity = new Vector3( projectedVelocity.x, m_pRigidbody.velocity.y, projectedVelocity.z );
		}

		protected void ProcessDisel()
		{
			// Burns the rate times the world time of this step, times one plus speed over 50; at
			// 25 m/s that is 1.5 times the idle burn. An empty tank clamps to 0 and stops the
			// engine.
			m_pFuel -= m_pFuelConsumptionRate * WeatherManager.RealToWorldTime( CoreManager.fixedDeltaTime * CoreManager.logicTimeScale ) * ( 1f + m_pRigidbody.velocity.magnitude / 50f );
			
			if( m_pFuel <= 0 ) 
			{
				m_pFuel = 0;
				StopEngine();
			}
		}
		
		/// <summary>
		/// Each hover point casts down. Below the hover distance the push grows with compression: a
		/// distance of 1 at height 0.25 gives a factor of 0.75. Between one and one and a half
		/// distances a small force fades from 9.8 to 4.9, and above that there is none. All forces
		/// are scaled by the engine ramp.
		/// </summary>
		protected void Hover()
		{
			RaycastHit hit;
			Vector3 up = transform.TransformDirection( Vector3.up );

			foreach( GameObject hoverPoint in m_hoverPoints )
			{
				if( Physics.Raycast( hoverPoint.transform.position, hoverPoint.transform.TransformDirection( Vector3.down ), out hit, Mathf.Infinity, Consts.LM_VEHICLE_OBSTACLE ) ) {
					m_pCurrentHeight = hit.distance;

					if( m_pCurrentHeight < m_hoverDistance ) {
						m_pHoverForceMultiplier = ( m_hoverDistance - m_pCurrentHeight ) / m_hoverDistance;
						m_pHoverForceApplied = up * ( m_hoverForce * m_pHoverForceMultiplier + 9.8F );
						m_pRigidbody.AddForceAtPosition( m_pHoverForceApplied * m_pIntensityMultiplier, hoverPoint.transform.position );
					}
					else if( m_pCurrentHeight - m_hoverDistance < m_hoverDistance / 2F ) {
						m_pHoverForceApplied = up * 9.8F * ( ( m_hoverDistance * 2F - m_pCurrentHeight ) / m_hoverDistance );
						m_pRigidbody.AddForceAtPosition( m_pHoverForceApplied * m_pIntensityMultiplier, hoverPoint.transform.position );
					}

					Debug.DrawRay( hoverPoint.transform.position, -up * hit.distance, Color.red );
				}
			}	

			Check_If_Craft_Is_Flipped();
		}
		
		protected void Check_If_Craft_Is_Flipped()
		{
			// A roll between 80 and 280 counts as flipped. Staying flipped longer than the reset
			// time rights the body.
			if( m_pTransform.localEulerAngles.z > 80 && m_pTransform.localEulerAngles.z < 280 )
			{
				m_pResetTimer += Time.deltaTime;
			}
			else
			{
				m_pResetTimer = 0;
			}

			if( m_pResetTimer > m_resetTime )
			{
				FlipOver();
			}
		}
		
		protected void FlipOver()
		{
			// A look rotation from the forward axis alone uses world up, which removes the roll.
			// The body is lifted 0.5 and its motion cleared so it does not tumble again.
			m_pTransform.rotation = Quaternion.LookRotation( m_pTransform.forward );
			m_pTransform.position += Vector3.up * 0.5F;
			
			m_pRigidbody.velocity = Vector3.zero;
			m_pRigidbody.angularVelocity = Vector3.zero;
			
			m_pResetTimer = 0;
		}
		
		protected void AdjustVehicleSpeed()
		{
		}
		
		/// <summary>
		/// A point passes only if the line from above the centre to it is clear and a ground probe
		/// 5 long from 1.5 above it hits. A radius 0.5 capsule from 0.7 to 2.7 above that hit must
		/// also be empty, and the result is placed 0.2 above the ground.
		/// </summary>
		protected bool CheckOutPosition( out Vector3 position, Vector3 endPoint )
		{
			position = Vector3.zero;

			Vector3 startPoint = center + Vector3.up;
			Ray ray = new Ray( startPoint, endPoint - startPoint );
			Debug.DrawLine( startPoint, endPoint, Color.yellow, 0.5F );
			// The ray length is measured from the centre, not from the raised start point.
			if( Physics.Raycast( ray, ( endPoint - center ).magnitude, Consts.LM_VEHICLE_OUT_STEP_1 ) )
			{
				return false;
			}
			
			endPoint.y += C_RAYOUT_DOWN_LEN;
			ray = new Ray( endPoint, Vector3.down );
			Debug.DrawRay( endPoint, Vector3.down, Color.cyan, 1F );
			
			RaycastHit hit;
			if( Physics.Raycast( ray, out hit, 5F, Consts.LM_VEHICLE_OUT_STEP_2 ) )
			{
				startPoint = hit.point + Vector3.up * C_CAPSULE_CAST_START;
				endPoint = startPoint + Vector3.up * 2F;
				Debug.DrawLine( startPoint, endPoint, Color.red, 1F );
				
				if( !Physics.CheckCapsule( startPoint, endPoint, C_CAPSULE_CAST_RADIUS, Consts.LM_VEHICLE_OUT_STEP_2 ) )
				{
					position = hit.point + Vector3.up * 0.2F;
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Pauses only a sound that is playing and records it for the resume handler.
		/// </summary>
		protected Value OnCorePause( CoreObject sender, int type, Value[] data )
		{
			if( m_audio.isPlaying )
			{
				m_audio.Pause();
				m_pIsAudioPaused = true;
			}

			return true;
		}

		protected Value OnCoreResume( CoreObject sender, int type, Value[] data )
		{
			if( m_pIsAudioPaused )
			{
				m_audio.Play();
				m_pIsAudioPaused = false;
			}

			return true;
		}
		#endregion

		#region properties
		public VehicleData vehicleData { get { return entityData as VehicleData; } }
		public VehicleInfo vehicleInfo { get { return vehicleData.vehicleInfo; } }
		
		public override int type { get { return Types.ENTITY_VEHICLE; } }
		public override bool canHighlight { get { return true; } }
		public override bool canUse { get { return true; } }
		/// <summary>
		/// True unless the player exists and sits in this vehicle, so hits on an empty vehicle are
		/// ignored.
		/// </summary>
		public override bool isDead { get { return Player.instance == null || Player.instance.parentVehicle == null || Player.instance.parentVehicle != this; } }
		
		public State state { get { return m_pState; } }
		/// <summary>
		/// True only in FreeRunning, Forward, Back and Brake.
		/// </summary>
		public bool isEngineStarted { get { return m_pState != State.EngineDisable && m_pState != State.StartEngine && m_pState != State.StopEngine; } }
		public float engineTimerValue { get { return m_pEngineTimer; } }
		public float temperatureBonus { get { return vehicleData.temperatureBonus; } }
		public float speed { get { return m_pSpeed; } }
		public float speedKmH { get { return Tools.MStoKmH( speed ); } }
		public float currentPitch { get { return m_pCurrentPitch; } }
		
		public bool isHeadlightsOn { get { return m_pFrontLightsOn; } }
		
		public float fuel { get { return m_pFuel; } }
		/// <summary>
		/// A fuel of 30 with a capacity of 60 gives 0.5.
		/// </summary>
		public float fuelNormalized { get { return m_pFuel / vehicleData.fuelCapacity; } }
		
		public List<ItemInfo> energyItems { get { return vehicleInfo.energyItems; } }
		/// <summary>
		/// The vehicle makes noise only while the engine runs.
		/// </summary>
		public float noiseDistance { get { return isEngineStarted ? vehicleData.baseEntityInfo.noiseDistance : 0; } }
		bool INoiseSource.isInBuilding { get { return isInBuilding; } }
		#endregion
	}
}
