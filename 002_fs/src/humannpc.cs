/*
 * Drives a humanoid NPC on top of the NPC base class. Each physics step measures the target
 * distance, chooses a move and facing direction, moves the NPC through its CharacterController (or
 * through the rigidbody when the controller is disabled) and blends the walk, run and crouch
 * animator layers. LateUpdate ends ranged attacks whose fire interval has passed and twists the
 * upper body. Behaviour comes from coroutine states (idle, walk, seek, seek-noise, follow, path
 * obstacle, melee and ranged attack), which share m_pTarget, m_pMoveDirection and the action
 * fields with the per-frame code. One spawned weapon sets the animator weapon value, the attack
 * animation and whether shots come in bursts with pauses between them.
 */
using System.Collections;
using UnityEngine;
using AI;
using fs.NoisePool;
using fs.DecalPool;
using Local;
using Unibill.Impl.UnibillParser;

namespace fs {
	/// <summary>
	/// Human NPC.
	/// </summary>
	public class HumanNPC : NPC {
		/// <summary>
		/// Used as a Slerp factor scale in UpdateBody: at 60 fps each frame closes about 4.712389 /
		/// 60 ≈ 0.079 of the remaining angle between current and wanted direction.
		/// </summary>
		protected const float C_ROTATION_SPEED = 4.712389f; //270 * Mathf.Deg2Rad;

		/// <summary>
		/// Animator layer indices. The walk layer is layer 0, which UpdateAnimation addresses by
		/// the literal 0.
		/// </summary>
		private const int AL_RUN = 1;
		private const int AL_CROUCH = 2;
		protected const int AL_ATTACK = 3;
		private const int AL_DEAD = 4;

		/// <summary>
		/// Animator parameter names, written by UpdateAnimation and UpdateAnimationStateWeapon.
		/// </summary>
		private const string AP_SPEED = "speed";
		private const string AP_DIRECTION = "direction";
		private const string AP_WEAPON = "weapon";
		private const string AP_ATTACK = "attack";
		private const string AP_DEAD = "dead";

		private const string AT_NO_WEAPON = "-1";
		private const string AT_MELEE = "1";
		private const string AT_PISTOLET = "2";
		private const string AT_SHORT_RIFLE = "3";
		private const string AT_SHOTGUN = "5";
		private const string AT_THROW = "6";
		/// <summary>
		/// Serves both as the state tag that Update tests on the attack layer and as the state name
		/// played there to end an attack.
		/// </summary>
		private const string AT_IDLE = "idle";

		/// <summary>
		/// Layer weights move toward 0 or 1 by Lerp at these rates per second. They snap to exactly
		/// 0 or 1 once past the MIN and MAX bounds, so they settle instead of creeping toward the
		/// end value forever.
		/// </summary>
		private const float C_WEIGHT_RUN_LERP_SPEED = 6f;
		private const float C_WEIGHT_CROUCH_LERP_SPEED = 8f;
		private const float C_WEIGHT_LERP_MIN = 0.001f;
		private const float C_WEIGHT_LERP_MAX = 0.999f;

		/// <summary>
		/// Attack refuses to start while the run layer weight is at or above this, so the run blend
		/// has to fade out first.
		/// </summary>
		private const float C_ATTACK_MAX_RUN_WEIGHT = 0.2f;

		/// <summary>
		/// Degrees. Clamps the upper-body twist in UpdateBody, and is the gap at which
		/// UpdateDirection snaps bodyDirection to the facing direction.
		/// </summary>
		private const float C_MAX_BODY_TURN_ANGLE = 45f;

		/// <summary>
		/// Last resolved move direction relative to facing, sent to the animator as an int.
		/// UpdateDirection also reads it to give the current choice a small head start.
		/// </summary>
		private DirectionType directionType = DirectionType.No;

    public Transform m_upperBody = null;
    /// <summary>
    /// Wanted direction for the lower body, set in UpdateDirection and smoothed into
    /// m_pRealBodyDirection by UpdateBody.
    /// </summary>
    private Vector3 bodyDirection = Vector3.zero;

		/// <summary>
		/// Horizontal basis built from m_pTargetBodyDirection. Dot products against it classify the
		/// move direction as forward, back, left or right.
		/// </summary>
		private Vector3 facingForward = Vector3.zero;
		private Vector3 facingRight = Vector3.zero;

		private float m_pCrouchWeight = 0f;

		/// <summary>
		/// When set and the NPC is not running, UpdateDirection picks Crouch movement, which drives
		/// m_pCrouchWeight toward 1. ResetTarget clears it.
		/// </summary>
		private bool m_pCrouching = false;

		/// <summary>
		/// The equipped weapon entity. The NPC spawns it in EquipWeapon and despawns it in
		/// UnequipWeapon and Despawn.
		/// </summary>
		private WeaponItem m_pWeapon = null;
		/// <summary>
		/// Ammo item for a ranged weapon. It is created with one magazine's quantity in EquipWeapon
		/// and added to the inventory again whenever the magazine runs dry. It is null for melee
		/// and unarmed.
		/// </summary>
		private AmmoItemData ammoData = null;
		private int weaponType = fs.Types.WEAPON_NO_WEAPON;

		/// <summary>
		/// True for every weapon type except melee and no weapon, so throwables count as ranged.
		/// </summary>
		private bool m_pIsRangedWeapon = false;
		/// <summary>
		/// Time.time after which LateUpdate ends the current ranged attack. Attack sets it to the
		/// shot time plus the weapon's attackRate.
		/// </summary>
		private float nextShootTime = -1f;
		private float lastShootTime = -1f;
		/// <summary>
		/// Burst bookkeeping: nextShotsInRow is the random target size of the current burst and
		/// madeShotsInRow counts successful attacks toward it.
		/// </summary>
		private int nextShotsInRow = 0;
		private int madeShotsInRow = 0;
		/// <summary>
		/// Set in EquipWeapon for ranged weapons. UpdateMove holds position inside maxShootRange
		/// when idle, but only inside the shorter shootApproachRange while moving.
		/// </summary>
		private float maxShootRange = 0f;
		private float shootApproachRange = 0f;

		private AudioItemInfo throwSound = null;

    /// <summary>
    /// Optional light, turned on or off by sun intensity in Update and hidden on death.
    /// </summary>
    public EnemyFlashlight m_flashlight=null;


		/// <summary>
		/// Pushes the current weapon type to the animator again whenever the component is enabled,
		/// so the animator matches the weapon state.
		/// </summary>
		private void OnEnable() {
			UpdateAnimationStateWeapon();
		}

		/// <summary>
		/// Movement goes through the CharacterController. A separate collider is disabled so the
		/// two do not overlap, and rigidbody gravity is off because UpdateMove applies gravity
		/// itself.
		/// </summary>
		protected override void Awake() {
			base.Awake();

			m_pCharacterController.enabled = true;
			if (m_pCollider != m_pCharacterController) m_pCollider.enabled = false;

			m_pRigidbody.useGravity = false;
		}

		/// <summary>
		/// A weaponId of 0 or less leaves the NPC unarmed.
		/// </summary>
		protected override void Start() {
			base.Start();

			if (humanNPCData.weaponId > 0)
				EquipWeapon(humanNPCData.weaponId);
		}

		/// <summary>
		/// Nothing runs while paused. When dead, only the base update runs.
		/// </summary>
		protected override void Update() {
			if (CoreManager.isPaused) return;

			base.Update();
			if (isDead) return;

      // The switch point is sun intensity 0.15. The light is toggled only when its state
      // disagrees, so the value is not rewritten every frame.
      if(m_flashlight!=null)
        {
            if (WeatherManager.sunIntensity > 0.15f && m_flashlight.lightIsOn)
                m_flashlight.lightIsOn = false;
            else if (WeatherManager.sunIntensity <= 0.15f && !m_flashlight.lightIsOn)
                m_flashlight.lightIsOn = true;
        }


			// An attack counts as over once the attack layer has left its transition and sits in a
			// state tagged idle. The idle state is then replayed on that layer to restart it
			// cleanly.
			if (isInAttack && !m_animator.IsInTransition(AL_ATTACK)) {
				if (m_animator.GetCurrentAnimatorStateInfo(AL_ATTACK).IsTag(AT_IDLE)) {
					FinishAction();
					m_animator.Play(AT_IDLE, AL_ATTACK);
				}
			}

			UpdateFSM();

			// Below half crouch speed the NPC counts as idle: with crouchSpeed 2, any speed under
			// 1 is Idle. UpdateDirection also assigns m_pMovementType during FixedUpdate, so
			// UpdateAnimation sees whichever ran last.
			if (m_pMoveDirection == Vector3.zero || m_pSpeed < chrInfo.crouchSpeed / 2f) {
        m_pMovementType = MovementType.Idle;
			} else {
				m_pMovementType = m_pRunning ? MovementType.Run : MovementType.Walk;
			}
		}

		/// <summary>
		/// base.FixedUpdate runs even when paused or dead. After that the order matters:
		/// UpdateDirection and UpdateMove read m_pTargetDistance, UpdateMove needs the fresh
		/// m_pMoveDirection, and UpdateAnimation blends the movement type they leave behind.
		/// </summary>
		protected override void FixedUpdate() {
			base.FixedUpdate();

			if (CoreManager.isPaused || isDead) return;

			m_pTargetDistance = ChrTools.Distance(this, m_pTarget);

			UpdateDirection();
			UpdateMove();
			UpdateAnimation();
		}

		protected override void LateUpdate() {
			if (CoreManager.isPaused) return;

			base.LateUpdate();

			if (isDead) return;

			// Ranged attacks end on a timer rather than through the animator: once nextShootTime
			// has passed, OnAttackFinish resets the attack layer.
			if (m_pAttackType == AttackType.RangedInterruptible || m_pAttackType == AttackType.RangedNotInterruptible) {
				if (nextShootTime < Time.time) {
					OnAttackFinish(weaponType);
				}
			}


			// Runs after animation, so the upper-body rotation written here wins over the animated
			// pose for this frame.
			UpdateBody();
		}
		////////////////////////////////////////////

		public override void Spawn(BaseEntityData data) {
			// Registers the NPC as a noise listener (undone in Despawn and OnDie) and caches the
			// throw sound used by ThrowItem.
			base.Spawn(data);

			NoiseManager.ManageListener(this);

			throwSound = InfoManager.GetActionAudioInfo("throw");
		}

		/// <summary>
		/// Optional overrides for burst size and the wait between bursts, read as integer and float
		/// ranges. The base result is ignored and the method returns true.
		/// </summary>
		public override bool Setup(ValueDictionary parameters)
		{
			base.Setup(parameters);

			Value val;

			if (parameters.TryGetValue("range_shots_in_row", out val))
				humanNPCData.shotsInRow = val.ToVector2i();
			if (parameters.TryGetValue("wait_between_shots", out val))
				humanNPCData.waitBetweenShots = val.ToVector2();

			return true;
		}

		/// <summary>
		/// The weapon is despawned before the base despawn, and the whole GameObject is destroyed
		/// afterwards.
		/// </summary>
		public override void Despawn() {
			NoiseManager.UnmanageListener(this);

			if (m_pWeapon != null) ObjectTools.DespawnBaseEntity(m_pWeapon);
			base.Despawn();
			Destroy(gameObject);
		}

		/// <summary>
		/// Returns false for a null NPC, otherwise despawns it and returns true.
		/// </summary>
		public static bool Despawn(HumanNPC human)
		{
			if (human == null) return false;

			human.Despawn();
			return true;
		}

		/// <summary>
		/// When a WeaponItem is linked, its reload start and end signals are routed to
		/// OnReloadStart and OnReloadEnd.
		/// </summary>
		public override void OnCreateLink(ILinkable another) {
			base.OnCreateLink(another);

			if (another is WeaponItem) {
				var weapon = another as WeaponItem;

				Tools.ConnectSignal(weapon, WeaponItem.ON_WEAPON_START_RELOAD, this, OnReloadStart);
				Tools.ConnectSignal(weapon, WeaponItem.ON_WEAPON_RELOADED, this, OnReloadEnd);
			}
		}

		/// <summary>
		/// Turns on the ragdoll, drops target and noise tracking, stops listening for noise and
		/// starts the UpdateDead coroutine by name.
		/// </summary>
		public override void OnDie() {
			base.OnDie();

      EnableRagdoll();

			ResetTarget();
			ResetNoiseTarget();
			NoiseManager.UnmanageListener(this);

			m_pActiveState = FSMStateType.Dead;
			StartCoroutine("UpdateDead");
			
			// With a ranged weapon that still holds rounds, that many ammo items are removed from
			// the inventory: seven rounds left in the magazine removes seven.
			if (isRangedAttacker && m_pWeapon != null && m_pWeapon.weaponData.ammoCounter > 0) {
				Inventory inventory = this.inventory;

				var items = new System.Collections.Generic.List<ItemResource>();
				items.Add(new ItemResource(ammoData.itemInfo, m_pWeapon.weaponData.ammoCounter));

				inventory.Remove(items, false, RottenType.Both);
			}

      if (m_flashlight != null)
        ((Component)m_flashlight).gameObject.SetActive(false);
		}

    public override void OnHit(HitData hit) {
			if (hit == null) return;

      base.OnHit(hit);

			var sender = hit.sender as Chr;

			// Only a hit from a living character that is not already the current target changes
			// state. Allies who hit the NPC, or the player, become personal enemies, and the NPC
			// stops ignoring their noise.
			if (!isStuned && !chrData.isDying && !this.isDead && hit.sender != null && hit.sender is Chr && !m_pTarget.IsSameTarget(hit.sender)) {
				// An enemy attacker is engaged directly if visible. Otherwise the NPC seeks the
				// position the hit came from.
				if (IsEnemy(sender)) {
					if (CheckVisibleTarget(sender))
						ActivateState(sender, (isRangedAttacker) ? FSMStateType.RangedAttack : FSMStateType.MeleeAttack);
					else
						ActivateState(hit.sender.position, FSMStateType.Seek);

				} else if (sender.type == fs.Types.ENTITY_PLAYER || sender.IsEnemy(this)) {
					// A non-enemy attacker that is the player, or that regards this NPC as an
					// enemy, becomes a personal enemy. Its noise is no longer ignored and the old
					// target is dropped before the new threat is engaged.
					aiData.AddPersonalEnemy(sender.uid);

					UnmanageIgnoredNoiseSource(sender as INoiseSource);
					ResetTarget();

					// Now switch over to look for the new threat:
					if (CheckVisibleTarget(sender))
						ActivateState(sender, (m_pIsRangedWeapon) ? FSMStateType.RangedAttack : FSMStateType.MeleeAttack);
					else
						ActivateState(hit.sender.position, FSMStateType.Seek);
				}
			}

			// Blood decals are left only for hits that deal positive damage.
			if (hit.damageData.damage > 0f)
				DecalManager.Splat(this, hit);
		}

		/// <summary>
		/// Takes the nearest noise near center that does not come from an ignored source. Nothing
		/// is searched while disabled or stunned.
		/// </summary>
		public override void UpdateNoiseSearch() {
			if (!enable || isStuned) return;

			NoiseData noise;
			if (NoiseManager.TryGetNearNoiseSource(center, m_pIgnoredNoiseSources, out noise))
				OnNoise(noise);
		}
		//////////////////////////////////////////////////////
		/// 
		protected override Value OnOtherChrFactionChange(CoreObject sender, int signalType, params Value[] optional) {
			var chr = sender as Chr;
			// ON_FACTION_CHANGE carries the new faction as its first optional value. Other
			// signals, or signals without that value, are ignored.
			if (chr == null || signalType != Chr.ON_FACTION_CHANGE || optional.Length < 1) return false;

			var faction = (Faction)optional[0].ToInt();

			// Reacts only when the faction change actually flips enemy status. If the changed
			// character is the current target it is dropped. If it stops being an enemy its noise
			// is heard again, together with the player's vehicle when the player is the one
			// driving it.
			if (IsEnemy(chr) != IsEnemy(faction)) {
				if (m_pTarget.hasTarget && m_pTarget.chr != null && m_pTarget.chr == chr)
					ResetTarget(FSMStateType.Idle);

				if (IsEnemy(faction) == false) {
					UnmanageIgnoredNoiseSource(chr as INoiseSource);
					if (Player.instance != null && Player.instance == chr && Player.instance.isInVehicle) {
						UnmanageIgnoredNoiseSource(Player.instance.parentVehicle);
					}
				}
			}

			return true;
		}
		//////////////////////////////////////////////////////

		protected override void ResetTarget() {
			base.ResetTarget();

			m_pMovementType = MovementType.Idle;
			directionType = DirectionType.No;
			m_pTargetBodyDirection = m_pTransform.forward;

			facingForward = m_pTargetBodyDirection.normalized;
			facingRight = (Consts.Q_RIGHT * facingForward).normalized;

			m_pCrouching = false;
		}
		/////////////////////////////////////////////////////////
		/// 
		protected virtual void UpdateMove() {
			if (isDead) return;
			m_pVelocity = (m_pTransform.position - m_pLastPosition) / CoreManager.fixedDeltaTime;
			m_pLocalVelocity = m_pTransform.InverseTransformDirection(m_pVelocity);
			m_pLocalVelocity.y = 0f;

			m_pSpeed = m_pLocalVelocity.magnitude;

			m_pLastPosition = m_pTransform.position;

			// Hold-fire rule: in ranged attack and within range, the method returns before timers
			// and movement when the ray from barrel to target hits nothing or hits the target
			// itself. With maxShootRange 20 a moving NPC stops at 17 (approach range), while an
			// idle one stays put up to 20.
			if (m_pActiveState == FSMStateType.RangedAttack && m_pWeapon != null && m_pWeapon.m_barrel != null) {
				if (m_pTargetDistance <= (m_pMovementType == MovementType.Idle ? maxShootRange : shootApproachRange)) {
					if (m_pTarget == null || !m_pTarget.isValid) {
						Debug.LogError("Target is NULL or not valid!");
						return;
					}

					RaycastHit hit;
					if (!Physics.Raycast(m_pWeapon.m_barrel.position, m_pTarget.entity.center - m_pWeapon.m_barrel.position, out hit,
					                    Vector3.Distance(m_pWeapon.m_barrel.position, m_pTarget.entity.center), Consts.LM_AI_VISIBLE_OBSTACLES)
					    || hit.collider == m_pTarget.entity.collider) {
						return;
					}
				}
			}

			UpdateTimers();

			// Blends speeds by layer weight: fully running gives runSpeed, and run 0.3 with walk
			// 0.7 gives 0.3·runSpeed + 0.7·walkSpeed.
			float speed = (m_pRunWeight * chrInfo.runSpeed + m_pWalkWeight * chrInfo.walkSpeed + m_pCrouchWeight * chrInfo.crouchSpeed);

			if (m_pCharacterController.enabled) {
				Vector3 moveVect = Vector3.zero;
				if (m_pMoveDirection != Vector3.zero) {
					moveVect = m_pMoveDirection.normalized * CoreManager.fixedDeltaTime * speed;
				}
				// Gravity is applied as a fixed downward step of gravity·dt every physics step,
				// and no falling speed builds up.
				moveVect += Physics.gravity * CoreManager.fixedDeltaTime;

				m_pCharacterController.Move(moveVect);
			} else if (m_pCollider.enabled) {
				// Rigidbody branch: acceleration proportional (gain 50) to the gap between wanted
				// and current velocity. The vertical part is left out when rigidbody gravity is
				// on.
				Vector3 direction = m_pMoveDirection * speed;
				Vector3 dirr = direction - m_pRigidbody.velocity;
				if (m_pRigidbody.useGravity) dirr.y = 0f;

				m_pRigidbody.AddForce(dirr * 50f, ForceMode.Acceleration);
			}
		}

		protected virtual void UpdateDirection() {
			// A path obstacle overrides everything else: the NPC walks horizontally toward its
			// nearest bounds point until within melee range, then stops.
			if (m_pPathObstacleTarget != null) {
				if (ObjectTools.Distance2(m_pPathObstacleTarget, this) > chrData.meleeAttackRange) {
					m_pMoveDirection = (m_pPathObstacleTarget.boundsCollider.ClosestPointOnBounds(center) - center).HorizontalNormalize();
				} else {
					m_pMoveDirection = Vector3.zero;
				}
			} else {
				// While a melee attack is running the NPC stands still. Otherwise it follows the
				// path while the target is farther away than the next waypoint, and heads straight
				// for the target once it is closer.
				if (!isInAttack || m_pAttackType != AttackType.Melee && m_pAttackType != AttackType.MeleeWeapon) {
					///// Path finding
					if (m_pPathController.isValid && (!m_pTarget.isValid || !m_pTarget.hasTarget || m_pTargetDistance > Vector3.Distance(position, m_pPathController.currentWaypoint))) {
						m_pMoveDirection = m_pPathController.targetDirection;
					} else if (m_pTarget.isValid) {
						// A point target (no entity) without a path counts as reached within 1 m
						// horizontally, and the NPC returns to Idle.
						if (!m_pTarget.hasTarget && !m_pPathController.isValid &&
							Vector3.Distance(Tools.HorizontalPosition(m_pTarget.position), Tools.HorizontalPosition(position)) < 1f) {
							ResetTarget(FSMStateType.Idle);
						} else {
							m_pMoveDirection = (m_pTarget.position - position).HorizontalNormalize();
						}
					}
				} else {
					m_pMoveDirection = Vector3.zero;
				}
			}

			// When walking rather than running, the NPC faces a visible target or an obstacle
			// while moving, which lets it strafe. In every other case it faces the way it moves.
			if (m_pMoveDirection != Vector3.zero && !m_pRunning) {
				if (m_pPathObstacleTarget != null) {
					m_pTargetBodyDirection = (m_pPathObstacleTarget.position - position).HorizontalNormalize();
				} else {
					if (m_pTarget.isValid && m_pTarget.entity != null && ObjectTools.SimpleVisibleCheck(this, m_pTarget.entity, Consts.LM_AI_VISIBLE_OBSTACLES))
						m_pTargetBodyDirection = (m_pTarget.position - position).HorizontalNormalize();
					else
						m_pTargetBodyDirection = m_pMoveDirection;
				}
			} else {
				m_pTargetBodyDirection = m_pMoveDirection;
			}

			facingForward = m_pTargetBodyDirection.normalized;
			facingRight = (Consts.Q_RIGHT * facingForward).normalized;

			// Picks the animator direction by comparing the move direction against the four facing
			// axes. The current choice wins near ties by 0.015: with Up current, dot_forward 0.70
			// against dot_right 0.71 still stays Up.
			DirectionType temp_type = DirectionType.No;

			if (m_pRunning && m_pSpeed > 0f) {
				temp_type = DirectionType.Up;
				bodyDirection = m_pMoveDirection;
			} else {
				var dot_forward = Vector3.Dot(facingForward, m_pMoveDirection);
				var dot_backward = Vector3.Dot(-facingForward, m_pMoveDirection);
				var dot_right = Vector3.Dot(facingRight, m_pMoveDirection);
				var dot_left = Vector3.Dot(-facingRight, m_pMoveDirection);

				bool resolved = false;

				if (dot_forward > dot_backward) {
					if (dot_forward > dot_right || (directionType == DirectionType.Up && dot_forward > dot_right - 0.015f)) {
						if (dot_forward > dot_left || (directionType == DirectionType.Up && dot_forward > dot_left - 0.015f)) {
							temp_type = DirectionType.Up;
							bodyDirection = m_pMoveDirection;
							resolved = true;
						}
					}
				}
				if (!resolved && dot_backward > dot_forward) {
					if (dot_backward > dot_right || (directionType == DirectionType.Down && dot_backward > dot_right - 0.015f)) {
						if (dot_backward > dot_left || (directionType == DirectionType.Down && dot_backward > dot_left - 0.015f)) {
							temp_type = DirectionType.Down;
							bodyDirection = -m_pMoveDirection;
							resolved = true;
						}
					}
				}
				// Sideways moves turn the move direction with Q_LEFT or Q_RIGHT, the same rotation
				// constants that build facingRight. With no clear winner (for example a zero move
				// vector, where all dots are 0), the body only snaps to the facing once it is more
				// than 45° off.
				if (!resolved) {
					if (dot_right > dot_forward && dot_right > dot_backward && dot_right > dot_left) {
						temp_type = DirectionType.Right;
						bodyDirection = Consts.Q_LEFT * m_pMoveDirection;
					} else if (dot_left > dot_forward && dot_left > dot_backward && dot_left > dot_right) {
						temp_type = DirectionType.Left;
						bodyDirection = Consts.Q_RIGHT * m_pMoveDirection;
					} else if (Mathf.Abs(Vector3.Angle(bodyDirection, m_pTargetBodyDirection)) > C_MAX_BODY_TURN_ANGLE) {
						bodyDirection = m_pTargetBodyDirection;
					}
				}
			}

			// Priority runs run, crouch, walk, idle. Walk needs more than minSpeedThreshold.
			if (m_pRunning) {
				m_pMovementType = MovementType.Run;
			} else if (m_pCrouching) {
				m_pMovementType = MovementType.Crouch;
			} else if (m_pSpeed > chrInfo.minSpeedThreshold) {
				m_pMovementType = MovementType.Walk;
			} else {
				m_pMovementType = MovementType.Idle;
			}

			// Below half crouch speed the direction is reported as No, so the animator gets no
			// direction while the NPC is nearly still.
			if (m_pSpeed >= chrInfo.crouchSpeed / 2f) {
				directionType = temp_type;
			} else {
				directionType = DirectionType.No;
			}
		}

		/// <summary>
		/// Smooths facing and body toward their wanted directions. An empty wanted direction leaves
		/// the current value unchanged.
		/// </summary>
		protected virtual void UpdateBody() {
			if (m_pTargetBodyDirection != Vector3.zero) m_pRealFaceDirection = Vector3.Slerp(m_pRealFaceDirection, m_pTargetBodyDirection, CoreManager.deltaTime * C_ROTATION_SPEED).normalized;
			if (bodyDirection != Vector3.zero) m_pRealBodyDirection = Vector3.Slerp(m_pRealBodyDirection, bodyDirection, CoreManager.deltaTime * C_ROTATION_SPEED).normalized;

			m_pRealFaceForward = m_pRealFaceDirection;
			m_pRealFaceRight = Consts.Q_RIGHT * m_pRealFaceForward;

			if (m_upperBody == null) return;

			// Root yaw becomes the facing yaw plus the clamped face-to-body difference, and the
			// upper body counter-rotates by the same angle about its local z. Face 0° with body
			// 30° gives root 30° and a -30° twist. Body 90° is clamped to root 45° and a -45°
			// twist.
			float angle = Mathf.DeltaAngle(Tools.HorizontalAngle(m_pRealFaceDirection), Tools.HorizontalAngle(m_pRealBodyDirection));
			angle = Tools.ClampAngle(angle, -C_MAX_BODY_TURN_ANGLE, C_MAX_BODY_TURN_ANGLE);
			Quaternion rot = Quaternion.Euler(0f, angle, 0f);

			var old_euler = m_upperBody.localRotation.eulerAngles;

			rotation = rot * Quaternion.Euler(0f, Tools.HorizontalAngle(m_pRealFaceDirection), 0f);
			m_upperBody.localRotation = Quaternion.Euler(old_euler.x, old_euler.y, -angle);
		}

		protected override void UpdateAnimation() {
			// InverseLerp(0,1,x) passes the 0 or 1 through unchanged. At dt 0.02 the run weight
			// moves 0.12 of the way toward it per call.
			m_pRunWeight = Mathf.Lerp(m_pRunWeight, Mathf.InverseLerp(0f, 1f, m_pMovementType == MovementType.Run && m_pSpeed > 0f ? 1f : 0f), CoreManager.deltaTime * C_WEIGHT_RUN_LERP_SPEED);
			if (m_pRunWeight < C_WEIGHT_LERP_MIN) m_pRunWeight = 0f;
			else if (m_pRunWeight > C_WEIGHT_LERP_MAX) m_pRunWeight = 1f;

			m_pCrouchWeight = Mathf.Lerp(m_pCrouchWeight, Mathf.InverseLerp(0f, 1f, m_pMovementType == MovementType.Crouch ? 1f : 0f), CoreManager.deltaTime * C_WEIGHT_CROUCH_LERP_SPEED);
			if (m_pCrouchWeight < C_WEIGHT_LERP_MIN) m_pCrouchWeight = 0f;
			else if (m_pCrouchWeight > C_WEIGHT_LERP_MAX) m_pCrouchWeight = 1f;

			// Walk takes whatever weight run and crouch leave: run 0.3 and crouch 0 give walk 0.7.
			m_pWalkWeight = Mathf.Clamp01(1f - m_pRunWeight - m_pCrouchWeight);

			if (m_animator != null) {
				m_animator.SetFloat(AP_SPEED, m_pSpeed);
				m_animator.SetInteger(AP_DIRECTION, (int)directionType);
				m_animator.SetLayerWeight(0, m_pWalkWeight);
				m_animator.SetLayerWeight(AL_RUN, m_pRunWeight);
				m_animator.SetLayerWeight(AL_CROUCH, m_pCrouchWeight);
				m_animator.SetLayerWeight(AL_ATTACK, isInAttack ? 1f : 0f);
			}
		}

		private void UpdateAnimationStateWeapon() {
      // Thrown weapons use the melee animation set; this maps WEAPON_THROW to WEAPON_MELEE. Only
      // the animator value is mapped, and weaponType itself keeps its value.
      int animWeaponType = weaponType;
      if (animWeaponType == fs.Types.WEAPON_THROW) {
        animWeaponType = fs.Types.WEAPON_MELEE;
      }

      m_animator.SetInteger(AP_WEAPON, animWeaponType);
    }

		/// <summary>
		/// A throwable weapon reports WEAPON_THROW whatever its data says. No weapon gives
		/// WEAPON_NO_WEAPON.
		/// </summary>
		private void UpdateActiveWeaponType() {
			weaponType = fs.Types.WEAPON_NO_WEAPON;

			if (m_pWeapon != null) {
				if (m_pWeapon.weaponData.isThrowable) {
					weaponType = fs.Types.WEAPON_THROW;
				} else {
					weaponType = m_pWeapon.weaponData.weaponType;
				}
			}
		}

		/// <summary>
		/// Marks a reload in progress and starts a new burst, so the shots counted before the
		/// reload do not carry over.
		/// </summary>
		protected Value OnReloadStart(CoreObject sender, int signal, params Value[] optional) {
			if (m_pWeapon != null)
				m_pAction = ActionType.Reload;

			ResetShots();

			return true;
		}

		/// <summary>
		/// Clears only the Reload action and leaves any other action untouched.
		/// </summary>
		protected Value OnReloadEnd(CoreObject sender, int signal, params Value[] optional) {
			if (m_pAction == ActionType.Reload) m_pAction = ActionType.Idle;

			return true;
		}

		/// <summary>
		/// Any current weapon is removed first without an animator update, since the code below
		/// refreshes it.
		/// </summary>
		private void EquipWeapon(int weaponId) {
			UnequipWeapon(false);

			// Only weapon and explosive items are equipped. Anything else leaves the NPC unarmed,
			// with the animator updated to match.
			BaseEntityInfo weapon_info = InfoManager.GetInfo(weaponId) as BaseEntityInfo;
			if (weapon_info == null || weapon_info.type != fs.Types.ENTITY_ITEM || weapon_info.subType != fs.Types.ITEM_WEAPON && weapon_info.subType != fs.Types.ITEM_EXPLOSIVE) {
				UpdateAnimationStateWeapon();
				return;
			}

			// If spawning fails the NPC stays unarmed. Since UnequipWeapon has zeroed
			// humanNPCData.weaponId, a failure after replacing a weapon leaves the id at 0, and a
			// success restores it below.
			m_pWeapon = ObjectTools.SpawnBaseEntity(weapon_info, Vector3.zero, Quaternion.identity) as WeaponItem;
			if (m_pWeapon == null) {
				UpdateAnimationStateWeapon();
				return;
			}
			m_pWeapon.m_id = weaponId;

			Tools.CreateLink(this, m_pWeapon);
			m_pWeapon.owner = this;
			m_pWeapon.isEquiped = true;
			m_pWeapon.weaponData.inventory = inventory;

			if (humanNPCData.weaponId != weaponId) humanNPCData.weaponId = weaponId;

			// The weapon is parented to m_barrel with no offset. UpdateAttackType runs before the
			// range setup because it decides m_pIsRangedWeapon.
			ItemTools.AttachTo(m_barrel, m_pWeapon, Vector3.zero, Quaternion.identity);

			UpdateAttackType();
			UpdateAnimationStateWeapon();

			// maxShootRange is the smaller of the NPC's and the weapon's range. The approach range
			// keeps 3 m of margin above 6 m, otherwise half: 25 and 20 give 20 and 17, while 5
			// gives 2.5.
			if (m_pIsRangedWeapon) {
				maxShootRange = Mathf.Min(humanNPCData.rangedAttackRange, m_pWeapon.weaponData.range);
				shootApproachRange = (maxShootRange > 6f) ? (maxShootRange - 3f) : (maxShootRange / 2f);
			} else {
				maxShootRange = 0f;
				shootApproachRange = 0f;
			}

			// A ranged weapon brings one full magazine's worth of ammo into the inventory.
			if (m_pIsRangedWeapon) {
				ammoData = new AmmoItemData(m_pWeapon.weaponData.ammoInfo);
				ammoData.quantity = m_pWeapon.weaponData.ammoCapacity;
				inventory.Add(ItemTools.CreateInventoryItem(ammoData));
			} else {
				ammoData = null;
			}

			// The weapon's renderers join the NPC's renderer list so visibility changes cover it.
			// UnequipWeapon removes the same set, using the same fallback to child renderers.
			if (m_pWeapon.m_renderers.Count > 0) {
				for (int i = 0; i < m_pWeapon.m_renderers.Count; i++) {
					m_pRenderers.Add(m_pWeapon.m_renderers[i]);
				}
			} else {
				var rends = m_pWeapon.GetComponentsInChildren<Renderer>();
				if (rends != null && rends.Length > 0) {
					for (int i = 0; i < rends.Length; i++) {
						m_pRenderers.Add(rends[i]);
					}
				}
			}
			if (!alwaysVisible) UpdateVisible();
		}


		/// <summary>
		/// The flashlight halo fades along with the body.
		/// </summary>
		protected override void SetInvisibleAlpha(float alpha)
		{
			base.SetInvisibleAlpha (alpha);

      if (m_flashlight != null)
        {
            m_flashlight.SetHaloTransparency(alpha);
        }

		}

		/// <summary>
		/// Does nothing when no weapon is equipped. Pass update=false only when the caller
		/// refreshes animator and attack type itself, as EquipWeapon does.
		/// </summary>
		private void UnequipWeapon(bool update = true) {
			if (m_pWeapon == null)
				return;

			if (m_pWeapon.m_renderers.Count > 0) {
				for (int i = 0; i < m_pWeapon.m_renderers.Count; i++) {
					m_pRenderers.Remove(m_pWeapon.m_renderers[i]);
				}
			} else {
				var rends = m_pWeapon.GetComponentsInChildren<Renderer>();
				if (rends != null && rends.Length > 0) {
					for (int i = 0; i < rends.Length; i++) {
						m_pRenderers.Remove(rends[i]);
					}
				}
			}

			ObjectTools.DespawnBaseEntity(m_pWeapon);
			m_pWeapon = null;

			humanNPCData.weaponId = 0;

			if (update) {
				UpdateAnimationStateWeapon();
				UpdateAttackType();
			}
		}

		/// <summary>
		/// Ranged covers firearms and throwables. Switching to one starts a fresh burst count.
		/// </summary>
		private void UpdateAttackType()
		{
			UpdateActiveWeaponType();
			m_pIsRangedWeapon = weaponType != fs.Types.WEAPON_MELEE && weaponType != fs.Types.WEAPON_NO_WEAPON;

			if (m_pIsRangedWeapon)
				ResetShots();
		}

		/// <summary>
		/// Melee types strike from m_barrel at the door or obstacle during PathObstacle and at the
		/// current target otherwise. All other types throw the weapon item.
		/// </summary>
		private void OnAttack(int i) {
			if (m_pAttackType == AttackType.Melee || m_pAttackType == AttackType.MeleeWeapon) {
				var target = (m_pActiveState == FSMStateType.PathObstacle) ? (BaseObject)m_pPathObstacleTarget : m_pTarget.target;
                MeleeAttack(m_barrel, Consts.LM_PLAYER_MELEE, target);
			} else {
				ThrowItem();
			}
		}

		/// <summary>
		/// Resets the attack layer to idle and ends the attack. LateUpdate calls it when a ranged
		/// shot interval runs out.
		/// </summary>
		private void OnAttackFinish(int i) {
			m_animator.Play(AT_IDLE, AL_ATTACK);
			FinishAttack();
		}

		/// <summary>
		/// Requires a throwable weapon and a trajectory that ChrTools.CanThrow accepts, with a
		/// different angle inside buildings. The NPC's own controller is excluded from the throw's
		/// collisions, and the sound plays only if an item was thrown.
		/// </summary>
		public bool ThrowItem() {
			if (m_pWeapon == null || !m_pWeapon.itemData.isThrowable) return false;

      Vector3 barrelPos=  m_barrel.position;

            ThrowData throwData;
            if (ChrTools.CanThrow(this, m_pWeapon.itemInfo, barrelPos, m_pTarget.position,
			                      isInBuilding ? Consts.C_THROW_BUILDING_ANGLE : Consts.C_THROW_ANGLE, Consts.LM_THROW, out throwData))
			{
				Item throwItem;
				throwData.ignoreColliders = new System.Collections.Generic.List<Collider> { this.m_pCharacterController };

				throwItem = Item.Throw(m_pWeapon.itemData, throwData);
				if (throwItem != null && throwSound != null)
					AudioManager.PlayEffect(throwSound, center);
			}

			return false;
		}
		///////////////////////////////////////////////////////
		/// 
		protected override void UpdateFSM() {
			if (m_pActiveState == FSMStateType.None) {
				ActivateState(FSMStateType.Idle);
				m_pRunning = false;
			} else if (m_pActiveState == FSMStateType.Seek || m_pActiveState == FSMStateType.SeekNoise ||
			           m_pActiveState == FSMStateType.Follow) {
				float distance = m_pPathController.remainingDistance;
				if (m_pTarget.hasTarget)
					distance = Mathf.Max(distance, m_pTargetDistance);
				m_pRunning = (distance >= (m_pIsRangedWeapon ? aiInfo.runRange.y : aiInfo.runRange.x));
			} else {
				m_pRunning = false;
			}
		}

		private bool TestOnPathObstacleDisabled()
		{
			// True means the obstacle no longer blocks: it is gone, dead or an open door, or it
			// was just opened here.
			if (m_pPathObstacleTarget == null || m_pPathObstacleTarget.isDead) return true;

			// Only doors are handled. Unlocked or lockless doors are toggled; simple locks are
			// picked first. Other lock types keep the obstacle in place, so the NPC keeps attacking
			// it.
			if (m_pPathObstacleTarget.type == fs.Types.ENTITY_BASE && m_pPathObstacleTarget.subType == fs.Types.BASE_DOOR) {
				var door = m_pPathObstacleTarget as Door;
				if (door == null) return false;
				if (door.isOpened) return true;

				if (door.lockedType == LockedType.Unlocked || door.lockType == LockType.NoLock) {
					return door.Activate(ActivationType.Toggle);
				} else {
					if (door.lockType == LockType.Simple) {
						if (door.lockedType == LockedType.Locked) {
							PicklockData picklock = new PicklockData();
							picklock.lockedType = LockedType.Unlocked;
							picklock.picklockMethod = PicklockMethod.Picklock;

							if (door.Picklock(picklock) == false) return false;
						}

						return door.Activate(ActivationType.Toggle);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Same melee attack, using the AI melee layer mask.
		/// </summary>
		protected virtual bool MeleeAttack(Transform hand, BaseObject target)
		{
			return MeleeAttack(hand, Consts.LM_AI_MELEE, target);
		}

		protected bool Attack(BaseObject target) {
			// Refused during a non-attack action, during an attack that cannot be interrupted, or
			// while the run blend is at or above 0.2.
			if (isInNotAttackAction || (isInAttack && !isInterruptibleAttack)) return false;

			if (m_pRunWeight >= C_ATTACK_MAX_RUN_WEIGHT) return false;

			m_pAction = ActionType.Attack;
			m_pLastActionTime = CoreManager.time;

			SetActionTarget(target);

			ShotResult result;
			// Only firearms actually fire through the weapon. Melee, throw and unarmed count as an
			// immediate success and rely on the animation.
			if (weaponType != fs.Types.WEAPON_NO_WEAPON && weaponType != fs.Types.WEAPON_MELEE && weaponType != fs.Types.WEAPON_THROW) {
				result = m_pWeapon.Shot(m_pTarget);
			} else {
				result = new ShotResult(true, string.Empty, 0);
			}

			// Each success counts toward the burst. Firearms also set the time LateUpdate ends the
			// attack: attackRate 0.5 ends it half a second after the shot.
			if (result.success) {
				madeShotsInRow++;

				m_pAttackType = ItemTools.GetWeaponAttackType(weaponType);

				switch (weaponType) {
					case fs.Types.WEAPON_MELEE:
						m_animator.Play("melee_weapon", AL_ATTACK);
						break;
					case fs.Types.WEAPON_PISTOLET:
						m_animator.Play("pistolet", AL_ATTACK);
						lastShootTime = Time.time;
						nextShootTime = lastShootTime + m_pWeapon.weaponData.attackRate;
						break;
					case fs.Types.WEAPON_SHOTGUN:
						m_animator.Play("shotgun", AL_ATTACK);
						lastShootTime = Time.time;
						nextShootTime = lastShootTime + m_pWeapon.weaponData.attackRate;
						break;
					case fs.Types.WEAPON_SHORT_RIFLE:
						m_animator.Play("short_rifle", AL_ATTACK);
						lastShootTime = Time.time;
						nextShootTime = lastShootTime + m_pWeapon.weaponData.attackRate;
						break;
					case fs.Types.WEAPON_NO_WEAPON:
						m_animator.Play("melee", AL_ATTACK);
						break;
					case fs.Types.WEAPON_THROW:
						m_animator.Play("throw", AL_ATTACK);
						break;
				}

				return true;
			} else {
				// On a failed shot with an empty magazine, the weapon resource is refilled, one
				// magazine of ammo is put back into the inventory and a reload starts.
				if (m_pIsRangedWeapon && m_pWeapon != null && m_pWeapon.weaponData.ammoCounter <= 0 && ammoData != null) {
					m_pWeapon.itemData.resource = m_pWeapon.itemData.maxResource;
					inventory.Add(ItemTools.CreateInventoryItem(ammoData));
					m_pWeapon.Reload();
				}
			}

			return false;
		}

		/// <summary>
		/// Random.Range with ints excludes the maximum, so (2,5) gives 2 to 4, and (0,0) gives 0,
		/// which is raised to 1.
		/// </summary>
		protected void ResetShots() {
			madeShotsInRow = 0;
			nextShotsInRow = Random.Range(humanNPCData.shotsInRow.x, humanNPCData.shotsInRow.y);
			if (nextShotsInRow < 1) nextShotsInRow = 1;
		}

		/// <summary>
		/// Stands still and watches for targets. Each time the timer expires it is re-armed with a
		/// new random duration, and there is an even chance of switching to Walk.
		/// </summary>
		protected override IEnumerator UpdateIdle() {
			yield return null;

			UpdatableTimer timer = new UpdatableTimer(Tools.RandomRangeDeviation(6f, 9f, 1f));
			while (true) {
				while (CoreManager.isPaused) yield return null;

                while(isStuned) yield return null;
				
				m_pMoveDirection = Vector3.zero;

				if (TestOnChrTarget()) yield break;

				if (timer.Update(true, Tools.RandomRangeDeviation(6f, 9f, 1f))) { 
					if (Probability.Occurrence(0.5f)) {
						ActivateState(FSMStateType.Walk);
						yield break;
					}
					yield return null;
				} else {
					yield return null;
				}
			}
		}

		/// <summary>
		/// Picks a random point 2 to 8 away, faces the direction ChrTools returns and walks there.
		/// It returns to Idle when the target becomes invalid or the NPC has been stuck for more
		/// than 5.
		/// </summary>
		protected override IEnumerator UpdateWalk() {
			yield return null;

			Vector3 pos, dir;
			ChrTools.GetRandomMovePosition(this, Random.Range(2f, 8f), out pos, out dir);

			m_pTargetBodyDirection = dir;
			m_pMoveDirection = Vector3.zero;
			SetTarget(pos);

			yield return null;

			// notMoveTimer advances only while speed is below minSpeedThreshold and resets once
			// the NPC moves, so its duration measures continuous time stuck.
			UpdatableTimer notMoveTimer = new UpdatableTimer(Mathf.Infinity);
			while (true) {
				while (CoreManager.isPaused) yield return null;
				
				if (TestOnChrTarget()) yield break;

				if (!m_pTarget.isValid || notMoveTimer.duration > 5f) {
					ResetTarget(FSMStateType.Idle);
					yield break;
				}

				// While an action runs or a path search is still pending, the move vector is held
				// at zero so the NPC does not drift.
				while (isInAction || (!m_pPathController.isValid && m_pPathController.isSearching)) {
					m_pMoveDirection = Vector3.zero;
					yield return null;
				}

				if (m_pSpeed < chrInfo.minSpeedThreshold) {
					notMoveTimer.Update();
				} else {
					notMoveTimer.Reset();
				}

				yield return null;
			}
		}

		/// <summary>
		/// Same stuck and target checks as Walk, plus switching to path-obstacle handling when
		/// something blocks the path.
		/// </summary>
		protected override IEnumerator UpdateSeek() {
			yield return null;

			UpdatableTimer notMoveTimer = new UpdatableTimer(Mathf.Infinity);
			while (true) {
				while (CoreManager.isPaused) yield return null;
				
				if (TestOnChrTarget()) yield break;

				if (!m_pTarget.isValid || notMoveTimer.duration > 5f) {
					ResetTarget(FSMStateType.Idle);
					yield break;
				}

				while (isInAction || (!m_pPathController.isValid && m_pPathController.isSearching)) {
					m_pMoveDirection = Vector3.zero;
					yield return null;
				}

				if (m_pSpeed < chrInfo.minSpeedThreshold) {
					notMoveTimer.Update();
				} else {
					notMoveTimer.Reset();
				}
				
				if (TestOnPathObstacle()) yield break;

				yield return null;
			}
		}

		protected override IEnumerator UpdateSeekNoise() {
			yield return null;

			UpdatableTimer notMoveTimer = new UpdatableTimer(Mathf.Infinity);
			while (true) {
				while (CoreManager.isPaused) yield return null;

				if (TestOnChrTarget()) yield break;

				if (!m_pTarget.isValid || notMoveTimer.duration > 5f) {
					ResetTarget(FSMStateType.Idle);
					yield break;
				}

				while (isInAction || (!m_pPathController.isValid && m_pPathController.isSearching)) {
					m_pMoveDirection = Vector3.zero;
					yield return null;
				}

				if (m_pSpeed < chrInfo.minSpeedThreshold) {
					notMoveTimer.Update();
				} else {
					notMoveTimer.Reset();
				}
				
				if (TestOnPathObstacle()) yield break;

				// Noise with a source: if the source is now ignored, give up and go idle.
				if (m_pNoiseTarget.type == NoiseType.Source) {
					if (m_pIgnoredNoiseSources.Contains(m_pNoiseTarget.source)) {
						ResetNoiseTarget();
						ResetTarget(FSMStateType.Idle);
						yield break;
					}

					float distance = Vector3.Distance(m_pNoiseTarget.position, center);
					// A noise that is too far away (past the global limit, its own reach or vision
					// distance) becomes a plain position to walk to, and noise tracking stops.
					if (distance > Consts.C_MAX_NOISE_DISTANCE || distance > m_pNoiseTarget.distance || distance > visionDistance) {
						SetTarget(m_pNoiseTarget.position);

						m_pNoiseTarget = NoiseData.none;
					} else {
						// A nearby source that is not an enemy and can be seen gets ignored from
						// then on, and the NPC turns toward it and goes idle. The player's vehicle
						// is never ignored this way while the player drives it.
						var chr = m_pNoiseTarget.source as Chr;
						if (chr == null || !IsEnemy(chr)) {
							if (Player.instance == null || !Player.instance.isInVehicle || m_pNoiseTarget.source != Player.instance.parentVehicle) {
								if (ObjectTools.SimpleVisibleCheck(this, m_pNoiseTarget.source as Entity, Consts.LM_AI_VISIBLE_OBSTACLES)) { 
									ManageIgnoredNoiseSource(m_pNoiseTarget.source);
									Vector3 faceDir = (m_pNoiseTarget.position - position).HorizontalNormalize();
									ResetNoiseTarget();
									ResetTarget(FSMStateType.Idle);
									m_pTargetBodyDirection = faceDir;
									yield break;
								}
							}
						}
					}
				}

				UpdatePath();

				yield return null;
			}
		}

		/// <summary>
		/// Unlike the other movement states it waits for actions and path searches before the
		/// target checks. Losing sight of the target switches to Seek at its last position.
		/// </summary>
		protected override IEnumerator UpdateFollow() {
			yield return null;

			UpdatableTimer notMoveTimer = new UpdatableTimer(Mathf.Infinity);
			while (true) {
				while (CoreManager.isPaused) yield return null;

				while (isInAction || (!m_pPathController.isValid && m_pPathController.isSearching)) {
					yield return null;
				}

				if (!m_pTarget.isValid || notMoveTimer.duration > 5f) {
					ResetTarget(FSMStateType.Idle);
					yield break;
				}

				if (m_pSpeed < chrInfo.minSpeedThreshold) {
					notMoveTimer.Update();
				} else {
					notMoveTimer.Reset();
				}

				if (!CheckVisibleTarget(m_pTarget)) {
					ActivateState(m_pTarget.position, FSMStateType.Seek);
					yield break;
				}
				
				if (TestOnAttack()) yield break;
				if (TestOnChrTarget()) yield break;

				if (TestOnPathObstacle()) yield break;

				UpdatePath();

				yield return null;
			}
		}

		/// <summary>
		/// Once the obstacle is cleared, the NPC resumes noise seeking, then following, then idle,
		/// in that order of priority.
		/// </summary>
		protected override IEnumerator UpdatePathObstacle() {
			yield return null;

			while (true) {
				while (CoreManager.isPaused) yield return null;

				if (TestOnChrTarget()) yield break;

				if (TestOnPathObstacleDisabled()) {
					ResetPathObstacleTarget();

					if (m_pNoiseTarget.isValid) {
						ActivateState(FSMStateType.SeekNoise);
					} else if (m_pTarget.isValid) {
						ActivateState(FSMStateType.Follow);
					} else {
						ActivateState(FSMStateType.Idle);
					}
						
					yield break;
				}

				// The NPC attacks the obstacle only within melee range and only when no attack is
				// running. It keeps repathing between attacks.
				if (!isInAttack) {
					if (ObjectTools.Distance2(m_pPathObstacleTarget, this) <= chrData.meleeAttackRange) {
						Attack(m_pPathObstacleTarget);
					}

					UpdatePath();
				}

				yield return null;
			}
		}
		///////////////////////////////////////////////////////
		/// 
		/// 
		protected override IEnumerator UpdateMeleeAttack() {
			yield return null;

			float pauseTime = 0f;
			bool pause = false;
			while (true) {
				while (CoreManager.isPaused)
					yield return null;

				m_pMoveDirection = Vector3.zero;

				if (isInAttack) {
					yield return null;
					continue;
				}

				if (!m_pTarget.isValid || m_pTarget.entity == null || m_pTarget.entity.isDead) {
					ResetTarget(FSMStateType.Idle);
					yield break;
				}

				if (!CheckVisibleTarget(m_pTarget)) {
					ActivateState(m_pTarget.position, FSMStateType.Seek);
					yield break;
				}

				if (pause) {
					pauseTime = CoreManager.time + Random.Range(0.3f, 0.7f);
					pause = false;
				}

				if (pauseTime > CoreManager.time) {
					yield return null;
					continue;
				}

				if (!isInAttack) {
					if (m_pTargetDistance > chrData.meleeAttackRange + 0.25f) {
						ActivateState(FSMStateType.Follow);
						yield break;
					} else {
						if (m_pLastActionTime < CoreManager.time - 2f && Attack(m_pAttackTarget)) {
							pause = true;
						}
					}
				}

				yield return null;
			}
		}

		/// <summary>
		/// Fires in bursts. While an attack or reload is running the loop only waits, and the NPC
		/// follows if the target moves more than 0.25 past ranged attack range.
		/// </summary>
		protected override IEnumerator UpdateRangedAttack() {
			yield return null;

			m_pMoveDirection = Vector3.zero;

			float nextWaitBetweenShots = 0f;
			while (true) {
				while (CoreManager.isPaused)
					yield return null;

				if (isInAttack || (m_pWeapon != null && m_pWeapon.isReloading)) {
					yield return null;
					continue;
				}

				if (!m_pTarget.isValid) {
					ResetTarget(FSMStateType.Idle);
					yield break;
				}

				if (!CheckVisibleTarget(m_pTarget)) {
					ActivateState(m_pTarget.position, FSMStateType.Seek);
					yield break;
				}
				//////////////////////////////////////////////////////////////////
				/// 
				/// 
				if(m_pTargetDistance > chrData.rangedAttackRange + 0.25f) {
						ActivateState(FSMStateType.Follow);
						yield break;
				}

				Entity targetEntity = m_pTarget.entity;
				if (targetEntity == null || targetEntity.isDead) {
					ResetTarget(FSMStateType.Idle);
					yield break;
				}

				// A finished burst starts a new one and sets a random pause from waitBetweenShots:
				// with (1,3), between 1 and 3 seconds.
				if (madeShotsInRow == nextShotsInRow) {
					ResetShots();
					nextWaitBetweenShots = Random.Range(humanNPCData.waitBetweenShots.x, humanNPCData.waitBetweenShots.y);
					yield return null;
				}

				if (nextWaitBetweenShots > 0f) {
					// The pause counts down by frame time, and no shot is fired until it reaches
					// zero.
					nextWaitBetweenShots -= CoreManager.deltaTime;
					yield return null;
					continue;
				}

				if (!isInAttack) {
					Attack(m_pAttackTarget);
				}

				yield return null;
			}
		}

		/// <summary>
		/// Tied to the equipped weapon, so throwables count as ranged too.
		/// </summary>
		protected override bool isRangedAttacker {
			get {
				return m_pIsRangedWeapon;
			}
		}

		/// <summary>
		/// Null when the entity data is not HumanNPCData.
		/// </summary>
		public HumanNPCData humanNPCData {
			get {
				return baseEntityData as HumanNPCData;
			}
		}

		public HumanNPCInfo humanNPCInfo {
			get {
				return humanNPCData.humanNPCInfo;
			}
		}

		public WeaponItem weapon {
			get {
				return m_pWeapon;
			}
		}

	}
}
