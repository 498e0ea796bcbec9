/*
 * String folder prefixes, each ending in a slash so a name can be appended directly.
 */
namespace Keen.Utils
{

    public struct ResourcePath
    {
        public const string BLOCKS = "Blocks/";
        public const string MAPS = "Maps/";
        public const string OTHER = "Other/";
        public const string DIALOGS = "Dialogs/";
    }

}
