/*
 * Runs a chargeable light prop whose fire particle system and audio clip are both optional. Update
 * samples the light curves, sets the volume, matches the effects to lightSourceData's activation
 * state, and despawns into its replacement once fuel is gone and the light has died. Aura hits run
 * in the VolumeHit coroutine, which Spawn and OnEnable start and OnDisable stops through
 * m_pIsVolumeHitOn. Activate and Recharge change lightSourceData, which Update then reflects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace fs {
	[AddComponentMenu("LansaRix Studio/Props/Light Source")]
	public class LightSource : Props, IVolumeHit {

		public ParticleSystem m_fireSystem;

		public ParticleSystem m_smokeSystem;

		public Light m_light;

		public AnimationCurve m_lightYPosition;

		public AnimationCurve m_lightRange;

		public AnimationCurve m_lightIntensity;

		public AnimationCurve m_lightShadowStrength;

		public Gradient m_lightColor;

		public float m_additionalMultiplier = 0.1f;

		protected AudioItemInfo m_pActivationSound;

		/// <summary>
		/// Guards the coroutine, so a second start while one is already running exits at once;
		/// clearing the flag ends the loop.
		/// </summary>
		protected bool m_pIsVolumeHitOn;

		/// <summary>
		/// Holds any Entity found in the trigger volume, not only characters; the coroutine removes
		/// dead entries.
		/// </summary>
		protected List<Entity> m_pVolumeHitList = new List<Entity>();

		protected override void Awake() {
			base.Awake();

			m_light.enabled = false;
		}

		protected void OnEnable() {
			// Before Spawn there is no data to read, so the coroutine is started only after the
			// entity has been spawned.
			if (baseEntityData != null) {
				StartCoroutine("VolumeHit");
			}
		}

		protected void OnDisable() {
			m_pIsVolumeHitOn = false;
		}

		public override void Spawn(BaseEntityData data) {
			base.Spawn(data);
			Tools.CreateLink(AudioManager.instance, this);
			Tools.CreateLink(VideoManager.instance, this);

			m_pActivationSound = InfoManager.GetActivationAudioInfo(lightSourceInfo.activationSound);

			StartCoroutine("VolumeHit");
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
			if (isPhantom) return;

			lightSourceData.Update();

			// Without a fire system the curves are sampled at CoreManager.time itself, not at a
			// normalized loop position.
			float time = 0.0f;
			if (m_fireSystem != null) {
				time = m_fireSystem.time / m_fireSystem.duration;
			}
			else {
				time = CoreManager.time;
			}

			float spark = 0.0f;
			if (m_fireSystem == null) {
				// With no fire system, spark is fixed at 1, so the light and sound are driven only
				// by the curves.
				spark = 1.0f;
			}
			else if (m_fireSystem.particleCount > 0) {
				spark = Mathf.Clamp01((float)m_fireSystem.particleCount / (float)m_fireSystem.maxParticles + m_additionalMultiplier);
			}

			m_light.color = m_lightColor.Evaluate(time);
			m_light.transform.localPosition = new Vector3(0.0f, m_lightYPosition.Evaluate(time), 0.0f);
			m_light.range = m_lightRange.Evaluate(time);
			m_light.shadowStrength = m_lightShadowStrength.Evaluate(time) * spark;
			m_light.intensity = m_lightIntensity.Evaluate(time) * spark;
			m_light.enabled = visible == true && m_light.intensity > 0.001f;

			// Props with no clip leave their audio untouched.
			if (GetComponent<AudioSource>().clip != null) {
				GetComponent<AudioSource>().volume = Audio.effectsVolume * spark;
			}

			if (CoreManager.FrameIsUpdatable(2) == false) return;

			if (isActivated) {
				if (m_fireSystem != null && m_fireSystem.isPlaying == false) {
					m_fireSystem.Play();
					m_smokeSystem.Play();
				}

				if (GetComponent<AudioSource>().clip != null && GetComponent<AudioSource>().isPlaying == false) {
					GetComponent<AudioSource>().Play();
				}
			}
			else {
				if (m_fireSystem != null && m_fireSystem.isPlaying == true) {
					m_fireSystem.Stop();
					m_smokeSystem.Stop();
				}

				if (GetComponent<AudioSource>().clip != null) {
					// Audio stops once no particles remain, or at once if there is no fire system.
					if (m_fireSystem == null || m_fireSystem.particleCount <= 0) {
						if (GetComponent<AudioSource>().isPlaying == true) {
							GetComponent<AudioSource>().Stop();
						}
					}
				}
			}

			// Unlike the fire's own teardown path, nothing is dropped here before the replacement
			// is spawned.
			if (lightSourceData.destroyOnOutOfResource == true && lightSourceData.isCharged == false && spark <= 0.0f) {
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
				return;
			}
		}

		public override void OnVolumeTriggerEnter(Collider other) {
			Entity entity = other.transform.GetComponent<Entity>();
			if (entity != null) {
				if (m_pVolumeHitList.Contains(entity) == false)
					m_pVolumeHitList.Add(entity);
			}
		}

		public override void OnVolumeTriggerExit(Collider other) {
			Entity entity = other.transform.GetComponent<Entity>();
			if (entity != null && m_pVolumeHitList.Contains(entity))
				m_pVolumeHitList.Remove(entity);
		}

		/// <summary>
		/// Gives only a temperature bonus scaled by distance, and null when the light is off or the
		/// line of sight is blocked.
		/// </summary>
		public HitData CalcHit(Entity target) {
			if (!isActivated || ObjectTools.SimpleVisibleCheck(this, target, Consts.LM_TEMPERATURE_OBSTACLE) == false)
				return null;

			HitData hitData = new HitData();
			hitData.sender = this;
			hitData.type = HitType.Aura;

			float dist = Vector3.Distance(center, target.center);
			hitData.damageData.temperatureBonus = Tools.CalcRangeHit(dist, lightSourceData.temperatureBonus);

			return hitData;
		}

		public override void UpdateVisible() {
			base.UpdateVisible();

			bool _visibility = visibility && visibilityByFloor;
			if (m_fireSystem != null) {
				m_fireSystem.GetComponent<Renderer>().enabled = (_visibility && !isPhantom);
			}
			if (m_smokeSystem != null) {
				m_smokeSystem.GetComponent<Renderer>().enabled = (_visibility && !isPhantom);
			}
			m_light.enabled = _visibility && !isPhantom;
		}

		public override bool SetPhantom(bool v) {
			base.SetPhantom(v);

			if (m_fireSystem != null) {
				m_fireSystem.GetComponent<Renderer>().enabled = !isPhantom;
			}
			if (m_smokeSystem != null) {
				m_smokeSystem.GetComponent<Renderer>().enabled = !isPhantom;
			}
			m_light.enabled = !isPhantom;

			return this.isPhantom;
		}

		public bool Recharge(InventoryItem energy, int quantity) {
			List<ItemInfo> energyItems = lightSourceInfo.energyItems;
			if (energyItems.Exists(delegate (ItemInfo i) { return i.id == energy.id; }) == false)
				return false;

			// Items stored separately spend one unit, but the energy added is still energyResource
			// times the requested quantity.
			if (energy.storedSeparately == true) {
				energy.DecreaseQuantity();
			}
			else {
				if (energy.DecreaseQuantity(quantity) == false)
					return false;
			}

			lightSourceData.Recharge(energy.data.energyResource * quantity);
			return true;
		}

		public override bool Activate(ActivationData data) {
			bool active =  (data.type == ActivationType.Activation || data.type == ActivationType.Active);
			if (data.type == ActivationType.Toggle) active = !isActivated;

			Entity entity = null;
			if (data.activatorType == ActivatorType.Entity) {
				entity = data.activatorObject as Entity;
				if (entity == null) return false;
			}

			// No charge check comes first; any refusal is left to lightSourceData.Activate, and
			// only the player is told which resource is missing.
			if (lightSourceData.Activate(active, entity != null ? entity.entityData : null) == false) {
				ItemResource resource = lightSourceData.GetActivateResources()[0];
				if (entity == Player.instance) SceneManager.instance.LogError(entity, string.Format(Tr.T("ui.message.cant_kindle"), resource.item.name));

				return false;
			}

			if (active == true) {
				AudioManager.PlayEffect(m_pActivationSound);
			}

			return true;
		}

		private IEnumerator VolumeHit() {
			if (m_pIsVolumeHitOn == true) yield break;

			m_pIsVolumeHitOn = true;
			while (m_pIsVolumeHitOn == true) {
				// While the light is off, the loop idles one frame at a time without touching the
				// list.
				if (isActivated == false) {
					yield return null;
					continue;
				}

				// Dead entities are collected and removed after the pass, so the list is not
				// changed while it is being iterated.
				List<Entity> removeList = new List<Entity>();
				for (int i = 0; i < m_pVolumeHitList.Count; i++) {
					Entity e = m_pVolumeHitList[i];
					if (e.isDead == true) {
						removeList.Add(e);
						continue;
					}

					e.OnHit(CalcHit(m_pVolumeHitList[i]));
				}

				for (int i = 0; i < removeList.Count; i++) m_pVolumeHitList.Remove(removeList[i]);

				yield return null;
			}
		}

		public override int subType {
			get {
				return Types.PROPS_LIGHT_SOURCE;
			}
		}

		public override bool canHighlight {
			get {
				// Highlighting and use both require the light to be non-phantom and charged.
				return !isPhantom && lightSourceData.isCharged == true;
			}
		}

		public override bool canUse {
			get {
				return !isPhantom && lightSourceData.isCharged == true;
			}
		}

		public override bool isActivated {
			get {
				return lightSourceData.isActivated;
			}
		}

		public float energyResource {
			get { return lightSourceData.energyResourceNormalized; }
		}

		public List<ItemInfo> energyItems {
			get { return lightSourceInfo.energyItems; }
		}

#region BaseEntity

		/// <summary>
		/// This is null when baseEntityData is not a LightSourceData, and the state accessors above
		/// read through it.
		/// </summary>
		public LightSourceData lightSourceData {
			get { return baseEntityData as LightSourceData; }
		}

		public LightSourceInfo lightSourceInfo {
			get { return lightSourceData.lightSourceInfo; }
		}

#endregion
	}

}
