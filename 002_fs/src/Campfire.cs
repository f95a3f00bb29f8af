/*
 * Runs a fuel-burning cooking prop whose state lives in campfireData. Each frame it reads how far
 * the fire particle system is through its loop and how full it is, and uses both to drive the
 * light and the audio volume. On gated frames it starts or stops the effects to match the
 * activation state, cooks the inSlot item once campfireData reports it cooked, and applies aura
 * hits to characters in its trigger volume. Items sit in the prop's own inventory and are bound to
 * four slots (in, pot, container, out); OnEquipInventorySlot drops anything left unslotted. When
 * fuel runs out and the fire has died, it drops all slotted items, spawns its despawn replacement
 * and removes itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs {
	[AddComponentMenu("LansaRix Studio/Props/Campfire")]
	public class Campfire : Props, IVolumeHit {

		/// <summary>
		/// Signal id that CookImmediately emits, carrying the cooked item as its value.
		/// </summary>
		public const int ON_COOKED = 200;

		public ParticleSystem m_fireSystem;

		public ParticleSystem m_smokeSystem;

		public Light m_light;

		/// <summary>
		/// These curves and the gradient are sampled in Update at the fire system's time divided by
		/// its duration.
		/// </summary>
		public AnimationCurve m_lightYPosition;

		public AnimationCurve m_lightRange;

		public AnimationCurve m_lightIntensity;

		public AnimationCurve m_lightShadowStrength;

		public Gradient m_lightColor;

		/// <summary>
		/// Added to the particle fill ratio before clamping, so light and sound jump a little above
		/// zero as soon as any particle exists.
		/// </summary>
		public float m_additionalMultiplier = 0.1f;

		protected AudioItemInfo m_pActivationSound;

		/// <summary>
		/// Characters currently inside the trigger volume, with no duplicates; Update removes null
		/// or dead entries and hits the rest.
		/// </summary>
		protected List<Entity> m_pVolumeHitList = new List<Entity>();

		protected override void Awake() {
			base.Awake();

			// Starts dark; Update enables it only once the prop is visible and the computed
			// intensity exceeds 0.001.
			m_light.enabled = false;
		}

		public override void Spawn(BaseEntityData data) {
			base.Spawn(data);
			// Despawn destroys these two links in reverse order before calling base.Despawn.
			Tools.CreateLink(AudioManager.instance, this);
			Tools.CreateLink(VideoManager.instance, this);

			m_pActivationSound = InfoManager.GetActivationAudioInfo("campfire");
		}

		public override void Despawn() {
			Tools.DestroyLink(VideoManager.instance, this);
			Tools.DestroyLink(AudioManager.instance, this);

			base.Despawn();
		}

		public override bool OnApplySettings(SettingsType settingsType, Value settings) {
			if (settingsType == SettingsType.Video) {
				VideoManager.SetupLight(m_light, false);
			}
			else if (settingsType == SettingsType.Audio) {
				AudioManager.SetupAudioEffect(GetComponent<AudioSource>());
			}
			return true;
		}

		protected void Update() {
			// Phantom instances skip simulation, lighting, cooking and hits entirely, so the
			// effect states set by SetPhantom persist.
			if (isPhantom) return;
			campfireData.Update();

			float time = m_fireSystem.time / m_fireSystem.duration;

			float spark = 0.0f;
			if (m_fireSystem.particleCount > 0) {
				// Fill ratio plus the extra multiplier, clamped to 0..1: 40 of 200 particles with
				// 0.1 gives 0.2 + 0.1 = 0.3, and 190 of 200 gives 1.05, clamped to 1. With no
				// particles spark stays 0.
				spark = Mathf.Clamp01((float)m_fireSystem.particleCount / (float)m_fireSystem.maxParticles + m_additionalMultiplier);
			}


			m_light.color = m_lightColor.Evaluate(time);
			m_light.transform.localPosition = new Vector3(0.0f, m_lightYPosition.Evaluate(time), 0.0f);
			m_light.range = m_lightRange.Evaluate(time);
			// Scaling by spark dims shadows and light to zero as the particle count falls.
			m_light.shadowStrength = m_lightShadowStrength.Evaluate(time) * spark;
			m_light.intensity = m_lightIntensity.Evaluate(time) * spark;

			// Recomputed every frame, so this overrides the light state UpdateVisible set whenever
			// the prop is not phantom.
			m_light.enabled = visible == true && m_light.intensity > 0.001f;

			AudioSource audioSource = GetComponent<AudioSource>();
			// Volume follows spark too, so it reaches 0 once no particles remain.
			audioSource.volume = Audio.effectsVolume * spark;

			// Light and volume update every frame; state changes, cooking, teardown and hits run
			// only when CoreManager.FrameIsUpdatable(2) returns true.
			if (CoreManager.FrameIsUpdatable(2) == false) return;

			if (isActivated) {
				if (m_fireSystem.isPlaying == false) {
					m_fireSystem.Play();
					m_smokeSystem.Play();
				}

				if (audioSource.isPlaying == false) {
					audioSource.Play();
				}
			}
			else {
				if (m_fireSystem.isPlaying == true) {
					m_fireSystem.Stop();
					m_smokeSystem.Stop();
				}

				// Audio stops only after the last particle is gone, so the sound fades out with
				// spark instead of cutting off when the fire is put out.
				if (m_fireSystem.particleCount <= 0) {
					if (audioSource.isPlaying == true) {
						audioSource.Stop();
					}
				}
			}

			if (campfireData.isCooked == true) {
				// A container is needed only if the input item lists required containers, in which
				// case containerSlot must be equipped.
				if (inSlot.inventoryItem.requiredContainers.Length == 0 || containerSlot.isEquiped == true) {
					CookImmediately(inSlot);
				}
			}

			// Teardown waits until spark is 0, that is, until no fire particles remain, so the
			// fire visibly burns out before the prop is replaced.
			if (campfireData.destroyOnOutOfResource == true && campfireData.isCharged == false && spark <= 0.0f) {
				if (inSlot.isEquiped) DropItem(inSlot.inventoryItem);
				if (outSlot.isEquiped) DropItem(outSlot.inventoryItem);
				if (potSlot.isEquiped) DropItem(potSlot.inventoryItem);
				if (containerSlot.isEquiped) DropItem(containerSlot.inventoryItem);

				// The replacement takes this prop's position, rotation, floor and scale settings.
				ObjectTools.SpawnObject(
					baseEntityData.baseEntityInfo.transformOnDespawn,
					baseEntityData.CreateOnDespawnData(),
					position,
					rotation,
					parameters: null,
					floor: floor,
					changeScale: spawnChangeScale,
					scale: spawnScale
					);

				ObjectTools.DespawnBaseEntity(this);
				// Returning here skips the hit loop for a prop that has just been despawned.
				return;
			}

			if (isActivated) {
				// Iterates backwards so that RemoveAt does not shift an entry that has not been
				// visited yet.
				for (int i = m_pVolumeHitList.Count - 1; i >= 0; i--) {
					Entity entity = m_pVolumeHitList[i];
					if (entity == null || entity.isDead == true) {
						m_pVolumeHitList.RemoveAt(i);
						continue;
					}

					// Disabled entities stay tracked and are simply not hit until they are enabled
					// again.
					if (entity.enable == false) continue;

					entity.OnHit(CalcHit(entity));
				}
			}
		}

		public override void OnVolumeTriggerEnter(Collider other) {
			// Only objects carrying a Chr component are tracked; other colliders entering the
			// volume are ignored.
			Chr entity = other.transform.GetComponent<Chr>();
			if (entity != null) {
				// The Contains check prevents duplicates, so each character is hit at most once
				// per pass even if several of its colliders enter.
				if (m_pVolumeHitList.Contains(entity) == false)
					m_pVolumeHitList.Add(entity);
			}
		}

		public override void OnVolumeTriggerExit(Collider other) {
			Chr entity = other.transform.GetComponent<Chr>();
			if (entity != null)
				m_pVolumeHitList.Remove(entity);
		}

		public HitData CalcHit(Entity target) {
			// Yields null when the fire is out or the line to the target is blocked by the
			// temperature-obstacle layer mask.
			if (!isActivated || ObjectTools.SimpleVisibleCheck(this, target, Consts.LM_TEMPERATURE_OBSTACLE) == false)
				return null;

			HitData hitData = new HitData();
			hitData.sender = this;
			hitData.type = HitType.Aura;

			float dist = Vector3.Distance(center, target.center);
			// The temperature bonus and the burns are both scaled by the distance between the two
			// centers.
			hitData.damageData.temperatureBonus = Tools.CalcRangeHit(dist, campfireData.temperatureBonus);
			hitData.damageData.burns = Tools.CalcRangeHitByTime(1.0f, dist, campfireData.burnsDamage);

			if (hitData.damageData.burns != 0.0f) {
				// Built from campfireData.damage as x and the y and z of burnsDamage; computed
				// only when burns is nonzero, so direct damage applies only where burns do.
				Vector3 damage = new Vector3(campfireData.damage, campfireData.burnsDamage.y, campfireData.burnsDamage.z);
				hitData.damageData.damage = Tools.CalcRangeHitByTime(dist, damage);
			}

			return hitData;
		}

		/// <summary>
		/// Returns false only when the slot is empty; otherwise it returns true, even when the item
		/// has no cooked form and nothing changes.
		/// </summary>
		public bool CookImmediately(InventorySlot slot) {
			if (!slot.isEquiped) return false;

			ItemData cookedData = slot.itemData.CreateCookedItem();
			if (cookedData != null) {
				if (slot.inventoryItem.requiredContainers.Length > 0) {
					// One container unit is consumed per cooked item.
					containerSlot.inventoryItem.DecreaseQuantity();
				}

				// Breakable items are split through ItemTools.BreakItem and every resulting part
				// is dropped; other items lose one unit of quantity.
				if (slot.inventoryItem.isBreakable) {
					List<InventoryItem> parts;
					ItemTools.BreakItem(slot.inventoryItem, 1, out parts);

					for (int i = 0; i < parts.Count; i++) {
						DropItem(parts[i]);
					}
				}
				else {
					slot.inventoryItem.DecreaseQuantity();
				}

				// Progress is reset so that the next unit in the slot starts cooking from zero.
				campfireData.ResetProgress();

				InventoryItem cookedItem = inventory.AddImmediately(cookedData, true);
				// If AddImmediately returned the item already equipped in outSlot, the slot is
				// left as it is; otherwise the current output is dropped and the cooked item is
				// equipped there.
				if ((outSlot.isEquiped && cookedItem == outSlot.inventoryItem) == false) {
					if (outSlot.isEquiped) DropItem(outSlot.inventoryItem);
					bool result = EquipSlot(outSlot, cookedItem);
					Debug.Log("Equiped: " + result);
				}
				EmitSignal(ON_COOKED, new Value(cookedItem));
			}

			return true;
		}

		/// <summary>
		/// Special handling applies only to inSlot; every other slot uses the base behaviour.
		/// </summary>
		protected override bool EquipItem(InventorySlot slot, InventoryItem inventoryItem, bool signal) {
			if (slot == null) {
				return false;
			}

			if (slot != inSlot) {
				return base.EquipItem(slot, inventoryItem, signal);
			}

			InventoryItem oldInventoryItem = slot.inventoryItem;
			if (oldInventoryItem != null) {
				// The current input is released if it is stored separately, if the inventory
				// reports rotting, if the slot is being cleared, or if the incoming item has a
				// different id.
				if (oldInventoryItem.storedSeparately == true || oldInventoryItem.inventory.CheckForRotten() == true || inventoryItem == null || oldInventoryItem.id != inventoryItem.id) {
					// The same object is never unequipped, because that would clear the slot it is
					// about to keep.
					if (oldInventoryItem != inventoryItem) {
						slot.Unequip();
						oldInventoryItem = null;
					}
				}
			}

			if (inventoryItem != null) {
				if (inventory != inventoryItem.inventory) {
					// An incoming rot-prone stack with the same id is merged into the equipped
					// stack, and their remaining rot times are averaged by quantity. Example: game
					// time 100; old stack qty 2 rots at 150 (50 left); new stack qty 1 rots at 120
					// (20 left); the merged stack rots at 100 + (50*2 + 20*1)/3 = 140.
					if (inventoryItem.canGetRotten == true && oldInventoryItem != null && oldInventoryItem.id == inventoryItem.id) {
						float currGameTime = WeatherManager.gameTime;
						oldInventoryItem.timeTillGetRotten =
							currGameTime + ((oldInventoryItem.timeTillGetRotten - currGameTime) * oldInventoryItem.quantity + (inventoryItem.timeTillGetRotten - currGameTime) * inventoryItem.quantity) /
							(oldInventoryItem.quantity + inventoryItem.quantity);
						oldInventoryItem.AddQuantity(inventoryItem.quantity);
						inventoryItem = oldInventoryItem;
					}
					else {
						// Items from another inventory are added here, and the item AddImmediately
						// returns is the one equipped from then on.
						inventoryItem = inventory.AddImmediately(inventoryItem, true);
					}
				}

				// A merge or a repeat equip of the same item stops here, with no re-equip and no
				// signal.
				if (oldInventoryItem != null && oldInventoryItem == inventoryItem) {
					return true;
				}

				if (slot.Equip(inventoryItem) == false) {
					return false;
				}
			}

			// The signal is also sent when the slot has just been cleared, in which case
			// inventoryItem is null.
			if (signal == true) {
				entityData.OnEquipInventorySlot(slot, inventoryItem);
			}

			return true;
		}

		public override void OnRemoveInventoryItems(List<InventoryItem> items) {
			// Each removed item clears only the first slot it matches, checked in the order in,
			// pot, container, out, before base processing.
			for (int i = 0; i < items.Count; i++) {
				if (items[i] == inSlot.inventoryItem) {
					EquipSlot(inSlot, null);
				}
				else if (items[i] == potSlot.inventoryItem) {
					EquipSlot(potSlot, null);
				}
				else if (items[i] == containerSlot.inventoryItem) {
					EquipSlot(containerSlot, null);
				}
				else if (items[i] == outSlot.inventoryItem) {
					EquipSlot(outSlot, null);
				}
			}

			base.OnRemoveInventoryItems(items);
		}

		public override void OnItemsGetRotten(List<InventoryItem> items) {
			base.OnItemsGetRotten(items);

			for (int i = 0; i < items.Count; i++) {
				// Rotten items are dropped out of the campfire after base processing has seen
				// them.
				DropItem(items[i]);
			}
		}

		public override void OnUpdateInventoryItems(List<InventoryItem> items) {
			base.OnUpdateInventoryItems(items);
		}

		/// <summary>
		/// Drops every inventory item not bound to one of the four slots, so the inventory holds
		/// only slotted items before base processing runs.
		/// </summary>
		public override void OnEquipInventorySlot(InventorySlot slot, InventoryItem item) {
			List<InventoryItem> items = inventory.items;
			for (int i = 0; i < items.Count; i++) {
				InventoryItem inventoryItem = items[i];
				if (inventoryItem != inSlot.inventoryItem &&
					inventoryItem != potSlot.inventoryItem &&
					inventoryItem != containerSlot.inventoryItem &&
					inventoryItem != outSlot.inventoryItem) {
					DropItem(inventoryItem);
				}
			}

			base.OnEquipInventorySlot(slot, item);
		}

		public override bool Deserialize(Value value) {
			base.Deserialize(value);

			// Slot bindings are restored by uid from the "campfire" dictionary, and a slot is
			// re-bound only if inventory.Find locates its item.
			ValueDictionary campfire = value["campfire"].ToDictionary();
			string uid = campfire.GetValue<string>("in_item", string.Empty);
			InventoryItem inventoryItem = inventory.Find(uid);
			if (inventoryItem != null) {
				EquipSlot(inSlot, inventoryItem, false);
			}

			uid = campfire.GetValue<string>("pot_item", string.Empty);
			inventoryItem = inventory.Find(uid);
			if (inventoryItem != null) {
				EquipSlot(potSlot, inventoryItem, false);
			}

			uid = campfire.GetValue<string>("container_item", string.Empty);
			inventoryItem = inventory.Find(uid);
			if (inventoryItem != null) {
				EquipSlot(containerSlot, inventoryItem, false);
			}

			uid = campfire.GetValue<string>("out_item", string.Empty);
			inventoryItem = inventory.Find(uid);
			if (inventoryItem != null) {
				EquipSlot(outSlot, inventoryItem, false);
			}

			return true;
		}

		public override void UpdateVisible() {
			base.UpdateVisible();

			// The effects render only if both visibility flags are set and the prop is not
			// phantom.
			bool _visibility = visibility && visibilityByFloor;
			m_fireSystem.GetComponent<Renderer>().enabled = (_visibility && !isPhantom);
			m_smokeSystem.GetComponent<Renderer>().enabled = (_visibility && !isPhantom);
			m_light.enabled = _visibility && !isPhantom;
		}

		public override bool SetPhantom(bool v) {
			base.SetPhantom(v);

			m_fireSystem.GetComponent<Renderer>().enabled = !isPhantom;
			m_smokeSystem.GetComponent<Renderer>().enabled = !isPhantom;
			m_light.enabled = !isPhantom;

			// Reports the phantom state that results after base.SetPhantom.
			return this.isPhantom;
		}

		/// <summary>
		/// Accepts only item types listed in campfireInfo.energyItems. Items stored separately
		/// always spend exactly one unit, whatever quantity was requested; stacked items fail if
		/// DecreaseQuantity(quantity) fails. The energy added is energyResource times quantity, so
		/// 3 units worth 30 each add 90.
		/// </summary>
		public bool Recharge(InventoryItem energy, int quantity) {
			List<ItemInfo> energyItems = campfireInfo.energyItems;
			if (energyItems.Exists(delegate (ItemInfo i) { return i.id == energy.id; }) == false)
				return false;

			if (energy.storedSeparately) {
				quantity = 1;
				energy.DecreaseQuantity(quantity);
			}
			else {
				if (energy.DecreaseQuantity(quantity) == false)
					return false;
			}

			campfireData.Recharge(energy.data.energyResource * quantity);
			return true;
		}

		public override bool Activate(ActivationData data) {
			// Activation and Active turn it on, Toggle flips the current state, and any other type
			// turns it off.
			bool active = (data.type == ActivationType.Activation || data.type == ActivationType.Active);
			if (data.type == ActivationType.Toggle) active = !isActivated;

			Entity entity = null;
			if (data.activatorType == ActivatorType.Entity) {
				entity = data.activatorObject as Entity;
				// An entity activator that is not an Entity is rejected.
				if (entity == null) return false;
			}

			// Lighting the fire requires a charge, but putting it out does not.
			if (active && campfireData.isCharged == false) {
				SceneManager.instance.LogError(entity, string.Format(Tr.T("ui.message.needs_firewood"), baseEntityInfo.name));
				return false;
			}

			if (campfireData.Activate(active, entity != null ? entity.entityData : null) == false) {
				// The first activation resource is named in the error, and the message is shown
				// only when the player is the activator.
				ItemResource resource = campfireData.GetActivateResources()[0];
				if (entity == Player.instance)
					SceneManager.instance.LogError(entity, string.Format(Tr.T("ui.message.cant_kindle"), resource.item.name));

				return false;
			}

			if (active) {
				AudioManager.PlayEffect(m_pActivationSound);

				if (entity == Player.instance) {
					// The kindled message reports the name and quantity of the first activation
					// resource.
					ItemResource resource = campfireData.GetActivateResources()[0];
					SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.campfire_kindled"), resource.item.name, resource.quantity));
				}
			}
			else {
				if (entity == Player.instance) {
					SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.campfire_choked")));
				}
			}

			return true;
		}

		public override int subType {
			get {
				return Types.PROPS_CAMPFIRE;
			}
		}

		public override bool canHighlight {
			get {
				return !isPhantom;
			}
		}

		public override bool canUse {
			get {
				return !isPhantom;
			}
		}

		/// <summary>
		/// Activation state is read from campfireData, the same object that Activate changes.
		/// </summary>
		public override bool isActivated {
			get {
				return campfireData.isActivated;
			}
		}

		public InventorySlot inSlot {
			get {
				return campfireData.inSlot;
			}
		}

		public InventorySlot potSlot {
			get {
				return campfireData.potSlot;
			}
		}

		public InventorySlot containerSlot {
			get {
				return campfireData.containerSlot;
			}
		}

		public InventorySlot outSlot {
			get {
				return campfireData.outSlot;
			}
		}

		public float energyResource {
			get { return campfireData.energyResourceNormalized; }
		}

		public float cookingProgress {
			get {
				return campfireData.cookingProgress;
			}
		}

		public List<ItemInfo> energyItems {
			get { return campfireInfo.energyItems; }
		}

#region BaseEntity

		/// <summary>
		/// This is null when baseEntityData is not a CampfireData, and every slot and state
		/// accessor above reads through it.
		/// </summary>
		public CampfireData campfireData {
			get { return baseEntityData as CampfireData; }
		}

		public CampfireInfo campfireInfo {
			get { return campfireData.campfireInfo; }
		}

#endregion
	}

}
