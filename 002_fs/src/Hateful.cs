/*
 * An enemy component that loads its own audio clips on spawn and uses them for idle, attack and
 * footstep sounds. UpdateIdle is a coroutine that waits out pause and stun, looks for a target,
 * and hands control to Follow or Walk through ActivateState.
 */
using fs;
using UnityEngine;
using System.Collections;

namespace fs
{
	[AddComponentMenu("Fabrikam Games/Enemy/Piercer")]
	public class Hateful : Enemy 
	{
		public HatefulData hatefulData { get { return entityData as HatefulData; } }
		public override int subType { get { return Types.ENEMY_PIERCER; } }
		
		private AudioItemInfo m_pWalkSound2;
		protected float m_pNextIdleSoundTime;
		protected float C_ROTATION_SPEED = 2.0943952f;
		
		public Hateful()
		{
		}

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void UpdateAudio()
		{
			base.UpdateAudio();

			// While idle and past the cooldown, each call has a 5% chance to play; only a played
			// sound sets a new cooldown, so a miss retries next call.
			if(m_pActiveState == FSMStateType.Idle && m_pIdleSound != null && m_pNextIdleSoundTime < CoreManager.time)
			{
				if(Probability.Occurrence(0.05f))
				{
					m_pNextIdleSoundTime = CoreManager.time + Tools.RandomRangeDeviation(5.0f, 10.0f, 2.0f);
					AudioManager.PlayEffect(m_pIdleSound, center);
				}
			}
		}

		public override void Spawn(BaseEntityData data)
		{
			base.Spawn(data);

			// Runs after base.Spawn, so these are the last clip assignments made while spawning.
			m_pMelee1Sound = InfoManager.GetEnemyAudioInfo("piercer_melee_1");
			m_pDeathSound = InfoManager.GetEnemyAudioInfo("piercer_death");
			m_pIdleSound = InfoManager.GetEnemyAudioInfo("piercer_idle");
			m_pWalkSound = InfoManager.GetEnemyAudioInfo("piercer_walk");
			m_pWalkSound2 = InfoManager.GetEnemyAudioInfo("piercer_walk");
			m_pWalkRoarSound = InfoManager.GetEnemyAudioInfo("piercer_walk_roar");
		}
		
		protected override void PlayAttackAnimation()
		{
			// Every attack type except RangedNotInterruptible plays the melee animation, and only
			// that branch plays a sound.
			switch(m_pAttackType)
			{
			case AttackType.Melee:
			case AttackType.MeleeWeapon:
			case AttackType.RangedInterruptible:
			default:
				m_animator.Play("melee", 1);
				AudioManager.PlayEffect(m_actionAudioSource, m_pMelee1Sound);
				break;
			
			case AttackType.RangedNotInterruptible:
				m_animator.Play(AT_RANGED_ATTACK, 1);
				break;
			}
		}

		public override void OnFootStep(int leg)
		{
			AudioItemInfo audioItemInfo;

			// Leg 0 always uses the second walk clip; other legs roar three times in four while
			// following.
			if(leg == 0)
			{
				audioItemInfo = m_pWalkSound2;
			}
			else
			{
				if(m_pActiveState == FSMStateType.Follow && Probability.Occurrence(0.75f))
					audioItemInfo = m_pWalkRoarSound;
				else
					audioItemInfo = m_pWalkSound;
			}

			AudioManager.PlayFootStep(m_footStepsAudioSource, audioItemInfo);
		}
		
		protected override IEnumerator UpdateIdle()
		{
			yield return null;
			UpdatableTimer timer = new UpdatableTimer(Random.Range(0.0f, 2.0f));
			
			while(true)
			{
				while(CoreManager.isPaused) { yield return null; }
				while(isStuned) { yield return null; }
				
				m_pMoveDirection = Vector3.zero;
				
				// Capture is tried every frame before the timer check, so a found target always
				// wins over wandering.
				if(!m_pTarget.hasTarget)
				{
					TargetData td = TryCaptureTarget();
					
					if(td.hasTarget)
					{
						ActivateState(td, FSMStateType.Follow, false);
						yield break;
					}
				}
				
				// When the timer fires, the enemy walks 90% of the time and otherwise keeps
				// idling.
				if(!timer.Update(true, Random.Range(0.0f, 2.0f)))
				{
					yield return null;
					continue;
				}
				else if(Probability.Occurrence(0.9f))
				{
					ActivateState(FSMStateType.Walk);
					yield break;
				}

				yield return null;
			}
		}
	}
}
