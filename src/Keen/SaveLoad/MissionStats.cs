using System;

namespace Keen.SaveLoad {
	/// <summary>
	/// Saved mission progress of one map. completedMissions holds Missions flags.
	/// </summary>
	[Serializable]
	public class MissionStats {
		public int mapNumber;
		public int completedMissions;
		public int elementsTaken;
		public int movesUsed;
		public int enemiesKilled;
		public bool playerDead;
		public bool playerDamaged;
		public bool completed;
		public float currentTime;

		public MissionStats (int map, int completedMissions, int elementsTaken, int movesUsed, int enemiesKilled, bool playerDead, bool playerDamaged, bool completed, float time) {
			mapNumber = map;
			this.completedMissions = completedMissions;
			this.elementsTaken = elementsTaken;
			this.movesUsed = movesUsed;
			this.enemiesKilled = enemiesKilled;
			this.playerDead = playerDead;
			this.playerDamaged = playerDamaged;
			this.completed = completed;
			currentTime = time;
		}

		/// <summary>
		/// The counters take the new values. Missions and completion add to what was already
		/// earned, so a save that passes none keeps the earlier ones.
		/// </summary>
		public void Update (int completedMissions, int elementsTaken, int moved, int enemyKilled, bool playerDead, bool playerDamaged, bool completed, float time) {
			this.completedMissions |= completedMissions;
			this.elementsTaken = elementsTaken;
			movesUsed = moved;
			enemiesKilled = enemyKilled;
			this.playerDead = playerDead;
			this.playerDamaged = playerDamaged;
			this.completed = this.completed || completed;
			currentTime = time;
		}
	}
}
