/*
 * Holds two scene objects marking a room's left-top and right-down bounds.
 */
using UnityEngine;

namespace Keen.Utils {
    class RoomMinimapProperties : MonoBehaviour {
        public GameObject boundLeftTop;
        public GameObject boundRightDown;
    }
}
