/*
 * Moves a clot projectile forward each frame and sweeps the path since the last frame with a ray,
 * then, if that misses, with a sphere of the bullet's collision radius. It damages any entity hit,
 * spawns an impact with a fixed organic sound, pushes loose rigidbodies and despawns.
 */
using UnityEngine;

namespace fs
{
	[AddComponentMenu("Northwind Games/Bullet/Clot")]
	public class BulletClot : Bullet
	{
		public override int subType								{ get { return Types.BULLET_CLOT; } }

		public override void Spawn(BaseEntityData data)
		{
			base.Spawn(data);
		}

		private void Update()
		{
			bool remove			= false;
			
			m_pTransform.Translate(Vector3.forward * Time.deltaTime * bulletData.speed);

			float deltaD		= Vector3.Distance(m_pPrevPoint, position);
			m_pTraveledDistance	+= Vector3.Distance(m_pPrevPoint, position);

			// Once the range is used up, the bullet steps back by this frame's move and is removed
			// at the end of the frame.
			if (m_pTraveledDistance >= bulletData.range)
			{
				m_pTransform.Translate(-Vector3.forward * (deltaD));
				remove			= true;
			}

			Vector3 dir			= m_pTransform.position - m_pPrevPoint;
			float dist			= dir.magnitude;

			RaycastHit hit;

			bool didHit			= Physics.Raycast(m_pPrevPoint, dir, out hit, dist, Consts.LM_BULLETS);
			
			if (!didHit)
				didHit			= Physics.SphereCast(m_pPrevPoint, bulletInfo.collisionRadius, dir.normalized, out hit, dist, Consts.LM_CLOTS);

			if (didHit)
			{
				// Hits on the shooter's own transform are ignored so the clot can leave its
				// source.
				if (m_pParent == null || hit.transform != m_pParent.transform)
				{
					MaterialInfo material	= Tools.GetMaterial(hit.collider, hit.point);
					Vector3 v				= hit.point - hit.normal * 0.1f;

					Entity e				= hit.collider.GetComponent<Entity>();

					if (e != null)
					{
						material			= InfoManager.GetMaterialInfo(e.materialType);

						HitData hd			= new HitData();

						hd.type				= HitType.Bullet;
						hd.bulletData		= bulletData;
						hd.damageData.damage= bulletData.damage;

						// An AI shooter adjusts the damage from its own stats before the hit is
						// delivered.
						if (m_pParent is AI)
							(m_pParent as AI).SetStatsDamage(e, ref hd.damageData, AttackType.RangedNotInterruptible);

						hd.sender			= m_pParent;
						hd.normal			= hit.normal;
						hd.point			= hit.point;
						hd.direction		= dir;
						hd.pushBodyForce	= bulletData.pushBodyForce;
						hd.pushBodyRadius	= bulletData.pushBodyRadius;

						// The impact point is pushed into the entity by 0.2 or its widest
						// horizontal extent, whichever is less.
						v					= hit.point - hit.normal * Mathf.Min(0.2f, Tools.MaxXZ(e.bounds));

						e.OnHit(hd);
					}

					Impact.Spawn(v, hit.normal, material);
					AudioManager.PlayEffect(InfoManager.GetImpactAudioInfo("alien_organic"), v);

					remove				= true;

					Rigidbody rb		= hit.collider.attachedRigidbody;

					if (rb != null && !rb.isKinematic)
						rb.AddForce(dir.normalized * bulletData.pushBodyForce, ForceMode.Impulse);
				}
			}

			m_pPrevPoint				= m_pTransform.position;

			if (remove)
				Despawn();
		}
	}
}
