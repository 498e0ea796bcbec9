using UnityEngine;

namespace Keen.Utils {
    /// <summary>
    /// The missions of one map, on the prefab Rooms/&lt;map&gt;/Missions: the two missions shown
    /// next to stage completion, and the limits of the time and move missions.
    /// </summary>
    public class MissionsMenu : MonoBehaviour {
        public float MaxTime;
        public int MaxMoves;
        public Missions[] missionsMenu;
    }
}
