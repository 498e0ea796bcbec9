/*
 * Shows the end-of-map victory screen with one star per mission slot. Show swaps the music and
 * calls CreateMissions, which pauses the game, builds the stars from the map's saved mission flags
 * and starts _FillStars. That coroutine animates newly earned stars one by one before revealing
 * the first button, and Hide removes the stars and resumes play.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Keen.Sound;
using Keen.Utils;
using Keen.SaveLoad;
using Keen.Map;

namespace Keen
{
    namespace Screen
    {
        using Screen = Keen.Screen;
        public class VictoryScreen : ScreenBehaviour
        {
            public Button firstButton;
            public GameObject StarObject;
            public Transform StarsParent;
            MissionStats MapMissions;

            private GameObject[] Stars;

            public void OnEnable()
            {
            }

            private void CreateMissions()
            {
                // Indexed like missionList, so skipped or not-earned slots stay null and
                // _FillStars passes over them.
                Stars = new GameObject[3];
                MapMissions = GameSave.CurrentGame.GetMission(int.Parse(GameManager.instance._MapController.getCurrentMap()));

                // completedMissions is treated as a flag set, tested bit by bit against each
                // mission below.
                Missions collectedMissions = (Missions)MapMissions.completedMissions;

                MissionsMenu missions = GameManager.instance._MapController.missionMenu;

                Missions[] missionList = new Missions[3];
                // The first slot is always the map completion itself; the other two come from the
                // mission menu.
                missionList[0] = Missions.COMPLETED;
                missionList[1] = missions.missionsMenu[0];
                missionList[2] = missions.missionsMenu[1];


                GamePrefs.isPaused = true;
                GameManager.instance.HideHUD();
                firstButton.gameObject.SetActive(false);
                gameObject.SetActive(true);
                                
                for (int i = 0; i < missionList.Length; i++)
                {
                    // An empty mission slot gets no star, as in the briefing.
                    if (missionList[i] == Missions.NONE)
                        continue;
                    GameObject star = Instantiate(StarObject);
                    
                    Debug.Log(missionList[i]);
                    // Missions finished on an earlier run get the Finish animation at once and are
                    // neither animated again nor counted; only newly earned ones join Stars and
                    // raise GamePrefs.starsCollected.
                    if ((missionList[i] & GameManager.instance._MapController.alreadyCompletedMissions) != 0)
                    {
                        Debug.Log("Already completed");
                        star.GetComponent<Animator>().SetTrigger("Finish");
                    }
                    else if ((collectedMissions & missionList[i]) != 0)
                    {
                        Debug.Log("Completed");
                        Stars[i] = star;
                        GamePrefs.starsCollected++;
                    }

                    MissionData currMission = MissionInfo.GetMissionInfo(missionList[i], missions);

                    star.GetComponent<StarVictoryScreen>().ChangeText(currMission, i);
                    // Parenting with false keeps the star's local transform as laid out under
                    // StarsParent.
                    star.transform.SetParent(StarsParent, false);
                }

                StartCoroutine(_FillStars());
            }

            public IEnumerator _FillStars()
            {
                for (int i = 0; i < Stars.Length; i++)
                {
                    if (Stars[i] != null)
                    {
                        Stars[i].GetComponent<Animator>().SetTrigger("Collected");
                        SoundManager.instance.PlaySound(GameManager.instance.StarSFX);
                        // Each earned star waits StarsTime, so two new stars take twice that plus
                        // the final half second before the button appears.
                        yield return new WaitForSeconds(GameManager.instance.StarsTime);
                    }
                }
                yield return new WaitForSeconds(0.5f);
                EnableButtons();
            }

            public override void Show()
            {
                SoundManager.instance.StopTheme();
                SoundManager.instance.StopEnvionmental();
                SoundManager.instance.StopSounds();
                SoundManager.instance.PlayTheme(GameManager.instance.VictoryScreenSFX, false);

                CreateMissions();
            }

            public void EnableButtons()
            {
                firstButton.gameObject.SetActive(true);
                
                // Clearing the selection first makes the EventSystem treat the button as newly
                // selected, even if it was selected before.
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(firstButton.gameObject);
            }

            public void ButtonPressed()
            {
                SoundManager.instance.PlaySound(GameManager.instance.VictoryBtnGoSFX);
            }

            public override void Hide()
            {
                // Destroying the stars here keeps the next Show from adding to the old set.
                foreach (Transform child in StarsParent)
                {
                    Destroy(child.gameObject);
                }

                GamePrefs.isPaused = false;
                GameManager.instance.ShowHUD();

                gameObject.SetActive(false);
            }
        }
    }
}
