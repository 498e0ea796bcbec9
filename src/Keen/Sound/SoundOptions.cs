/*
 * Groups pitch and 3D audio distances and blend; without Serializable, Unity does not show it in
 * the Inspector.
 */
using UnityEngine;

namespace Keen.Sound
{
    public struct SoundOptions
    {
        public float Pitch;

        public float MinDistance;
        public float MaxDistance;
        public float SpatialBlend;


    }

}
