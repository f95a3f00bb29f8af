/*
 * Weapon component that fires, reloads and tracks its wielder. Shot gates on equip state, action
 * state and a cooldown time, then asks WeaponItemData to spend ammo and spawns noise, muzzle
 * flash, sound and bullets. Reload switches the action state to Reloading, and a coroutine returns
 * it to Idle after reloadTime. The owner is held through the link system so that a destroyed owner
 * clears itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace fs
{
	[AddComponentMenu("Contoso Games/Items/Weapon")]
	public class WeaponItem : Item
	{
		/// <summary>
		/// Signal ids passed to EmitSignal at the start and end of ReloadProccess.
		/// </summary>
		public const int ON_WEAPON_START_RELOAD = 1;
		public const int ON_WEAPON_RELOADED = 2;

		public Transform m_barrel;
		public Transform m_leftHandPivot;

		Entity m_pOwner;

		ActionType m_pAction;
		float m_pNextShotTime;
		float m_pReloadStartTime;
		AudioItemInfo m_pEmptySound;

		public WeaponItem ()
		{
		}

		public override void Spawn (BaseEntityData data)
		{
			base.Spawn (data);

			m_pEmptySound = InfoManager.GetActionAudioInfo ("firearm_empty");
		}

		public override void Despawn ()
		{
			Tools.DestroyLink (AudioManager.instance, this);

			if (m_barrel != null) {
				// Barrel children are gathered into an array first, so the set handed to
				// PoolManager.MoveToTemp is fixed before it acts on them.
				var muzzles = new Transform[m_barrel.childCount];

				for (var i = 0; i < muzzles.Length; i++) {
					muzzles [i] = m_barrel.GetChild (i);
				}

				PoolManager.MoveToTemp (muzzles);
			}

			base.Despawn ();
		}

		public override void OnDestroyLinks (List<ILinkable> links)
		{
			for (var i = 0; i < links.Count; i++) {
				var owner = links [i] as Entity;

				// Clears the owner when its entity is destroyed, so the weapon holds no stale
				// reference.
				if (owner != null && owner == m_pOwner) {
					m_pOwner = null;
				}
			}
		}

		public ShotResult Shot (TargetData targetData)
		{
			var result = new ShotResult (false);

			// Shots are refused while reloading and until m_pNextShotTime has passed.
			if (!isEquiped || m_pAction != ActionType.Idle) {
				return result;
			}

			if (m_pNextShotTime > CoreManager.time) {
				return result;
			}

			var chr = owner as Chr;

			if (!weaponData.CanAttack ()) {
				// A failed attempt waits twice the normal interval before the next try.
				m_pNextShotTime = CoreManager.time + weaponData.attackRate * 2f;

				// The empty click plays only when the weapon is not depleted; a depleted weapon
				// fails silently with its own message.
				if (!weaponData.isDepleted && chr != null && chr.actionAudioSource != null && m_pEmptySound != null) {
					AudioManager.PlayEffect (chr.actionAudioSource, m_pEmptySound);
				}

				if (weaponData.isDepleted) {
					result.message = Tr.T ("player.weapon_broken");
				} else {
					result.message = Tr.T ("player.no_ammo");
				}

				Control.ResetButton ("fire1");

				if (Control.isXBOPad) {
					Control.ResetButton ("fire1_cancel");
				}

				return result;
			}

			var ammo = weaponData.Shot ();

			if (ammo > 0) {
				var noiseDistance = weaponData.noiseDistance;

				// Noise range is scaled by the average building noise of the owner's active
				// floors.
				noiseDistance *= Tools.CalcAverageBuildingNoise (owner.activedFloors);

				NoiseManager.NoiseEvent (new NoiseData (m_barrel.position, noiseDistance));

				m_pNextShotTime = CoreManager.time + weaponData.attackRate;

				Muzzle.Spawn (m_barrel, m_barrel.position, weaponData.muzzleInfo);

				if (chr != null) {
					if (chr.actionAudioSource != null) {
						AudioManager.PlayEffect (chr.actionAudioSource, weaponData.shotSound, weaponData.shotSoundId);
					}

					var bulletData = chr.chrData.CreateBulletData (weaponData);
					// Multi-bullet weapons spawn multiBulletsCount bullets from the same bullet
					// data, others spawn one; bullets spawn only when the owner is a Chr.
					var m = weaponData.multiBullets ? weaponData.multiBulletsCount : 1;

					while (m-- > 0) {
						Bullet.Spawn(bulletData, targetData, owner, m_barrel.position);
					}
				}

				result.success = true;
			}

			return result;
		}

		public bool Reload ()
		{
			if (m_pAction != ActionType.Idle) {
				return false;
			}

			weaponData.UpdateCounter ();

			if (!weaponData.CanReload ()) {
				return false;
			}

			m_pAction = ActionType.Reloading;
			m_pReloadStartTime = CoreManager.time;

			var chr = owner as Chr;

			if (chr != null && chr.actionAudioSource != null) {
				AudioManager.PlayEffect (chr.actionAudioSource, weaponData.reloadSound, weaponData.reloadSoundId);
			}

			// Started by name because Unity's StopCoroutine(string), used in CancelReload, stops
			// only coroutines that were started by name.
			StartCoroutine ("ReloadProccess");

			return true;
		}

		IEnumerator ReloadProccess ()
		{
			// Re-checked inside the coroutine; if reloading is no longer possible, it skips the
			// signals and returns straight to Idle.
			if (weaponData.CanReload ()) {
				EmitSignal (ON_WEAPON_START_RELOAD);

				yield return new WaitForSeconds (weaponData.reloadTime);

				weaponData.Reload ();

				EmitSignal (ON_WEAPON_RELOADED);
			}

			// Restoring Idle here is what lets Shot and Reload accept calls again.
			m_pAction = ActionType.Idle;
		}

		public void CancelReload ()
		{
			StopCoroutine ("ReloadProccess");

			m_pAction = ActionType.Idle;
			m_pReloadStartTime = 0f;
		}

		public void Reset ()
		{
			CancelReload ();
			weaponData.UpdateCounter ();
		}

		protected override void Prepare ()
		{
			base.Prepare ();

			if (isEquiped) {
				for (var i = 0; i < m_renderers.Count; i++) {
					m_renderers [i].gameObject.layer = Consts.L_IGNORE_RAYCAST;
				}
			}
		}

		public bool isInAction
		{
			get
			{
				return m_pAction != ActionType.Idle;
			}
		}

		public bool isReloading
		{
			get
			{
				return m_pAction == ActionType.Reloading;
			}
		}

		public bool canReload
		{
			get
			{
				return !isReloading && (weaponData.ammoCounter < weaponData.ammoCapacity);
			}
		}

		public float actionProgress
		{
			get
			{
				if (m_pAction != ActionType.Reloading) {
					return 0f;
				}

				// Example: reloadTime 2 with 0.5 s elapsed gives 0.25, clamped to the range 0 to
				// 1.
				return Mathf.Clamp01 ((CoreManager.time - m_pReloadStartTime) / weaponData.reloadTime);
			}
		}

		public override int subType
		{
			get
			{
				return Types.ITEM_WEAPON;
			}
		}

		public WeaponItemData weaponData
		{
			// Null when itemData is not weapon data; every weapon property below reads through it.
			get { return itemData as WeaponItemData; }
		}

		public float attackRate
		{
			get
			{
				return weaponData.attackRate;
			}
		}

		public float range
		{
			get
			{
				return weaponData.range;
			}
		}

		public int weaponType
		{
			get
			{
				return weaponData.weaponType;
			}
		}

		public int weaponClass
		{
			get
			{
				return weaponData.weaponClass;
			}
		}

		public bool isMelee
		{
			get
			{
				return weaponData.isMelee;
			}
		}

		public Entity owner
		{
			get
			{
				return m_pOwner;
			}
			set
			{
				// Setting the same owner does nothing; otherwise the old link is released before
				// the new one is created, so at most one owner link exists.
				if (m_pOwner == value) {
					return;
				}

				if (m_pOwner != null) {
					ReleaseLink (m_pOwner);
					m_pOwner = null;
				}

				if (value != null) {
					m_pOwner = value;
					Tools.CreateLink (this, m_pOwner);
				}
			}
		}

		enum ActionType
		{
			Idle = 0,
			Shooting = 1,
			Reloading = 2,
		}
	}
}
