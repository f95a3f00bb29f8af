/*
 * Base behaviour for computer-controlled characters. It runs a finite state machine in which each
 * state is a coroutine, started and stopped by name. ActivateState calls StopFSM, which runs
 * OnFinishState and releases the targets tied to the old state, then records the new state and
 * starts its coroutine. Attack, action, noise and path-obstacle targets are held through links:
 * the Set*Target methods release the old link and create the new one, and OnDestroyLinks clears
 * the fields when a linked object goes away. Update fades the character in or out using fog of war
 * and line casts to the player. FixedUpdate switches between rigidbody and character-controller
 * movement, and hits, stuns and noises can force state changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	/// <summary>
	/// Unity adds the path controller when this component is added, so the GetComponent in Awake
	/// finds one; Repath, ResetTarget and OnDie then use it without null checks.
	/// </summary>
	[RequireComponent( typeof( AIPathController ) )]
	public abstract class AI : Chr, INoiseListener
	{
		protected const int AL_WALK		= 0;
		protected const int AL_ATTACK	= 1;

		private const float VISIBILITY_DISTANCE	= 30f;
		/// <summary>
		/// Alpha change per second during fades in UpdateVisibility: at 4, a full fade from 0 to 1
		/// takes a quarter of a second.
		/// </summary>
		private const float VISIBILITY_SPEED		= 4f;


		/// <summary>
		/// What the character is currently doing, kept apart from the FSM state; this class only
		/// sets Idle, and reads Attack in Stun and the property helpers at the end.
		/// </summary>
		public enum ActionType
		{
			Idle,
			Attack,
			Reload,
			ChangeWeapon,
			UseObject,
			Throw
		}


		public Transform		m_barrel		= null;
		public Renderer			m_rootRenderer	= null;
		public HearingObject	m_hearingObject		= null;
		public Transform		m_hearingTransform	= null;
		public Transform		m_rootBodyPart		= null;

		public GameObject		m_pStunParticles	= null;


		/// <summary>
		/// The visible shader comes from the root renderer's material in Awake; SetShaderVisibility
		/// swaps every renderer between these two.
		/// </summary>
		protected Shader m_pVisibleShader;
		protected Shader m_pInvisibleShader;

		/// <summary>
		/// True while the rigidbody and capsule collider move the body, false while the character
		/// controller does; only SetPhysicalControl changes it.
		/// </summary>
		protected bool m_pPhysicalControl = false;


		/// <summary>
		/// Hashes for the animator: the idle state name compared in Stun, and the trigger that
		/// cancels an attack.
		/// </summary>
		protected int AS_IDLE			= Animator.StringToHash( "idle" );
		protected int AP_CANCEL_ACTION	= Animator.StringToHash( "cancelAction" );


		protected AIPathController m_pPathController;

		/// <summary>
		/// Linked while held; FinishAttack releases it through ResetActionTarget.
		/// </summary>
		protected BaseObject m_pActionTarget;
		protected AttackType m_pAttackType;

		protected ActionType m_pAction		= ActionType.Idle;
		protected float m_pLastActionTime	= -100f;

		/// <summary>
		/// UpdatePath repaths when this flag is set or when CoreManager.time passes
		/// m_pNextRepathTime; Repath clears the flag and schedules the next time.
		/// </summary>
		protected bool m_pNeedRepath;
		protected float m_pNextRepathTime;

		/// <summary>
		/// State currently running and the CoreManager.time at which it was entered; SetActiveState
		/// writes both.
		/// </summary>
		protected FSMStateType m_pActiveState;
		protected float m_pActiveStateTime;

		protected bool m_pRunning;
		
		protected float m_pWalkWeight;
		protected float m_pRunWeight;

		/// <summary>
		/// Linked while held; StopFSM releases it when leaving either attack state.
		/// </summary>
		protected BaseObject m_pAttackTarget;
		protected Entity m_pPathObstacleTarget;
		
		/// <summary>
		/// Last hit received; OnDie uses its sender to decide whether to count the kill for the
		/// player.
		/// </summary>
		protected HitData m_pCurrentHitData;

		/// <summary>
		/// OnNoise drops Source-type noises whose source is in m_pIgnoredNoiseSources or is already
		/// the current noise target.
		/// </summary>
		protected NoiseData m_pNoiseTarget			= NoiseData.none;
		protected List<INoiseSource> m_pIgnoredNoiseSources	= new List<INoiseSource>();

		/// <summary>
		/// CoreManager.time at which the stun ends; zero until the first Stun call.
		/// </summary>
		protected float m_pStunTime					= 0f;


		protected AI() : base()
		{
		}


		protected override void	Awake()
		{
			base.Awake();

			// The visible shader is taken from an assigned root renderer; otherwise a named
			// fallback is used and the renderer found below receives it.
			m_pInvisibleShader		= Shader.Find( "Snow Arc Studio/Transparent/Bumped Diffuse Z" );
			if ( m_rootRenderer != null )
				m_pVisibleShader	= m_rootRenderer.material.shader;
			else
				m_pVisibleShader	= Shader.Find( "Bumped Diffuse" );

			m_pPathController = GetComponent<AIPathController>();

			// This runs after the shader choice, so a renderer found here does not supply the
			// visible shader but is switched to the fallback a few lines down.
			if ( m_rootRenderer == null )
				m_rootRenderer = GetComponentInChildren<Renderer>();

			// Every unassigned audio slot falls back to the same AudioSource component on this
			// object.
			if ( m_baseAudioSource == null )
				m_baseAudioSource = GetComponent<AudioSource>();
			if ( m_actionAudioSource == null )
				m_actionAudioSource = GetComponent<AudioSource>();
			if ( m_footStepsAudioSource == null )
				m_footStepsAudioSource = GetComponent<AudioSource>();


			// Visibility

			m_rootRenderer.material.shader = m_pVisibleShader;
			// Run after the shader change so the highlight works on the renderer's current
			// materials.
			m_highlightObject.ReinitMaterials();

			// Starts hidden; Spawn reapplies visibility once the entity data and its alwaysVisible
			// flag are available.
			SetVisibilityImmediately( false );


			// Begins in character-controller mode; FixedUpdate switches modes later as the player
			// enters or leaves a vehicle.
			SetPhysicalControl( false );

			// Clearing connectedBody detaches each ragdoll joint from its body.
			for ( int i = 0; i < m_ragdollJoints.Count; ++i )
				m_ragdollJoints[i].connectedBody = null;


			// Links

			Tools.CreateLink( this, AudioManager.instance );
			// Both manager links are released in OnDie.
			Tools.CreateLink( this, SceneManager.instance );


			// Stun

			if ( m_pStunParticles != null && m_pStunParticles.activeSelf )
				m_pStunParticles.SetActive( false );
		}

		public override void Spawn( BaseEntityData data )
		{
			// The base spawn sets the entity data, which alwaysVisible reads through aiData below.
			base.Spawn( data );

			if ( m_hearingObject != null )
				m_hearingObject.UpdateSector();


			m_pSwingMeleeSound		= InfoManager.GetActionAudioInfo( "swing_melee" );
			m_pSwingUnarnedSound	= InfoManager.GetActionAudioInfo( "swing_unarmed" );
			
			// Hidden unless the data says alwaysVisible; in that case the highlight materials are
			// rebuilt for the now-visible renderers.
			SetVisibilityImmediately( alwaysVisible );
			if ( alwaysVisible )
				m_highlightObject.ReinitMaterials();
		}


		/// <summary>
		/// Skipped entirely while paused. Stun particles are hidden once the stun expires, and
		/// visibility and data are updated only while alive.
		/// </summary>
		protected virtual void	Update()
		{
			if ( CoreManager.isPaused )
				return;

			if ( m_pStunParticles != null && m_pStunParticles.activeSelf && !isStuned )
				m_pStunParticles.SetActive( false );

			if ( !isDead )
			{
				if ( !alwaysVisible )
					UpdateVisibility();

				UpdateData();
			}
		}

		/// <summary>
		/// Uses physical control only while the player is in a vehicle and this AI is outside a
		/// building; dead and always-idle AIs never switch.
		/// </summary>
		protected virtual void	FixedUpdate()
		{
			if ( isDead || alwaysIdle )
				return;

			Player player = Player.instance;
			if ( player != null )
			{
				// Example: the player enters a vehicle while this AI is outdoors, so the rigidbody
				// takes over; once the player leaves or the AI enters a building, the controller
				// returns.
				if ( !m_pPhysicalControl && player.isInVehicle && !isInBuilding )
					SetPhysicalControl( true );
				else if ( m_pPhysicalControl )
				{
					if ( !player.isInVehicle || isInBuilding )
						SetPhysicalControl( false );
				}
			}
		}

		protected virtual void	LateUpdate()
		{
			UpdateAudio();
		}


		/// <summary>
		/// Clears the attack type and releases the action target, then returns to Idle.
		/// </summary>
		protected void	FinishAction()
		{
			FinishAttack();

			m_pAction			= ActionType.Idle;
		}

		protected void	FinishAttack()
		{
			m_pAttackType = AttackType.No;
			ResetActionTarget();
		}


		/// <summary>
		/// Exactly one of the two colliders is enabled, and m_pCollider always points at that one;
		/// gravity and kinematic mode follow the same flag.
		/// </summary>
		protected void	SetPhysicalControl( bool v )
		{
			m_pPhysicalControl = v;
			// When the character controller takes over again, the body is first raised by 0.03
			// units.
			if ( !v )
				position += new Vector3( 0f, 0.03f, 0f );

			m_pRigidbody.useGravity		= v;
			m_pRigidbody.isKinematic	= !v;

			m_pCapsuleCollider.enabled		= v;
			m_pCharacterController.enabled	= !v;
			m_pCollider						= v ? (Collider)m_pCapsuleCollider : m_pCharacterController;
		}


		/// <summary>
		/// Tears down the living state in order: stats, FSM, colliders, hearing, path search,
		/// links, floors, and finally renderers, leaving the body as a visible object.
		/// </summary>
		public override void OnDie()
		{
			base.OnDie();

			// Stats
			if ( SteamworksManager.statsValid && m_pCurrentHitData != null && m_pCurrentHitData.sender == Player.instance )
				SteamworksManager.stats.AddKilled( this );


			// FSM

			StopFSM();
			// StopFSM runs first so OnFinishState and the state-specific target releases happen
			// before the action is finished.
			FinishAction();


			// Objects

			if ( m_rootBodyPart != null )
				m_rootBodyPart.gameObject.layer = Consts.L_OBJECT;


			// Aim trigger

			if ( m_aimTrigger != null )
			{
				// The aim trigger is moved onto the root body part so it stays on the body.
				if ( m_rootBodyPart != null )
					m_aimTrigger.parent = m_rootBodyPart;

				var collider = m_aimTrigger.collider;
				if ( collider != null )
				{
					// Example: a sphere radius of 0.5 becomes 0.3; a capsule scales both its
					// radius and height by 0.6.
					if ( collider is SphereCollider )
						( collider as SphereCollider ).radius *= 0.6f;
					else if ( collider is CapsuleCollider )
					{
						var col = ( collider as CapsuleCollider );
						col.radius	*= 0.6f;
						col.height	*= 0.6f;
					}

					// Both movement colliders are destroyed only when the aim trigger has a
					// collider, which then takes over as m_pCollider.
					Destroy( m_pCharacterController );
					Destroy( m_pCapsuleCollider );

					m_pCollider = collider;
				}
			}


			// Destroy

			if ( m_hearingObject != null )
			{
				Tools.Destroy( m_hearingObject );
				m_hearingObject = null;
			}

			if ( m_hearingTransform != null )
			{
				Tools.Destroy( m_hearingTransform.gameObject );
				m_hearingTransform = null;
			}


			m_pPathController.StopSearchPath();
			
			m_pMovementType = MovementType.Unknown;


			// Links

			ReleaseLink( AudioManager.instance );
			ReleaseLink( SceneManager.instance );


			// Floors

			ResetFloors();


			// Renderer

			SetVisibilityImmediately( true );
			// Renderers are forced enabled with the visible shader before the renderer list is
			// cleared, so later visibility calls no longer affect the body.
			SetShaderVisibility( true, true );

			m_pRenderers.Clear();
			m_highlightObject.ReinitMaterials();
		}
		
		/// <summary>
		/// Damage is applied before the stun roll, and ON_HIT is emitted last with the hit data.
		/// </summary>
		public override void OnHit( HitData hit )
		{
			m_pCurrentHitData = hit;
			chrData.ReceiveDamage( m_pCurrentHitData.damageData );

			// The two ifs nest, so only hits sent by the player can stun; the chance passed to
			// Probability.Occurrence grows with the damage and shrinks with stunBaseValue.
			if ( Player.instance != null && hit.sender == Player.instance )
			if ( Probability.Occurrence( hit.damageData.damage * Consts.C_STUN_MULTIPLIER / aiInfo.stunBaseValue ) )
				Stun();

			EmitSignal( ON_HIT, new Value( hit ) );
		}

		/// <summary>
		/// The stun lasts C_AI_STUN_TIME from now, with isStuned comparing against m_pStunTime; any
		/// running attack is cancelled and the AI drops its target and enters Idle.
		/// </summary>
		public void Stun()
		{
			Debug.Log( "Stun!" );

			m_pStunTime = CoreManager.time + Consts.C_AI_STUN_TIME;
			
			if ( m_pStunParticles != null && !m_pStunParticles.activeSelf )
				m_pStunParticles.SetActive( true );

			if ( m_pAction == ActionType.Attack )
			{
				// The cancel trigger is set unless layer 1 is already moving into the idle state;
				// in that case the attack is left to finish on its own.
				if ( !m_animator.IsInTransition( 1 ) || m_animator.GetNextAnimatorStateInfo( 1 ).shortNameHash != AS_IDLE )
				{
					m_pAction = ActionType.Idle;

					m_animator.SetTrigger( AP_CANCEL_ACTION );
				}
			}

			ResetTarget( FSMStateType.Idle );
		}

		/// <summary>
		/// Ignored while stunned. A noise is taken only if there is no valid noise target or it is
		/// closer to center than the current one. The AI reacts only from calm states, or from
		/// Follow or PathObstacle when it has no object target; attacking and other states keep
		/// what they are doing.
		/// </summary>
		public virtual void OnNoise( NoiseData noise )
		{
			if ( isStuned )
				return;

			if ( noise.type == NoiseType.Source )
			{
				if ( m_pNoiseTarget.type == NoiseType.Source && m_pNoiseTarget.source == noise.source
					|| m_pIgnoredNoiseSources.Contains( noise.source ) )
						return;
			}

			if ( !m_pNoiseTarget.isValid || noise.SquaredDistance( center ) < m_pNoiseTarget.SquaredDistance( center ) )
			{
				if ( m_pActiveState == FSMStateType.Idle || m_pActiveState == FSMStateType.Walk || m_pActiveState == FSMStateType.None || m_pActiveState == FSMStateType.Seek
						|| ( !m_pTarget.hasTarget && ( m_pActiveState == FSMStateType.Follow || m_pActiveState == FSMStateType.PathObstacle ) ) )
				{
					// SetNoiseTarget links the noise source, so a destroyed source is cleared.
					SetNoiseTarget( noise );

					// The current state is not SeekNoise here, so StopFSM inside ActivateState
					// leaves the noise target that was just set untouched.
					ActivateState( m_pNoiseTarget.CreateTarget(), FSMStateType.SeekNoise );
				}
				else if ( m_pActiveState == FSMStateType.SeekNoise )
				{
					SetNoiseTarget( noise );

					// Already seeking: only the target is replaced, because ActivateState would
					// run StopFSM, which resets the noise target in SeekNoise.
					SetTarget( m_pNoiseTarget.CreateTarget() );
				}
			}
		}


		/// <summary>
		/// With forceChangeState, each renderer is also enabled or disabled to match, not only
		/// given a different shader.
		/// </summary>
		protected void	SetShaderVisibility( bool isVisible, bool forceChangeState = false )
		{
			for ( int i = 0; i < m_pRenderers.Count; ++i )
			{
				m_pRenderers[i].material.shader = isVisible ? m_pVisibleShader : m_pInvisibleShader;
				if ( forceChangeState )
					m_pRenderers[i].enabled = isVisible;
			}
		}
		
		protected virtual void	SetInvisibleAlpha( float alpha )
		{
			// Every renderer receives the root renderer's color with the new alpha, not its own
			// color.
			Color color			= m_rootRenderer.material.color;
			color.a				= alpha;

			for ( int i = 0; i < m_pRenderers.Count; ++i )
				m_pRenderers[i].material.color = color;
		}


		protected virtual void		UpdateFSM()					{}
			
		/// <summary>
		/// StartCoroutine runs these defaults up to their first yield at once, so they set the
		/// state back to None before ActivateState checks it, and OnStartState is skipped;
		/// subclasses override them with real state loops.
		/// </summary>
		protected virtual IEnumerator	UpdateIdle()				{ SetActiveState( FSMStateType.None ); yield break; }
		protected virtual IEnumerator	UpdateDead()				{ SetActiveState( FSMStateType.None ); yield break; }
		protected virtual IEnumerator	UpdateSleep()				{ SetActiveState( FSMStateType.None ); yield break; }
		protected virtual IEnumerator	UpdatePatrol()				{ SetActiveState( FSMStateType.None ); yield break; }
		protected virtual IEnumerator	UpdateDefend()				{ SetActiveState( FSMStateType.None ); yield break; }
		protected virtual IEnumerator	UpdateFollow()				{ SetActiveState( FSMStateType.None ); yield break; }
		protected virtual IEnumerator	UpdateSeek()				{ SetActiveState( FSMStateType.None ); yield break; }
		protected virtual IEnumerator	UpdateSeekNoise()			{ SetActiveState( FSMStateType.None ); yield break; }
		protected virtual IEnumerator	UpdateWalk()				{ SetActiveState( FSMStateType.None ); yield break; }
		protected virtual IEnumerator	UpdateRangedAttack()		{ SetActiveState( FSMStateType.None ); yield break; }
		protected virtual IEnumerator	UpdateMeleeAttack()			{ SetActiveState( FSMStateType.None ); yield break; }
		protected virtual IEnumerator	UpdatePathObstacle()		{ SetActiveState( FSMStateType.None ); yield break; }
		protected virtual IEnumerator	UpdateFlee()				{ SetActiveState( FSMStateType.None ); yield break; }

		public virtual void				UpdateNoiseSearch()			{}
		
		protected virtual void		OnStartState( FSMStateType state )	{}
		protected virtual void		OnFinishState( FSMStateType state )	{}

		/// <summary>
		/// Does nothing for a dead or inactive AI. Coroutines are started by name so that StopFSM
		/// can stop them by the same string.
		/// </summary>
		protected void	ActivateState( FSMStateType stateType )
		{
			if ( isDead || !gameObject.activeInHierarchy )
				return;


			StopFSM();

			SetActiveState( stateType );
			switch ( m_pActiveState )
			{
				case FSMStateType.None:			break;
				case FSMStateType.Idle:			StartCoroutine( "UpdateIdle" ); break;
				case FSMStateType.Dead:			StartCoroutine( "UpdateDead" ); break;
				case FSMStateType.Sleep:		StartCoroutine( "UpdateSleep" ); break;
				case FSMStateType.Patrol:		StartCoroutine( "UpdatePatrol" ); break;
				case FSMStateType.Defend:		StartCoroutine( "UpdateDefend" ); break;
				case FSMStateType.Follow:		StartCoroutine( "UpdateFollow" ); break;
				case FSMStateType.Seek:			StartCoroutine( "UpdateSeek" ); break;
				case FSMStateType.SeekNoise:	StartCoroutine( "UpdateSeekNoise" ); break;
				case FSMStateType.Walk:			StartCoroutine( "UpdateWalk" ); break;
				case FSMStateType.MeleeAttack:	StartCoroutine( "UpdateMeleeAttack" ); break;
				case FSMStateType.RangedAttack:	StartCoroutine( "UpdateRangedAttack" ); break;
				case FSMStateType.PathObstacle:	StartCoroutine( "UpdatePathObstacle" ); break;
				case FSMStateType.Flee:			StartCoroutine( "UpdateFlee" ); break;
			}

			// Checked after the coroutine has started, because its first step may already have
			// changed the state.
			if ( m_pActiveState != FSMStateType.None )
				OnStartState( m_pActiveState );
		}

		/// <summary>
		/// Records the state and its start time only; it does not start or stop any coroutine.
		/// </summary>
		protected void	SetActiveState( FSMStateType stateType )
		{
			m_pActiveState		= stateType;
			m_pActiveStateTime	= CoreManager.time;
		}

		/// <summary>
		/// Calls OnFinishState before stopping the coroutine, then releases targets owned by that
		/// state: the noise target for SeekNoise, the attack target for both attack states, and the
		/// obstacle for PathObstacle. The state always ends as None.
		/// </summary>
		protected void	StopFSM()
		{
			if ( m_pActiveState != FSMStateType.None )
			{
				OnFinishState( m_pActiveState );
				switch ( m_pActiveState )
				{
					case FSMStateType.Idle:			StopCoroutine( "UpdateIdle" ); break;
					case FSMStateType.Dead:			StopCoroutine( "UpdateDead" ); break;
					case FSMStateType.Sleep:		StopCoroutine( "UpdateSleep" ); break;
					case FSMStateType.Patrol:		StopCoroutine( "UpdatePatrol" ); break;
					case FSMStateType.Defend:		StopCoroutine( "UpdateDefend" ); break;
					case FSMStateType.Follow:		StopCoroutine( "UpdateFollow" ); break;
					case FSMStateType.Seek:			StopCoroutine( "UpdateSeek" ); break;
					case FSMStateType.SeekNoise:	ResetNoiseTarget(); StopCoroutine( "UpdateSeekNoise" ); break;
					case FSMStateType.Walk:			StopCoroutine( "UpdateWalk" ); break;
					case FSMStateType.MeleeAttack:	ResetAttackTarget(); StopCoroutine( "UpdateMeleeAttack" ); break;
					case FSMStateType.RangedAttack:	ResetAttackTarget(); StopCoroutine( "UpdateRangedAttack" ); break;
					case FSMStateType.PathObstacle:	ResetPathObstacleTarget(); StopCoroutine( "UpdatePathObstacle" ); break;
				}
			}

			SetActiveState( FSMStateType.None );
		}
		
		protected void	ManageIgnoredNoiseSource( INoiseSource source )
		{
			// Null and duplicate sources are ignored, so each source appears at most once.
			if ( source == null || m_pIgnoredNoiseSources.Contains( source ) )
				return;

			m_pIgnoredNoiseSources.Add( source );
		}

		protected void	UnmanageIgnoredNoiseSource( INoiseSource source )
		{
			if ( source != null )
				m_pIgnoredNoiseSources.Remove( source );
		}
		
		protected virtual void	ResetNoiseTarget()
		{
			SetNoiseTarget( NoiseData.none );
		}
		
		protected virtual void	ResetPathObstacleTarget()
		{
			SetPathObstacleTarget( null );
		}
		
		/// <summary>
		/// Releases the link on the old source and creates one on the new source when that source
		/// is linkable; the same source passed again is released and then relinked.
		/// </summary>
		protected virtual void	SetNoiseTarget( NoiseData noise )
		{
			if ( m_pNoiseTarget.source != null )
			{
				var source = m_pNoiseTarget.source as ILinkable;
				if ( source != null )
					ReleaseLink( source );
			}

			m_pNoiseTarget = noise;

			if ( m_pNoiseTarget.source != null )
			{
				var source = m_pNoiseTarget.source as ILinkable;
				if ( source != null )
					Tools.CreateLink( this, source );
			}
		}

		/// <summary>
		/// Same release-then-link pattern as SetNoiseTarget, for the entity blocking the path.
		/// </summary>
		protected virtual void	SetPathObstacleTarget( Entity obj )
		{
			if ( m_pPathObstacleTarget != null )
				ReleaseLink( m_pPathObstacleTarget );

			m_pPathObstacleTarget = obj;

			if ( m_pPathObstacleTarget != null )
				Tools.CreateLink( this, obj );
		}

		protected void	SetNoiseTarget( Vector3 pos, float distance )		{ SetNoiseTarget( new NoiseData( pos, distance ) ); }
		protected void	SetNoiseTarget( INoiseSource obj )					{ SetNoiseTarget( new NoiseData( obj ) ); }

		
		public override bool	OnApplySettings( SettingsType settingsType, Value settings )
		{
			// Only audio settings reconfigure the base audio source; the method always reports
			// success.
			if ( settingsType == SettingsType.Audio )
				AudioManager.SetupAudioEffect( m_baseAudioSource );

			return true;
		}
		
		/// <summary>
		/// Clears the fields directly without ReleaseLink, because these links are already being
		/// destroyed; a noise target is cleared only when its source is the destroyed link.
		/// </summary>
		public override void	OnDestroyLinks( List<ILinkable> links )
		{
			base.OnDestroyLinks( links );

			for ( int i = 0; i < links.Count; ++i )
			{
				var link = links[i];

				if ( link == m_pPathObstacleTarget )
				{
					m_pPathObstacleTarget = null;
				}
				else
				{
					var noiseResource = link as INoiseSource;
					if ( noiseResource != null && m_pNoiseTarget.isValid && link == m_pNoiseTarget.source as ILinkable )
						m_pNoiseTarget = NoiseData.none;
				}
			}
		}


		public override void	Highlight()
		{
			// Hidden AIs are not highlighted.
			if ( visibility )
				base.Highlight( Consts.HC_AI );
		}

		protected void	UpdatePath()
		{
			// Example: with m_pNeedRepath false and the next repath time still ahead, nothing
			// happens until that time passes.
			if ( !m_pNeedRepath && CoreManager.time < m_pNextRepathTime )
				return;

			Repath();
		}

		protected void	Repath()
		{
			Repath( false );
		}

		/// <summary>
		/// A search restarts only when forced or when the target is at least 1 unit from the last
		/// searched position; an invalid target clears the path. Example: a target 0.6 units away
		/// is skipped, but the timer is still reset.
		/// </summary>
		protected void	Repath( bool force )
		{
			if ( m_pTarget.isValid )
			{
				if ( force || Vector3.Distance( m_pTarget.position, m_pPathController.targetPosition ) >= 1f )
					m_pPathController.StartSearchPath( m_pTarget.position );
			}
			else
				m_pPathController.ResetPath();

			m_pNextRepathTime	= CoreManager.time + Consts.C_REPATH_RATE;
			m_pNeedRepath		= false;
		}


		protected virtual void	UpdateAnimation()
		{
		}


		/// <summary>
		/// The AI is visible only if fog of war reveals it at least revealedInvisibleFactor and
		/// some line between the player and this AI is clear. It then fades toward the result over
		/// several frames.
		/// </summary>
		protected override void	UpdateVisibility()
		{
			if ( FogOfWar.instance == null )
				return;

			Player player		= Player.instance;

			float revealed		= FogOfWar.instance.GetRevealed( center );
			bool isVisible		= revealed >= FogOfWar.instance.revealedInvisibleFactor;
			if ( isVisible )
			{
				isVisible = false;
				Bounds ourBounds	= bounds;
				Bounds playerBounds	= player.bounds;
				RaycastHit hit;

				Vector3 playerPos	= player.center;
				Vector3 ourPos		= center;
				Vector3 direction	= ( playerPos - ourPos ).normalized;
				// rightDir is the direction to the player rotated by Consts.Q_RIGHT; the sample
				// points are spread along it and vertically.
				Vector3 rightDir	= Consts.Q_RIGHT * direction;
					
				// Bounds are split into 5 horizontal and 8 vertical steps. Example: a height of 2
				// gives y0 of 0.25 and vertical offsets from +1.0 down to -0.75; a depth of 1
				// gives z0 of 0.2 and offsets from +0.4 to -0.4.
				float z0 = ourBounds.size.z / 5f;
				float y0 = ourBounds.size.y / 8f;
				float z1 = playerBounds.size.z / 5f;
				float y1 = playerBounds.size.y / 8f;
			
				Vector3 ourP;
				Vector3 playeP;
				// Up to 40 paired line casts are made, matching the same relative point on both
				// bodies; the first clear line ends both loops.
				for ( int z = 0; z < 5 && !isVisible; ++z )
					for ( int y = 0; y < 8; ++y )
					{
						ourP	= ourPos;
						ourP.y			+= ( 4 - y ) * y0;
						ourP			+= rightDir * ( 2 - z ) * z0;

						playeP	= playerPos;
						playeP.y		+= ( 4 - y ) * y1;
						playeP			+= rightDir * ( 2 - z ) * z1;

						if ( !Physics.Linecast( playeP, ourP, out hit, Consts.LM_PLAYER_VISIBLE_OBSTACLE ) )
						{
							isVisible = true;
							break;
						}
					}
			}

			// On a change, appearing re-enables renderers that were hidden. Disappearing switches
			// to the invisible shader first so the alpha fade can show.
			if ( isVisible != visibility )
			{
				if ( isVisible )
				{
					m_pVisibility = VisibilityType.Appears;
					if ( !m_rootRenderer.enabled )
					{
						for ( int i = 0; i < m_pRenderers.Count; ++i )
							m_pRenderers[i].enabled = true;
					}
				}
				else
				{
					m_pVisibility = VisibilityType.Disappears;
					if ( m_rootRenderer.material.shader != m_pInvisibleShader )
						SetShaderVisibility( false, false );
				}
			}

			// Example: at 60 frames per second, alpha moves by about 0.067 per frame, so a fade
			// takes about 15 frames.
			if ( m_pVisibility == VisibilityType.Appears || m_pVisibility == VisibilityType.Disappears )
			{
				float alpha = m_rootRenderer.material.color.a;

				if ( m_pVisibility == VisibilityType.Appears )
				{
					alpha += VISIBILITY_SPEED * Time.deltaTime;
					if ( alpha >= 1f )
					{
						m_pVisibility = VisibilityType.Visible;
						// At full alpha the visible shader returns, and renderers are enabled only
						// if they were disabled.
						SetShaderVisibility( true, !m_rootRenderer.enabled );
					}
				}
				else
				{
					alpha -= VISIBILITY_SPEED * Time.deltaTime;
					if ( alpha <= 0f )
					{
						m_pVisibility = VisibilityType.Invisible;
						// At zero alpha the renderers are disabled only if they are still enabled.
						SetShaderVisibility( false, m_rootRenderer.enabled );
					}
				}
				
				SetInvisibleAlpha( Mathf.Clamp01( alpha ) );
			}
		}


		/// <summary>
		/// Besides the base reset, it clears the path, the movement direction and the running flag.
		/// </summary>
		protected override void	ResetTarget()
		{
			base.ResetTarget();

			m_pPathController.ResetPath();
			m_pMoveDirection	= Vector3.zero;
			m_pRunning			= false;
		}

		protected void	ResetTarget( FSMStateType state )
		{
			ResetTarget();

			ActivateState( state );
		}

		/// <summary>
		/// Setting a target always forces a new path search; ActivateState with noRepath uses the
		/// base version to skip it.
		/// </summary>
		protected override void		SetTarget( TargetData target )
		{
			base.SetTarget( target );

			Repath( true );
		}

		protected virtual void	ResetAttackTarget()
		{
			SetAttackTarget( null );
		}

		/// <summary>
		/// Same release-then-link pattern as the other target setters.
		/// </summary>
		protected virtual void	SetAttackTarget( BaseObject target )
		{
			if ( m_pAttackTarget != null )
				ReleaseLink( m_pAttackTarget );

			m_pAttackTarget = target;

			if ( m_pAttackTarget != null )
				Tools.CreateLink( this, m_pAttackTarget );
		}
		
		protected virtual void	ResetActionTarget()
		{
			SetActionTarget( null );
		}
		
		protected virtual void	SetActionTarget( BaseObject target )
		{
			if ( m_pActionTarget != null )
				ReleaseLink( m_pActionTarget );

			m_pActionTarget = target;

			if ( m_pActionTarget != null )
				Tools.CreateLink( this, m_pActionTarget );
		}

		protected void	ActivateState( BaseObject obj, FSMStateType state )				{ ActivateState( new TargetData( obj ), state ); }
		protected void	ActivateState( Vector3 pos, FSMStateType state )				{ ActivateState( new TargetData( pos ), state ); }
		protected void	ActivateState( TargetData target, FSMStateType state, bool noRepath = false )
		{
			if ( noRepath )
				base.SetTarget( target );
			else
				SetTarget( target );

			ActivateState( state );
		}


		public override void	UpdateVisible()
		{
			// Shows the AI fully to the player only when visible and on a floor shared with the
			// player, or on no floor.
			SetShaderVisibility( VisibleByEntity( Player.instance ), true );
		}


		/// <summary>
		/// Prefers the best visible character. It switches to the player's vehicle when the player
		/// is an enemy in one and the vehicle is closer and visible. With no character seen, the
		/// vehicle is taken if it lies within half of visionAngle of facing (e.g. 45 degrees for
		/// 90) and within visionDistance; this case does no obstacle check.
		/// </summary>
		protected virtual TargetData	TryCaptureTarget()
		{
			Chr chr = GetVisibleTarget();
			if ( chr != null )
			{
				if ( IsEnemy( Player.instance ) && Player.instance.isInVehicle )
				{
					Vehicle vehicle = Player.instance.parentVehicle;
					if ( Vector3.SqrMagnitude( center - vehicle.center ) < Vector3.SqrMagnitude( center - chr.center )
						&& ObjectTools.SimpleVisibleCheck( this, vehicle, Consts.LM_AI_VISIBLE_OBSTACLES ) )
							return new TargetData( vehicle );
				}

				return new TargetData( chr );
			}

			if ( Player.instance != null && !Player.instance.isDead && IsEnemy( Player.instance ) && Player.instance.isInVehicle )
			{
				Vehicle vehicle = Player.instance.parentVehicle;
				if ( Vector3.Angle( faceDirectionForward, vehicle.position - position ) < visionAngle / 2f
					&& ( vehicle.position - position ).magnitude <= visionDistance )
						return new TargetData( vehicle );
			}

			return TargetData.none;
		}

		protected virtual Chr	GetVisibleTarget()
		{
			// Uses m_pRealFaceDirection rather than faceDirectionForward, unlike the vehicle check
			// above.
			return ChrTools.GetBestVisible( this, m_pRealFaceDirection, visionDistance, visionNearRadius, visionAngle, Consts.LM_AI_VISIBLE_TARGETS, Consts.LM_AI_VISIBLE_OBSTACLES, true );
		}

		/// <summary>
		/// Characters use the full character visibility check, other entities a simple check, and
		/// any other object a point-to-point check between positions.
		/// </summary>
		protected bool	CheckVisibleTarget( BaseObject target )
		{
			var chr = target as Chr;
			if ( chr != null )
				return ChrTools.CheckVisibility( this, chr, Consts.LM_AI_VISIBLE_OBSTACLES );

			var entity = target as Entity;
			if ( entity != null )
				return ObjectTools.SimpleVisibleCheck( this, entity, Consts.LM_AI_VISIBLE_OBSTACLES );

			return ObjectTools.SimpleVisibleCheck( position, target.position, Consts.LM_AI_VISIBLE_OBSTACLES );
		}

		protected bool	CheckVisibleTarget( TargetData target )
		{
			// Invalid targets are never visible; position-only targets fall through to the
			// point-to-point check.
			if ( !target.isValid )
				return false;

			if ( target.hasTarget )
			{
				var chr = target.target as Chr;
				if ( chr != null )
					return ChrTools.CheckVisibility( this, chr, Consts.LM_AI_VISIBLE_OBSTACLES );

				var entity = target.target as Entity;
				if ( entity != null )
					return ObjectTools.SimpleVisibleCheck( this, entity, Consts.LM_AI_VISIBLE_OBSTACLES );
			}

			return ObjectTools.SimpleVisibleCheck( position, target.position, Consts.LM_AI_VISIBLE_OBSTACLES );
		}

		
		protected bool	VisibleByEntity( Entity other )
		{
			return visibility && ( m_pFloor == null || FloorsIntersects( other ) );
		}


		/// <summary>
		/// Jumps straight to the final state and alpha without a fade, then applies shaders and
		/// renderer state through UpdateVisible.
		/// </summary>
		protected override void	SetVisibilityImmediately( bool v )
		{
			m_pVisibility = v ? VisibilityType.Visible : VisibilityType.Invisible;
			SetInvisibleAlpha( v ? 1f : 0f );
			UpdateVisible();
		}


		protected override void	SetEnable( bool v )
		{
			// Calls with the current value are ignored. When disabling, StopFSM runs OnFinishState
			// and releases targets before the GameObject is deactivated.
			if ( enable == v )
				return;

			base.SetEnable( v );

			if ( !v )
			{
				StopFSM();

				ResetTarget();
			}

			gameObject.SetActive( v );
		}

		
		public override bool	IsEnemy( Chr other )
		{
			// Personal enemies are looked up by uid in the AI data.
			return base.IsEnemy( other ) || aiData.IsPersonalEnemy( other.uid );
		}

		
		/// <summary>
		/// Fills five secondary damage fields, each rolled separately; a target that is not
		/// IHitable leaves damageData unchanged.
		/// </summary>
		public void SetStatsDamage( BaseObject target, ref DamageData damageData, AttackType attackType )
		{
			if ( target == null || damageData == null )
				return;

			var iHitable = target as IHitable;
			if ( iHitable == null )
				return;

			damageData.bleeding		= GetStatsDamage( iHitable, aiInfo.bleedingDamage, attackType );
			damageData.burns		= GetStatsDamage( iHitable, aiInfo.burnsDamage, attackType );
			damageData.fractures	= GetStatsDamage( iHitable, aiInfo.fractureDamage, attackType );
			damageData.poisoning	= GetStatsDamage( iHitable, aiInfo.poisoningDamage, attackType );
			damageData.temperature	= GetStatsDamage( iHitable, aiInfo.temperatureDamage, attackType );
		}

		/// <summary>
		/// x is the amount. y, z and w are the chances for melee, melee-weapon and both ranged
		/// kinds. Example: (5, 0.3, 0.6, 0.1) with MeleeWeapon rolls 0.6 and returns 5 or 0; x of
		/// zero always gives 0.
		/// </summary>
		protected float GetStatsDamage( IHitable target, Vector4 damage, AttackType attackType )
		{
			if ( target == null || damage.x == 0f || attackType == AttackType.No )
				return 0f;

			switch ( attackType )
			{
				case AttackType.Melee:					if ( !Probability.Occurrence( damage.y ) )	return 0f; break;
				case AttackType.MeleeWeapon:			if ( !Probability.Occurrence( damage.z ) )	return 0f; break;
				case AttackType.RangedInterruptible:	if ( !Probability.Occurrence( damage.w ) )	return 0f; break;
				case AttackType.RangedNotInterruptible: if ( !Probability.Occurrence( damage.w ) )	return 0f; break;
				default: return 0f;
			}

			return damage.x;
		}

		
		/// <summary>
		/// aiInfo reads through aiData, which is the entity data cast to AIData.
		/// </summary>
		public AIData aiData													{ get { return entityData as AIData; } }
		public AIInfo aiInfo													{ get { return aiData.aiInfo; } }

		public override bool		canAim										{ get { return !isDead && visibility; } }
		/// <summary>
		/// Only dead bodies can be highlighted, and Highlight also needs visibility.
		/// </summary>
		public override bool		canHighlight								{ get { return isDead; } }
		
		public FSMStateType activeState											{ get { return m_pActiveState; } }

		public HitData lastHit													{ get { return m_pCurrentHitData; } }
		
		/// <summary>
		/// The getter returns false when there is no AI data.
		/// </summary>
		public bool alwaysVisible												{ get { return aiData != null && aiData.alwaysVisible; } set { aiData.alwaysVisible = value; } }
		/// <summary>
		/// alwaysVisible AIs count as visible whatever the fade state is.
		/// </summary>
		public override bool visibility											{ get { return alwaysVisible || base.visibility; } }

		public bool alwaysIdle													{ get { return aiData.alwaysIdle; } }


		// Logic funcs

		protected bool	TestOnChrTarget()
		{
			// Returns true only when it changes state: it attacks if the captured target is in
			// range, otherwise follows it. A new target replaces the current one only when there
			// is no object target or the new one is closer than m_pTargetDistance.
			var target = TryCaptureTarget();
			if ( target.hasTarget )
			{
				if ( !m_pTarget.hasTarget || ( m_pTarget.target != target.target && ChrTools.Distance( this, target ) < m_pTargetDistance ) )
				{
					if ( TestOnAttack( target ) )
					{
						// This is called after TestOnAttack and before ActivateState replaces
						// m_pTarget, so it links the newly captured target.
						SetAttackTarget( target.target );
						ActivateState( target, isRangedAttacker ? FSMStateType.RangedAttack : FSMStateType.MeleeAttack );
					}
					else
						ActivateState( target, FSMStateType.Follow );

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Attacks the current target without replacing it, after stopping movement and linking it
		/// as the attack target.
		/// </summary>
		protected bool	TestOnAttack()
		{
			if ( TestOnAttack( m_pTarget ) )
			{
				m_pMoveDirection = Vector3.zero;

				SetAttackTarget( m_pTarget.target );
				ActivateState( isRangedAttacker ? FSMStateType.RangedAttack : FSMStateType.MeleeAttack );

				return true;
			}

			return false;
		}

		protected bool TestOnAttack( TargetData td )
		{
			if ( td == null )
				return false;

			if ( td.hasTarget )
			{
				// The cached m_pTargetDistance is reused for the current target; any other target
				// is measured. Position-only targets never qualify.
				float distance = m_pTarget != null && td == m_pTarget ? m_pTargetDistance : ChrTools.Distance( this, td );
				
				if ( isRangedAttacker )
				{
					if ( distance <= chrData.rangedAttackRange )
						return true;
				}
				else
				{
					if ( distance <= chrData.meleeAttackRange )
						return true;
				}
			}

			return false;
		}

		protected bool 	TestOnFollow( TargetData td )
		{
			// Follows only object targets with an entity, and only when a simple visibility check
			// passes.
			if ( td == null || td.type != TargetType.Target || td.entity == null )
				return false;
			
			if ( ObjectTools.SimpleVisibleCheck( this, td.entity, Consts.LM_AI_VISIBLE_OBSTACLES ) )
			{
				ActivateState( td, FSMStateType.Follow );
				return true;
			}

			return false;
		}

		protected bool	TestOnPathObstacle()
		{
			// Checks the current path segment when a path exists, otherwise the straight line to
			// the target.
			Line line = m_pPathController.isValid ? m_pPathController.currentPathSegment : new Line( position, m_pTarget.position );
			BaseEntity obstacle = ChrTools.GetMovementObstacle( this, line );
			// The obstacle counts only if it is no farther than the segment end and can be hit.
			// Example: with the end 10 units away, an obstacle at 4 is taken and one at 12 is
			// ignored.
			if ( obstacle != null && Vector3.SqrMagnitude( obstacle.position - position ) <= Vector3.SqrMagnitude( line.end - position ) )
			{
				var entity = obstacle as Entity;
				if ( entity != null && entity.canHit )
				{
					SetPathObstacleTarget( entity );
					ActivateState( FSMStateType.PathObstacle );

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True for Reload, ChangeWeapon, UseObject and Throw.
		/// </summary>
		protected bool	isInNotAttackAction				{ get { return m_pAction != ActionType.Idle && m_pAction != ActionType.Attack; } }
		protected bool	isInterruptibleAttack			{ get { return m_pAttackType == AttackType.RangedInterruptible; } }

		protected bool	isInAction						{ get { return m_pAction != ActionType.Idle; } }
		protected bool	isInAttack						{ get { return m_pAction == ActionType.Attack; } }
		protected bool	isAttack						{ get { return m_pAttackType != AttackType.No; } }

		/// <summary>
		/// Inclusive, so the AI is still stunned at exactly m_pStunTime.
		/// </summary>
		public bool		isStuned						{ get { return CoreManager.time <= m_pStunTime; } }
		
		/// <summary>
		/// Base AIs attack in melee; subclasses override this to use ranged attacks and
		/// rangedAttackRange.
		/// </summary>
		protected virtual bool isRangedAttacker			{ get { return false; } }
	}
}
