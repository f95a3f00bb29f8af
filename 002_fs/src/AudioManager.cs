/*
 * Keeps a single audio manager that tracks the listener's pose each frame and sets the default
 * reverb preset from the building floor the player is on, or from the scene when outside. Its
 * static helpers scale an AudioSource's volume by one of the global category volumes (effects,
 * footsteps, background, music) times a per-item factor, and can play one-shot sounds through
 * pooled AudioObjects. Settings changes go first to AudioListener.volume and are then passed on to
 * every linked CoreObject, and each newly linked object is told to apply audio settings once.
 */
using UnityEngine;

namespace fs
{
    [AddComponentMenu("CyroZo/Managers/Audio Manager")]
    sealed public class AudioManager : Manager
    {
        // unity methods
        protected override void Awake()
        {
            // A second AudioManager removes only its own component and returns before base.Awake,
            // so it is never registered and s_instance keeps pointing at the first.
            if (s_instance != null)
            {
                Destroy(this);
                return;
            }

            base.Awake();
            s_instance = this;

            // Read once here; LateUpdate changes this filter's preset and does not look it up
            // again.
            m_pDefaultReverbFilter = GetComponent<AudioReverbFilter>();
        }

        /// <summary>
        /// The player has priority over the camera; with neither present the pose is left
        /// unchanged.
        /// </summary>
        void LateUpdate()
        {
            if (Player.instance != null)
            {
                // This position is also where the static PlayEffect overloads without a position
                // play their sounds.
                position = Player.instance.center;
                rotation = Player.instance.screenMovementSpace;

                if (Player.instance.isInBuilding)
                {
                    var floors = Player.instance.activedFloors;

                    // Only the first floor the enumeration yields sets the reverb; the break below
                    // stops after it. With no floors nothing changes.
                    foreach (var floor in floors)
                    {
                        if (m_pDefaultReverbFilter.reverbPreset != floor.audioReverbType)
                            m_pDefaultReverbFilter.reverbPreset = floor.audioReverbType;

                        break;
                    }
                }
                else
                {
                    // Outside a building the scene's reverb type applies. The preset is assigned
                    // only when it differs, so an unchanged value is not written every frame.
                    if (m_pDefaultReverbFilter.reverbPreset != SceneInfoObject.audioReverbType)
                        m_pDefaultReverbFilter.reverbPreset = SceneInfoObject.audioReverbType;
                }
            }
            else
            if (PlayerCamera.instance != null)
            {
                position = PlayerCamera.instance.position;
                rotation = PlayerCamera.instance.rotation;
            }
        }

        // static methods
        static public void SetupAudioEffect(AudioSource audioEffect, AudioItemInfo item)
        {
            SetupAudioEffect(audioEffect, item.volumeFactor, item.maxDistance);
        }

        static public void SetupAudioEffect(AudioSource audioEffect)
        {
            SetupAudioEffect(audioEffect, 1, 0);
        }

        /// <summary>
        /// Volume is the effects volume times the factor, e.g. 0.8 × 0.5 = 0.4. A maxDistance of
        /// 0.001 or less leaves the source's own maxDistance unchanged, which is why the overload
        /// without an item passes 0.
        /// </summary>
        static public void SetupAudioEffect(AudioSource audioEffect, float volumeFactor, float maxDistance)
        {
            audioEffect.volume = Audio.effectsVolume * volumeFactor;
            if (maxDistance > 0.001f)
                audioEffect.maxDistance = maxDistance;
        }

        static public void SetupAudioFootStep(AudioSource audioEffect, AudioItemInfo item)
        {
            SetupAudioFootStep(audioEffect, item.volumeFactor, item.maxDistance);
        }

        static public void SetupAudioFootStep(AudioSource audioEffect)
        {
            SetupAudioFootStep(audioEffect, 1, 0);
        }

        /// <summary>
        /// Same rule as SetupAudioEffect, but scaled by the footsteps volume.
        /// </summary>
        static public void SetupAudioFootStep(AudioSource audioEffect, float volumeFactor, float maxDistance)
        {
            audioEffect.volume = Audio.footStepsVolume * volumeFactor;
            if (maxDistance > 0.001f)
                audioEffect.maxDistance = maxDistance;
        }

        static public void SetupAudioBackground(AudioSource audioEffect, AudioItemInfo item)
        {
            SetupAudioBackground(audioEffect, item.volumeFactor);
        }

        static public void SetupAudioBackground(AudioSource audioEffect)
        {
            SetupAudioBackground(audioEffect, 1);
        }

        /// <summary>
        /// Background and music setup change only the volume; they have no maxDistance.
        /// </summary>
        static public void SetupAudioBackground(AudioSource audioEffect, float volumeFactor)
        {
            audioEffect.volume = Audio.backgroundVolume * volumeFactor;
        }

        static public void SetupMusicTrack(AudioSource audioEffect, AudioItemInfo item)
        {
            SetupMusicTrack(audioEffect, item.volumeFactor);
        }

        static public void SetupMusicTrack(AudioSource audioEffect)
        {
            SetupMusicTrack(audioEffect, 1);
        }

        static public void SetupMusicTrack(AudioSource musicTrack, float volumeFactor)
        {
            musicTrack.volume = Audio.musicVolume * volumeFactor;
        }

        /// <summary>
        /// If the pool returns no object, the sound is dropped without an error.
        /// </summary>
        static public void PlayAudio(AudioClipInfo info)
        {
            AudioObject pAudioObject = PoolManager.SpawnBaseSound();
            if (pAudioObject == null) return;

            pAudioObject.PlayOnShot(info);
        }

        static public void PlayAudio(AudioClip clip, Vector3 pos, float volume, float maxDistance)
        {
            PlayAudio(new AudioClipInfo(clip, pos, volume, maxDistance));
        }

        static public void PlayEffect(AudioItemInfo audioItem, Vector3 pos, float maxDistance)
        {
            PlayAudio(new AudioClipInfo(
                                audioItem.GetRandomClip(0),
                                pos,
                                Audio.effectsVolume * audioItem.volumeFactor,
                                maxDistance
                    ));
        }

        static public void PlayEffect(AudioItemInfo audioItem, Vector3 pos)
        {
            PlayAudio(new AudioClipInfo(
                                audioItem.GetRandomClip(0),
                                pos,
                                Audio.effectsVolume * audioItem.volumeFactor,
                                audioItem.maxDistance
                    ));
        }

        /// <summary>
        /// With no manager the call does nothing; otherwise the sound plays at the manager's last
        /// tracked listener position.
        /// </summary>
        static public void PlayEffect(AudioItemInfo audioItem, float maxDistance)
        {
            if (s_instance == null) return;

            PlayEffect(audioItem, s_instance.position, maxDistance);
        }

        static public void PlayEffect(AudioItemInfo audioItem)
        {
            if (s_instance == null) return;

            PlayEffect(audioItem, s_instance.position, audioItem.maxDistance);
        }

        /// <summary>
        /// The source is stopped first so a clip that is still playing restarts from the new
        /// settings. startTime is applied only when positive, so 0 plays from the start.
        /// </summary>
        static public void PlayEffect(AudioSource audio, AudioItemInfo audioItem, int elementId, float startTime = 0)
        {
            if (audio.isPlaying) audio.Stop();

            AudioManager.SetupAudioEffect(audio, audioItem);
            audio.enabled = true;
            audio.clip = audioItem.GetRandomClip(elementId);
            if (startTime > 0) audio.time = startTime;
            audio.Play();
        }

        /// <summary>
        /// The int literal 0 in the call below matches the elementId overload exactly, so this
        /// resolves to that method rather than calling itself.
        /// </summary>
        static public void PlayEffect(AudioSource audio, AudioItemInfo audioItem, float delay = 0, AudioRolloffMode? rolloffMode = null)
        {
            PlayEffect(audio, audioItem, 0);
            // Set after the setup above; a delay starts the clip again that much later.
            if (rolloffMode.HasValue) audio.rolloffMode = rolloffMode.Value;
            if (delay > 0) audio.PlayDelayed(delay);
        }

        /// <summary>
        /// Footstep playback uses the footsteps volume, and the same maxDistance threshold as the
        /// effect setup.
        /// </summary>
        static public void PlayFootStep(AudioSource audio, AudioClip clip, float volumeFactor, float maxDistance)
        {
            if (audio.isPlaying) audio.Stop();
            AudioManager.SetupAudioFootStep(audio, volumeFactor, maxDistance);
            audio.enabled = true;
            audio.clip = clip;
            audio.Play();
        }

        static public void PlayFootStep(AudioSource audio, AudioItemInfo audioItem)
        {
            if (audio.isPlaying) audio.Stop();
            AudioManager.SetupAudioFootStep(audio, audioItem);
            audio.enabled = true;
            audio.clip = audioItem.GetRandomClip(0);
            audio.Play();
        }

        // overrides
        public override bool OnApplySettings(SettingsType settingsType, Value settings)
        {
            // The global listener volume is set before forwarding, so linked objects apply their
            // own settings under the new master volume.
            AudioListener.volume = Audio.volume;

            CoreObject pCoreObject;
            // Links that are not CoreObjects are skipped. The method returns true however many
            // links received the call.
            foreach (ILinkable i in links)
            {
                pCoreObject = i as CoreObject;
                if (pCoreObject != null) pCoreObject.OnApplySettings(settingsType, settings);
            }

            return true;
        }

        public override void OnCreateLink(ILinkable another)
        {
            CoreObject pLink = another as CoreObject;
            // Value.invalid is passed together with SettingsType.Audio so the new link applies
            // audio settings at once instead of waiting for the next settings change.
            if (pLink != null) pLink.OnApplySettings(SettingsType.Audio, Value.invalid);
        }

        // properties
        public override int type { get { return Types.MANAGER_AUDIO; } }
        static public AudioManager instance { get { return s_instance; } }

        // members
        AudioReverbFilter m_pDefaultReverbFilter;

        // static
        static private AudioManager s_instance = null;
    }
}
