/*
 * Pooled muzzle-flash effect. The static Spawn asks Effect to spawn one from the Muzzle pool, the
 * instance Spawn lights m_flashSource and schedules it to switch off after m_flashLifeTime
 * seconds, and Despawn turns the light off and returns the transform to the Muzzle pool.
 */
using UnityEngine;

namespace fs
{	
	[AddComponentMenu("Sample Games/Effects/Muzzle")]	
	public class Muzzle : Effect 
	{
		public Light m_flashSource;
		public float m_flashLifeTime = 1.0f;
		
		public override int subType
		{
			get
			{
				return Types.EFFECT_MUZZLE;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// The light starts off, so it shows only once Spawn enables it.
			m_flashSource.enabled = false;
		}
		
		public static void Spawn(Transform parent, Vector3 pos, EffectInfo info)
		{
			Effect.Spawn( parent, pos, PoolType.Muzzle, info);
		}

		public override void Spawn(BaseEntityData data)
		{
			base.Spawn(data);

            if(m_flashSource != null)
            {
				m_flashSource.enabled = true;

				StartCoroutine("FlashLightSwitchOff");
			}
		}

		public override void Despawn()
		{
			m_flashSource.enabled = false;

			base.Despawn();
			PoolManager.Despawn(PoolType.Muzzle, m_pTransform);
		}

		System.Collections.IEnumerator FlashLightSwitchOff()
		{
			yield return new WaitForSeconds(m_flashLifeTime);
			m_flashSource.enabled = false;
		}
	}//class
}//namespace
