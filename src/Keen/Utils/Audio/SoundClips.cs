/*
 * Pairs an audio clip with a volume that the Inspector slider limits to 0–1.
 */
using UnityEngine;

namespace Keen.Utils.Audio
{
    [System.Serializable]
    public struct SoundClips
    {
        public AudioClip sfx;
        [Range(0.0f, 1.0f)]
        public float volume;
    }
}
