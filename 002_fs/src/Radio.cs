using UnityEngine;

namespace fs
{
	/// <summary>
	/// A powered radio: while on and charged it plays its clips one after another and is heard
	/// as a noise source (RadioData.noiseDistance).
	/// </summary>
	[AddComponentMenu("LansaRix Studio/Props/Radio")]
	[RequireComponent(typeof(AudioSource))]
	public class Radio : Props, INoiseSource
	{
		protected AudioSource m_pAudio;

		protected override void Awake()
		{
			base.Awake();

			m_pAudio = GetComponent<AudioSource>();
		}

		public override void Spawn(BaseEntityData data)
		{
			base.Spawn(data);

			NoiseManager.ManageNoise(this);
		}

		public override void Despawn()
		{
			NoiseManager.UnmanageNoise(this);

			base.Despawn();
		}

		protected virtual void Update()
		{
			RadioData data = radioData;
			if (data == null)
				return;

			data.Update();

			// A finished clip is followed by the next one; switching off stops at once.
			if (data.isActivated && !m_pAudio.isPlaying)
			{
				m_pAudio.clip = data.GetNextClip();
				m_pAudio.Play();
			}
			else if (!data.isActivated && m_pAudio.isPlaying)
			{
				m_pAudio.Stop();
			}
		}

		public override void Highlight()
		{
			base.Highlight(Consts.HC_PROPS);
		}

		public override bool Activate(ActivationData data)
		{
			bool active = data.isActivate;
			if (data.type == ActivationType.Toggle) active = !isActivated;

			Entity entity = data.activatorObject as Entity;

			return radioData.Activate(active, entity != null ? entity.entityData : null) == active;
		}

		public RadioData radioData { get { return entityData as RadioData; } }

		public override int subType { get { return Types.PROPS_RADIO; } }
		public override bool canHighlight { get { return true; } }
		public override bool canUse { get { return true; } }
		public override bool isActivated { get { return radioData.isActivated; } }
		public bool isCharged { get { return radioData.isCharged; } }
		public float noiseDistance { get { return radioData.noiseDistance; } }
	}
}
