// Stands in for the Unity engine: audio sources keep their settings and a play position on simulated time; no sound is made.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic }
	public enum AudioReverbPreset { Off, Generic, User = 27 }

	public partial class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public float length => frequency > 0 ? (float)samples / frequency : 0f;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
			=> new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
	}

	public partial class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}

	public partial class AudioReverbFilter : Behaviour
	{
		public AudioReverbPreset reverbPreset { get; set; } = AudioReverbPreset.User;
	}

	public partial class AudioSource : Behaviour
	{
		[System.NonSerialized] float m_time, m_at;
		[System.NonSerialized] bool m_playing, m_paused;
		AudioClip m_clip;

		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int priority { get; set; } = 128;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }

		public AudioClip clip
		{
			get => m_clip;
			set { m_clip = value; m_playing = false; m_time = 0f; }
		}

		bool running => m_playing && !m_paused && Time.time >= m_at;

		// The play position follows simulated time; it wraps when looping and ends with the clip.
		public float time
		{
			get
			{
				float t = m_time + (running ? (Time.time - m_at) * pitch : 0f);
				float len = m_clip != null ? m_clip.length : 0f;
				return loop && len > 0f ? t % len : t;
			}
			set { m_time = value; m_at = Mathf.Max(m_at, Time.time); }
		}

		public bool isPlaying => m_playing && !m_paused && m_clip != null && (loop || time < m_clip.length);

		public void Play() => PlayDelayed(0f);

		// Playing a source that has played before starts it over; a time set beforehand is the start.
		public void PlayDelayed(float delay)
		{
			if (m_playing) m_time = 0f;
			m_playing = true;
			m_paused = false;
			m_at = Time.time + delay;
		}

		public void Stop() { m_playing = m_paused = false; m_time = 0f; }

		public void Pause()
		{
			if (!m_playing || m_paused) return;
			m_time = time;
			m_paused = true;
		}
	}
}
