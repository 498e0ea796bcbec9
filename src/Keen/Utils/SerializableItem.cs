/*
 * Holds collected pickups and keys in arrays sized at construction, so item data can be serialized
 * and saved.
 */
using System;

namespace Keen.Utils{
	[System.Serializable]
	public class SerializableItem {
		public CollectibleSerial[] collectibles;
		public KeyCodeSerial[] keyCodes;

		public SerializableItem(int numCollectibles, int numKeys){
			collectibles  = new CollectibleSerial [numCollectibles];
			keyCodes  = new KeyCodeSerial [numKeys];
		}
	}
}
