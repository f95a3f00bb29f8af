/*
 * Base behaviour for hostile NPCs: a coroutine-driven state machine (Idle, Walk, Follow, Seek,
 * SeekNoise, PathObstacle, MeleeAttack, Dead and stubs) picks a move direction and a body
 * direction, and the Unity update callbacks turn them into motion, rotation and animator layer
 * weights. Update checks for a finished attack, runs UpdateFSM, classifies movement and drives the
 * animator; FixedUpdate measures velocity and moves the character; LateUpdate turns the body. Each
 * state coroutine writes m_pMoveDirection and m_pTargetBodyDirection every frame and leaves by
 * calling ActivateState or ResetTarget before yield break. Spawn registers the enemy with
 * NoiseManager as a listener, and death or despawn removes it.
 */
using UnityEngine;
using System.Collections;

using AI;

namespace fs
{
    [RequireComponent(typeof(Highlightable))]
    public abstract class Enemy : NPC
    {
        /// <summary>
        /// Used as a per-second Slerp factor in UpdateBody rather than as an angle: about 4.71, so
        /// at a delta of 0.0167 s each frame covers roughly 7.9% of the remaining turn.
        /// </summary>
        protected const float C_ROTATION_SPEED = 270.0f * Mathf.Deg2Rad;

        /// <summary>
        /// Animator layer indices for SetLayerWeight and Play; the attack layer is watched in
        /// Update to detect when an attack clip has ended.
        /// </summary>
        protected const int AL_ATTACK = 1;
        protected const int AL_RUN = 3;

        /// <summary>
        /// Animator state names on the attack layer; AT_IDLE is also the tag that marks the attack
        /// layer as having returned to rest.
        /// </summary>
        protected const string AT_MELEE_ATTACK = "melee_attack";
        protected const string AT_RANGED_ATTACK = "ranged_attack";
        protected const string AT_IDLE = "idle";

        protected AudioItemInfo m_pMelee1Sound;
        protected AudioItemInfo m_pDeathSound;
        protected AudioItemInfo m_pIdleSound;
        protected AudioItemInfo m_pWalkSound;
        protected AudioItemInfo m_pWalkRoarSound;

        /// <summary>
        /// Run weight eases toward its goal at 6 per second, and once it gets within 0.001 of 0 or
        /// 1 it snaps to that end so the layer weight fully settles.
        /// </summary>
        private const float C_WEIGHT_RUN_LERP_SPEED     = 6.00f;
        private const float C_WEIGHT_CROUCH_LERP_SPEED  = 8.00f;
        private const float C_WEIGHT_LERP_MIN           = 0.001f;
        private const float C_WEIGHT_LERP_MAX           = 0.999f;

        protected Enemy()
        {
        }

        /// <summary>
        /// Movement goes through the CharacterController: any separate collider is switched off,
        /// and rigidbody gravity is off because UpdateMove applies gravity itself.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            m_pCharacterController.enabled = true;
            if(m_pCollider != m_pCharacterController)
            {
                m_pCollider.enabled = false;
            }
            m_pRigidbody.useGravity = false;
        }

        /// <summary>
        /// Registering as a listener after base.Spawn lets NoiseManager report noises, which
        /// UpdateNoiseSearch then polls.
        /// </summary>
        public override void Spawn(BaseEntityData data)
        {
            base.Spawn(data);
            NoiseManager.ManageListener(this);
        }

        /// <summary>
        /// Unregisters from NoiseManager before base cleanup and then destroys the whole
        /// GameObject, so the component must not be used after this returns.
        /// </summary>
        public override void Despawn()
        {
            NoiseManager.UnmanageListener(this);
            base.Despawn();
            GameObject.Destroy(this.gameObject);
        }

        /// <summary>
        /// Returns false for a null reference; because Unity overrides == for its objects, an enemy
        /// whose GameObject is already destroyed also counts as null here.
        /// </summary>
        public static bool Despawn(Enemy enemy)
        { 
            if(enemy == null)
            {
                return false;
            }
            enemy.Despawn();
            return true;
        }

        /// <summary>
        /// Dying clears both the chase target and the noise target and stops noise listening;
        /// setting m_pActiveState to Dead directly, then running UpdateDead, leaves the state
        /// machine parked in a coroutine that only yields.
        /// </summary>
        public override void OnDie()
        {
            base.OnDie();
            EnableRagdoll();
            ResetTarget();
            ResetNoiseTarget();
            NoiseManager.UnmanageListener(this);
            m_pActiveState = FSMStateType.Dead;

            StartCoroutine("UpdateDead");

            if(m_pDeathSound != null)
            {
                AudioManager.PlayEffect(m_baseAudioSource, m_pDeathSound);
            }
        }

        /// <summary>
        /// While paused nothing runs, not even base.Update; when dead, base.Update still runs but
        /// attack bookkeeping, the FSM and animation are skipped.
        /// </summary>
        protected override void Update()
        {
            if(CoreManager.isPaused)
            {
                return;
            }

            base.Update();

            if(isDead)
            {
                return;
            }

            // An attack ends when the attack layer is not blending and its current state carries
            // the idle tag; FinishAction clears the action, and replaying idle resets the layer
            // for the next attack.
            if(isInAttack && !m_animator.IsInTransition(AL_ATTACK))
            {
                if(m_animator.GetCurrentAnimatorStateInfo(AL_ATTACK).IsTag(AT_IDLE))
                {
                    FinishAction();
                    m_animator.Play(AT_IDLE, AL_ATTACK);
                }
            }

            UpdateFSM();

            // Below half the crouch speed counts as standing, e.g. a crouchSpeed of 2 makes
            // anything under 1 unit/s Idle even with a move direction set.
            if(m_pMoveDirection == Vector3.zero || m_pSpeed < chrInfo.crouchSpeed * 0.5f)
            {
                m_pMovementType = MovementType.Idle;
            }
            else
            {
                m_pMovementType = (m_pRunning ? MovementType.Run : MovementType.Walk);
            }

            UpdateAnimation();
        }

        /// <summary>
        /// base.FixedUpdate runs before the pause and death check, while the distance refresh and
        /// movement are skipped in those cases.
        /// </summary>
        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if(CoreManager.isPaused || isDead)
            {
                return;
            }

            m_pTargetDistance = ChrTools.Distance(this, m_pTarget);
            UpdateMove();
        }

        protected override void LateUpdate()
        {
            if(CoreManager.isPaused)
            {
                return;
            }

            base.LateUpdate();

            if(isDead)
            {
                return;
            }

            UpdateBody();
        }

        /// <summary>
        /// Eases the facing toward m_pTargetBodyDirection and keeps the previous facing when the
        /// target direction is zero; the transform gets only a yaw rotation from the horizontal
        /// angle of the facing.
        /// </summary>
        protected virtual void UpdateBody()
        {
            if(m_pTargetBodyDirection != Vector3.zero)
            {
                m_pRealFaceDirection = Vector3.Slerp(m_pRealFaceDirection, m_pTargetBodyDirection, CoreManager.deltaTime * C_ROTATION_SPEED).normalized;
            }

            m_pRealFaceForward = m_pRealFaceDirection;
            m_pRealFaceRight = Consts.Q_RIGHT * m_pRealFaceForward;
            rotation = Quaternion.Euler(0.0f, Tools.HorizontalAngle(m_pRealFaceForward), 0.0f);
        }

        /// <summary>
        /// Velocity is measured from how far the transform actually moved since the previous fixed
        /// step, so m_pSpeed reflects collisions and blocking and not only the requested speed.
        /// </summary>
        protected virtual void UpdateMove()
        {
            if(isDead)
            {
                return;
            }

            m_pVelocity = (m_pTransform.position - m_pLastPosition) / CoreManager.fixedDeltaTime;
            m_pLocalVelocity = m_pTransform.InverseTransformDirection(m_pVelocity);
            // Dropping the local vertical part makes m_pSpeed a horizontal speed, so falling alone
            // never counts as moving.
            m_pLocalVelocity.y = 0.0f;
            m_pSpeed = m_pLocalVelocity.magnitude;

            m_pLastPosition = m_pTransform.position;

            UpdateTimers();
            // Blends run and walk speeds by the animation weights, e.g. walk 2, run 6 and run
            // weight 0.25 give 0.25*6 + 0.75*2 = 3.
            float moveSpeed = (m_pRunWeight * chrInfo.runSpeed + m_pWalkWeight * chrInfo.walkSpeed);
            if(m_pCharacterController.enabled)
            {
                Vector3 move = Vector3.zero;
                if(m_pMoveDirection != Vector3.zero)
                {
                    move = m_pMoveDirection.normalized * Time.fixedDeltaTime * moveSpeed;
                }
                // Gravity is added as a fixed per-step displacement and not as accumulated
                // velocity; with gravity -9.81 and a 0.02 s step that is about 0.196 units down
                // each step.
                move += Physics.gravity * Time.fixedDeltaTime;
                move += new Vector3(0.0f, 0.000001f, 0.0f) * CoreManager.fixedDeltaTime;
                m_pCharacterController.Move(move);
            }
            else if(m_pCollider.enabled)
            {
                Vector3 move = m_pMoveDirection * moveSpeed;
                Vector3 diffVelocity = move - m_pRigidbody.velocity;
                // With rigidbody gravity on, the vertical difference is ignored so the steering
                // force does not fight gravity.
                if(m_pRigidbody.useGravity)
                {
                    diffVelocity.y = 0.0f;
                }
                m_pRigidbody.AddForce(diffVelocity * 50.0f, ForceMode.Acceleration);
            }
        }

        protected override void UpdateAnimation()
        {
            // The run target is 1 only when the movement type is Run and the measured speed
            // exceeds walkSpeed, so a blocked runner blends back to walking.
            m_pRunWeight = Mathf.Lerp(m_pRunWeight, (m_pMovementType == MovementType.Run && m_pSpeed > chrInfo.walkSpeed) ? 1.0f : 0.0f, CoreManager.deltaTime * C_WEIGHT_RUN_LERP_SPEED);
            if(m_pRunWeight < C_WEIGHT_LERP_MIN)
            {
                m_pRunWeight = 0.0f;
            }
            else if(m_pRunWeight > C_WEIGHT_LERP_MAX)
            {
                m_pRunWeight = 1.0f;
            }

            // Walk and run weights always sum to 1.
            m_pWalkWeight = Mathf.Clamp01(1.0f - m_pRunWeight);

            if(m_animator != null && m_animator.enabled)
            {
                m_animator.SetBool("dead", isDead);
                m_animator.SetBool("moving", isMoving);

                m_animator.SetLayerWeight(AL_WALK, m_pWalkWeight);
                m_animator.SetLayerWeight(AL_RUN, m_pRunWeight);
                m_animator.SetLayerWeight(AL_ATTACK, isInAttack ? 1.0f : 0.0f);
            }

            base.UpdateAnimation();
        }

        protected virtual bool RangedAttack(BaseObject target)
        {
            return false;
        }

        /// <summary>
        /// Forwards to the overload that takes a layer mask, using the AI melee mask.
        /// </summary>
        protected virtual bool MeleeAttack(Transform hand, BaseObject target)
        {
            return MeleeAttack(hand, Consts.LM_AI_MELEE, target);
        }

        /// <summary>
        /// Every attack type except RangedNotInterruptible plays melee_1, because the default label
        /// shares the melee case.
        /// </summary>
        protected virtual void PlayAttackAnimation()
        {
            switch(m_pAttackType)
            {
                case AttackType.Melee:
                case AttackType.MeleeWeapon:
                default:
                    m_animator.Play("melee_1", AL_ATTACK);
                    break;

                case AttackType.RangedNotInterruptible:
                    m_animator.Play(AT_RANGED_ATTACK, AL_ATTACK);
                    break;
            }
        }

        /// <summary>
        /// Refuses to start while another non-attack action runs or while an attack that cannot be
        /// interrupted is playing; only Melee and RangedNotInterruptible are accepted here.
        /// m_pLastActionTime feeds the three-second cooldown in UpdateMeleeAttack.
        /// </summary>
        protected virtual void Attack(AttackType type, BaseObject target)
        {
            if(isInNotAttackAction || (isInAttack && !isInterruptibleAttack))
            {
                return;
            }
            if(type != AttackType.Melee && type != AttackType.RangedNotInterruptible)
            {
                return;
            }

            m_pAttackType = type;
            m_pAction = ActionType.Attack;
            SetActionTarget(target);
            PlayAttackAnimation();
            m_pLastActionTime = CoreManager.time;
        }

        /// <summary>
        /// i selects the hand pivot for a melee hit and is not used for ranged attacks; the target
        /// is the one stored by SetActionTarget in Attack.
        /// </summary>
        private void OnAttack(int i)
        {
            if(m_pAttackType == AttackType.Melee || m_pAttackType == AttackType.MeleeWeapon)
            {
                MeleeAttack(m_handsPivots[i], m_pActionTarget);
            }
            else if(m_pAttackType == AttackType.RangedNotInterruptible || m_pAttackType == AttackType.RangedInterruptible)
            {
                RangedAttack(m_pActionTarget);
            }
        }

        private void OnAttackFinish(int i)
        {
        }

        /// <summary>
        /// Hits from a hostile character other than the current target make the enemy drop its
        /// target and seek the attacker's position, unless it is stunned, dying or dead.
        /// </summary>
        public override void OnHit(HitData hit)
        {
            if(hit == null)
            {
                return;
            }

            base.OnHit(hit);

            if(!isStuned && !chrData.isDying && !isDead)
            {
                if(hit.sender != null && hit.sender is Chr)
                {
                    if(!m_pTarget.IsSameTarget(hit.sender))
                    {
                        Chr chr = hit.sender as Chr;
                        if(IsEnemy(chr.faction))
                        {
                            ResetTarget();
                            ActivateState(hit.sender.position, FSMStateType.Seek);
                        }
                    }
                }
            }

            // Blood decals are applied for any positive damage, including hits on an already dead
            // body.
            if(hit.damageData.damage > 0.0f)
            {
                DecalManager.Splat(this, hit);
            }
        }

        /// <summary>
        /// Handles another character's faction-change signal whose first optional value carries the
        /// new faction; returns false for a non-character sender, another signal or no payload.
        /// </summary>
        protected override Value OnOtherChrFactionChange(CoreObject sender, int signalType, params Value[] optional)
        {
            Chr chr = sender as Chr;
            if(chr == null || signalType != Chr.ON_FACTION_CHANGE || optional.Length < 1)
            {
                return false;
            }
            Faction faction = (Faction)optional[0].ToInt();

            // Acts only when hostility flips: IsEnemy of the character itself and IsEnemy of the
            // signalled faction disagree.
            if(IsEnemy(chr) != IsEnemy(faction))
            {
                // A chased character that changes side is dropped and the enemy returns to Idle.
                if(m_pTarget.hasTarget && m_pTarget.chr != null && m_pTarget.chr == chr)
                {
                    ResetTarget(FSMStateType.Idle);
                }
                // For a character that is no longer hostile, UnmanageIgnoredNoiseSource is called
                // for it, and also for the player's vehicle when that character is the player
                // driving it.
                if(!IsEnemy(faction))
                {
                    UnmanageIgnoredNoiseSource(chr as INoiseSource);
                    if(Player.instance != null && Player.instance == chr && Player.instance.isInVehicle)
                    {
                        UnmanageIgnoredNoiseSource(Player.instance.parentVehicle);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Recovers from an empty state: stub states switch to None, and the next Update call turns
        /// that into Idle.
        /// </summary>
        protected override void UpdateFSM()
        {
            if(m_pActiveState == FSMStateType.None)
            {
                ActivateState(FSMStateType.Idle);
            }
        }

        /// <summary>
        /// Picks the nearest noise source around center that is not in the ignored list and passes
        /// it to OnNoise; disabled or stunned enemies skip the search.
        /// </summary>
        public override void UpdateNoiseSearch()
        {
            if(!enable || isStuned)
            {
                return;
            }

            NoiseData data;
            if(NoiseManager.TryGetNearNoiseSource(center, m_pIgnoredNoiseSources, out data))
            {
                OnNoise(data);
            }
        }

        /// <summary>
        /// Works through a blocking entity: walks toward the closest point of its bounds until
        /// within melee range, then attacks it, and turns to face it while an attack plays.
        /// </summary>
        protected override IEnumerator UpdatePathObstacle()
        {
            yield return null;
            while(true)
            {
                while(CoreManager.isPaused) yield return null;

                m_pMoveDirection = Vector3.zero;

                if(TestOnChrTarget())
                {
                    yield break;
                }

                // Once the obstacle is gone or destroyed, the enemy resumes Follow if it still has
                // a valid target, otherwise Idle, and the obstacle reference is cleared.
                if(m_pPathObstacleTarget == null || m_pPathObstacleTarget.isDead)
                {
                    if(m_pTarget.isValid)
                    {
                        ActivateState(FSMStateType.Follow);
                    }
                    else
                    {
                        ActivateState(FSMStateType.Idle);
                    }
                    
                    ResetPathObstacleTarget();
                    yield break;
                }
                if(!isInAttack)
                {
                    float distance = ObjectTools.Distance2(this, m_pPathObstacleTarget);
                    if(distance > chrData.meleeAttackRange)
                    {
                        m_pMoveDirection = Tools.HorizontalNormalize(m_pPathObstacleTarget.boundsCollider.ClosestPointOnBounds(center) - center);
                    }
                    else
                    {
                        Attack(AttackType.Melee, m_pPathObstacleTarget);
                    }
                    UpdatePath();
                }
                else
                {
                    m_pTargetBodyDirection = Tools.HorizontalNormalize(m_pPathObstacleTarget.position - position);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Stands still and tries to capture a target every frame; each time timer.Update reports
        /// true, with a new period drawn from RandomRangeDeviation(6, 9), there is a 0.4 chance to
        /// start a random walk.
        /// </summary>
        protected override IEnumerator UpdateIdle()
        {
            yield return null;
            UpdatableTimer timer = new UpdatableTimer(Tools.RandomRangeDeviation(6.0f, 9.0f));
            while(true)
            {
                while(CoreManager.isPaused) yield return null;

                while(isStuned) yield return null;


                m_pMoveDirection = Vector3.zero;
                if(!m_pTarget.hasTarget)
                {
                    TargetData td = TryCaptureTarget();
                    if(td.hasTarget)
                    {
                        ActivateState(td, FSMStateType.Follow, false);
                        yield break;
                    }
                }

                if(!timer.Update(true, Tools.RandomRangeDeviation(6.0f, 9.0f)))
                {
                    yield return null;
                    continue;
                }

                if(Probability.Occurrence(0.4f))
                {
                    ActivateState(FSMStateType.Walk);
                    yield break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Terminal state started by OnDie; it only yields so that no other state coroutine drives
        /// the body.
        /// </summary>
        protected override IEnumerator UpdateDead()
        {
            yield return null;
            while(true)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Sleep, Patrol, Defend and RangedAttack are not used by this class: each switches to None
        /// on its first resumption, and UpdateFSM then selects Idle.
        /// </summary>
        protected override IEnumerator UpdateSleep()
        {
            yield return null;
            ActivateState(FSMStateType.None);
            yield break;
        }

        protected override IEnumerator UpdatePatrol()
        {
            yield return null;
            ActivateState(FSMStateType.None);
            yield break;
        }

        protected override IEnumerator UpdateDefend()
        {
            yield return null;
            ActivateState(FSMStateType.None);
            yield break;
        }

        /// <summary>
        /// Chases the current target and waits without moving while an action runs or while a path
        /// search has no valid path yet.
        /// </summary>
        protected override IEnumerator UpdateFollow()
        {
            yield return null;

            UpdatableTimer notMoveTimer = new UpdatableTimer(float.PositiveInfinity);

            while(true)
            {
                while(CoreManager.isPaused) yield return null;

                while(isInAction || (!m_pPathController.isValid && m_pPathController.isSearching))
                {
                    m_pMoveDirection = Vector3.zero;
                    yield return null;
                }

                // The stuck timer grows only while the measured speed stays under
                // minSpeedThreshold and is reset by any real movement; more than 5 s of being
                // stuck abandons the target.
                if(m_pSpeed < chrInfo.minSpeedThreshold)
                {
                    notMoveTimer.Update();
                }
                else
                {
                    notMoveTimer.Reset();
                }

                // Transitions are checked in priority order: attack, a character target, giving
                // up, losing sight (seek last known position), then a blocking obstacle.
                if(TestOnAttack()) yield break;

                if(TestOnChrTarget())
                {
                    yield break;
                }

                if(!m_pTarget.isValid || notMoveTimer.duration > 5.0f)
                {
                    ResetTarget(FSMStateType.Idle);
                    yield break;
                }

                if(!CheckVisibleTarget(m_pTarget))
                {
                    ActivateState(m_pTarget.position, FSMStateType.Seek);
                    yield break;
                }

                if(TestOnPathObstacle()) yield break;

                // Follows the path direction when a path exists, otherwise heads straight at the
                // target on the horizontal plane.
                m_pMoveDirection = m_pPathController.isValid ? m_pPathController.targetDirection : Tools.HorizontalNormalize(m_pTarget.position - position);
                if(m_pMoveDirection != Vector3.zero)
                {
                    m_pTargetBodyDirection = m_pMoveDirection;
                }

                UpdatePath();

                yield return null;
            }
        }

        /// <summary>
        /// Walks toward a heard noise; the stuck timer is updated before waiting on actions or path
        /// searches, the reverse of the order in Follow and Seek.
        /// </summary>
        protected override IEnumerator UpdateSeekNoise()
        {
            yield return null;

            UpdatableTimer notMoveTimer = new UpdatableTimer(float.PositiveInfinity);

            while(true)
            {
                while(CoreManager.isPaused) yield return null;

                if(m_pSpeed < chrInfo.minSpeedThreshold)
                {
                    notMoveTimer.Update();
                }
                else
                {
                    notMoveTimer.Reset();
                }

                while(isInAction || (!m_pPathController.isValid && m_pPathController.isSearching))
                {
                    m_pMoveDirection = Vector3.zero;
                    yield return null;
                }

                // Arrival means no valid path and a horizontal squared distance under 1, i.e.
                // within 1 unit; e.g. offsets of 0.6 and 0.7 give 0.85 and end the search.
                if(!m_pTarget.isValid ||
                    (!m_pPathController.isValid && Vector3.SqrMagnitude(Tools.HorizontalPosition(m_pTarget.position) - Tools.HorizontalPosition(position)) < 1.0f) ||
                    notMoveTimer.duration > 5.0f)
                {
                    ResetTarget(FSMStateType.Idle);
                    yield break;
                }

                if(TestOnPathObstacle()) yield break;
                

                if(TestOnAttack()) yield break;

                if(TestOnChrTarget()) yield break;

                if(TestOnFollow(m_pTarget)) yield break;

                // Source noises need extra checks: a source already in the ignored list ends the
                // search at once.
                if(m_pNoiseTarget.type == NoiseType.Source)
                {
                    if(m_pIgnoredNoiseSources.Contains(m_pNoiseTarget.source))
                    {
                        ResetNoiseTarget();
                        ResetTarget(FSMStateType.Idle);
                        yield break;
                    }

                    bool sourceIgnored = false;
                    Chr chr = m_pNoiseTarget.source as Chr;
                    // A visible source that is not a hostile character, and is not the vehicle the
                    // player drives, is added to the ignored list; the enemy looks toward it and
                    // targets its own position, which ends the search by the arrival test once no
                    // path is valid.
                    if(chr == null || !IsEnemy(chr))
                    {
                        if(Player.instance == null || !Player.instance.isInVehicle || m_pNoiseTarget.source != Player.instance.parentVehicle)
                        {
                            if(ObjectTools.SimpleVisibleCheck(this, m_pNoiseTarget.source as Entity, Consts.LM_AI_VISIBLE_OBSTACLES))
                            {
                                ManageIgnoredNoiseSource(m_pNoiseTarget.source);
                                m_pTargetBodyDirection = Tools.HorizontalNormalize(m_pNoiseTarget.position - position);
                                SetTarget(position);
                                m_pNoiseTarget = NoiseData.none;
                                sourceIgnored = true;
                            }
                        }
                    }
                    if(!sourceIgnored)
                    {
                        // When the noise is beyond the maximum noise distance or farther than its
                        // own recorded distance, its position becomes a plain point target and the
                        // noise data is cleared, so these checks do not run for it again.
                        float targetDistance = Vector3.Distance(m_pNoiseTarget.position, center);
                        if(targetDistance > Consts.C_MAX_NOISE_DISTANCE
                            || targetDistance > m_pNoiseTarget.distance)
                        {
                            SetTarget(m_pNoiseTarget.position);
                            m_pNoiseTarget = NoiseData.none;
                        }
                    }
                }

                m_pMoveDirection = m_pPathController.isValid ? m_pPathController.targetDirection : Tools.HorizontalNormalize(m_pTarget.position - position);
                if(m_pMoveDirection != Vector3.zero)
                {
                    m_pTargetBodyDirection = m_pMoveDirection;
                }

                UpdatePath();

                yield return null;
            }
        }

        /// <summary>
        /// Like Follow, but heads for a remembered position; only a character target or a path
        /// obstacle interrupts it before arrival, the stuck timeout or target loss returns it to
        /// Idle.
        /// </summary>
        protected override IEnumerator UpdateSeek()
        {
            yield return null;
            UpdatableTimer notMoveTimer = new UpdatableTimer(float.PositiveInfinity);

            while(true)
            {
                while(CoreManager.isPaused) yield return null;

                if(TestOnChrTarget()) yield break;

                while(isInAction || (!m_pPathController.isValid && m_pPathController.isSearching))
                {
                    m_pMoveDirection = Vector3.zero;
                    yield return null;
                }

                if(m_pSpeed < chrInfo.minSpeedThreshold)
                {
                    notMoveTimer.Update();
                }
                else
                {
                    notMoveTimer.Reset();
                }

                if(!m_pTarget.isValid ||
                    (!m_pPathController.isValid && Vector3.SqrMagnitude(Tools.HorizontalPosition(m_pTarget.position) - Tools.HorizontalPosition(position)) < 1.0f) ||
                    notMoveTimer.duration > 5.0f)
                {
                    ResetTarget(FSMStateType.Idle);
                    yield break;
                }

                if(TestOnPathObstacle()) yield break;

                m_pMoveDirection = m_pPathController.isValid ? m_pPathController.targetDirection : Tools.HorizontalNormalize(m_pTarget.position - position);
                if(m_pMoveDirection != Vector3.zero)
                {
                    m_pTargetBodyDirection = m_pMoveDirection;
                }

                UpdatePath();

                yield return null;
            }
        }

        /// <summary>
        /// Picks a random point 2 to 8 units away, faces the returned direction and sets that point
        /// as the target; unlike the other movement states it moves only along
        /// m_pPathController.targetDirection, with no straight-line fallback.
        /// </summary>
        protected override IEnumerator UpdateWalk()
        {
            yield return null;

            UpdatableTimer notMoveTimer = new UpdatableTimer(float.PositiveInfinity);

            Vector3 pos, dir;
            ChrTools.GetRandomMovePosition(this, UnityEngine.Random.Range(2.0f, 8.0f), out pos, out dir);
            m_pTargetBodyDirection = dir;
            m_pMoveDirection = Vector3.zero;
            SetTarget(pos);
            yield return null;

            while(true)
            {
                while(CoreManager.isPaused) yield return null;

                if(TestOnChrTarget()) yield break;

                while(isInAction || (!m_pPathController.isValid && m_pPathController.isSearching))
                {
                    m_pMoveDirection = Vector3.zero;
                    yield return null;
                }

                if(m_pSpeed < chrInfo.minSpeedThreshold)
                {
                    notMoveTimer.Update();
                }
                else
                {
                    notMoveTimer.Reset();
                }

                if(!m_pTarget.isValid ||
                    (!m_pPathController.isValid && Vector3.SqrMagnitude(Tools.HorizontalPosition(m_pTarget.position) - Tools.HorizontalPosition(position)) < 1.0f) ||
                    notMoveTimer.duration > 5.0f)
                {
                    ResetTarget(FSMStateType.Idle);
                    yield break;
                }

                m_pMoveDirection = m_pPathController.targetDirection;
                if(m_pMoveDirection != Vector3.zero)
                {
                    m_pTargetBodyDirection = m_pMoveDirection;
                }
                yield return null;
            }
        }

        protected override IEnumerator UpdateRangedAttack()
        {
            yield return null;
            ActivateState(FSMStateType.None);
            yield break;
        }

        /// <summary>
        /// Stands and attacks the target, waiting while an attack animation plays.
        /// </summary>
        protected override IEnumerator UpdateMeleeAttack()
        {
            yield return null;
            while(true)
            {
                while(CoreManager.isPaused) yield return null;

                m_pMoveDirection = Vector3.zero;
                if(isInAttack)
                {
                    yield return null;
                    continue;
                }

                if(!m_pTarget.isValid)
                {
                    ResetTarget(FSMStateType.Idle);
                    yield break;
                }

                if(!CheckVisibleTarget(m_pTarget))
                {
                    ActivateState(m_pTarget.position, FSMStateType.Seek);
                    yield break;
                }

                if(!isInAttack)
                {
                    float distance = ChrTools.Distance(this, m_pTarget);
                    // The extra 0.25 keeps a target just at the edge of melee range from toggling
                    // between this state and Follow.
                    if(distance > chrData.meleeAttackRange + 0.25f)
                    {
                        ActivateState(FSMStateType.Follow);
                        yield break;
                    }
                }

                Entity e = m_pTarget.entity;
                if(e == null || e.isDead)
                {
                    ResetTarget(FSMStateType.Idle);
                    yield break;
                }

                m_pTargetBodyDirection = Tools.HorizontalNormalize(m_pTarget.position - position);
                // Attacks at most once every 3 s, measured from the time of the last Attack call.
                if(!isInAttack && m_pLastActionTime < CoreManager.time - 3.0f)
                {
                    Attack(AttackType.Melee, m_pAttackTarget);
                }

                yield return null;
            }
        }

        public override int type { get { return Types.ENTITY_ENEMY; } }
        /// <summary>
        /// Evaluates to null when the entity data is not EnemyData, and enemyInfo then throws.
        /// </summary>
        public EnemyData enemyData { get { return entityData as EnemyData; } }
        public EnemyInfo enemyInfo { get { return enemyData.enemyInfo; } }
    }
}
