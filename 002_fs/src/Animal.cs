/*
 * Runs one animal NPC: a coroutine state machine picks what it wants, a per-physics-step pipeline
 * moves it, and a late pass turns its body. Update runs UpdateFSM to decide running and sets the
 * movement type. FixedUpdate measures the target distance, then calls UpdateDirection, UpdateMove
 * and UpdateAnimation in that order. LateUpdate calls UpdateBody to rotate toward
 * m_pTargetBodyDirection. The state coroutines, OnHit, OnNoise and the faction handler all switch
 * states through ActivateState and share m_pTarget, m_pNoiseTarget, m_pMoveDirection and
 * m_pPathController. Behaviour branches on the isAgressive and isCoward flags read from
 * AnimalData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Random = UnityEngine.Random;

namespace fs
{
    /// <summary>
    /// Unity adds a Highlightable component automatically when this component is added in the
    /// editor.
    /// </summary>
    [RequireComponent(typeof(Highlightable))]
    public class Animal : NPC
    {
        /// <summary>
        /// Multiplied by deltaTime to form the Slerp fraction in UpdateBody; at 60 fps that is
        /// about 0.055 per frame, so facing turns gradually instead of snapping.
        /// </summary>
        protected const float C_ROTATION_SPEED = 3.3161256f;
        /// <summary>
        /// Scales deltaTime into the lerp fraction that eases m_pRunWeight in UpdateAnimation; with
        /// a delta of 0.02 each step covers 12% of the remaining gap.
        /// </summary>
        protected const float C_WEIGHT_RUN_LERP_SPEED = 6f;
        /// <summary>
        /// Below this value the eased run weight is snapped to exactly 0, so it actually reaches
        /// its end value instead of only approaching it.
        /// </summary>
        protected const float C_WEIGHT_LERP_MIN = 0.001f;
        /// <summary>
        /// Above this value the eased run weight is snapped to exactly 1, for the same reason as
        /// the lower bound.
        /// </summary>
        protected const float C_WEIGHT_LERP_MAX = 0.999f;
        /// <summary>
        /// Attack refuses to start while m_pRunWeight is at or above this, so an animal must have
        /// mostly eased out of a run before it can strike.
        /// </summary>
        protected const float C_ATTACK_MAX_RUN_WEIGHT = 0.2f;
        
        /// <summary>
        /// Looked up in Spawn as nameKey plus "_melee" and played when Attack starts; checked with
        /// IsNull before use.
        /// </summary>
        protected AudioItemInfo m_pMelee1Sound;
        /// <summary>
        /// Looked up in Spawn as nameKey plus "_death" and played at the end of OnDie if present.
        /// </summary>
        protected AudioItemInfo m_pDeathSound;
        /// <summary>
        /// Looked up in Spawn as nameKey plus "_idle" and played by UpdateAudio only while in the
        /// Idle state.
        /// </summary>
        protected AudioItemInfo m_pIdleSound;
        /// <summary>
        /// CoreManager.time after which another idle sound may play; at its starting value of 0 the
        /// first idle sound is gated only by the 5% roll.
        /// </summary>
        protected float m_pNextIdleSoundTime;
        
        /// <summary>
        /// Animator layer and parameter names are hashed once per instance, so the SetBool and
        /// SetFloat calls below avoid string lookups.
        /// </summary>
        protected int m_pALBase = Animator.StringToHash("Base Layer");
        protected int m_pAPMoving = Animator.StringToHash("moving");
        protected int m_pAPSpeedNormalized = Animator.StringToHash("speed_normalized");
        protected int m_pAPAttack = Animator.StringToHash("attack");
        protected int m_pAPDead = Animator.StringToHash("dead");
        protected int m_pATIdle = Animator.StringToHash("idle");
        
        /// <summary>
        /// Makes the CharacterController the movement body that UpdateMove drives.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            m_pCharacterController.enabled = true;
            // When the collider and the controller are the same component, disabling it would undo
            // the line above, hence the check.
            if(m_pCollider != m_pCharacterController)
            {
                m_pCollider.enabled = false;
            }
            // Gravity is added by hand in UpdateMove's CharacterController branch; OnDie turns
            // rigidbody gravity back on for the corpse.
            m_pRigidbody.useGravity = false;
        }
        
        /// <summary>
        /// The pause check comes before base.Update, so base logic is frozen too; a dead animal
        /// still runs base.Update but no longer runs its state machine.
        /// </summary>
        protected override void Update()
        {
            if(CoreManager.isPaused)
                return;
            
            base.Update();
            
            if(isDead)
                return;
            
            UpdateFSM();
            
            // Idle when there is no move direction or the measured speed is under half of
            // crouchSpeed; with a crouchSpeed of 2, anything under 1 counts as standing.
            // UpdateDirection also writes m_pMovementType with minSpeedThreshold, so whichever of
            // the two ran last is what UpdateAnimation sees.
            if(m_pMoveDirection == Vector3.zero || m_pSpeed < chrInfo.crouchSpeed / 2f)
                m_pMovementType = MovementType.Idle;
            else
                m_pMovementType = m_pRunning ? MovementType.Run : MovementType.Walk;
        }
        
        /// <summary>
        /// base.FixedUpdate runs even when paused or dead; only this class's movement pipeline is
        /// skipped.
        /// </summary>
        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            
            if(CoreManager.isPaused || isDead)
                return;

            // Computed first because UpdateDirection compares it with the distance to the current
            // waypoint and UpdateFSM uses it to decide running.
            m_pTargetDistance = ChrTools.Distance(this, m_pTarget);
            
            // Direction must be chosen before UpdateMove consumes it; UpdateAnimation then uses
            // the speed UpdateMove has just measured.
            UpdateDirection();
            UpdateMove();
            UpdateAnimation();
        }
        
        /// <summary>
        /// Unlike FixedUpdate, the pause check here also skips the base call.
        /// </summary>
        protected override void LateUpdate()
        {
            if(CoreManager.isPaused)
                return;
            
            base.LateUpdate();
            
            if(isDead)
                return;

            // Applies the rotation toward the direction chosen in the movement pipeline.
            UpdateBody();
        }
        
        /// <summary>
        /// Registers as a noise listener so UpdateNoiseSearch and OnNoise receive noises, then
        /// resolves the three per-species sounds from the entity's nameKey.
        /// </summary>
        public override void Spawn(BaseEntityData data)
        {
            base.Spawn(data);
            NoiseManager.ManageListener(this);
            
            m_pMelee1Sound = InfoManager.GetAnimalAudioInfo(baseEntityInfo.nameKey + "_melee");
            m_pDeathSound = InfoManager.GetAnimalAudioInfo(baseEntityInfo.nameKey + "_death");
            m_pIdleSound = InfoManager.GetAnimalAudioInfo(baseEntityInfo.nameKey + "_idle");
        }
        
        /// <summary>
        /// Unregisters from NoiseManager before base cleanup and then destroys the whole
        /// GameObject, so a despawned animal is never reused.
        /// </summary>
        public override void Despawn()
        {
            NoiseManager.UnmanageListener(this);
            base.Despawn();
            
            Destroy(gameObject);
        }
        
        /// <summary>
        /// Returns false without doing anything when IsReallyNull reports the animal missing;
        /// otherwise despawns it and returns true.
        /// </summary>
        public static bool Despawn(Animal animal)
        {
            if(animal.IsReallyNull())
                return false;
            
            animal.Despawn();
            return true;
        }
        
        /// <summary>
        /// Leaves a plain collider behind for the corpse, switches the rigidbody to physics, clears
        /// every target, stops listening for noise and moves the state machine to Dead.
        /// </summary>
        public override void OnDie()
        {
            base.OnDie();
            
            if(!m_aimTrigger.IsReallyNull())
            {
                // The copy of the aim trigger is put on the default layer and stripped of its
                // AimTrigger, then placed under the same parent with the same local transform, so
                // it keeps the original's shape and position as an ordinary collider.
                GameObject dead = Instantiate(m_aimTrigger.gameObject);
                dead.name = "Dead_Collider";
                dead.layer = Consts.L_DEFAULT;
                Destroy(dead.GetComponent<AimTrigger>());
                dead.transform.parent = m_aimTrigger.transform.parent;
                dead.transform.localPosition = m_aimTrigger.transform.localPosition;
                dead.transform.localRotation = m_aimTrigger.transform.localRotation;
                dead.transform.localScale = m_aimTrigger.transform.localScale;
                // Rotation is frozen so the body falls under gravity without tipping over.
                m_pRigidbody.constraints = RigidbodyConstraints.FreezeRotation;
                m_pRigidbody.isKinematic = false;
                m_pRigidbody.useGravity = true;
            }
            
            ResetTarget();
            ResetNoiseTarget();
            NoiseManager.UnmanageListener(this);
            
            m_pActiveState = FSMStateType.Dead;
            // Passes isDead rather than true, so the animator flag mirrors whatever state
            // base.OnDie left.
            m_animator.SetBool(m_pAPDead, isDead);
            
            if(!m_pDeathSound.IsNull())
                AudioManager.PlayEffect(m_baseAudioSource, m_pDeathSound);
        }
        
        /// <summary>
        /// Reapplies the dead animator flag when the object is enabled again, so a dead animal does
        /// not reappear standing; the entityData check covers enabling before Spawn has supplied
        /// data.
        /// </summary>
        private void OnEnable()
        {
            if(!entityData.IsNull() && chrData.isDead)
                m_animator.SetBool(m_pAPDead, true);
        }
        
        /// <summary>
        /// Reacts only when the animal is not stunned, dead or dying, the sender is a Chr and that
        /// sender is not already the current target. The blood decal at the end is applied in every
        /// case with positive damage.
        /// </summary>
        public override void OnHit(HitData hit)
        {
            if(hit.IsNull())
                return;
            
            base.OnHit(hit);
            
            if(!isStuned)
            {
                if(!isDead)
                {
                    if(!chrData.isDying)
                    {
                        if(!hit.sender.IsNull())
                        {
                            if(hit.sender is Chr)
                            {
                                if(!m_pTarget.IsSameTarget(hit.sender))
                                {
                                    // Cowards always flee. Animals that are not aggressive flee
                                    // only when the health-to-maxHealth ratio here is under 0.5.
                                    // No new flee search starts while one is still running.
                                    if(isCoward || (!isAgressive && health / maxHealth < 0.5f))
                                    {
                                        if(!m_pPathController.isSearching)
                                            m_pPathController.StartSearchFleePath(hit.sender.position, this);
                                    }
                                    else
                                    {
                                        Chr chr = hit.sender as Chr;

                                        // A neutral animal turns on its attacker only if the
                                        // attacker is the player or already counts this animal as
                                        // an enemy; the attacker then becomes a personal enemy and
                                        // the animal seeks the hit position.
                                        if(!IsEnemy(chr) && (chr.type == Types.ENTITY_PLAYER || chr.IsEnemy(this)))
                                        {
                                            aiData.AddPersonalEnemy(chr.uid);
                                            ResetTarget();
                                            ActivateState(hit.sender.position, FSMStateType.Seek);
                                        }
                                    
                                        // For aggressive animals this overrides the Seek chosen
                                        // above: a visible attacker is attacked directly,
                                        // otherwise its position is sought.
                                        if(isAgressive)
                                        {
                                            if(CheckVisibleTarget(chr))
                                                ActivateState(chr, FSMStateType.MeleeAttack);
                                            else ActivateState(hit.sender.position, FSMStateType.Seek);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Applied in every case with positive damage, including hits on dead or stunned
            // animals.
            if(hit.damageData.damage > 0f)
                DecalManager.Splat(this, hit);
        }
        
        protected override void UpdateAudio()
        {
            base.UpdateAudio();
            
            if(m_pActiveState == FSMStateType.Idle)
            {
                // Each call in Idle has a 5% chance once the cooldown has passed; the next
                // cooldown comes from Tools.RandomRangeDeviation(5f, 10f, 2f).
                if(!m_pIdleSound.IsNull() && m_pNextIdleSoundTime < CoreManager.time && Probability.Occurrence(0.05f))
                {
                    m_pNextIdleSoundTime = CoreManager.time + Tools.RandomRangeDeviation(5f, 10f, 2f);
                    AudioManager.PlayEffect(m_actionAudioSource, m_pIdleSound);
                }
            }
        }
        
        /// <summary>
        /// Asks NoiseManager for the nearest noise around center, skipping sources in
        /// m_pIgnoredNoiseSources, and hands it to OnNoise.
        /// </summary>
        public override void UpdateNoiseSearch()
        {
            if(!enable || isStuned)
                return;
            
            NoiseData noise;
            
            if(NoiseManager.TryGetNearNoiseSource(center, m_pIgnoredNoiseSources, out noise))
                OnNoise(noise);
        }
        
        public override void OnNoise(NoiseData noise)
        {
            if(isStuned)
                return;
            
            if(noise.type == NoiseType.Source)
            {
                // The object casts force reference comparison, bypassing any overloaded ==; a
                // noise from the source already being tracked, or from an ignored source, is
                // dropped.
                if((m_pNoiseTarget.type == NoiseType.Source && (object)m_pNoiseTarget.source == (object)noise.source) || m_pIgnoredNoiseSources.Contains(noise.source))
                    return;
            }
            
            // A new noise replaces the current one only if there is no valid one or it is closer;
            // with the current noise 12 m away, a new one at 8 m wins and one at 15 m is ignored.
            if(!m_pNoiseTarget.isValid || noise.Distance(center) < m_pNoiseTarget.Distance(center))
            {
                SetNoiseTarget(noise);
                
                // Follow and PathObstacle count only when there is no character target, so a noise
                // does not pull an animal off a chase.
                if((m_pActiveState == FSMStateType.Idle || m_pActiveState == FSMStateType.Walk || m_pActiveState == FSMStateType.None ||
                    m_pActiveState == FSMStateType.Seek || ((m_pActiveState == FSMStateType.Follow || m_pActiveState == FSMStateType.PathObstacle) && !m_pTarget.hasTarget)))
                {
                    if(isAgressive)
                    {
                        // Aggressive animals walk to the noise; cowards run from it; the rest stay
                        // idle and only turn to face it.
                        ActivateState(m_pNoiseTarget.CreateTarget(), FSMStateType.SeekNoise, false);
                    }
                    else if(isCoward)
                    {
                        ActivateState(m_pNoiseTarget.CreateTarget(), FSMStateType.Flee, true);
                    }
                    else
                    {
                        ActivateState(FSMStateType.Idle);
                        // UpdateBody later turns the animal toward this vector using only its
                        // horizontal angle.
                        m_pTargetBodyDirection = (m_pNoiseTarget.position - position).normalized;
                    }
                }
                else if(m_pActiveState == FSMStateType.SeekNoise)
                {
                    // Already investigating a noise, so only the destination is moved to the
                    // closer one.
                    SetTarget(m_pNoiseTarget.CreateTarget());
                }
                else if(m_pActiveState == FSMStateType.Flee)
                {
                    // Already fleeing, so a new flee path is searched away from the new noise.
                    m_pPathController.StartSearchFleePath(m_pNoiseTarget.position, this);
                }
            }
        }
        
        /// <summary>
        /// Signal handler for another character's faction change. It returns false if the sender is
        /// not a Chr, the signal is a different one or no faction argument is present, and true
        /// once handled.
        /// </summary>
        protected override Value OnOtherChrFactionChange(CoreObject sender, int signalType, params Value[] optional)
        {
            Chr chr = sender as Chr;
            
            if(chr.IsNull() || signalType != ON_FACTION_CHANGE || optional.Length < 1)
                return false;

            // The first optional value carries the new faction as an int.
            Faction faction = (Faction)optional[0].ToInt();
            
            // Acts only when hostility flips: IsEnemy(chr) still reflects the old faction,
            // IsEnemy(faction) the new one.
            if(IsEnemy(chr) != IsEnemy(faction))
            {
                // Drops the target if it was this character and returns to Idle.
                if(m_pTarget.hasTarget && !m_pTarget.chr.IsNull() && m_pTarget.chr == chr)
                    ResetTarget(FSMStateType.Idle);

                if(!IsEnemy(faction))
                {
                    // If the character is no longer hostile, it is removed from the ignored noise
                    // sources; when it is the player in a vehicle, the vehicle is removed too.
                    UnmanageIgnoredNoiseSource(chr as INoiseSource);

                    if(!Player.instance.IsNull() && Player.instance == chr && Player.instance.isInVehicle)
                        UnmanageIgnoredNoiseSource(Player.instance.parentVehicle);
                }
            }
            
            return true;
        }
        
        /// <summary>
        /// After clearing, the animal stands and keeps its current heading, because UpdateBody then
        /// turns toward the forward it already has.
        /// </summary>
        protected override void ResetTarget()
        {
            base.ResetTarget();
            
            m_pMovementType = MovementType.Idle;
            m_pTargetBodyDirection = m_pTransform.forward;
        }
        
        /// <summary>
        /// Cowards and aggressive animals treat any character of another faction or another subType
        /// as an enemy; neutral animals rely only on the base rule. Two animals of the same faction
        /// and subType are not enemies under the added rule.
        /// </summary>
        public override bool IsEnemy(Chr other)
        {
            return base.IsEnemy(other) || ((isCoward || isAgressive) && (faction != other.faction || subType != other.subType));
        }
        
        /// <summary>
        /// Measures the horizontal speed from the position change in one fixed step. Unless an
        /// attack is playing, it then moves the animal at a speed blended from the walk and run
        /// weights. The CharacterController path is preferred, and the rigidbody path runs only
        /// when the controller is disabled.
        /// </summary>
        protected virtual void UpdateMove()
        {
            if(isDead)
                return;
            
            // Velocity is the displacement since the last fixed step divided by the step length;
            // the local y is zeroed so m_pSpeed is ground speed only.
            m_pVelocity = (m_pTransform.position - m_pLastPosition) / CoreManager.fixedDeltaTime;
            m_pLocalVelocity = m_pTransform.InverseTransformDirection(m_pVelocity);
            m_pLocalVelocity.y = 0f;
            m_pSpeed = m_pLocalVelocity.magnitude;
            m_pLastPosition = m_pTransform.position;

            // Speed is still measured during an attack, but no movement is applied.
            if(isInAttack)
                return;
            
            UpdateTimers();
            
            // Blend example: run weight 0.25, runSpeed 8 and walkSpeed 2 give 0.25·8 + 0.75·2 =
            // 3.5.
            float subSpeed = m_pRunWeight * chrInfo.runSpeed + m_pWalkWeight * chrInfo.walkSpeed;
            
            if(m_pCharacterController.enabled)
            {
                Vector3 move = Vector3.zero;
                
                if(m_pMoveDirection != Vector3.zero)
                    move = m_pMoveDirection.normalized * CoreManager.fixedDeltaTime * subSpeed;
                
                // Gravity times the step is a fixed downward displacement each step rather than an
                // accumulated velocity, so the fall speed stays constant.
                move += Physics.gravity * CoreManager.fixedDeltaTime;
                m_pCharacterController.Move(move);
            }
            else if(m_pCollider.enabled)
            {
                Vector3 targetVelocity = m_pMoveDirection * subSpeed;
                Vector3 velocityChange = targetVelocity - m_pRigidbody.velocity;

                // With rigidbody gravity on, the vertical part is left to physics so only the
                // horizontal velocity is steered.
                if(m_pRigidbody.useGravity)
                    velocityChange.y = 0;

                // Example: target speed 3, current 1, gives a change of 2; times 50 as
                // acceleration over a 0.02 step adds 2, closing the gap in one step.
                m_pRigidbody.AddForce(velocityChange * 50, ForceMode.Acceleration);
            }
        }
        
        /// <summary>
        /// Chooses m_pMoveDirection by priority. A path obstacle comes first. The path controller
        /// is next, used when there is no usable character target, while fleeing, or when the
        /// target is farther than the current waypoint. Otherwise the animal heads straight at the
        /// target, and with nothing it stands still.
        /// </summary>
        protected virtual void UpdateDirection()
        {
            if(!m_pPathObstacleTarget.IsReallyNull())
            {
                // Approaches the closest point of the obstacle's bounds until within melee range,
                // then stops so UpdatePathObstacle can strike.
                if(ObjectTools.Distance2(m_pPathObstacleTarget, this) > chrData.meleeAttackRange)
                    m_pMoveDirection = Tools.HorizontalNormalize(m_pPathObstacleTarget.boundsCollider.ClosestPointOnBounds(center) - center);
                else
                    m_pMoveDirection = Vector3.zero;
            }
            else if(m_pPathController.isValid && (!m_pTarget.isValid || !m_pTarget.hasTarget || m_pActiveState == FSMStateType.Flee || m_pTargetDistance > Vector3.Distance(position, m_pPathController.currentWaypoint)))
            {
                m_pMoveDirection = m_pPathController.targetDirection;
            }
            else if(m_pTarget.isValid)
            {
                // A position target with no character and no path counts as reached within 1 m
                // horizontally, and the animal returns to Idle.
                if(!m_pTarget.hasTarget && !m_pPathController.isValid && Vector3.Distance(m_pTarget.position.HorizontalPosition(), position.HorizontalPosition()) < 1f)
                    ResetTarget(FSMStateType.Idle);
                else
                    m_pMoveDirection = Tools.HorizontalNormalize(m_pTarget.position - position);
            }
            else
            {
                m_pMoveDirection = Vector3.zero;
            }
            
            // Facing follows movement; when standing still the previous body direction is kept.
            if(m_pMoveDirection != Vector3.zero)
                m_pTargetBodyDirection = m_pMoveDirection;
            
            if(m_pRunning)
                m_pMovementType = MovementType.Run;
            else if(m_pSpeed > chrInfo.minSpeedThreshold)
                m_pMovementType = MovementType.Walk;
            else m_pMovementType = MovementType.Idle;
        }
        
        /// <summary>
        /// Slerps the facing toward m_pTargetBodyDirection, derives the right vector from it and
        /// applies only a yaw rotation from its horizontal angle.
        /// </summary>
        protected virtual void UpdateBody()
        {
            if(m_pTargetBodyDirection != Vector3.zero)
                m_pRealFaceDirection = Vector3.Slerp(m_pRealFaceDirection, m_pTargetBodyDirection, CoreManager.deltaTime * C_ROTATION_SPEED).normalized;
            
            m_pRealFaceForward = m_pRealFaceDirection;
            m_pRealFaceRight = Consts.Q_RIGHT * m_pRealFaceForward;
            rotation = Quaternion.Euler(0f, m_pRealFaceForward.HorizontalAngle(), 0f);
        }
        
        /// <summary>
        /// Eases m_pRunWeight toward 1 while running with a positive speed and toward 0 otherwise.
        /// Walk weight is its complement. The run weight also feeds UpdateMove's speed blend and
        /// Attack's run check.
        /// </summary>
        protected override void UpdateAnimation()
        {
            // InverseLerp(0, 1, x) returns x unchanged for the 0 or 1 given here.
            m_pRunWeight = Mathf.Lerp(m_pRunWeight, Mathf.InverseLerp(0f, 1f, m_pMovementType == MovementType.Run && m_pSpeed > 0f ? 1f : 0f), CoreManager.deltaTime * C_WEIGHT_RUN_LERP_SPEED);
            if(m_pRunWeight < C_WEIGHT_LERP_MIN)
                m_pRunWeight = 0f;
            else if(m_pRunWeight > C_WEIGHT_LERP_MAX)
                m_pRunWeight = 1f;
            m_pWalkWeight = Mathf.Clamp01(1f - m_pRunWeight);
            
            if(!m_animator.IsReallyNull() && m_animator.enabled)
            {
                // speed_normalized receives the run weight, so the animator blends walk to run in
                // step with the movement speed.
                m_animator.SetFloat(m_pAPSpeedNormalized, m_pRunWeight);
                m_animator.SetBool(m_pAPMoving, isMoving);
            }
        }
        
        /// <summary>
        /// An argument of -1 strikes from m_barrel and any other value indexes m_legsPivots. In
        /// PathObstacle the obstacle is hit instead of the character target. This call passes
        /// LM_PLAYER_MELEE, while the two-argument overload below uses LM_AI_MELEE.
        /// </summary>
        private void OnAttack(int i)
        {
            BaseObject target = m_pActiveState == FSMStateType.PathObstacle ? m_pPathObstacleTarget : m_pTarget.target;
            
            MeleeAttack(i == -1 ? m_barrel : m_legsPivots[i].pivot, Consts.LM_PLAYER_MELEE, target);
        }
        
        /// <summary>
        /// Clears the attack animator flag set in Attack and ends the action; the argument is not
        /// used.
        /// </summary>
        private void OnAttackFinish(int i)
        {
            m_animator.SetBool(m_pAPAttack, false);
            FinishAction();
        }
        
        /// <summary>
        /// Decides m_pRunning. None becomes Idle. In Seek, SeekNoise, Follow and Flee the animal
        /// runs when the larger of the remaining path and the target distance reaches runRange.x;
        /// every other state walks.
        /// </summary>
        protected override void UpdateFSM()
        {
            if(m_pActiveState == FSMStateType.None)
            {
                ActivateState(FSMStateType.Idle);
                m_pRunning = false;
            }
            else if(m_pActiveState == FSMStateType.Seek || m_pActiveState == FSMStateType.SeekNoise ||
                    m_pActiveState == FSMStateType.Follow || m_pActiveState == FSMStateType.Flee)
            {
                // Example: runRange.x 6, remaining path 4 and target 7 m away give 7, so the
                // animal runs.
                float targetDist = m_pPathController.remainingDistance;
                
                if(m_pTarget.hasTarget)
                    targetDist = Mathf.Max(targetDist, m_pTargetDistance);
                
                m_pRunning = targetDist >= aiInfo.runRange.x;
            }
            else
                m_pRunning = false;
        }
        
        /// <summary>
        /// Only animals with a rigidbody mass of at least 35 treat blockers as obstacles. The line
        /// checked is the current path segment, or a straight line to the target when there is no
        /// path. A hittable Entity found there becomes the obstacle target and the state switches
        /// to PathObstacle. True tells the calling coroutine to stop.
        /// </summary>
        protected bool TestOnPathObstacle()
        {
            if(m_pRigidbody.mass < 35f)
                return false;
            
            Line checkLine = m_pPathController.isValid ? m_pPathController.currentPathSegment : new Line(position, m_pTarget.position);
            BaseEntity obstacle = ChrTools.GetMovementObstacle(this, checkLine);

            if(!obstacle.IsNull())
            {
                Entity entity = obstacle as Entity;
                
                if(!entity.IsNull() && entity.canHit)
                {
                    SetPathObstacleTarget(entity);
                    ActivateState(FSMStateType.PathObstacle);
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Returns true once the obstacle no longer blocks: it is gone, dead, an opened door, or a
        /// door this call opened. Other entities stay obstacles until they die; doors with other
        /// lock types return false, so the attack continues.
        /// </summary>
        protected bool TestOnPathObstacleDisabled()
        {
            if(m_pPathObstacleTarget.IsReallyNull() || m_pPathObstacleTarget.isDead)
                return true;

            if(m_pPathObstacleTarget.type == Types.ENTITY_BASE && m_pPathObstacleTarget.subType == Types.BASE_DOOR)
            {
                Door door = m_pPathObstacleTarget as Door;

                if(door.IsNull())
                    return false;

                if(door.isOpened)
                    return true;

                if(door.lockedType == LockedType.Unlocked || door.lockType == LockType.NoLock)
                {
                    // An unlocked or lockless door is simply toggled open, and the result reports
                    // whether that worked.
                    return door.Activate(ActivationType.Toggle);
                }
                else if(door.lockType == LockType.Simple)
                {
                    if(door.lockedType == LockedType.Locked)
                    {
                        // A simple lock that is locked is picked to Unlocked first; only a
                        // successful pick leads to opening the door.
                        PicklockData picklock = new PicklockData();
                        picklock.lockedType = LockedType.Unlocked;
                        picklock.picklockMethod = PicklockMethod.Picklock;
                        
                        if(door.Picklock(picklock))
                            return door.Activate(ActivationType.Toggle);
                        else
                            return false;
                    }

                    return door.Activate(ActivationType.Toggle);
                }
            }

            return false;
        }
        
        /// <summary>
        /// Captures a candidate character and accepts it only if there is no current target, or it
        /// is a different target closer than the current one. True means the state was changed and
        /// the calling coroutine should end.
        /// </summary>
        protected bool TestOnChrTarget()
        {
            TargetData newTarget = TryCaptureTarget();

            if(newTarget.hasTarget && (!m_pTarget.hasTarget || (newTarget.target != m_pTarget.target && ChrTools.Distance(this, newTarget) < m_pTargetDistance)))
            {
                if(!isAgressive)
                {
                    // Non-aggressive animals react only within startFleeDistance. Outside it they
                    // ignore the character. Inside it they flee, or, if already fleeing, search a
                    // new flee path and return false so the Flee coroutine continues.
                    if(ChrTools.Distance(this, newTarget) <= animalInfo.startFleeDistance)
                    {
                        base.SetTarget(newTarget);
                        
                        if(m_pActiveState != FSMStateType.Flee)
                        {
                            ActivateState(FSMStateType.Flee);
                            return true;
                        }

                        m_pPathController.StartSearchFleePath(newTarget.position, this);
                        return false;
                    }
                    
                    return false;
                }

                // Aggressive animals attack immediately if the new target is within melee range,
                // and otherwise follow it.
                if(TestOnAttack(newTarget))
                {
                    SetAttackTarget(newTarget.target);
                    ActivateState(newTarget, FSMStateType.MeleeAttack, false);
                }
                else ActivateState(newTarget, FSMStateType.Follow, false);

                return true;
            }

            return false;
        }

        /// <summary>
        /// If the current target is in melee range, stops moving, locks it as the attack target and
        /// switches to MeleeAttack.
        /// </summary>
        protected bool TestOnAttack()
        {
            if(TestOnAttack(m_pTarget))
            {
                m_pMoveDirection = Vector3.zero;
                SetAttackTarget(m_pTarget.target);
                ActivateState(FSMStateType.MeleeAttack);
                return true;
            }

            return false;
        }

        protected bool TestOnAttack(TargetData td)
        {
            if(td.IsNull())
                return false;

            if(td.hasTarget)
            {
                // Reuses the cached m_pTargetDistance when the data is the current target, and
                // otherwise measures the distance anew.
                float dist = !m_pTarget.IsNull() && td == m_pTarget ? m_pTargetDistance : ChrTools.Distance(this, td);

                if(dist <= chrData.meleeAttackRange)
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Convenience overload that uses the AI melee layer mask.
        /// </summary>
        protected virtual bool MeleeAttack(Transform hand, BaseObject target)
        {
            return MeleeAttack(hand, Consts.LM_AI_MELEE, target);
        }
        
        /// <summary>
        /// Starts an attack unless another action is running, an uninterruptible attack is playing,
        /// or the run weight is still too high. It records the attack type, action, time and
        /// target, plays the melee sound and raises the animator attack flag, which OnAttackFinish
        /// clears.
        /// </summary>
        protected virtual bool Attack(AttackType type, BaseObject target)
        {
            if(isInNotAttackAction || (isInAttack && !isInterruptibleAttack))
                return false;
            
            if(m_pRunWeight >= C_ATTACK_MAX_RUN_WEIGHT)
                return false;

            m_pAttackType = type;
            m_pAction = AI.ActionType.Attack;
            // UpdateMeleeAttack compares this time with CoreManager.time to allow at most one
            // attack every 2 seconds.
            m_pLastActionTime = CoreManager.time;
            SetActionTarget(target);
            
            if(!m_pMelee1Sound.IsNull())
                AudioManager.PlayEffect(m_actionAudioSource, m_pMelee1Sound);
            
            m_animator.SetBool(m_pAPAttack, true);
            
            return true;
        }
        
        /// <summary>
        /// After skipping one frame, the animal stands still each frame while waiting on pauses and
        /// stuns and checking for targets. When the randomised timer reports completion, it
        /// switches to Walk with 50% probability; otherwise it keeps idling with a fresh random
        /// duration.
        /// </summary>
        protected override IEnumerator UpdateIdle()
        {
            yield return null;
            
            UpdatableTimer timer = new UpdatableTimer(Tools.RandomRangeDeviation(6f, 9f, 1f));
            
            while(true)
            {
                while(CoreManager.isPaused)
                    yield return null;
                
                while(isStuned)
                    yield return null;
                
                m_pMoveDirection = Vector3.zero;
                
                if(TestOnChrTarget())
                    yield break;
                
                if(!timer.Update(true, Tools.RandomRangeDeviation(6f, 9f, 1f)))
                {
                    yield return null;
                    continue;
                }
                
                if(Probability.Occurrence(0.5f))
                {
                    ActivateState(FSMStateType.Walk);
                    yield break;
                }
                
                yield return null;
            }
        }
        
        /// <summary>
        /// Picks a random spot 2 to 10 m away and faces the returned direction. It waits a frame
        /// before resetting the not-moving timer, then walks until a target appears, the target
        /// becomes invalid, or the animal has not moved for over 5 seconds. UpdateDirection resets
        /// the target on arrival within 1 m, and the invalid-target check here then ends the walk.
        /// </summary>
        protected override IEnumerator UpdateWalk()
        {
            yield return null;
            
            Vector3 pos; Vector3 dir;
            ChrTools.GetRandomMovePosition(this, Random.Range(2f, 10f), out pos, out dir);
            m_pTargetBodyDirection = dir;
            m_pMoveDirection = Vector3.zero;
            SetTarget(pos);

            yield return null;
            m_pNotMoveTimer.Reset();
            
            while(true)
            {
                while(CoreManager.isPaused)
                    yield return null;
                
                if(TestOnChrTarget())
                    yield break;
                
                if(!m_pTarget.isValid || m_pNotMoveTimer.duration > 5f)
                {
                    ResetTarget(FSMStateType.Idle);
                    yield break;
                }
                
                // While an action plays or a path is still being searched with none ready, the
                // animal holds still instead of walking straight at the target.
                while(isInAction || (!m_pPathController.isValid && m_pPathController.isSearching))
                {
                    m_pMoveDirection = Vector3.zero;
                    yield return null;
                }

                yield return null;
            }
        }
        
        /// <summary>
        /// Same loop as UpdateWalk toward an already set target, with an added path-obstacle check
        /// that can hand over to PathObstacle.
        /// </summary>
        protected override IEnumerator UpdateSeek()
        {
            yield return null;
            
            m_pNotMoveTimer.Reset();
            
            while(true)
            {
                while(CoreManager.isPaused)
                    yield return null;
                
                if(TestOnChrTarget())
                    yield break;
                
                if(!m_pTarget.isValid || m_pNotMoveTimer.duration > 5f)
                {
                    ResetTarget(FSMStateType.Idle);
                    yield break;
                }

                while(isInAction || (!m_pPathController.isValid && m_pPathController.isSearching))
                {
                    m_pMoveDirection = Vector3.zero;
                    yield return null;
                }
                
                if(TestOnPathObstacle())
                    yield break;

                yield return null;
            }
        }
        
        /// <summary>
        /// Walks toward the noise target. For noises emitted by a source, it either falls back to a
        /// plain position seek when the source is too far, or gives up on a non-hostile source it
        /// can see. It also watches for targets, obstacles and being stuck.
        /// </summary>
        protected override IEnumerator UpdateSeekNoise()
        {
            yield return null;
            
            m_pNotMoveTimer.Reset();
            
            while(true)
            {
                while(CoreManager.isPaused)
                    yield return null;

                if(TestOnChrTarget())
                    yield break;

                if(!m_pTarget.isValid || m_pNotMoveTimer.duration > 5f)
                {
                    ResetTarget(FSMStateType.Idle);
                    yield break;
                }

                while(isInAction || (!m_pPathController.isValid && m_pPathController.isSearching))
                {
                    m_pMoveDirection = Vector3.zero;
                    yield return null;
                }
                
                if(TestOnPathObstacle())
                    yield break;

                if(m_pNoiseTarget.type == NoiseType.Source)
                {
                    if(m_pIgnoredNoiseSources.Contains(m_pNoiseTarget.source))
                    {
                        ResetNoiseTarget();
                        ResetTarget(FSMStateType.Idle);
                        yield break;
                    }
                    else
                    {
                        float dist = Vector3.Distance(m_pNoiseTarget.position, center);
                        
                        // Beyond the max noise distance, the noise's own recorded distance, or
                        // vision range, the animal keeps walking to the last position and forgets
                        // the source. Example: recorded distance 20, vision 15 and a source now 17
                        // m away give a plain position seek.
                        if(dist > Consts.C_MAX_NOISE_DISTANCE || dist > m_pNoiseTarget.distance || dist > visionDistance)
                        {
                            SetTarget(m_pNoiseTarget.position);
                            m_pNoiseTarget = NoiseData.none;
                        }
                        else
                        {
                            Chr chr = m_pNoiseTarget.source as Chr;
                            
                            // A visible source that is not a hostile character is added to the
                            // ignored noise sources, so the animal stops and faces it rather than
                            // investigating it again.
                            if(chr.IsNull() || !IsEnemy(chr))
                            {
                                if(ObjectTools.SimpleVisibleCheck(this, m_pNoiseTarget.source as Entity, Consts.LM_AI_VISIBLE_OBSTACLES))
                                {
                                    ManageIgnoredNoiseSource(m_pNoiseTarget.source);
                                    Vector3 faceDir = Tools.HorizontalNormalize(m_pNoiseTarget.position - position);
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
        /// Chases the current character target. Unlike the other moving states it does not zero the
        /// move direction while waiting on actions or path searches. The checks run in order:
        /// losing sight leads to Seek at the last position, then melee range, a closer new target,
        /// and obstacles.
        /// </summary>
        protected override IEnumerator UpdateFollow()
        {
            yield return null;
            
            m_pNotMoveTimer.Reset();
            
            while(true)
            {
                while(CoreManager.isPaused)
                    yield return null;

                while(isInAction || (!m_pPathController.isValid && m_pPathController.isSearching))
                    yield return null;
                
                if(!m_pTarget.isValid || m_pNotMoveTimer.duration > 5f)
                {
                    ResetTarget(FSMStateType.Idle);
                    yield break;
                }

                if(!CheckVisibleTarget(m_pTarget))
                {
                    ActivateState(m_pTarget.position, FSMStateType.Seek);
                    yield break;
                }
                
                if(TestOnAttack())
                    yield break;

                if(TestOnChrTarget())
                    yield break;
                
                if(TestOnPathObstacle())
                    yield break;

                UpdatePath();

                yield return null;
            }
        }

        /// <summary>
        /// Attacks the blocking obstacle until TestOnPathObstacleDisabled reports it cleared, then
        /// resumes SeekNoise if a noise is pending, Follow if a target remains, or Idle.
        /// </summary>
        protected override IEnumerator UpdatePathObstacle()
        {
            yield return null;

            while(true)
            {
                while(CoreManager.isPaused)
                    yield return null;

                if(TestOnPathObstacleDisabled())
                {
                    ResetPathObstacleTarget();

                    if(m_pNoiseTarget.isValid)
                        ActivateState(FSMStateType.SeekNoise);
                    else if(m_pTarget.isValid)
                        ActivateState(FSMStateType.Follow);
                    else ActivateState(FSMStateType.Idle);
                    
                    yield break;
                }

                if(!isInAttack)
                {
                    // The strike is only attempted within melee range; Attack itself still refuses
                    // while running or busy.
                    if(ObjectTools.Distance2(m_pPathObstacleTarget, this) <= chrData.meleeAttackRange)
                        Attack(AttackType.Melee, m_pPathObstacleTarget);
                    
                    UpdatePath();
                }

                yield return null;
            }
        }

        /// <summary>
        /// Stands still and strikes the attack target every 2 seconds at most. It ends on a dead or
        /// invalid target, on losing sight (which switches to Seek), or when the target moves away.
        /// </summary>
        protected override IEnumerator UpdateMeleeAttack()
        {
            yield return null;

            while(true)
            {
                while(CoreManager.isPaused)
                    yield return null;
                
                m_pMoveDirection = Vector3.zero;
                
                if(isInAttack)
                {
                    yield return null;
                    continue;
                }
                
                if(!m_pTarget.isValid || m_pTarget.entity.IsNull() || m_pTarget.entity.isDead)
                {
                    ResetTarget(FSMStateType.Idle);
                    yield break;
                }

                if(!CheckVisibleTarget(m_pTarget))
                {
                    ActivateState(m_pTarget.position, FSMStateType.Seek);
                    yield break;
                }
                
                // The extra 0.25 keeps the animal from flickering between states: it enters at
                // melee range or closer but leaves only beyond range plus 0.25, so with a range of
                // 2 it follows again past 2.25.
                if(m_pTargetDistance > chrData.meleeAttackRange + 0.25f)
                {
                    ActivateState(FSMStateType.Follow);
                    yield break;
                }
                
                if(m_pLastActionTime < CoreManager.time - 2f)
                    Attack(AttackType.Melee, m_pAttackTarget);

                yield return null;
            }
        }

        /// <summary>
        /// The flee path is requested before the first yield, so movement can start right away.
        /// When a path runs out, the animal searches again if the target is still within
        /// startFleeDistance and calms to Idle otherwise. With a distance of 15, a target 10 m away
        /// triggers another path and one 20 m away ends the flight.
        /// </summary>
        protected override IEnumerator UpdateFlee()
        {
            m_pPathController.StartSearchFleePath(m_pTarget.position, this);
            
            yield return null;
            
            m_pNotMoveTimer.Reset();

            while(true)
            {
                while(CoreManager.isPaused)
                    yield return null;
                
                if(TestOnChrTarget())
                    yield break;
                
                if(!m_pTarget.isValid || m_pNotMoveTimer.duration > 5f)
                {
                    ResetTarget(FSMStateType.Idle);
                    yield break;
                }

                while(isInAction || (!m_pPathController.isValid && m_pPathController.isSearching))
                {
                    m_pMoveDirection = Vector3.zero;
                    yield return null;
                }
                
                if(TestOnPathObstacle())
                    yield break;

                if(!m_pPathController.isValid)
                {
                    if(Vector3.Distance(position, m_pTarget.position) <= animalInfo.startFleeDistance)
                        m_pPathController.StartSearchFleePath(m_pTarget.position, this);
                    else
                    {
                        ResetTarget(FSMStateType.Idle);
                        yield break;
                    }
                }

                yield return null;
            }
        }
        
        /// <summary>
        /// Only visible animals get the animal highlight colour.
        /// </summary>
        public override void Highlight()
        {
            if(!visibility)
                return;

            Highlight(Consts.HC_ANIMAL);
        }
        
        public override int type
        {
            get { return Types.ENTITY_ANIMAL; }
        }
        
        /// <summary>
        /// Is null when the entity data is not AnimalData; the properties below dereference it and
        /// so depend on AnimalData being present.
        /// </summary>
        public AnimalData animalData
        {
            get { return entityData as AnimalData; }
        }
        
        public AnimalInfo animalInfo
        {
            get { return animalData.animalInfo; }
        }
        
        public AnimalType animalType
        {
            get { return animalData.animalType; }
            protected set { animalData.animalType = value; }
        }
        
        public bool forceAgressive
        {
            get { return animalData.forceAgressive; }
            protected set { animalData.forceAgressive = value; }
        }
        
        public bool isAgressive
        {
            get { return animalData.isAgressive; }
        }
        
        public bool isCoward
        {
            get { return animalData.isCoward; }
        }
    }
}
