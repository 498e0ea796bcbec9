/*
 * Classifies and names the string ids of map elements. CheckType answers yes or no for a category
 * by comparing an id with fixed numeric strings, and some predicates also accept a word such as
 * "door" or "switch". Elements holds two lookup tables, filled once in its static constructor,
 * that turn ids into readable names for map objects and for enemies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Keen
{
    namespace Utils
    {
        public static class CheckType
        {
            public static bool isHeroSpawner(string id)
            {
                return id == "2";
            }

            public static bool isHeroType(string id)
            {
                return id == "3";
            }

            /// <summary>
            /// Ids 4, 5 and 6 are the OPEN_DOOR, CLOSED_DOOR and KEY_LOCKED_DOOR entries in
            /// Elements.objects.
            /// </summary>
            public static bool isDoorType(string id)
            {
                return id == "4" || id == "5" || id == "6" || id == "door";
            }

            public static bool isSwitchType(string id)
            {
                return id == "11" || id == "12" || id == "switch";
            }

            public static bool isCheckpointType(string id)
            {
                return id == "22";
            }

            public static bool isSecretType(string id)
            {
                return id == "23";
            }

            /// <summary>
            /// Categories overlap: 8 also passes isElementType and 13 also passes isHealthType, so
            /// a caller testing several predicates can get more than one true.
            /// </summary>
            public static bool isCollectibleType(string id)
            {
                return id == "15" ||
                       id == "7" ||
                       id == "8" ||
                       id == "13" ||
                       id == "16" || id == "collectible";
            }

            /// <summary>
            /// Returns false for every id.
            /// </summary>
            public static bool isFinalType(string id)
            {
                return false;
            }

            public static bool isEnemyType(string id)
            {
                return id == "14" || id == "enemy";
            }

            public static bool isElementType(string id)
            {
                return id == "8";
            }

            public static bool isHealthType(string id)
            {
                return id == "13";
            }
        }
        #region GameObjects and enemies ids decoder
        public static class Elements
        {
            /// <summary>
            /// Holds map object ids. The same string means something different in enemies: for
            /// example, 2 is HERO_SPAWNER here but DUMMY_STILL there. Reading an absent key through
            /// the indexer throws KeyNotFoundException.
            /// </summary>
            public static Dictionary<string, string> objects;
            public static Dictionary<string, string> enemies;

            static Elements()
            {
                // The public static fields can be reassigned, so any code can replace these tables
                // after this constructor runs. Ids 17 and 9 carry UNKNOWN names and match no
                // CheckType predicate.
                objects = new Dictionary<string, string>()
                {
                    {"2", "HERO_SPAWNER"},
                    {"3", "STARTING_HERO_SPAWNER"},
                    {"4", "OPEN_DOOR"},
                    {"5", "CLOSED_DOOR"},
                    {"6", "KEY_LOCKED_DOOR"},
                    {"7", "GEM"},
                    {"8", "ELEMENT"},
                    {"11", "SWITCH"},
                    {"12", "SEQUENTIAL_SWITCH"},
                    {"13", "ONE_HP_REFILL"},
                    {"14", "ENEMY_INSTANCE"},
                    {"15", "SWORD"},
                    {"16", "KEY"},
                    {"17", "UNKNOWN_1"},
                    {"9", "UNKNOWN_2"},
                    {"22", "CHECKPOINT"},
                    {"23", "SECRET_FOUND"}
                };

                enemies = new Dictionary<string, string>()
                {
                    {"2", "DUMMY_STILL"},
                    {"3", "DUMMY_MOVING"},
                    {"5", "ZOMBIE_SPIKES"},
                    {"6", "ZOMBIE"},
                    {"7", "ZOMBIE_ARMORED"},
                    {"8", "ZOMBIE_ARMORED_WEAPON"},
                    {"10", "SPEEDY_ZOMBIE"},
                    {"11", "SPEEDY_ZOMBIE_ARMORED"},
                    {"12", "ROBOT_GUARD"},
                    {"13", "BOSS_CYBERLICH"},
                    {"14", "ROBOT_GUARD_STANDBY"},
                    {"15", "GHOST"},
                    {"16", "NINJA_BOT"},
                    {"17", "TANK_ZOMBIE"},
                    {"18", "SHOOTER_BOT"},
                    {"19", "SWITCHER_BOT"},
                    {"20", "TELEPORTER_BOT"},
                    {"21", "BOSS_BAZOOKA"},
                    {"22", "BOSS_BLOB"},
                    {"23", "BOSS_SHOOTER"},
                    {"24", "BOSS_TELEPORTER"},
                    {"25", "BOSS_CYBERDRAGON"},
                    {"26", "BOSS_FINAL"}
                };
            }
        }
        #endregion
    }
}
