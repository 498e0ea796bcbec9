/*
 * Plain classes that mirror a tile-map JSON file for Newtonsoft.Json; GridEditor deserializes a
 * whole file into RootObject. Property names follow the JSON keys. A map holds layers, and each
 * layer carries either a flat tile list or a list of objects. Custom properties are all strings,
 * so numeric or flag values need parsing where they are used.
 */
using System.Collections.Generic;

namespace Keen.Utils {
    public class RootObject {
        public int height { get; set; }
        public List<Layer> layers { get; set; }
        public int nextobjectid { get; set; }
        public string orientation { get; set; }
        public Properties properties { get; set; }
        public string renderorder { get; set; }
        public int tileheight { get; set; }
        public List<Tileset> tilesets { get; set; }
        public int tilewidth { get; set; }
        public int version { get; set; }
        public int width { get; set; }
    }

    public class Layer {
        /// <summary>
        /// Tile ids in row-major order; GridEditor reads index i as column i % width and row i /
        /// width.
        /// </summary>
        public List<int> data { get; set; }
        public int height { get; set; }
        public string name { get; set; }
        public double opacity { get; set; }
        public string type { get; set; }
        public bool visible { get; set; }
        public int width { get; set; }
        public int x { get; set; }
        public int y { get; set; }
        public string draworder { get; set; }
        public List<ObjectMap> objects { get; set; }

    }

    /// <summary>
    /// One class serves map, tileset and object properties, so any instance may leave most of its
    /// fields null when their keys are absent.
    /// </summary>
    public class Properties {
        public string id { get; set; }
        public string art { get; set; }
        public string to_board { get; set; }
        public string to_spawner { get; set; }
        public string door_change { get; set; }
        public string order { get; set; }
        public string placement { get; set; }
        public string final { get; set; }
        public string group { get; set; }
        public string type { get; set; }
        public string floors { get; set; } // Number of Floors
        public string stage_name { get; set; }
        public string hidden { get; set; }
        public string autothru { get; set; }
        public string stage_description { get; set; }
    }

    public class Tileset {
        public int firstgid { get; set; }
        public string image { get; set; }
        public int imageheight { get; set; }
        public int imagewidth { get; set; }
        public int margin { get; set; }
        public string name { get; set; }
        public Properties properties { get; set; }
        public int spacing { get; set; }
        public int tileheight { get; set; }
        public int tilewidth { get; set; }
    }

    public class ObjectMap {
        /// <summary>
        /// Read as a string, unlike the integer ids elsewhere in these classes.
        /// </summary>
        public string gid { get; set; }
        public int height { get; set; }
        public int id { get; set; }
        public string name { get; set; }
        public Properties properties { get; set; }
        public int rotation { get; set; }
        public string type { get; set; }
        public bool visible { get; set; }
        public int width { get; set; }
        public int x { get; set; }
        public int y { get; set; }
    }
}
