/*
 * Checkpoint states; None is zero, so it is the default value.
 */
using UnityEngine;

public enum CheckpointState {
    None = 0,
    Active,
    Inactive,
    Uncollected
}
