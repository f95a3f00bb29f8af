/*
 * Moves a gunpowder bullet along a per-frame ray sweep. An entity hit takes damage, while other
 * surfaces may ricochet the bullet once depending on the material. Any hit that does not bounce
 * spawns an impact and sound, pushes the rigidbody and despawns the bullet.
 */
using UnityEngine;

namespace fs
{
	[AddComponentMenu("Northwind Games/Bullet/Gun Powder")]
	public class BulletGunPowder : Bullet
	{
		public override int subType								{ get { return Types.BULLET_GUNPOWDER; } }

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

			if (m_pTraveledDistance >= bulletData.range)
			{
				m_pTransform.Translate(-Vector3.forward * (deltaD));
				remove			= true;
			}

			Vector3 dir			= m_pTransform.position - m_pPrevPoint;
			float dist			= dir.magnitude;

			Ray ray				= new Ray(m_pPrevPoint, dir);
			RaycastHit hit;

			if (Physics.Raycast(ray, out hit, dist, Consts.LM_BULLETS))
			{
				if (m_pParent == null || hit.transform != m_pParent.transform)
				{
					MaterialInfo material	= Tools.GetMaterial(hit.collider, hit.point);
					bool r					= false;
					Vector3 v				= hit.point - hit.normal * 0.1f;

					Entity e				= hit.collider.GetComponent<Entity>();

					if (e != null)
					{
						material			= InfoManager.GetMaterialInfo(e.materialType);

						HitData hd			= new HitData();

						hd.type				= HitType.Bullet;
						hd.bulletData		= bulletData;
						hd.damageData.damage= bulletData.damage;

						if (m_pParent is AI)
							(m_pParent as AI).SetStatsDamage(e, ref hd.damageData, AttackType.RangedNotInterruptible);

						hd.sender			= m_pParent;
						hd.normal			= hit.normal;
						hd.point			= hit.point;
						hd.direction		= dir.normalized;
						hd.pushBodyForce	= bulletData.pushBodyForce;
						hd.pushBodyRadius	= bulletData.pushBodyRadius;

						v					= hit.point - hit.normal *  Mathf.Min(0.2f, Tools.MaxXZ(e.bounds));

						e.OnHit(hd);
					}
					else if (!m_pRicocheted && material != null && Probability.Occurrence(material.ricochetChance))
					{
						float d = bulletData.damage *= material.ricochetDamageMultiplier;

						if (d > 0.0f)
						{
							Vector3 r2			= Vector3.Reflect(dir, hit.normal);

							// The angle between incoming and reflected directions is small for
							// grazing hits and near 180 for head-on ones. Striking 10 degrees off
							// the surface gives 20, which must not exceed the material's limit.
							if (Vector3.Angle(dir, r2) <= material.ricochetAngle)
							{
								if (material.type != MaterialType.BlackHole)
									AudioManager.PlayEffect(material.GetRandomArmedImpactSound(ArmedType.BulletWeapon), hit.point);

								m_pRicocheted			= r = true;

								bulletData.damage		= d;
								rotation				= Quaternion.LookRotation(r2);
								// The bullet restarts 0.1 along the new direction, and the
								// previous point updated below makes the next sweep begin there.
								position				= hit.point + r2 * 0.1f;
								
								Rigidbody rb			= hit.collider.attachedRigidbody;
								
								if (rb != null && !rb.isKinematic)
									rb.AddForce(dir.normalized * bulletData.pushBodyForce, ForceMode.Impulse);
							}
						}
					}

					// Reached whenever the bounce path was not taken: an entity hit, a failed
					// chance, zero damage after scaling, or too steep an angle.
					if (!r)
					{
						if (material != null)
						{
							// BlackHole materials swallow the hit without impact effects or sound.
							if (material.type != MaterialType.BlackHole)
								Impact.Spawn(v, hit.normal, material);

							if (material.type != MaterialType.BlackHole)
								AudioManager.PlayEffect(material.GetRandomArmedImpactSound(ArmedType.BulletWeapon), v);
						}

						remove				= true;

						Rigidbody rb		= hit.collider.attachedRigidbody;
						
						if (rb != null && !rb.isKinematic)
							rb.AddForce(dir.normalized * bulletData.pushBodyForce, ForceMode.Impulse);
					}
				}
			}

			m_pPrevPoint = m_pTransform.position;

			if (remove)
				Despawn();
		}
	}
}
