/*
 * Plain holder pairing a type string, a GameObject and its map object.
 */
using UnityEngine;

namespace Keen.Utils {
    public class ObjectProperties {
        public string type;
        public GameObject element;
        public ObjectMap obj;
    }
}
