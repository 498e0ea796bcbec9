using System;
using System.Collections.Generic;

namespace Keen.SaveLoad {
	/// <summary>
	/// Saved stats of one map: the element ids taken, in the order they were taken.
	/// </summary>
	[Serializable]
	public class MapStats {
		public int mapNumber;
		public List<int> elementsTaken = new List<int>();

		public MapStats (int mapNumber) {
			this.mapNumber = mapNumber;
		}

		public void AddElement (int element) {
			elementsTaken.Add(element);
		}
	}
}
