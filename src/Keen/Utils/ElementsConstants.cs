//Here goes the element configuration

namespace Keen.Utils
{
    /// <summary>
    /// Pairs two element identifiers held as strings; both fields default to null.
    /// </summary>
    public struct ELEMENTS_CHART
    {
        public string FirstElement;
        public string SecondElement;
    }

    /// <summary>
    /// Element type identifiers held as string constants, so they are inlined at compile time and
    /// must be compared with the same text form. Values such as "2" and "3" also appear in
    /// EnemiesConstants, so a value alone doesn't show which table it belongs to.
    /// </summary>
    public struct ElementsConstants
    {
        //Interactive elements
        public const string HERO_SPAWNER = "2";
        public const string STARTING_HERO_SPAWNER = "3";
        public const string OPEN_DOOR = "4";
        public const string CLOSED_DOOR = "5";
        public const string KEY_LOCKED_DOOR = "6";
        public const string GEM = "7";
        public const string ELEMENT = "8";
        public const string UNKNOWN_2 = "9";
        public const string SWITCH = "11";
        public const string SEQUENTIAL_SWITCH = "12";
        public const string ONE_HP_REFILL = "13";
        public const string ENEMY_INSTANCE = "14";
        public const string SWORD = "15";
        public const string KEY = "16";
        public const string UNKNOWN_1 = "17";
        public const string SECRET_FOUND = "23";
        public const string CHECKPOINT = "22";
        //Interactive elements
    }
}
