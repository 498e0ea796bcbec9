/*
 * Four directions plus NONE, which as zero is the default.
 */
using UnityEngine;

public enum Directions {
    NONE = 0,
    LEFT,
    RIGHT,
    UP,
    DOWN
}
