using Keen.SaveLoad;

namespace Keen.Utils {
    /// <summary>
    /// Counters and goals of the missions of the map being played. CheckpointInstance is a copy of
    /// the counters taken at the last checkpoint (room entry), saved instead of the live ones.
    /// </summary>
    public class MissionsManager {
        private static MissionsManager instance;

        public static MissionsManager Instance {
            get {
                if(instance == null) {
                    instance = new MissionsManager();
                }
                return instance;
            }
        }

        public float Time { get; set; }
        public int Moved { get; set; }
        public int EnemyKilled { get; set; }
        public bool PlayerDamaged { get; set; }
        public bool PlayerDead { get; set; }
        public int ElementsTaken { get; set; }

        public float MaxTime { get; set; }
        public int MaxMoves { get; set; }
        public int TotalElements { get; set; }
        public int TotalEnemies { get; set; }

        public bool Completed { get; set; }
        public Missions completedMissions;

        public MissionsManager CheckpointInstance { get; private set; }

        private MissionsManager() {
            UpdateCheckpoint();
        }

        /// <summary>
        /// Clears the counters and the missions; the goals are set again by the map.
        /// </summary>
        public void Reset() {
            Time = 0;
            Moved = 0;
            EnemyKilled = 0;
            PlayerDamaged = false;
            PlayerDead = false;
            ElementsTaken = 0;
            Completed = false;
            completedMissions = Missions.NONE;
            UpdateCheckpoint();
        }

        /// <summary>
        /// Takes the counters and missions from saved stats; the checkpoint copy starts from them.
        /// </summary>
        public void Update(MissionStats stats) {
            Time = stats.currentTime;
            Moved = stats.movesUsed;
            EnemyKilled = stats.enemiesKilled;
            PlayerDamaged = stats.playerDamaged;
            PlayerDead = stats.playerDead;
            ElementsTaken = stats.elementsTaken;
            Completed = stats.completed;
            completedMissions = (Missions)stats.completedMissions;
            UpdateCheckpoint();
        }

        public void Set(Missions mission, bool completed) {
            if(completed) {
                completedMissions |= mission;
            } else {
                completedMissions &= ~mission;
            }
        }

        public void UpdateCheckpoint() {
            CheckpointInstance = (MissionsManager)MemberwiseClone();
            CheckpointInstance.CheckpointInstance = null;
        }

        /// <summary>
        /// Once the stage is completed, adds every mission whose goal the counters meet to the
        /// missions already earned, and returns them all.
        /// </summary>
        public Missions FinishMissions() {
            if(!Completed) {
                return completedMissions;
            }

            Set(Missions.COMPLETED, true);
            if(ElementsTaken >= TotalElements)
                Set(Missions.ALL_ELEMENTS, true);
            if(Time <= MaxTime)
                Set(Missions.MAX_TIME, true);
            if(Moved <= MaxMoves)
                Set(Missions.MOVES, true);
            if(EnemyKilled >= TotalEnemies)
                Set(Missions.KILL_ALL, true);
            if(EnemyKilled == 0)
                Set(Missions.NO_KILL, true);
            if(!PlayerDead)
                Set(Missions.DONT_DIE, true);
            if(!PlayerDamaged)
                Set(Missions.NO_DAMAGE, true);

            return completedMissions;
        }
    }
}
