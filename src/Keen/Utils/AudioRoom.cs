/*
 * Named audio set for a room, holding intro, looping and environment clips, each with its own
 * volume.
 */
using UnityEngine;
using Keen.Utils.Audio;

namespace Keen.Utils
{

    [System.Serializable]
    public struct AudioRoom
    {
        public string Name;
        public SoundClips IntroAudio;
        public SoundClips LoopAudio;
        public SoundClips EnvironmentAudio;
    }

}
