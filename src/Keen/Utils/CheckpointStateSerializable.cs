using System.Collections.Generic;

namespace Keen.Utils {
    /// <summary>
    /// Saved state of one checkpoint, with the room states taken when it was activated. Two
    /// checkpoints are equal when map, room and position match.
    /// </summary>
    [System.Serializable]
    public class CheckpointStateSerializable {
        [UnityEngine.SerializeField]
        private CheckpointState state;
        public CheckpointState State {
            get { return state; }
            set { state = value; }
        }
        public float xPos;
        public float yPos;
        public int mapNumber;
        public int roomNumber;
        public List<SerializableRoom> checkpointsRooms = new List<SerializableRoom>();

        public CheckpointStateSerializable() { }

        public CheckpointStateSerializable(CheckpointState state, float xPos, float yPos, int mapNumber, int roomNumber) {
            State = state;
            this.xPos = xPos;
            this.yPos = yPos;
            this.mapNumber = mapNumber;
            this.roomNumber = roomNumber;
        }

        /// <summary>
        /// Replaces the saved state of the same room, or adds it.
        /// </summary>
        public void UpdateRooms(SerializableRoom room) {
            int idx = checkpointsRooms.IndexOf(room);
            if(idx < 0) {
                checkpointsRooms.Add(room);
            } else {
                checkpointsRooms[idx] = room;
            }
        }

        public override bool Equals(object obj) {
            CheckpointStateSerializable c = obj as CheckpointStateSerializable;
            return c != null && c.mapNumber == mapNumber && c.roomNumber == roomNumber
                && c.xPos == xPos && c.yPos == yPos;
        }

        public override int GetHashCode() {
            return (mapNumber * 397) ^ roomNumber;
        }
    }
}
