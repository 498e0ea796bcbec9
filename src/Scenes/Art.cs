// The start's placeholder art: blank named sprites and silent clips with a length, made once per name.
using System.Collections.Generic;
using UnityEngine;
using Keen.Utils.Audio;

namespace Keen.Scenes
{
    /// <summary>
    /// Blank art for the scenes and prefabs built in code.
    /// </summary>
    public static class Art
    {
        static readonly Dictionary<string, UnityEngine.Sprite> sprites = new Dictionary<string, UnityEngine.Sprite>();
        static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

        /// <summary>
        /// An empty sprite with this name; the same one for the same name.
        /// </summary>
        public static UnityEngine.Sprite Sprite(string name)
        {
            if (!sprites.TryGetValue(name, out UnityEngine.Sprite sprite))
            {
                sprite = UnityEngine.Sprite.Blank(name);
                sprites[name] = sprite;
            }
            return sprite;
        }

        /// <summary>
        /// A silent clip with this name at the given volume; the first call for a name sets its length.
        /// </summary>
        public static SoundClips Clip(string name, float length = 0.5f, float volume = 1f)
        {
            if (!clips.TryGetValue(name, out AudioClip clip))
            {
                clip = AudioClip.Blank(name, length);
                clips[name] = clip;
            }
            return new SoundClips { sfx = clip, volume = volume };
        }
    }
}
