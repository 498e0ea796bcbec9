// Stand-in for the Unity engine: audio sources that play clips for their length on unscaled time, clips that are
// only a name and a length, and the listener. Nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        AudioClip() { }

        public float length { get; private set; }

        /// <summary>Host setup: a silent clip of the given length in seconds.</summary>
        public static AudioClip Blank(string name, float length)
        {
            return new AudioClip { name = name, length = length };
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        enum Mode { Stopped, Playing, Paused }

        Mode mode;
        /// <summary>The unscaled time at which the clip was (or would have been) at 0 while playing; the position while paused.</summary>
        float mark;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float spatialBlend { get; set; }

        /// <summary>Seconds since Play, less the pauses.</summary>
        float Played => mode == Mode.Paused ? mark : Time.unscaledTime - mark;

        /// <summary>From Play until the clip's length has passed (for ever with loop), not while paused.</summary>
        public bool isPlaying => mode == Mode.Playing && clip != null && (loop || Played < clip.length);

        /// <summary>The position in the clip, in seconds.</summary>
        public float time
        {
            get
            {
                if (mode == Mode.Stopped || clip == null || clip.length <= 0f)
                    return 0f;
                if (loop)
                    return Played % clip.length;
                return Played < clip.length ? Played : 0f;
            }
        }

        public void Play()
        {
            mode = Mode.Playing;
            mark = Time.unscaledTime;
        }

        public void Stop()
        {
            mode = Mode.Stopped;
        }

        public void Pause()
        {
            if (mode != Mode.Playing)
                return;
            mark = Played;
            mode = Mode.Paused;
        }

        public void UnPause()
        {
            if (mode != Mode.Paused)
                return;
            mark = Time.unscaledTime - mark;
            mode = Mode.Playing;
        }

        internal override void CopyFrom(Component source)
        {
            base.CopyFrom(source);
            AudioSource other = (AudioSource)source;
            clip = other.clip;
            volume = other.volume;
            pitch = other.pitch;
            loop = other.loop;
            minDistance = other.minDistance;
            maxDistance = other.maxDistance;
            spatialBlend = other.spatialBlend;
        }
    }
}
