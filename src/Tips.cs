/*
 * Three door-related tips; ENTER_DOOR is zero and so the default.
 */
using UnityEngine;

public enum Tips {
    ENTER_DOOR = 0,
    KEY_DOOR,
    CLOSED_DOOR
}
