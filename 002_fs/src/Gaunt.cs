/*
 * Gaunt is an enemy that adds spit attacks to the base melee behaviour: a small random chance each
 * FSM update grants it up to four spits, and while any remain it counts as a ranged attacker.
 * Bullet hits raise that chance, so a Gaunt that is shot spits more often. Its own Follow state
 * switches to MeleeAttack or RangedAttack by distance, and RangedAttack spends one spit per attack
 * until none remain. It also loads its sounds on spawn and plays them on attacks, on footsteps and
 * at random moments while idle.
 */
using UnityEngine;
using System.Collections;

using AI;

namespace fs
{
    [AddComponentMenu("CyroZo/Enemy/Gaunt")]
    public class Gaunt : Enemy
    {
        /// <summary>
        /// Remaining spits; RangedAttack lowers it with a floor of 0, and UpdateFSM occasionally
        /// sets it to a new value from 0 to 4.
        /// </summary>
        private int m_pSpitAttempts;
        /// <summary>
        /// Extra per-update spit chance added by bullet hits, capped at 0.04; only OnHit changes
        /// it, so it does not decay.
        /// </summary>
        private float m_pAgressiveSpitChance;

        private float m_pNextIdleSoundTime;

        private AudioItemInfo m_pSpitSound;

        /// <summary>
        /// Flips on each right footstep so that only every second right step plays a sound.
        /// </summary>
        private bool m_pСoupleSteps = true;

        public Gaunt()
            : base()
        {
        }

        /// <summary>
        /// Sounds are looked up after base.Spawn, so they are only set once the enemy has been
        /// spawned.
        /// </summary>
        public override void Spawn(BaseEntityData data)
        {
            base.Spawn(data);

            m_pMelee1Sound = InfoManager.GetEnemyAudioInfo("gaunt_melee");
            m_pSpitSound = InfoManager.GetEnemyAudioInfo("gaunt_spit");
            m_pDeathSound = InfoManager.GetEnemyAudioInfo("gaunt_death");
            m_pIdleSound = InfoManager.GetEnemyAudioInfo("gaunt_idle");
            m_pWalkSound = InfoManager.GetEnemyAudioInfo("gaunt_walk");
            m_pWalkRoarSound = InfoManager.GetEnemyAudioInfo("gaunt_walk_roar");
        }

        protected override void PlayAttackAnimation()
        {
            switch(m_pAttackType)
            {
                case AttackType.Melee:
                case AttackType.MeleeWeapon:
                default:
                    m_animator.Play("melee_1", AL_ATTACK);
                    AudioManager.PlayEffect(m_actionAudioSource, m_pMelee1Sound);
                    break;

                case AttackType.RangedNotInterruptible:
                    m_animator.Play(AT_RANGED_ATTACK, AL_ATTACK);
                    AudioManager.PlayEffect(m_actionAudioSource, m_pSpitSound);
                    break;
            }
        }

        /// <summary>
        /// The value passed to Probability.Occurrence is 0.0005 to 0.001 plus the aggression bonus,
        /// at most 0.041; on success the spit count is drawn from Random.Range(0, 5), whose integer
        /// upper bound is exclusive, so 0 to 4, and a draw of 0 removes the ranged option.
        /// </summary>
        protected override void UpdateFSM()
        {
            base.UpdateFSM();

            if(Probability.Occurrence(UnityEngine.Random.Range(0.0005f, 0.001f) + m_pAgressiveSpitChance))
            {
                m_pSpitAttempts = UnityEngine.Random.Range(0, 5);
            }
        }

        protected override void UpdateAudio()
        {
            base.UpdateAudio();
            // Idle sounds are limited by time and chance: after the cooldown has passed each call
            // has a 0.08 chance, and a played sound sets the next earliest time 3.5 to 7.5 s
            // ahead.
            if(m_pActiveState == FSMStateType.Idle && m_pIdleSound != null
                && m_pNextIdleSoundTime < CoreManager.time && Probability.Occurrence(0.08f))
            {
                m_pNextIdleSoundTime = CoreManager.time + Tools.RandomRangeDeviation(3.5f, 7.5f);
                AudioManager.PlayEffect(m_pIdleSound, center);
            }
        }

        public override void OnHit(HitData hit)
        {
            if(hit == null)
            {
                return;
            }

            base.OnHit(hit);

            // Only hits that carry bullet data add 0.0075, e.g. five such hits give 0.0375 and the
            // sixth reaches the 0.04 cap.
            if(hit.bulletData != null)
            {
                m_pAgressiveSpitChance = Mathf.Clamp(m_pAgressiveSpitChance + 0.0075f, 0.0f, 0.04f);
            }
        }

        public override void OnFootStep(int leg)
        {
            if(leg == CharacterFootStepFlag.Right)
            {
                if(m_pСoupleSteps)
                {
                    // During Follow, steps use the roar variant with a 0.8 chance, otherwise the
                    // plain walk sound.
                    AudioItemInfo stepSound = (m_pActiveState == FSMStateType.Follow && Probability.Occurrence(0.8f)) ? m_pWalkRoarSound : m_pWalkSound;
                    AudioManager.PlayFootStep(m_footStepsAudioSource, stepSound);
                }

                m_pСoupleSteps = !m_pСoupleSteps;
            }
        }

        /// <summary>
        /// Same as the base idle but restless: the timer period comes from RandomRangeDeviation(3,
        /// 5) and each expiry starts a walk with a 0.7 chance.
        /// </summary>
        protected override IEnumerator UpdateIdle()
        {
            yield return null;
            UpdatableTimer timer = new UpdatableTimer(Tools.RandomRangeDeviation(3.0f, 5.0f));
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

                if(!timer.Update(true, Tools.RandomRangeDeviation(3.0f, 5.0f)))
                {
                    yield return null;
                    continue;
                }

                if(Probability.Occurrence(0.7f))
                {
                    ActivateState(FSMStateType.Walk);
                    yield break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Spits at the attack target while standing still, leaving for Follow when the spits run
        /// out or the target leaves range, Seek when sight is lost and Idle when the target dies.
        /// </summary>
        protected override IEnumerator UpdateRangedAttack()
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

                if(m_pAttackTarget == null)
                {
                    if(m_pTarget.isValid)
                    {
                        ActivateState(FSMStateType.Follow);
                    }
                    else
                    {
                        ResetTarget(FSMStateType.Idle);
                    }
                    yield break;
                }

                if(!isRangedAttacker)
                {
                    ActivateState(FSMStateType.Follow);
                    yield break;
                }

                if(!CheckVisibleTarget(m_pTarget))
                {
                    ActivateState(m_pTarget.position, FSMStateType.Seek);
                    yield break;
                }

                Chr chr = m_pTarget.chr;
                if(chr == null || chr.isDead)
                {
                    ResetTarget(FSMStateType.Idle);
                    yield break;
                }

                m_pTargetBodyDirection = Tools.HorizontalNormalize(m_pTarget.position - position);
                if(!isInAttack)
                {
                    float distance = ChrTools.Distance(this, m_pTarget);
                    if(distance > chrData.rangedAttackRange + 0.25f)
                    {
                        ActivateState(FSMStateType.Follow);
                        yield break;
                    }

                    // A 0.05 chance per attack decision to break off into Follow, which may
                    // approach into melee range or come straight back here.
                    if(Probability.Occurrence(0.05f))
                    {
                        ActivateState(FSMStateType.Follow);
                        yield break;
                    }

                    // Attack ignores this call while a non-interruptible attack is still playing.
                    Attack(AttackType.RangedNotInterruptible, m_pAttackTarget);
                }

                yield return null;
            }
        }

        /// <summary>
        /// Fires one projectile from the barrel at the target, or along the current facing when
        /// there is no target; the spit is counted and true is returned even when no bullet data is
        /// created.
        /// </summary>
        protected override bool RangedAttack(BaseObject target)
        {
            BulletData bulletData = chrData.CreateBulletData();
            if(bulletData != null)
            {
                if(target != null)
                {
                    Bullet.Spawn(bulletData, new TargetData(target), this, m_barrel.position);
                }
                else
                {
                    TargetData td = new TargetData();
                    td.SetDirectionTarget(faceDirectionForward);
                    Bullet.Spawn(bulletData, td, this, m_barrel.position);
                }
            }

            --m_pSpitAttempts;
            if(m_pSpitAttempts < 0)
            {
                m_pSpitAttempts = 0;
            }
            return true;
        }

        /// <summary>
        /// Unlike the base Follow this version does not wait out pauses, and picks attacks by
        /// distance itself: within melee range it goes to MeleeAttack, and with spits left, the
        /// target visible and the distance inside [rangedAttackRangeMin, rangedAttackRange] it goes
        /// to RangedAttack.
        /// </summary>
        protected override IEnumerator UpdateFollow()
        {
            yield return null;

            UpdatableTimer notMoveTimer = new UpdatableTimer(float.PositiveInfinity);

            while(true)
            {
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

                // Visibility is checked once here and reused for both the ranged-attack decision
                // and the switch to Seek.
                bool targetIsVisible = CheckVisibleTarget(m_pTarget);

                if(m_pTarget.hasTarget)
                {
                    float distance = ChrTools.Distance(this, m_pTarget);
                    if(distance <= chrData.meleeAttackRange)
                    {
                        m_pMoveDirection = Vector3.zero;
                        SetAttackTarget(m_pTarget.target);
                        ActivateState(FSMStateType.MeleeAttack);
                        yield break;
                    }
                    else if(isRangedAttacker && distance <= chrData.rangedAttackRange &&
                        distance >= chrData.rangedAttackRangeMin && targetIsVisible)
                    {
                        m_pMoveDirection = Vector3.zero;
                        SetAttackTarget(m_pTarget.target);
                        ActivateState(FSMStateType.RangedAttack);
                        yield break;
                    }
                }

                if(!m_pTarget.isValid || notMoveTimer.duration > 5.0f)
                {
                    ResetTarget(FSMStateType.Idle);
                    yield break;
                }

                if(!targetIsVisible)
                {
                    ActivateState(m_pTarget.position, FSMStateType.Seek);
                    yield break;
                }

                // Checks the current path segment, or a straight line to the target when there is
                // no path, for a blocking entity; only an entity that can be hit sends the Gaunt
                // into PathObstacle.
                Line currentPath = m_pPathController.isValid ? m_pPathController.currentPathSegment : new Line(position, m_pTarget.position);
                BaseEntity obstacle = ChrTools.GetMovementObstacle(this, currentPath);
                if(obstacle != null)
                {
                    Entity entity = obstacle as Entity;
                    if(entity != null && entity.canHit)
                    {
                        SetPathObstacleTarget(entity);
                        ActivateState(FSMStateType.PathObstacle);
                        yield break;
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

        public override int subType { get { return Types.ENEMY_GAUNT; } }
        public GauntData gauntData { get { return entityData as GauntData; } }
        /// <summary>
        /// Ranged attacks are allowed only while spits remain, so Follow and RangedAttack both
        /// depend on the count set in UpdateFSM.
        /// </summary>
        protected override bool isRangedAttacker { get { return m_pSpitAttempts > 0; } }
    }
}
