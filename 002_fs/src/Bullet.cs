/*
 * Base for pooled projectiles. The static Spawn takes a bullet from the pool, places it at the
 * muzzle, applies spread based on accuracy, weapon skill and the shooter's ailments, then hands it
 * the bullet data and links it to the shooter. Subclasses move it each frame and call Despawn,
 * which returns it to the pool. The link lets OnDestroyLinks drop the parent reference when the
 * shooter goes away.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
	public abstract class Bullet : BaseEntity, IPoolable
	{
		protected bool m_pRicocheted				= false;
		protected float m_pTraveledDistance			= 0.0f;

		protected Entity m_pParent					= null;

		protected PoolData m_pPoolData				= PoolData.none;

		protected Vector3 m_pSourcePosition;
		/// <summary>
		/// Start of the segment swept for hits in the current frame; seeded from the source
		/// position on spawn.
		/// </summary>
		protected Vector3 m_pPrevPoint;

		public override int type					{ get { return Types.ENTITY_BULLET; } }

		public BulletData bulletData				{ get { return baseEntityData as BulletData; } }
		public BulletInfo bulletInfo				{ get { return bulletData.bulletInfo; } }

		public override void Spawn(BaseEntityData data)
		{
			base.Spawn(data);

			m_pPrevPoint						= m_pSourcePosition;
		}

		public virtual void Spawn(PoolData poolData)
		{
			m_pPoolData							= poolData;
		}

		public override void Despawn()
		{
			base.Despawn();

			if (m_pPoolData.isValid)
				PoolManager.Despawn(m_pPoolData.type, gameObject.transform);
		}

		public static Bullet Spawn(BulletData bulletData, TargetData targetData, Entity parent, Vector3 sourcePosition)
		{
			Vector3 v = parent.position;
			v.y = sourcePosition.y;
			
			RaycastHit hit;
			
			// If geometry sits between the shooter's body at muzzle height and the muzzle, the
			// start is moved 0.1 back toward the body so the shot does not begin inside the wall.
			if (Physics.Linecast(v, sourcePosition, out hit, Consts.LM_BULLETS))
				sourcePosition = hit.point + (v - hit.point).normalized * 0.1f;

			Transform t			= PoolManager.Spawn(PoolType.Bullet, bulletData.bulletInfo.poolName);
			Bullet bullet		= t.GetComponent<Bullet>();

			bullet.Spawn(PoolData.bullet);

			bullet.position		= sourcePosition;

			Vector3 dir			= Vector3.zero;
			
			switch (targetData.type)
			{
				case TargetType.Target:
					Entity e	= targetData.target as Entity;
					dir			= (e.center - sourcePosition).normalized;
					break;
				case TargetType.Direction:
					dir			= targetData.direction.normalized;
					break;
				case TargetType.Point:
					dir			= (targetData.point - sourcePosition).normalized;
					break;
			}

			Vector3 sphereDir	= Random.insideUnitSphere;
			byte skill			= 0;

			float pm			= 1.0f;

			if (parent.type == Types.ENTITY_PLAYER)
			{
				Player player	= parent as Player;

				switch (player.activeWeapon.weaponData.weaponClass)
				{
					case Types.WEAPON_CLASS_FIREARM:
						skill	= player.firearmWeaponSkill;
						break;
					case Types.WEAPON_CLASS_TECH:
						skill	= player.techWeaponSkill;
						break;
					case Types.WEAPON_CLASS_BIO:
						skill	= player.bioWeaponSkill;
						break;
				}

				pm				-= 
					PlayerData.GetInfluenceValue(player.playerData.accuracyAffectionBleeding, player.playerData.bleedingType) +
					PlayerData.GetInfluenceValue(player.playerData.accuracyAffectionBurns, player.playerData.burnsType) +
					PlayerData.GetInfluenceValue(player.playerData.accuracyAffectionFatigue, player.playerData.fatigueType) +
					PlayerData.GetInfluenceValue(player.playerData.accuracyAffectionFractures, player.playerData.fracturesType) +
					PlayerData.GetInfluenceValue(player.playerData.accuracyAffectionTemperature, player.playerData.temperatureType);

				pm				= Mathf.Clamp(pm, 0.6f, 1.0f);				
			}

			// Skill lerps from base to max accuracy in tenths, then the ailment factor scales it.
			// For example, accuracy 0.5, max 0.9, skill 5 and factor 0.8 give 0.7 * 0.8 = 0.56.
			float accuracy		= Mathf.Clamp(Mathf.Lerp(bulletData.accuracy, bulletData.accuracyMax, skill / 10.0f) * pm, -1.0f, 1.0f);

			// A random point inside a sphere of radius 1 - accuracy is added at the test distance,
			// so accuracy 1 shoots straight and lower values widen the cone.
			dir					= (sourcePosition + dir * Consts.C_TEST_ACCURACY_DISTANCE + sphereDir * (1.0f - accuracy)) - sourcePosition;
			
			bullet.rotation		= Quaternion.LookRotation(dir);
			// Pooled instances are reused, so per-shot state is reset here. The source position
			// must be set before Spawn(bulletData), which copies it into the previous point.
			bullet.m_pRicocheted	= false;
			bullet.m_pTraveledDistance	= 0.0f;

			bullet.m_pParent	= parent;
			bullet.m_pSourcePosition = sourcePosition;

			bullet.Spawn(bulletData);

			if (bullet.m_pParent != null)
				Tools.CreateLink(bullet, bullet.m_pParent);

			return bullet;
		}

		public override void OnDestroyLinks(List<ILinkable> links)
		{
			for (int i = 0; i < links.Count; ++i)
			{
				CoreObject o = links[i] as CoreObject;

				if (o == m_pParent)
					m_pParent = null;
			}
		}
	}
}
