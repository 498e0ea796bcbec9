namespace Keen.Utils {
    /// <summary>
    /// Saved state of one room's enemies, switches, doors and collectibles, in the order the room
    /// registers them. Two rooms are equal when their room numbers match.
    /// </summary>
    [System.Serializable]
    public class SerializableRoom {
        public int roomNumber;
        public EnemyState[] enemies;
        public SwitchState[] switches;
        public DoorState[] doors;
        public CollectibleState[] collectibles;

        public SerializableRoom(int nEnemies, int nSwitches, int nDoors, int nCollectibles) {
            enemies = new EnemyState[nEnemies];
            switches = new SwitchState[nSwitches];
            doors = new DoorState[nDoors];
            collectibles = new CollectibleState[nCollectibles];
        }

        public void Update(SerializableRoom room) {
            roomNumber = room.roomNumber;
            enemies = room.enemies;
            switches = room.switches;
            doors = room.doors;
            collectibles = room.collectibles;
        }

        public override bool Equals(object obj) {
            SerializableRoom room = obj as SerializableRoom;
            return room != null && room.roomNumber == roomNumber;
        }

        public override int GetHashCode() {
            return roomNumber;
        }
    }
}
