/*
 * Plays a series of clips from a playlist on the AudioSource of its GameObject. The clips can be
 * shuffled, cycled, delayed and spaced by random gaps. Init turns each playlist name into
 * clip–info pairs, kept in a full list and a working copy. PlayCoroutine then draws clips from the
 * copy through GetNextClip until it runs out, is stopped, or has played a single clip. Pause and
 * Resume, also driven by core pause signals, mostly set a flag that the coroutine checks every
 * frame. Volume is set again for each clip and whenever the audio settings change.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using fs;

namespace fs {

[RequireComponent(typeof(AudioSource))]
public class AudioBackgroundSound : CoreObject
{
    /// <summary>
    /// Impacts is set to 3, so no member has the value 2, and Weapons through Music continue from
    /// 4. Init maps every member to an InfoManager lookup.
    /// </summary>
    public enum SourceType
    {
        Actions = 0,
		Activations,
        Impacts = 3,
        Weapons,
        Doors,
        Enemies,
        Explosions,
		UI,

		Backgrounds,
		Music,
    }

	public enum VolumeType
	{
		Background = 0,
		Music,
		Effect,
		Footsteps,
	}

    delegate AudioItemInfo InfoDelegate(string name);

    #region members

    [SerializeField]
    private byte m_pPriority = 0;

    [SerializeField]
    private bool m_pStopEachClip = false;

    [SerializeField]
    private bool m_pCycle = false;

    [SerializeField]
    private bool m_pPlayOnAwake = false;

    [SerializeField]
    private bool m_pDestroyOnFinish = false;

    [Range(0,1)]
    [SerializeField]
    private float m_pVolumeFactor = 1.0f;

    private AudioSource m_audioSource = null;

    [SerializeField]
    private SourceType m_pSourceType = SourceType.Music;

    [SerializeField]
    private VolumeType m_pVolumeType = VolumeType.Music;

    private InfoDelegate m_pInfoFunc = null;

    /// <summary>
    /// x and y bound the delay in seconds before the first clip. Equal values give a fixed delay,
    /// so (2,2) waits 2, while (1,3) waits a random time between 1 and 3.
    /// </summary>
    [SerializeField]
    private Vector2 m_pDelayTime = Vector2.zero;

    /// <summary>
    /// Uses the same rule as the delay, drawn again after every clip.
    /// </summary>
    [SerializeField]
    private Vector2 m_pGapTime = Vector2.zero;

    [SerializeField]
    private bool m_pIsRealTime = true;

    [SerializeField]
    private string[] m_pPlayList = new string[1];

    [SerializeField]
    private bool m_pShuffle = true;

	/// <summary>
	/// The full list is what every refill copies from. The working list shrinks as clips are drawn,
	/// and isValid needs it to be non-empty.
	/// </summary>
	private List<Pair<AudioClip, AudioItemInfo>> m_pFullClipsList = new List<Pair<AudioClip, AudioItemInfo>>();
	private List<Pair<AudioClip, AudioItemInfo>> m_pClipsList = new List<Pair<AudioClip, AudioItemInfo>>();

	private Pair<AudioClip, AudioItemInfo> m_pCurrentClip = null;

    private bool m_pIsPlaying = false;
    private bool m_pIsPaused = false;

    [SerializeField]
    private bool m_pPauseOnCorePause = true;
    #endregion

    #region constructor/destructor

    #endregion

    #region methods

    protected override void Awake() {
        base.Awake();

        m_audioSource = GetComponent<AudioSource>();

        Init();

        // Init must run before this check, because isValid depends on the lookup function and clip
        // list it builds. An invalid source never links or plays.
        if (isValid == false) {
            return;
        }

        Tools.CreateLink(AudioManager.instance, this);

        // OnCreateLink connects the pause and resume signals once the CoreManager link exists.
        if (m_pPauseOnCorePause) {
            Tools.CreateLink(CoreManager.instance, this);
        }

        if (m_pPlayOnAwake) {
            Play();
        }
    }

    /// <summary>
    /// An audio settings change runs UpdateVolume again for the current clip. Other settings types
    /// are ignored but still return true.
    /// </summary>
    public override bool OnApplySettings(SettingsType settingsType, Value settings) {
        if (settingsType == SettingsType.Audio) {
            UpdateVolume();
        }

        return true;
    }

    public override void OnCreateLink(ILinkable another) {
        base.OnCreateLink(another);

        if (another is CoreManager) {
            Tools.ConnectSignal(CoreManager.instance, (int)CoreSignal.Pause, this, OnCorePause);
            Tools.ConnectSignal(CoreManager.instance, (int)CoreSignal.Resume, this, OnCoreResume);
        }
    }

    private void Init() {
        switch (m_pSourceType) {
        case SourceType.Actions:
            m_pInfoFunc = InfoManager.GetActionAudioInfo; break;
        case SourceType.Activations:
            m_pInfoFunc = InfoManager.GetActivationAudioInfo; break;
        case SourceType.Backgrounds:
            m_pInfoFunc = InfoManager.GetBackgroundsAudioInfo; break;
        case SourceType.Doors:
            m_pInfoFunc = InfoManager.GetDoorAudioInfo; break;
        case SourceType.Enemies:
            m_pInfoFunc = InfoManager.GetEnemyAudioInfo; break;
        case SourceType.Explosions:
            m_pInfoFunc = InfoManager.GetExplosionAudioInfo; break;
		case SourceType.Impacts:
            m_pInfoFunc = InfoManager.GetImpactAudioInfo; break;
		case SourceType.Music:
            m_pInfoFunc = InfoManager.GetMusicAudioInfo; break;
        case SourceType.UI:
            m_pInfoFunc = InfoManager.GetUIAudioInfo; break;
        case SourceType.Weapons:
            m_pInfoFunc = InfoManager.GetWeaponAudioInfo; break;
        // Any other value leaves m_pInfoFunc null and skips the clip list and AudioSource setup
        // below, so isValid is false.
        default:
            return;
        }

        if (m_pInfoFunc != null) {
			AudioItemInfo info = null;
			for (int i = 0; i < m_pPlayList.Length; ++i) {
				if (string.IsNullOrEmpty(m_pPlayList[i])) {
					continue;
				}

				info = m_pInfoFunc(m_pPlayList[i]);

				if (info == null || info.count == 0) {
					continue;
				}

				// Each info may hold several clip arrays, and every clip becomes its own entry
				// paired with that info. A name with 2 arrays of 3 clips adds 6 entries.
				for (int j = 0; j < info.count; ++j) {
					AudioClip[] clips = info[j];
					for (int k = 0; k < clips.Length; ++k) {
						m_pFullClipsList.Add(new Pair<AudioClip, AudioItemInfo>(clips[k], info)); 
					}
				}
			}
		}

		m_pClipsList = new List<Pair<AudioClip, AudioItemInfo>>(m_pFullClipsList);

		m_audioSource.priority = m_pPriority;
		// This is turned off so the AudioSource never starts on its own and playback begins only
		// through Play.
		m_audioSource.playOnAwake = false;
	}

    public bool Play() {
        if (isValid == false) {
            return false;
        }

        // Calling Play again while the coroutine runs starts nothing but still returns true.
        if (m_pIsPlaying == false) {
            StartCoroutine("PlayCoroutine");
        }

        return true;
    }

    public bool Pause() {
        // The clip playing has left the list, so an emptied list (last clip) still pauses.
        if (m_pIsPlaying == false || m_pIsPaused) {
            return false;
        }

		if (m_audioSource.isPlaying) {
			m_audioSource.Pause();
		}

        m_pIsPaused = true;

        return true;
    }

    public bool Resume() {
        if (m_pIsPlaying == false || m_pIsPaused == false) {
            return false;
        }

		// The source is not restarted when the pause fell in a delay or gap, because the clip is
		// already cleared there.
		if (m_audioSource.clip != null) {
			m_audioSource.Play();
		}

        m_pIsPaused = false;

        return true;
    }

    public bool Stop() {
        if (m_pIsPlaying == false) {
            return false;
        }

        // Unity stops by name only a coroutine that was started by name, which is why Play starts
        // it with a string.
        StopCoroutine("PlayCoroutine");
        
        m_pIsPlaying = false;

		if (m_audioSource.isPlaying) {
			m_audioSource.Stop();
		}
		
		currentClip = null;

		// The working list is refilled so the next Play starts from the whole playlist.
		m_pClipsList = new List<Pair<AudioClip, AudioItemInfo>>(m_pFullClipsList);

        return true;
    }

    private Value OnCorePause(CoreObject sender, int type, Value[] data) {
        return Pause();
    }

    private Value OnCoreResume(CoreObject sender, int type, Value[] data) {
        return Resume();
    }

    /// <summary>
    /// With shuffle, the index is drawn from 0 to Count-1. Without shuffle, the first entry is
    /// taken, so clips play in playlist order. Without cycle, a list of A, B, C gives A, then B,
    /// then C. The list is then empty, so isValid is false and the next call returns null.
    /// </summary>
    private Pair<AudioClip, AudioItemInfo> GetNextClip() {
        if (isValid == false) {
            return null;
        }

        Pair<AudioClip, AudioItemInfo> item = null;

        int index = (m_pShuffle)
            ? UnityEngine.Random.Range(0, m_pClipsList.Count)
            : 0;

        item = m_pClipsList[index];

        m_pClipsList.RemoveAt(index);

		// With cycle, the list is refilled the moment it empties, so isValid stays true and
		// playback never runs out.
		if (m_pCycle && m_pClipsList.Count == 0) {
			m_pClipsList = new List<Pair<AudioClip, AudioItemInfo>>(m_pFullClipsList);
		}

        return item;
    }

    private void UpdateVolume() {
		if (currentClip == null) {
			return;
		}

		switch (m_pVolumeType) {
		case VolumeType.Background:
			AudioManager.SetupAudioBackground(m_audioSource, currentClip.second); break;
		case VolumeType.Music:
			AudioManager.SetupMusicTrack(m_audioSource, currentClip.second); break;
		case VolumeType.Effect:
			AudioManager.SetupAudioEffect(m_audioSource, currentClip.second); break;
		case VolumeType.Footsteps:
			AudioManager.SetupAudioFootStep(m_audioSource, currentClip.second); break;
		}

		// The factor is applied after the AudioManager setup, so a setup volume of 0.8 with a
		// factor of 0.5 gives 0.4.
		m_audioSource.volume *= m_pVolumeFactor;
    }

    private IEnumerator PlayCoroutine() {
        if (isValid == false || m_pIsPlaying) {
            yield break;
        }

        // isPlaying turns true before the delay, so a second Play waits on this run and a Stop
        // or pause during the delay reaches it.
        m_pIsPlaying = true;

        float delay = (Mathf.Approximately(m_pDelayTime.x, m_pDelayTime.y))
            ? m_pDelayTime.x
            : UnityEngine.Random.Range(m_pDelayTime.x, m_pDelayTime.y);

        // Paused frames are waited out before subtracting, so time spent paused does not count
        // toward the delay.
        while (delay > 0f) {
            yield return null;

            while (m_pIsPaused == true) {
                yield return null;
            }

            delay -= (m_pIsRealTime)
                ? CoreManager.realDeltaTime
                : CoreManager.deltaTime;
        }

        while (m_pIsPlaying) {
            // When no clip is left, GetNextClip returns null, the setter clears the source's clip,
            // and the check below ends the loop. With cycle on this should not happen, so it is
            // logged.
            currentClip = GetNextClip();
            
            if (m_audioSource.clip == null) {
                if (m_pCycle) {
                    Log.Error("Next AudioClip not found by some reason");
                }
                break;
            }

            m_audioSource.Play();

            yield return null;

            // Pausing the source makes its isPlaying false, so the paused flag keeps this loop
            // waiting instead of moving on to the next clip.
            while (m_audioSource.isPlaying || m_pIsPaused) {
                yield return null;
            }
			
			// Clearing the clip here tells Resume, if called during the gap, not to restart the
			// source.
			currentClip = null;

            float gapTimeout = (Mathf.Approximately(m_pGapTime.x, m_pGapTime.y))
                ? m_pGapTime.x
                : UnityEngine.Random.Range(m_pGapTime.x, m_pGapTime.y);

            while (gapTimeout > 0f) {
                yield return null;

                while (m_pIsPaused == true) {
                    yield return null;
                }

                gapTimeout -= (m_pIsRealTime)
                    ? CoreManager.realDeltaTime
                    : CoreManager.deltaTime;
            }

            // The loop ends after one clip and its gap. The remaining entries stay in the working
            // list, so the next Play continues with the following clip.
            if (m_pStopEachClip) {
                break;
            }
        }

        m_pIsPlaying = false;

        if (m_pDestroyOnFinish) {
            UnityEngine.Object.Destroy(gameObject);
        } else {
            // The list is refilled only when empty, so a partial run carries on where it stopped
            // instead of starting over.
            if (m_pClipsList.Count == 0) {
                m_pClipsList = new List<Pair<AudioClip, AudioItemInfo>>(m_pFullClipsList);
            }
        }
    }
    #endregion

    #region properties

    public override int objectType {
        get {
            return Types.OBJECT_CONTROLLER;
        }
    }

    /// <summary>
    /// This turns false once the working list is empty, which blocks Play and GetNextClip until the
    /// list is refilled.
    /// </summary>
    public bool isValid {
        get { return (m_pInfoFunc != null && m_pClipsList.Count > 0); }
    }

    public bool isPlaying {
        get { return m_pIsPlaying; }
    }

    public float volumeFactor {
        get { return m_pVolumeFactor; }
        set {
            // Values outside 0 to 1 are ignored without notice, so 1.5 leaves the factor
            // unchanged.
            if (0f > value || value > 1f) {
                return;
            }

            m_pVolumeFactor = value;
            
            UpdateVolume();
        }
    }

	private Pair<AudioClip, AudioItemInfo> currentClip {
		get { return m_pCurrentClip; }
		set {
			// Assigning the same value returns without setting the volume again. A new clip takes
			// its volume from its own info, which is why UpdateVolume runs after the clip is
			// assigned.
			if (m_pCurrentClip == value) {
				return;
			}

			m_pCurrentClip = value;

			if (m_pCurrentClip != null) {
				m_audioSource.clip = m_pCurrentClip.first;

				UpdateVolume();
			} else {
				m_audioSource.clip = null;
			}
		}
	}

    #endregion
}

}
