/*
 * Ensures a StageController exists: if no object carries that tag, it spawns the prefab and copies
 * debugMode into GamePrefs.
 */
using UnityEngine;
using Keen.Utils;

namespace Keen.Utils {
    public class GameManagerCheck : MonoBehaviour {
        public StageController stage_controller;
        public SerializableDialog lastMapDialog;
        public bool debugMode;

        void Awake() {
            if(GameObject.FindGameObjectWithTag("StageController"))
                return;
            Instantiate(stage_controller);
            GamePrefs.DebugMode = debugMode;
        }
    }
}
