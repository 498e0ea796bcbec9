/*
 * Saved state of one switch, stored in SerializableRoom.switches beside the room's enemies, doors
 * and collectibles, with its position and activatedCount.
 */
namespace Keen.Utils {
    [System.Serializable]
    public struct SwitchState {
        public bool isActive;
        public float xPos;
        public float yPos;
        public int activatedCount;

        public SwitchState(bool isActive, float xPos, float yPos, int activatedCount) {
            this.isActive = isActive;
            this.xPos = xPos;
            this.yPos = yPos;
            this.activatedCount = activatedCount;
        }
    }
}
