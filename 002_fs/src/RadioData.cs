/*
 * Keeps a radio's battery charge, playing state and playlist position. Update copies the
 * AudioSource playback time each logic tick and drains charge while playing, switching off when
 * empty. Activate and Recharge change that state, and the clip getters map an index onto
 * RadioInfo.clips. When the radio is picked up, CreateOnUseData carries the remaining charge into
 * the item data.
 */
using UnityEngine;

namespace fs
{
	public class RadioData : PropsData
	{
		protected float m_pResource;
		protected bool m_pActivated;
		protected bool m_pDead;
		protected float m_pTime;
		protected int m_pCurrentClip = -1;

		public Radio radio { get { return entity as Radio; } }
		public RadioInfo radioInfo { get { return entityInfo as RadioInfo; } }
		public bool isActivated { get { return m_pActivated; } }
		public bool isDead { get { return m_pDead; } }
		public float energyResourceNormalized { get { return m_pResource / radioInfo.energyResource; } }
		public bool isCharged { get { return m_pResource > 0f; } }
		public override bool canPickup { get { return entityInfo.transformOnUseId != -1; } }
		/// <summary>
		/// Only a playing radio makes noise, using the info's noiseDistance.
		/// </summary>
		public override float noiseDistance { get { return m_pActivated ? baseEntityInfo.noiseDistance : 0f; } }

		public RadioData(RadioInfo info) : base(info)
		{
		}

		public override Value Serialize()
		{
			var res = base.Serialize().ToDictionary();

			var radio = new ValueDictionary();
			radio["current_clip"] = m_pCurrentClip;
			radio["activated"] = m_pActivated;
			radio["dead"] = m_pDead;
			radio["time"] = m_pTime;
			radio["resource"] = m_pResource;

			res["radio"] = radio;
			return res;
		}

		public override bool Deserialize(Value value)
		{
			base.Deserialize(value);

			var radio = value["radio"].ToDictionary();

			m_pCurrentClip = (int)radio["current_clip"];
			m_pActivated = (bool)radio["activated"];
			m_pDead = (bool)radio["dead"];
			m_pTime = (float)radio["time"];
			m_pResource = (float)radio["resource"];

			return true;
		}

		public override void Update()
		{
			if (isDead) return;

			// The playback position is copied every tick so the saved "time" matches the audio.
			m_pTime = radio.GetComponent<AudioSource>().time;

			if (m_pActivated)
			{
				m_pResource = Mathf.Clamp(m_pResource - Tools.DeltaValue01(radioInfo.energyConsumptionTime, CoreManager.logicDeltaTime), 0, radioInfo.energyResource);

				if (!isCharged) m_pActivated = false;
			}
		}

		public void Recharge(float energy)
		{
			m_pResource = Mathf.Clamp(m_pResource + energy, 0, radioInfo.energyResource);
		}

		public bool Activate(bool v, EntityData activator)
		{
			if (isDead) return false;

			if (!isCharged)
				m_pActivated = false;
			else
				m_pActivated = v;

			// Returns the resulting state rather than success: turning off returns false, and so
			// does asking an uncharged radio to turn on.
			return m_pActivated;
		}

		public override BaseEntityData CreateOnUseData()
		{
			var res = base.CreateOnUseData() as RadioItemData;
			res.energyResource = m_pResource;
			return res;
		}

		public AudioClip GetCurrentClip()
		{
			return GetClip(m_pCurrentClip);
		}

		public AudioClip GetNextClip()
		{
			m_pTime = 0;
			// Starts the next clip from its beginning; past the last clip, the clamp in GetClip
			// keeps returning the final one.
			return GetClip(++m_pCurrentClip);
		}

		public AudioClip GetClip(int clip)
		{
			var clips = radioInfo.clips;
			if (clips.Length < 1) return null;

			// With 3 clips, index -1 maps to clip 0 and index 5 to clip 2; an empty list yields
			// null.
			return InfoManager.GetMusic(clips[Mathf.Clamp(clip, 0, clips.Length - 1)]);
		}
	}
}
