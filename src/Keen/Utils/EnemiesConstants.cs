//Here goes the enemy configuration

namespace Keen.Utils
{
    /// <summary>
    /// Enemy type identifiers held as string constants, running from "2" to "26" with gaps at "4"
    /// and "9". Lookups must use the text form, such as "10" rather than the integer 10, and some
    /// values repeat those in ElementsConstants.
    /// </summary>
    public struct EnemiesConstants
    {
        //Enemies
        public const string DUMMY_STILL = "2";
        public const string DUMMY_MOVING = "3";
        public const string ZOMBIE_SPIKES = "5";
        public const string ZOMBIE = "6";
        public const string ZOMBIE_ARMORED = "7";
        public const string ZOMBIE_ARMORED_WEAPON = "8";
        public const string SPEEDY_ZOMBIE = "10";
        public const string SPEEDY_ZOMBIE_ARMORED = "11";
        public const string ROBOT_GUARD = "12";
        public const string BOSS_CYBERLICH = "13";
        public const string ROBOT_GUARD_STANDBY = "14";
        public const string GHOST = "15";
        public const string NINJA_BOT = "16";
        public const string TANK_ZOMBIE = "17";
        public const string SHOOTER_BOT = "18";
        public const string SWITCHER_BOT = "19";
        public const string TELEPORTER_BOT = "20";
        public const string BOSS_BAZOOKA = "21";
        public const string BOSS_BLOB = "22";
        public const string BOSS_SHOOTER = "23";
        public const string BOSS_TELEPORTER = "24";
        public const string BOSS_CYBERDRAGON = "25";
        public const string BOSS_FINAL = "26";
        //Enemies
    }

}
