using System;
using System.IO;
using Keen.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Keen.Tests
{
    /// <summary>Starts the game as the example does, in a data folder of its own.</summary>
    public static class TestGame
    {
        public static string NewDataFolder()
        {
            return Path.Combine(Path.GetTempPath(), "keen-tests", Guid.NewGuid().ToString("N"));
        }

        /// <summary>The world map (map -1) or the stage of a map, then the keys.</summary>
        public static Host Start(int map, params string[] keys)
        {
            return StartIn(NewDataFolder(), map, keys);
        }

        public static Host StartIn(string dataFolder, int map, params string[] keys)
        {
            Host host = new Host();
            host.Start(map, dataFolder);
            foreach (string key in keys)
                host.Press(key);
            return host;
        }
    }
}
