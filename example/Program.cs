using System;
using System.Collections.Generic;
using System.IO;

namespace Keen.Example
{
    /// <summary>
    /// The host's part: sets the data folder, loads the world map (or, with --map N, the stage of
    /// map N), then presses each key given in the arguments or typed on standard input and prints
    /// what a player would see once the game has settled.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int map = -1;
            string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Keen");
            List<string> keys = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--map" && i + 1 < args.Length)
                    map = int.Parse(args[++i]);
                else if (args[i] == "--data" && i + 1 < args.Length)
                    data = args[++i];
                else
                    keys.Add(args[i]);
            }

            Host host = new Host();
            host.Start(map, data);
            Console.WriteLine(host.Status());

            if (keys.Count > 0)
            {
                foreach (string key in keys)
                    Play(host, key);
            }
            else
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    foreach (string key in line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries))
                        Play(host, key);
            }
            return 0;
        }

        static void Play(Host host, string key)
        {
            try
            {
                host.Press(key);
            }
            catch (ArgumentException e)
            {
                Console.WriteLine(e.Message);
                return;
            }
            Console.WriteLine("> " + key + "  " + host.Status());
        }
    }
}
