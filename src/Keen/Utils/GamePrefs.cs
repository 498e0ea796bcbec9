using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif
using Keen.Sound;

namespace Keen.Utils {
    public static class GamePrefs {
        public static int maxHealth = 10;
        public static int currentHealth = 5;
        public static int lastRow = 0;
        public static int lastCol = 0;
        public static int lastMap = -1;
        public static int lastMapOpened = -1;
        public static int YMap = 4;
        public static int XMap = 7;
        public static int LayerRange = -1000;
        public static float attackDelay = 0;
        public static bool isPaused = false;
        public static float currentTime = 0;
        public static bool returnToMap = false;
        public static bool retryRoom = false;
        public static bool restoreCheckpoint = false;
        public static bool miniMapAlreadyActivated = false;
        public static bool DebugMode = false;
        public static int starsCollected;
        public static int ElementCollected;
        public static bool MapCompleted = false;
        public static bool Quit;


        public static void Pause() {
            Time.timeScale = 0;
            isPaused = true;
            SoundManager.instance.PauseAllSFX();
        }

        public static void Resume() {
            Time.timeScale = 1;
            if(GameManager.instance)
                GameManager.instance.StartCoroutine(ResumeStatus());
            else if(GameManagerMain.instance)
                GameManagerMain.instance.StartCoroutine(ResumeStatus());
        }

        static IEnumerator ResumeStatus() {
            yield return new WaitForEndOfFrame();
            isPaused = false;
            SoundManager.instance.ResumeAllSFX();
        }
    }
}
