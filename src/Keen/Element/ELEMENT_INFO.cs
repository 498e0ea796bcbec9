/*
 * Serializable element entry pairing a prefab, its sound clip with volume, and a graphics object.
 */
using Keen.Utils.Audio;
using UnityEngine;

namespace Keen.Element {
    [System.Serializable]
    public struct ELEMENT_INFO {
        public GameObject elementPrefab;
        public SoundClips elementAudio;
        public GameObject elementGFX;
    }
}
