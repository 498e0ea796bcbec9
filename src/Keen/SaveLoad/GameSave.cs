using System;
using System.Collections.Generic;

namespace Keen.SaveLoad {
	/// <summary>
	/// The player's progress: where the game was left and the stats of every map played.
	/// </summary>
	[Serializable]
	public class GameSave {
		public static GameSave currentGame;

		/// <summary>
		/// The game being played; a new one is started when none is loaded.
		/// </summary>
		public static GameSave CurrentGame {
			get {
				if (currentGame == null) {
					currentGame = new GameSave();
				}
				return currentGame;
			}
		}

		public string lastMap;
		public string lastRoom;
		public float xLastPos;
		public float yLastPos;
		public int minimapOpened;

		public List<MissionStats> missions = new List<MissionStats>();
		public List<MapStats> maps = new List<MapStats>();

		/// <summary>
		/// Null when the map has no mission stats yet.
		/// </summary>
		public MissionStats GetMission (int map) {
			return missions.Find(m => m.mapNumber == map);
		}

		public void AddMission (MissionStats mission) {
			missions.Add(mission);
		}

		/// <summary>
		/// Null when the map has no stats yet.
		/// </summary>
		public MapStats GetMap (int map) {
			return maps.Find(m => m.mapNumber == map);
		}

		/// <summary>
		/// A map that already has stats is not added again.
		/// </summary>
		public void AddMap (MapStats map) {
			if (GetMap(map.mapNumber) == null) {
				maps.Add(map);
			}
		}
	}
}
