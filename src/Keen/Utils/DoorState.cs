/*
 * Saved state of one door as a value type, stored in SerializableRoom.doors, so a saved room can
 * bring back each door's open state and position.
 */
namespace Keen.Utils {
    /// <summary>
    /// isActive is whether the door is open.
    /// </summary>
    [System.Serializable]
    public struct DoorState {
        public bool isActive;
        public float xPos;
        public float yPos;
        public bool alreadyAnimated;

        public DoorState(bool isActive, float xPos, float yPos, bool alreadyAnimated) {
            this.isActive = isActive;
            this.xPos = xPos;
            this.yPos = yPos;
            this.alreadyAnimated = alreadyAnimated;
        }
    }
}
