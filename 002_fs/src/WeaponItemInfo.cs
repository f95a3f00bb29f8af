/*
 * Holds a weapon's combat data. Type, class, damage, range, accuracy bounds, attack rate and auto
 * attack are required; ammo, reload, bullet, muzzle, force, stamina and upgrade settings are
 * optional. Setup happens in three stages: the constructor reads raw values, Prepare looks up the
 * ammo item and the muzzle effect, and LatePrepare looks up the shot and reload sounds. Each
 * reference getter stays null until its stage has run.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
	public class WeaponItemInfo : ItemInfo
    {
		protected int m_pWeaponType;
		protected int m_pWeaponClass;
		protected float m_pAttackRate;
		protected bool m_pAutoAttack;
		protected float m_pAccuracy;
		protected float m_pAccuracyMax;
		
		protected float m_pDamage;
		protected float m_pRange;
		protected float m_pAIDamageMultiplier;
		
		protected float m_pReloadTime;
		protected bool m_pMultiBullets;
		protected float m_pBulletSpeed;
		
		/// <summary>
		/// These initial values match the constructor's defaults for the same optional keys.
		/// </summary>
		protected int m_pAmmoType = -1;
		protected int m_pAmmoOnOneBullet = 1;
		protected int m_pAmmoCapacity;
		
		protected int m_pMultiBulletsCount = 1;
		protected int m_pMuzzleId = -1;
		protected EffectInfo m_pMuzzle;
		protected float m_pPushBodyForce;
		protected float m_pStaminaConsumption;

		protected AmmoItemInfo m_pAmmoInfo;

		protected AudioItemInfo m_pShotSound;
		protected int m_pShotSoundId = 0;
		protected AudioItemInfo m_pReloadSound;
		protected int m_pReloadSoundId = 0;

		public WeaponItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
			m_pWeaponType = (int)m_pParameters["weapon_type"];
			m_pWeaponClass = (int)m_pParameters["weapon_class"];
			
			m_pDamage = (float)m_pParameters["damage"];
			m_pRange = (float)m_pParameters["range"];
			m_pAccuracy = (float)m_pParameters["accuracy"];
			m_pAccuracyMax = (float)m_pParameters["accuracy_max"];
			m_pAttackRate = (float)m_pParameters["attack_rate"];
			m_pAutoAttack = (bool)m_pParameters["auto_attack"];

			// A missing ai_damage_multiplier gives 0.
			m_pAIDamageMultiplier = GetValue<float>("ai_damage_multiplier", 0.0f);
			
			// When ammo_type is absent, -1 is stored, and Prepare still looks up that id.
			m_pAmmoType = GetValue<int>("ammo_type", -1);
			m_pAmmoOnOneBullet = GetValue<int>("ammo_on_one_bullet", 1);
			m_pAmmoCapacity = GetValue<int>("ammo_capacity", 0);

			m_pReloadTime = GetValue<float>("reload_time", 0.0f);
			m_pBulletSpeed = GetValue<float>("bullet_speed", 0.0f);
			m_pMultiBullets = GetValue<bool>("multi_bullets", false);
			m_pMultiBulletsCount = GetValue<int>("multi_bullets_count", 1);
			m_pMuzzleId = GetValue<int>("muzzle", -1);
			m_pPushBodyForce = GetValue<float>("push_body_force", 0.0f);

			m_pStaminaConsumption = GetValue<float>("stamina_consumption", 0.0f);

			// Uses the same filtering as armor, but against Consts.WEAPON_UPGRADES; upgrade names
			// not in that list are skipped.
			ValueDictionary upgrades = GetValue<ValueDictionary>("upgrades", new ValueDictionary());
			foreach(KeyValuePair<string, Value> kv in upgrades)
			{
				if(Consts.WEAPON_UPGRADES.Contains(kv.Key))
				{
					m_pAvailableUpgrades.Add(kv.Key, new ItemUpgradeInfo(kv.Key, kv.Value.ToDictionary())); 
				}
			}
		}
		
		public override void Prepare()
		{
            base.Prepare();

			// The as-cast gives null when the id resolves to nothing or to another item kind, for
			// example a weapon id given as ammo_type.
			m_pAmmoInfo = InfoManager.GetItemInfo(m_pAmmoType) as AmmoItemInfo;
			m_pMuzzle = InfoManager.GetMuzzleInfo(m_pMuzzleId);
			
		}

		/// <summary>
		/// Sound names absent from the data pass an empty name to InfoManager, and the two ids
		/// default to 0.
		/// </summary>
		public override void LatePrepare()
		{
			m_pShotSound = InfoManager.GetWeaponAudioInfo(this.GetValue<string>("shot_sound", string.Empty));
			m_pShotSoundId = this.GetValue<int>("shot_sound_id", 0);
			
			m_pReloadSound = InfoManager.GetWeaponAudioInfo(this.GetValue<string>("reload_sound", string.Empty));
			m_pReloadSoundId = this.GetValue<int>("reload_sound_id", 0);
		}

		public int weaponType
		{
			get
			{
				return m_pWeaponType;
			}
		}

		public int weaponClass
		{
			get
			{
				return m_pWeaponClass;
			}
		}

		public float attackRate
		{
			get
			{
				return m_pAttackRate;
			}
		}

		public bool autoAttack
		{
			get
			{
				return m_pAutoAttack;
			}
		}

		public float damage
		{
			get
			{
				return m_pDamage;
			}
		}
		
		public float aiDamageMultiplier
		{
			get
			{
				return m_pAIDamageMultiplier;
			}
		}

		public float range
		{
			get
			{
				return m_pRange;
			}
		}

		public float accuracy
		{
			get
			{
				return m_pAccuracy;
			}
		}

		public float accuracyMax
		{
			get
			{
				return m_pAccuracyMax;
			}
		}

		public int ammoType
		{
			get
			{
				return m_pAmmoType;
			}
		}
		
		public int ammoOnOneBullet
		{
			get
			{
				return m_pAmmoOnOneBullet;
			}
		}

		public int ammoCapacity
		{
			get
			{
				return m_pAmmoCapacity;
			}
		}

		public float reloadTime
		{
			get
			{
				return m_pReloadTime;
			}
		}

		public float bulletSpeed
		{
			get
			{
				return m_pBulletSpeed;
			}
		}

		public bool multiBullets
		{
			get
			{
				return m_pMultiBullets;
			}
		}

		public int multiBulletsCount
		{
			get
			{
				return m_pMultiBulletsCount;
			}
		}

		public float pushBodyForce
		{
			get
			{
				return m_pPushBodyForce;
			}
		}

		public float staminaConsumption
		{
			get
			{
				return m_pStaminaConsumption;
			}
		}

		public EffectInfo muzzleInfo 
		{
			get
			{
				return m_pMuzzle;
			}
		}

		public AmmoItemInfo ammoInfo
		{
			get
			{
				return m_pAmmoInfo;
			}
		}

		public BulletInfo bulletInfo
		{
			get
			{
				// Dereferences ammoInfo, so it throws NullReferenceException if Prepare has not
				// run or if ammo_type did not resolve to an AmmoItemInfo.
				return m_pAmmoInfo.bulletInfo;
			}
		}

		public AudioItemInfo shotSound
		{
			get
			{
				return m_pShotSound;
			}
		}

		public int shotSoundId
		{
			get
			{
				return m_pShotSoundId;
			}
		}

		public AudioItemInfo reloadSound
		{
			get
			{
				return m_pReloadSound;
			}
		}

		public int reloadSoundId
		{
			get
			{
				return m_pReloadSoundId;
			}
		}

    }
}
