using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Keen.Utils;

namespace Keen.Screen
{
    /// <summary>
    /// Pause menu of the stage. The Start action (Esc) opens it through GamePrefs.Pause and closes
    /// it through GamePrefs.Resume; it only opens while nothing else has paused the game. It shows
    /// the stage name and description and the map's two missions, with their progress.
    /// The component stays active to read the input; menu is the panel it shows and hides.
    /// </summary>
    public class PauseScreen : MonoBehaviour
    {
        public GameObject menu;
        public Text stageName;
        public Text stageDescription;
        public MissionTextUpdate[] missions;
        /// <summary>
        /// One mark per mission row, shown when the mission was completed before.
        /// </summary>
        public GameObject[] completedMarks;
        public Button firstButton;

        void Update()
        {
            if (!InputManager.instance.playerActions.Start.WasPressed)
                return;

            if (menu.activeInHierarchy)
            {
                Hide();
            }
            else if (!GamePrefs.isPaused)
            {
                Show();
            }
        }

        public void Show()
        {
            GamePrefs.Pause();
            menu.SetActive(true);
            foreach (MissionTextUpdate mission in missions)
            {
                mission.UpdateDescription();
            }
            EventSystem.current.SetSelectedGameObject(firstButton.gameObject);
        }

        /// <summary>
        /// Also for the menu's buttons, before they retry or leave the stage.
        /// </summary>
        public void Hide()
        {
            menu.SetActive(false);
            GamePrefs.Resume();
        }

        public void UpdateMapInfo(Properties properties)
        {
            stageName.text = properties.stage_name;
            stageDescription.text = properties.stage_description;
        }

        public void ClearMenu()
        {
            for (int i = 0; i < missions.Length; i++)
            {
                missions[i].gameObject.SetActive(false);
                completedMarks[i].SetActive(false);
            }
        }

        /// <summary>
        /// Fills one row per mission of the map; a map without a Missions prefab keeps the rows
        /// cleared.
        /// </summary>
        public void UpdateMissionInfo(Missions completedMissions, MissionsMenu missionMenu)
        {
            if (missionMenu == null)
                return;

            for (int i = 0; i < missions.Length; i++)
            {
                Missions mission = missionMenu.missionsMenu[i];
                if (mission == Missions.NONE)
                    continue;

                missions[i].gameObject.SetActive(true);
                missions[i].UpdateMissionInfo(MissionInfo.GetMissionInfo(mission, missionMenu));
                completedMarks[i].SetActive((completedMissions & mission) != 0);
            }
        }
    }
}
