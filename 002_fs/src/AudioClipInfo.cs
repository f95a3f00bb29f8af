/*
 * Bundles a clip with the world position, volume and maximum distance to play it at, so they
 * travel together as one value.
 */
using UnityEngine;

namespace fs
{
    public struct AudioClipInfo
    {
        public AudioClip clip;
        public Vector3 pos;
        public float volume;
        public float maxDistance;

        public AudioClipInfo(AudioClip clip, Vector3 pos, float volume, float maxDistance)
        {
            this.clip = clip;
            this.pos = pos;
            this.volume = volume;
            this.maxDistance = maxDistance;
        }
    }
}
