namespace Keen.Utils {
    /// <summary>
    /// Whether an interaction trigger can still be used. A trigger is known by its room and map,
    /// so two states are equal when both match.
    /// </summary>
    public class TriggerState {
        public bool isActive;
        public int roomNumber;
        public int mapNumber;

        public TriggerState(bool isActive, int roomNumber, int mapNumber) {
            this.isActive = isActive;
            this.roomNumber = roomNumber;
            this.mapNumber = mapNumber;
        }

        public override bool Equals(object obj) {
            TriggerState t = obj as TriggerState;
            return t != null && t.roomNumber == roomNumber && t.mapNumber == mapNumber;
        }

        public override int GetHashCode() {
            return (mapNumber * 397) ^ roomNumber;
        }
    }
}
