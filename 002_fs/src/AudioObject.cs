/*
 * Plays a pooled sound at a position and can keep it following a linked target. PlayOnShot plays a
 * clip and, when the object came from a pool, starts a coroutine that waits for playback to end
 * and then despawns it. Despawn clears the target, the coroutine and the sound, and hands the
 * transform back to PoolManager only when pool data was set by Spawn.
 */
using UnityEngine;
using System;
using System.Collections;

namespace fs
{
    [AddComponentMenu("CyroZo/Audio/Audio Object")]
    [RequireComponent(typeof(AudioSource))]
    public class AudioObject : Controller, IPoolable
    {
        // IPoolable
        public virtual void Spawn(PoolData poolData)
        {
            // Both stopping and zero volume are applied so a reused object makes no sound until
            // Prepare sets it up.
            audioSource.Stop();
            audioSource.volume = 0;

            m_pPoolData = poolData;
        }

        public virtual void Despawn()
        {
            m_pTarget = null;
            audioSource.Stop();
            audioSource.volume = 0;

            if (m_pCheckPlayStatus != null)
                m_pCheckPlayStatus.Cancel();
            m_pCheckPlayStatus = null;

            StopAllCoroutines();

            // Objects that were never spawned from a pool are only reset, not handed back.
            if (m_pPoolData.isValid)
                PoolManager.Despawn(m_pPoolData.type, this.transform);
        }

        // methods
        public void PlayOnShot(AudioClipInfo audioInfo)
        {
            // A silent or empty request despawns the object at once, so the spawned object is not
            // left unused.
            if (Mathf.Approximately(audioInfo.volume, 0) || audioInfo.clip == null)
            {
                Despawn();
                return;
            }

            Play(audioInfo);

            // stoped any auto check coroutine
            if (m_pCheckPlayStatus != null)
            {
                m_pCheckPlayStatus.Cancel();
                m_pCheckPlayStatus = null;
            }

            // The monitor is started only for pooled objects; other objects stay in place after
            // playback ends.
            if (m_pPoolData.isValid)
                m_pCheckPlayStatus = Coroutine.StartCoroutineWithResult(this, CheckPlayStatus(audioInfo.clip.length + 0.1f));
        }

        public void Play(AudioClipInfo audioInfo)
        {
            audioSource.Stop();
            Prepare(audioInfo);
            audioSource.Play();
        }

        /// <summary>
        /// The old link is destroyed before a new one is made, so at most one target is linked.
        /// Passing null only detaches.
        /// </summary>
        public void SetTarget(CoreObject link)
        {
            if (m_pTarget != null)
                Tools.DestroyLink(this, m_pTarget);

            if (link != null) 
            {
                Tools.CreateLink(this, link);
                m_pTarget = link; 
            }
            else
                m_pTarget = null;
        }

        protected void LateUpdate()
        {
            if (m_pTarget != null)
                position = m_pTarget.center;
        }

        // overrides
        public override void OnDestroyLinks(System.Collections.Generic.List<ILinkable> links)
        {
            // Clearing the target here stops LateUpdate from reading the center of an object whose
            // link is gone.
            foreach (CoreObject l in links)
            {
                if (l == m_pTarget)
                {
                    m_pTarget = null;
                    break;
                }
            }
        }

        // privates
        protected void Prepare(AudioClipInfo audioInfo)
        {
            position = audioInfo.pos;
            audioSource.clip = audioInfo.clip;
            audioSource.volume = audioInfo.volume;
            // As in AudioManager, a maxDistance below 0.001 keeps the source's current
            // maxDistance.
            if (audioInfo.maxDistance >= 0.001f)
                audioSource.maxDistance = audioInfo.maxDistance;
        }

        private IEnumerator CheckPlayStatus(float playTime)
        {
            // Polls once per frame until the source stops, then returns the object to the pool.
            while (audioSource.isPlaying)
                yield return null;

            Despawn();

            m_pCheckPlayStatus = null;
        }

        // properties
        public override int type { get { return Types.CONTROLLER_AUDIO;} }

        // members
        protected CoreObject m_pTarget;
        protected Coroutine m_pCheckPlayStatus;

        // privates
        protected PoolData m_pPoolData = PoolData.none; // holder for pool instance data
        protected AudioSource m_audioSource;
        /// <summary>
        /// Fetched from the component lazily and cached; RequireComponent ensures an AudioSource
        /// exists on this object.
        /// </summary>
        protected AudioSource audioSource
        {
            get 
            { 
                if (m_audioSource == null) 
                    m_audioSource = GetComponent<AudioSource>(); 
                return m_audioSource; 
            }
        }
    }
}
