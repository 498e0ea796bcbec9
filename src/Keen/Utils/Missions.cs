/*
 * Stage mission flags, one bit each, so a completed set combines them with bitwise OR.
 */
using UnityEngine;

namespace Keen.Utils {
    [System.Flags]
    public enum Missions {
        NONE = 0,
        ALL_ELEMENTS = 1,
        MAX_TIME = 2,
        MOVES = 4,
        KILL_ALL = 8,
        NO_KILL = 16,
        DONT_DIE = 32,
        NO_DAMAGE = 64,
        COMPLETED = 128
    }
}
