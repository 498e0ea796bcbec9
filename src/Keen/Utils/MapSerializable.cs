/*
 * Keeps a serializable list of visited map rooms without duplicates. Add creates the list on first
 * use and appends an entry only when no stored entry equals it, where equality means the same map
 * and room numbers.
 */
using System.Collections.Generic;
using UnityEngine;

using Keen.Utils;

namespace Keen.Utils {
    [System.Serializable]
    public class SerializableVisitedRooms {
        public List<VisitedRooms> _visitedRooms;
        public void Add(VisitedRooms visitedRoom) {
            if(_visitedRooms == null) {
                _visitedRooms = new List<VisitedRooms>();
            }

            if(!_visitedRooms.Contains(visitedRoom)) {
                _visitedRooms.Add(visitedRoom);
            }
        }
    }

    [System.Serializable]
    public class VisitedRooms {
        public int roomNumber;
        public int mapNumber;

        public VisitedRooms() { }

        public VisitedRooms(int roomNumber, int mapNumber) {
            this.roomNumber = roomNumber;
            this.mapNumber = mapNumber;
        }

        public VisitedRooms(int roomNumber, string mapNumber) {
            this.roomNumber = roomNumber;
            // int.Parse throws if the text is not a whole number.
            this.mapNumber = int.Parse(mapNumber);
        }

        public override bool Equals(object obj) {
            VisitedRooms r = (VisitedRooms)obj;
            return ((r.mapNumber == this.mapNumber) && (r.roomNumber == this.roomNumber));
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
}
