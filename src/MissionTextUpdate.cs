/*
 * Fills a mission entry's MissionName and MissionDescription texts. One UpdateMissionInfo overload
 * copies strings from a MissionData. The other builds fixed labels from a Missions value and the
 * MissionsMenu limits, then stores them as a new MissionData. UpdateDescription later replaces the
 * description with live progress from MissionsManager.Instance for time, move and kill missions.
 * Both overloads look up the text children themselves, so they work when called right after
 * Instantiate, before Start has run.
 */
using UnityEngine;
using Keen.Utils;
using UnityEngine.UI;

public class MissionTextUpdate : MonoBehaviour {

    private Text textName, textDescription;
    private MissionData currentMission;

    void Start () {
        textName = transform.FindChild("MissionName").GetComponent<Text>();
        textDescription = transform.FindChild("MissionDescription").GetComponent<Text>();
    }
    
    void Update () {
    }

    public void UpdateMissionInfo(MissionData missions) {

        // Start may not have run yet when this is called, so the children are found again here.
        textName = transform.FindChild("MissionName").GetComponent<Text>();
        textDescription = transform.FindChild("MissionDescription").GetComponent<Text>();

        if (textName) {
            textName.text = missions.MissionName;
        }

        currentMission = missions;

        if (textDescription) {
            textDescription.text = missions.MissionDescription;
        }
    }

    /// <summary>
    /// currentMission must be set by an UpdateMissionInfo overload first. Matching uses ==, so a
    /// combined flag value matches no branch and keeps the stored description.
    /// </summary>
    public void UpdateDescription() {
        if (textDescription) {
            string text = currentMission.MissionDescription;

            if (currentMission.Mission == Missions.MAX_TIME) {
                text = UtilsFunctions.FormatTime(MissionsManager.Instance.Time) + "/" + UtilsFunctions.FormatTime(MissionsManager.Instance.MaxTime);
            } else {
                if (currentMission.Mission == Missions.MOVES) {
                    // A MOVES mission shows progress as moved/max, for example 12/30.
                    text = MissionsManager.Instance.Moved + "/" + MissionsManager.Instance.MaxMoves.ToString();
                } else {
                    if (currentMission.Mission == Missions.KILL_ALL) {
                        text = MissionsManager.Instance.EnemyKilled + "/" + MissionsManager.Instance.TotalEnemies;
                    }
                }
            }

            textDescription.text = text;
        }
    }

    public void UpdateMissionInfo(MissionsMenu missionMenu, Missions currentMission) {

        textName = transform.FindChild("MissionName").GetComponent<Text>();
        textDescription = transform.FindChild("MissionDescription").GetComponent<Text>();

        // A value with no case, such as NONE, leaves both texts unchanged, and those unchanged
        // texts are what MissionData stores below.
        switch (currentMission) {
            case Missions.ALL_ELEMENTS:
                textName.text = "All Elements";
                textDescription.text = "Collect all elements";
                break;

            case Missions.DONT_DIE:
                textName.text = "Don't Die";
                textDescription.text = "Finish without dying once";
                break;

            case Missions.KILL_ALL:
                textName.text = "Kill Everybody";
                textDescription.text = "No enemy alive";
                break;

            case Missions.MAX_TIME:
                textName.text = "Time Limit";
                textDescription.text = UtilsFunctions.FormatTime(missionMenu.MaxTime) + " or less";
                break;

            case Missions.MOVES:
                textName.text = "Move Limit";
                textDescription.text = missionMenu.MaxMoves + " moves";
                break;

            case Missions.NO_DAMAGE:
                textName.text = "No Damage";
                textDescription.text = "Take no damage";
                break;

            case Missions.NO_KILL:
                textName.text = "Kill no-one";
                textDescription.text = "Kill no-one";
                break;

            case Missions.COMPLETED:
                textName.text = "Finish Stage";
                textDescription.text = "Finish";
                break;
        }

        // this. selects the field, because the parameter has the same name.
        this.currentMission = new MissionData(textName.text, textDescription.text, currentMission);

    }
}
