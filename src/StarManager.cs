/*
 * Describes missions for the victory screen. MissionInfo builds a dictionary of names and
 * descriptions once, in its static constructor, and GetMissionInfo returns a copy with the time or
 * move limit written in from a MissionsMenu. StarVictoryScreen shows one entry's text and shakes
 * both the main camera and its grandparent transform.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Keen.Utils;

/// <summary>
/// A struct, so reading it from the dictionary yields a copy; editing that copy leaves the stored
/// entry unchanged.
/// </summary>
public struct MissionData {
    public Missions Mission;
    public string MissionName;
    public string MissionDescription;

    public MissionData(string Name, string Description, Missions CurrentMission) {
        MissionName = Name;
        MissionDescription = Description;
        Mission = CurrentMission;
    }
}

public static class MissionInfo {
    static Dictionary<Missions, MissionData> MissionsDictionary;

    static MissionInfo() {
        MissionsDictionary = new Dictionary<Missions, MissionData> {
            {Missions.ALL_ELEMENTS, new MissionData ("All Elements", "Collect All Elements", Missions.ALL_ELEMENTS)},
            {Missions.COMPLETED, new MissionData ("Finish Stage", "Finish", Missions.COMPLETED)},
            {Missions.DONT_DIE, new MissionData ("Don't Die", "Finish without dying once", Missions.DONT_DIE)},
            {Missions.KILL_ALL, new MissionData ("Kill Everybody", "No enemy alive", Missions.KILL_ALL)},
            {Missions.MAX_TIME, new MissionData ("Time Limit", string.Empty , Missions.MAX_TIME)},
            {Missions.MOVES, new MissionData ("Move Limit", string.Empty, Missions.MOVES)},
            {Missions.NO_DAMAGE, new MissionData ("No Damage", "Take no damage" , Missions.NO_DAMAGE)},
            {Missions.NO_KILL, new MissionData ("Kill no-one", "Kill no-one" , Missions.NO_KILL)}
        };
    }

    static public MissionData GetMissionInfo(Missions CurrentMission, MissionsMenu Menu = null) {
        // A mission absent from the dictionary makes the indexer throw KeyNotFoundException.
        var aux = MissionsDictionary[CurrentMission];

        // Only MAX_TIME and MOVES read Menu; other missions may pass null.
        if(CurrentMission == Missions.MAX_TIME)
            aux.MissionDescription = Menu.MaxTime.FormatTime() + " or less";
        else if(CurrentMission == Missions.MOVES)
            aux.MissionDescription = Menu.MaxMoves + " moves";

        return aux;
    }
}

public class StarVictoryScreen : MonoBehaviour {
    public Text TextName;
    public Text TextDescription;

    public void ChangeText(MissionData Data, int i) {
        TextName.text = Data.MissionName;
        TextDescription.text = Data.MissionDescription;
    }

    public void Shake() {
        var manager = GameManager.instance;

        manager.MainCamera.DOShakePosition(manager.StarsShakeTime, manager.StarsShakeGameStrength, 100, 90f);
        // The grandparent shakes with the screen strength; both calls use vibrato 100 and
        // randomness 90.
        transform.parent.parent.DOShakePosition(manager.StarsShakeTime, manager.StarsShakeScreenStrength, 100, 90f, false);
    }
}
