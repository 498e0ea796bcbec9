/*
 * Spawns the sound manager prefab when none exists yet and a prefab is assigned.
 */
using UnityEngine;
using Keen.Sound;
using Keen.Utils;

public class Loader : MonoBehaviour
{
    public GameObject soundManager;

    void Awake() {
        if(SoundManager.instance == null && soundManager) {
            Instantiate(soundManager);
        }
    }
}
