/*
 * Shared base for characters built on Entity. It sets up colliders when created and seeds facing
 * and position on Spawn. It keeps one linked target and clears it when that link is destroyed. It
 * also resolves melee swings, switches the body to a ragdoll, and judges enemies by faction flags.
 * Character numbers come from chrData, and vision and move noise are scaled by weather. Linked
 * characters listen to each other's faction changes through signals, and footsteps track which leg
 * stepped last.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
	public abstract class Chr : Entity , IHidable
	{
		/// <summary>
		/// Signal id emitted by OnDie after the current target has been released.
		/// </summary>
		public const int	ON_DIE = 100;
		/// <summary>
		/// Emitted by the faction setter, and only when the value really changes; OnCreateLink
		/// subscribes linked characters to it.
		/// </summary>
		public const int	ON_FACTION_CHANGE = 110;//args: faction oldFaction

		#region External Variables
		public Animator 		m_animator;
		
		public BoxCollider		m_boundsCrouchCollider;
		
		public AudioSource		m_baseAudioSource;
		public AudioSource 		m_actionAudioSource;
		public AudioSource		m_footStepsAudioSource;
		
		[SerializeField]
		public List<LegsPair> 	m_legsPivots = new List<LegsPair>();
		public List<Transform>	m_handsPivots = new List<Transform>();
		#endregion
		
		#region
		/// <summary>
		/// Ragdoll parts that EnableRagdoll turns on; m_ragdollJointsRigidbody must line up by
		/// index with m_ragdollJoints and hold at least as many entries.
		/// </summary>
		public List<Rigidbody> 		m_ragdollBodies;
		public List<Collider>		m_ragdollColliders;
		public List<CharacterJoint>	m_ragdollJoints;
		public List<Rigidbody> 		m_ragdollJointsRigidbody;
		#endregion
		
		#region Internal Variables

		protected CapsuleCollider		m_pCapsuleCollider;

		protected MovementType			m_pMovementType;

		protected Vector3				m_pTargetBodyDirection = Vector3.zero;
		protected Vector3				m_pMoveDirection = Vector3.zero;
		protected Vector3				m_pRealBodyDirection = Vector3.zero;
		protected Vector3				m_pRealFaceDirection = Vector3.zero;
		protected Vector3				m_pRealFaceForward = Vector3.zero;
		protected Vector3				m_pRealFaceRight = Vector3.zero;

		protected float					m_pTargetDistance;
		protected float					m_pSpeed;
		
		protected TargetData			m_pTarget = TargetData.none;
		
		protected Vector3				m_pVelocity = Vector3.zero; //include y axis
		protected Vector3				m_pLocalVelocity = Vector3.zero;//local velocity without y axis

		protected Vector3				m_pLastPosition = Vector3.zero;
		/// <summary>
		/// Created with an infinite duration; UpdateTimers advances it while the character is slow
		/// and resets it otherwise, and notMoveTime exposes its duration.
		/// </summary>
		protected UpdatableTimer		m_pNotMoveTimer = new UpdatableTimer(float.PositiveInfinity);

		protected AudioItemInfo 		m_pSwingMeleeSound; 
		protected AudioItemInfo 		m_pSwingUnarnedSound;
		
		private AnimatorStateInfo		m_pAnimStateInfo;
		
		//int = leg
		protected int					m_pLastStepLeg = -1;
		#endregion

		#region Private And Protected Functions
		/// <summary>
		/// Falls back to an Animator on the same object when none is assigned. Both box colliders
		/// are disabled first, and then SetBoundsCollider turns on only m_boundsCollider, so the
		/// crouch collider stays off.
		/// </summary>
		protected override void Awake ()
		{
			base.Awake ();

			if( m_animator == null )
			{
				m_animator = GetComponent<Animator>();
			}
			
			m_pCapsuleCollider = GetComponent<CapsuleCollider>();

			m_pCollider = m_pCharacterController;

			if( m_boundsCollider != null )
				m_boundsCollider.enabled = false;

			if( m_boundsCrouchCollider != null )
				m_boundsCrouchCollider.enabled = false;

			SetBoundsCollider( m_boundsCollider );
		}
		
		public override void Spawn(BaseEntityData data)
		{
			base.Spawn (data);

			// Chained assignment, so the target body direction and the real face direction start
			// out equal to the transform's forward.
			m_pTargetBodyDirection = m_pRealFaceDirection = m_pTransform.forward;

			// Seeds the last position so the first movement comparison starts from the spawn point
			// rather than from the origin.
			m_pLastPosition = m_pTransform.position;
		}
		
		/// <summary>
		/// Keeps at most one bounds collider enabled: the current one is switched off before the
		/// new one is switched on, and passing null leaves none active.
		/// </summary>
		protected void SetBoundsCollider( BoxCollider col )
		{
			if( m_pBoundsCollider != null )
			{
				m_pBoundsCollider.enabled = false;
				m_pBoundsCollider = null;
			}
			
			if( col != null )
			{
				m_pBoundsCollider = col;
				m_pBoundsCollider.enabled = true;
			}
		}
		
		/// <summary>
		/// Releases the target link before emitting ON_DIE, so listeners already see a character
		/// with no target.
		/// </summary>
		public virtual void OnDie()
		{
			ResetTarget();
			EmitSignal(ON_DIE);
		}

		public virtual bool Die()
		{
			return chrData.Die();
		}
		
		/// <summary>
		/// Ignored unless the character is moving and alive. The third argument is true outside
		/// buildings, and the fourth is true when the leg differs from the previous one: steps 0
		/// then 1 give true, but 1 then 1 give false.
		/// </summary>
		public virtual void OnFootStep( int leg )
		{
			if( !isMoving || isDead )
				return;

			FootStepManager.FootStep(this, leg, !isInBuilding, m_pLastStepLeg != leg);

			m_pLastStepLeg = leg;
		}
		
		/// <summary>
		/// When the other side of the link is a Chr, it is subscribed to this character's
		/// ON_FACTION_CHANGE signal.
		/// </summary>
		public override void OnCreateLink( ILinkable another )
		{
			base.OnCreateLink(another);

			Chr other = another as Chr;

			if( other != null )
			{
				Tools.ConnectSignal( this, ON_FACTION_CHANGE, other, other.OnOtherChrFactionChange );
			}
		}
		
		public override void OnDestroyLinks( List<ILinkable> links )
		{
			base.OnDestroyLinks(links);
			
			// Compares by reference through object casts, which bypasses any overloaded ==. The
			// target is cleared by plain assignment rather than SetTarget, so no ReleaseLink is
			// called on a link that is already being destroyed.
			if( m_pTarget.hasTarget )
			{
				for
				(
					int c = 0; 
					c < links.Count;
					c++
				)
				{
					ILinkable link = links[c];
					
					if( (object)link == (object)m_pTarget.target )
					{
						m_pTarget = TargetData.none; 
					}
				}
			}
			
		}
		
		/// <summary>
		/// Pushes only non-kinematic rigidbodies that the controller runs into.
		/// </summary>
		protected virtual void OnControllerColliderHit(ControllerColliderHit hit)
		{
			Rigidbody body = hit.collider.attachedRigidbody;
			
			if( body == null || body.isKinematic )
			{
				return;
			}
			
			// Hits where the move direction points mostly downward (y below -0.3), such as
			// standing on a body, do not push it.
			if( hit.moveDirection.y < -0.3f )
			{
				return;
			}
			
			// Velocity is overwritten, not added, and uses only the horizontal part; for example,
			// moveDirection (1, -0.1, 0) with pushBodyForce 3 gives (3, 0, 0).
			Vector3 pushDir = new Vector3(hit.moveDirection.x,0,hit.moveDirection.z);
			body.velocity = pushDir * chrInfo.pushBodyForce;
		}

		protected virtual void ResetTarget()
		{
			SetTarget( TargetData.none );
		}
		
		/// <summary>
		/// Releases the old link before storing and linking the new target, so only one target link
		/// exists at a time; setting the same target again releases that link and creates it anew.
		/// </summary>
		protected virtual void SetTarget( TargetData target )
		{
			if( m_pTarget.hasTarget )
			{
				ReleaseLink( m_pTarget.target );
			}
			
			m_pTarget = target;
			
			if( m_pTarget.hasTarget )
			{
				Tools.CreateLink( this, m_pTarget.target );
			}
		}
		
		protected void SetTarget( Vector3 pos )
		{
			SetTarget( new TargetData(pos) );
		}
		
		protected void SetTarget( BaseObject obj )
		{
			SetTarget( new TargetData(obj) );
		}
		
		/// <summary>
		/// Turns off the animator, the character controller, the capsule collider and the physics
		/// of the main rigidbody. It then hands the body over to the ragdoll parts and reconnects
		/// each joint to its paired rigidbody.
		/// </summary>
		protected void EnableRagdoll()
		{
			if( m_animator != null )
			{
				m_animator.enabled = false;
			}

			if( m_pCharacterController != null )
			{
				m_pCharacterController.enabled = false;
			}
			
			if( m_pRigidbody != null )
			{
				m_pRigidbody.useGravity = false;
				m_pRigidbody.isKinematic = true;
			}

			if( m_pCapsuleCollider != null )
			{
				m_pCapsuleCollider.enabled = false;
			}

			if( m_pCollider == null || !m_pCollider.gameObject.activeInHierarchy || !m_pCollider.enabled )
			{
				m_pCollider = m_pCharacterController;
			}

			for( int c = 0; c < m_ragdollColliders.Count; c++ )
			{
				// Ragdoll colliders not already on the object layer are moved to the obstacle
				// layer.
				if( m_ragdollColliders[c].gameObject.layer != Consts.L_OBJECT )
				{
					m_ragdollColliders[c].gameObject.layer = Consts.L_OBSTACLE;
				}
				m_ragdollColliders[c].enabled = true;
			}
			
			for( int c = 0; c < m_ragdollBodies.Count; c++ )
			{
				m_ragdollBodies[c].useGravity = true;
				m_ragdollBodies[c].isKinematic = false;
			}
			
			for( int c = 0; c < m_ragdollJoints.Count; c++ )
			{
				m_ragdollJoints[c].connectedBody = m_ragdollJointsRigidbody[c];
			}
		}
		
		/// <summary>
		/// Plays a swing sound that matches the armed type. An explicit target is hit only when
		/// ChrTools.CanMeleeHit allows it; otherwise the first hittable entity from GetMeleeHits is
		/// used. If no entity is found, it falls back to MeleeAttackRigidbody.
		/// </summary>
		protected virtual bool MeleeAttack( Transform attackPivot, int layer, BaseObject target )
		{
			if( chrData.armedType == ArmedType.Melee && m_pSwingMeleeSound != null )
			{
				AudioManager.PlayEffect(m_pSwingMeleeSound, center);
			}
			else if( chrData.armedType == ArmedType.Unarmed && m_pSwingUnarnedSound != null )
			{
				AudioManager.PlayEffect(m_pSwingUnarnedSound, center);
			}

			Entity	hitEnt = null;
			if( target != null )
			{
				hitEnt = target as Entity;
				
				HitObject<Entity> hitObj;

				if( hitEnt != null && !ChrTools.CanMeleeHit( this, attackPivot.position, hitEnt, Consts.LM_MELEE_OBSTACLES, out hitObj ) )
				{
					hitEnt = null;
				}
			}
			
			if( hitEnt == null )
			{
				List<HitObject<Entity>> hits = ChrTools.GetMeleeHits(this, attackPivot.position, layer, Consts.LM_MELEE_OBSTACLES);
				
				if( hits != null )
				{
					for( int c = 0; c < hits.Count; c++ )
					{
						if( hits[c].obj.canHit )
						{
							hitEnt = hits[c].obj;
							break;
						}
					}
				}
			}

			if( hitEnt != null )
			{
				HitData hitData = new HitData();

				hitData.type = HitType.Direct;

				hitData.damageData.damage = chrData.damage;

				// AI attackers adjust the damage through their stats; a melee-armed character
				// counts as Melee, and every other armed type counts as Armed.
				if( this is AI )
				{
					(this as AI).SetStatsDamage( hitEnt, ref hitData.damageData, chrData.armedType == ArmedType.Melee ? AttackType.Melee : AttackType.Armed );
				}

				hitData.sender = this;

				hitData.point = hitEnt.boundsCollider.ClosestPointOnBounds( attackPivot.position );

				// The normal points from the attacker's center toward the victim's center and is
				// also used as the hit direction.
				hitData.normal = (hitEnt.center - center).normalized;

				hitData.direction = hitData.normal;

				hitData.pushBodyForce = chrData.meleePushBodyForce;
				hitData.pushBodyRadius = chrInfo.meleePivotHitRadius;

				hitEnt.OnHit( hitData );
				
				MaterialInfo impLayerType = InfoManager.GetMaterialInfo( hitEnt.materialType );
				
				if( impLayerType.type != MaterialType.BlackHole )
				{
					AudioManager.PlayEffect( impLayerType.GetRandomArmedImpactSound(chrData.armedType), attackPivot.position );
				}
				
				// Only player attacks raise noise; inside a building, the distance is multiplied
				// by the average noise of the active floors.
				if( type == Types.ENTITY_PLAYER )
				{
					float noiseDistance = chrData.attackNoiseDistance;
					
					if( isInBuilding )
					{
						noiseDistance *= Tools.CalcAverageBuildingNoise( activedFloors );
					}
					
					NoiseManager.NoiseEvent( new NoiseData( attackPivot.position, noiseDistance) );
				}
				
				Impact.Spawn( hitData.point, hitData.normal, impLayerType ); 
				
				return true;
			}
			
			return MeleeAttackRigidbody(attackPivot, layer);
		}
		
		protected virtual bool MeleeAttackRigidbody( Transform attackPivot, int layer )
		{
			// Returns true as soon as the sphere overlaps any collider. For each collider except
			// the attacker's own, the sound and player noise happen before the rigidbody check, so
			// static surfaces still sound.
			Collider[] cols = Physics.OverlapSphere(attackPivot.position, chrInfo.meleePivotHitRadius, layer);
			
			if( cols.Length > 0 )
			{
				for( int c = 0; c < cols.Length; c++ )
				{
					if( cols[c] == collider )//skip self
						continue;
					
					MaterialInfo impLayerType = InfoManager.GetMaterialInfo( cols[c].sharedMaterial );
					
					if( impLayerType.type != MaterialType.BlackHole )
					{
						AudioManager.PlayEffect( impLayerType.GetRandomArmedImpactSound(chrData.armedType), attackPivot.position );
					}

					if( type == Types.ENTITY_PLAYER )
					{
						float noiseDistance = chrData.attackNoiseDistance;

						if( isInBuilding )
						{
							noiseDistance *= Tools.CalcAverageBuildingNoise( activedFloors );
						}
						
						NoiseManager.NoiseEvent( new NoiseData( attackPivot.position, noiseDistance) );
					}

					Rigidbody rigidbody = cols[c].attachedRigidbody;
					
					if( rigidbody == null || rigidbody.isKinematic )
						continue;
					
					Vector3 impactPoint = cols[c].ClosestPointOnBounds(attackPivot.position);
					
					// The force points from the attacker's center toward the impact point, while
					// the impact effect faces back toward the attacker.
					Vector3 dir = (impactPoint - center).normalized;
					
					if( impLayerType != null )
					{
						Impact.Spawn( impactPoint, (center - impactPoint).normalized, impLayerType );
					}

					// An impulse, so it changes velocity at once and scales with
					// meleePushBodyForce.
					rigidbody.AddForce(dir * chrData.meleePushBodyForce, ForceMode.Impulse);
				}
				
				return true;
			}
			
			return false;
		}
		
		protected void ResetFloors()
		{
			m_pFloor = null;
			m_pActivedFloors.Clear();
		}
		
		/// <summary>
		/// Disables each audio source that is enabled but no longer playing.
		/// </summary>
		protected virtual void UpdateAudio()
		{
			if( m_baseAudioSource != null && m_baseAudioSource.enabled && !m_baseAudioSource.isPlaying )
			{
				m_baseAudioSource.enabled = false;
			}			
			
			if( m_actionAudioSource != null && m_actionAudioSource.enabled && !m_actionAudioSource.isPlaying )
			{
				m_actionAudioSource.enabled = false;
			}
			
			if( m_footStepsAudioSource != null && m_footStepsAudioSource.enabled && !m_footStepsAudioSource.isPlaying )
			{
				m_footStepsAudioSource.enabled = false;
			}
		}
		
		protected void UpdateData()
		{
			chrData.Update ();
		}

		/// <summary>
		/// Speeds below chrInfo.minSpeedThreshold count as standing still.
		/// </summary>
		protected void UpdateTimers()
		{
			if( m_pSpeed < chrInfo.minSpeedThreshold )
			{
				m_pNotMoveTimer.Update();
			}
			else
			{
				m_pNotMoveTimer.Reset();
			}
		}
		
		/// <summary>
		/// Visibility depends on the floor, so it is refreshed right after the floor changes.
		/// </summary>
		public override void SetFloor( BuildingFloor f )
		{
			m_pFloor = f;
			
			UpdateVisible();
		}
		#endregion

		#region Public Functions
		/// <summary>
		/// A null character is never an enemy; otherwise the check goes by its faction.
		/// </summary>
		public virtual bool IsEnemy( Chr other )
		{
			if( other == null )
			{
				return false;
			}

			return IsEnemy( other.faction );
		}
		
		public virtual bool IsEnemy( Faction other )
		{
			// True when any flag of other is contained in the enemy mask; a combined
			// faction counts as an enemy if any of its flags is an enemy, and Faction.None
			// (zero) never matches.
			return (enemies & other) != 0;
		}
		
		/// <summary>
		/// Default handler for a linked character's faction change; it does nothing and returns
		/// true.
		/// </summary>
		protected virtual Value OnOtherChrFactionChange( CoreObject sender, int signalType, params Value[] optional )
		{
			return true;
		}
		#endregion

		#region Properties
		public ChrData chrData
		{
			get{ return entityData as ChrData; }
		}

		public ChrInfo chrInfo
		{
			get{ return chrData.chrInfo; }
		}
		
		public float health
		{
			get{ return chrData.health; }
		}
		
		public float maxHealth
		{
			get{ return chrData.maxHealth; }
		}
		
		public AudioSource footStepAudioSource
		{
			get{ return m_footStepsAudioSource; }	
		}
		
		public AudioSource actionAudioSource
		{
			get{ return m_actionAudioSource; }	
		}

		/// <summary>
		/// Also true when no entity data is set, which makes canHit false as well.
		/// </summary>
		public override bool isDead
		{
			get{ return entityData == null || chrData.isDead; }
		}
		
		public override bool canHit
		{
			get{ return !isDead; }
		}

		//Use for IHidable.isMoving 
		public virtual bool isMoving
		{
			get{ return m_pMovementType != MovementType.Idle; }
		}

		public MovementType movementType
		{
			get{ return m_pMovementType; }
		}

		public virtual bool isHidden
		{
			get{ return false; }
		}

		public virtual float hiddenLevel
		{
			get{ return 0.0f; }
		}

		public float notMoveTime
		{
			get{ return m_pNotMoveTimer.duration; }
		}
		
		public override bool canUse
		{
			get{ return true; }
		}

		/// <summary>
		/// Reads Faction.None when there is no ChrData. The setter does nothing when the value is
		/// unchanged, and otherwise emits ON_FACTION_CHANGE carrying the old faction.
		/// </summary>
		public virtual Faction faction
		{
			get
			{ 
				return chrData != null ? chrData.faction : Faction.None; 
			}
			set
			{ 
				if( chrData.faction == value )
					return;

				Faction oldFaction = chrData.faction;
				chrData.faction = value;

				EmitSignal(ON_FACTION_CHANGE, new Value(oldFaction) );
			}
		}

		public virtual Faction enemies
		{
			get
			{ 
				return chrData.enemies;
			}
			
			set
			{ 
				chrData.enemies = value; 
			}	
		}

		/// <summary>
		/// Bad weather lowers vision by the phase limit; for example, distance 30, limit 10 and
		/// WeatherManager.vision 0.4 give 30 - 10 * 0.6 = 24, which is then passed through
		/// Tools.ClampNoneZero. The angle and near radius below follow the same rule.
		/// </summary>
		public virtual float visionDistance
		{
			get
			{
				return Tools.ClampNoneZero( chrData.visionDistance - chrData.phaseVisionDistanceLimit * (1.0f - WeatherManager.vision) );
			}
		}
		
		public virtual float visionAngle
		{
			get
			{
				return Tools.ClampNoneZero( chrData.visionAngle - chrData.phaseVisionAngleLimit * (1.0f - WeatherManager.vision) );
			}
		}

		public virtual float visionNearRadius
		{
			get
			{
				return Tools.ClampNoneZero( chrData.visionNearRadius - chrData.phaseVisionNearRadiusLimit * (1.0f - WeatherManager.vision) );
			}
		}
		
		/// <summary>
		/// Move noise is reduced by the same weather vision factor as the vision values.
		/// </summary>
		public virtual Vector3 moveNoise
		{
			get
			{
				return Tools.ClampNoneZero( chrData.moveNoise - chrData.phaseMoveNoiseLimit * (1.0f - WeatherManager.vision) );
			}
		}

		public Vector3 faceDirectionForward
		{
			get{ return m_pRealFaceForward; }
		}
		
		public Vector3 faceDirectionRight
		{
			get{ return m_pRealFaceRight; }
		}

		public List<LegsPair> legs
		{
			get{ return m_legsPivots; }
		}

		public virtual int money
		{ 
			get{ return chrData.money; }
		}
		#endregion

		#region
		/// <summary>
		/// Serializable so the inspector can edit the leg pivots; stepSize defaults to 0.2 on every
		/// axis.
		/// </summary>
		[System.Serializable]
		public class LegsPair
		{
			public Transform 	pivot;
			public int			uv;
			public Vector3 		stepSize = new Vector3( 0.2f, 0.2f, 0.2f );
		}
		#endregion
	}
}
