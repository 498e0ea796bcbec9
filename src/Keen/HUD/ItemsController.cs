using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Keen.Utils;

namespace Keen.HUD{

	/// <summary>
	/// HUD counter of the elements collected on the current map.
	/// </summary>
	public class ItemsController : MonoBehaviour {

		public Text elements;

		/// <summary>
		/// Shows how many elements (gid "8") of the current map the collected items hold.
		/// </summary>
		public void Increase(List<CollectibleSerial> items){
			string map = GameManager.instance._MapController.getCurrentMap ();
			elements.text = items.FindAll (item => item.name == "8" && item.map == map).Count.ToString ();
		}

		public void Clear(){
			elements.text = "0";
		}
	}
}
