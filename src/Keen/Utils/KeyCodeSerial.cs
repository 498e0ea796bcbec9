/*
 * Holds a serializable flag-and-string pair whose equality operators compare only mapkey.
 */
using System;
using UnityEngine;

namespace Keen.Utils {
    [Serializable]
    public struct KeyCodeSerial {
        public bool hasKey;
        public string mapkey;

        public KeyCodeSerial (bool key, string map) {
            hasKey = key;
            mapkey = map;
        }

        /// <summary>
        /// The base value comparison checks both fields, so Equals also needs matching hasKey
        /// values, while == and != look at mapkey alone.
        /// </summary>
        public override bool Equals (object obj) {
            KeyCodeSerial s = (KeyCodeSerial)obj;

            return base.Equals (obj) && s.mapkey == mapkey;
        }

        public override int GetHashCode () {
            return base.GetHashCode ();
        }

        public static bool operator == (KeyCodeSerial a, KeyCodeSerial b) {
            return a.mapkey == b.mapkey;
        }

        public static bool operator != (KeyCodeSerial a, KeyCodeSerial b) {
            return a.mapkey != b.mapkey;
        }
    }
}
