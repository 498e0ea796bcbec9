/*
 * Holds three compile-time string constants that callers reference instead of repeating the
 * literals.
 */
using UnityEngine;

namespace Keen.Utils
{
    public static class PATH
    {
        public const string _COLLECTIBLE = "collectibleData";
        public const string _VISITEDROOMS = "visitedRooms";
        public const string _CHECKPOINTS = "checkpoints";
    }
}
