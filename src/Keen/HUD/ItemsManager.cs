/*
 * Keeps the player's collected pickups and map keys for the current game, and turns a touched
 * collectible into its effect. AddItem is the live path: it hides the object and then, by gid,
 * enables the sword, adds a key, records an element, adds a life or ends the map. Assemble refills
 * both lists from saved data, GetSerializableItem copies them back out for saving, and hasKey and
 * ElementsPicked answer queries over them.
 */
using UnityEngine;
using System.Collections.Generic;
using Keen.Utils;
using Keen.Element;
using Keen.Map;
using Keen.Sound;
using Keen.SaveLoad;




namespace Keen.HUD{

	public class ItemsManager   {



        private MapController _mapController;
        private HUD.HUDController hudController;

        List<CollectibleSerial> listItems = new List<CollectibleSerial> ();
		List<KeyCodeSerial> listKey = new List<KeyCodeSerial> ();

		/// <summary>
		/// Objects named "CanvasManager" and "MapController" must be in the scene at construction
		/// time, because Find returns null otherwise and GetComponent then throws.
		/// </summary>
		public ItemsManager  () {
			hudController = GameObject.Find ("CanvasManager").GetComponent<HUDController>();
			_mapController = GameObject.Find ("MapController").gameObject.GetComponent<MapController> ();


		}
		
		void Start(){


		}

		void Update () {
		
		}

		/// <summary>
		/// The HUD is cleared through InteractionsManager.instance, so that singleton must already
		/// exist.
		/// </summary>
		public void Clear(){
			listItems.Clear ();
			listKey.Clear ();
			InteractionsManager.instance._HUDController.Clear ();
		}

		public bool ItemPicked( CollectibleSerial item){
			return listItems.Contains (item);
		}

		/// <summary>
		/// Saved entries are merged into the current lists, and entries already present are
		/// skipped; each newly added key also raises the HUD key count.
		/// </summary>
		public void Assemble(SerializableItem items){
			for (int i = 0; i < items.collectibles.Length; i++) {
				if (!listItems.Contains (items.collectibles [i])) {
					listItems.Add (items.collectibles [i]);
				}	
			}
			for (int i = 0; i < items.keyCodes.Length; i++) {
				if (!listKey.Contains (items.keyCodes [i])) {
					listKey.Add (items.keyCodes [i]);
					hudController.AddKey ();
				}
			}
		}



		public void AddItem(ObjectProperties obj ){
			// A collectible already marked picked is ignored, so touching it twice has no effect.
			if(obj.element.GetComponent<CollectibleBehaviour> ().picked ){
				return;
			}

			obj.element.GetComponent<CollectibleBehaviour> ().picked =true;

			SpriteRenderer sr = obj.element.GetComponent<SpriteRenderer> ();
			if (sr != null) {
				sr.enabled = false;
			}

			// Children are deactivated as well, so attached visuals vanish together with the
			// sprite.
			for (int i = 0 ; i < obj.element.transform.childCount; i++) {
				obj.element.transform.GetChild(i).gameObject.SetActive(false);
			}

			// This check stands apart from the chain below, so after the sword is enabled the gid
			// is still tested against the other cases.
			if (obj.obj.gid == "15") {
				GameManager.instance.GetPlayerScript ().EnableSword (true);
			}

			if (obj.obj.gid == "16") {
				// The key is built from the current map, so when Contains finds an equal key for
				// that map nothing is added.
				if (!listKey.Contains (new KeyCodeSerial (true, _mapController.getCurrentMap()))) {
					listKey.Add (new KeyCodeSerial (true, _mapController.getCurrentMap()));
					hudController.AddKey ();
					_mapController.UpdateDoorState();
				}
			}
			else if (obj.obj.gid == "8") { //element

				// The element kind comes from the object's type property, or 0 when it has none; a
				// non-numeric type makes int.Parse throw.
				int element = 0;
				if (obj.obj.properties.type != null) {
					element = int.Parse (obj.obj.properties.type);
				}
				listItems.Add (new CollectibleSerial (obj.obj.gid, obj.element.transform.position, _mapController.getCurrentMap(), _mapController.getCurrentRoom ().ToString (),element ));
				InteractionsManager.instance._HUDController._itemsController.Increase(listItems);
				MapStats map = GameSave.CurrentGame.GetMap (int.Parse(_mapController.getCurrentMap()));
				map.AddElement (element);
				// The game is saved right after the element is recorded in the map stats.
				SaveLoadManager.SaveGame ();
				_mapController.ElementPicked ();
			}
			else if (obj.obj.gid == "13") { //extra live
				GameManager.instance.GetPlayerScript ().AddLife (obj.element.transform.position);
			}
			else if (obj.obj.gid == "7") { //item
				listItems.Add (new CollectibleSerial (obj.obj.gid, obj.element.transform.position, _mapController.getCurrentMap(), _mapController.getCurrentRoom ().ToString (), -1 ));
			}
			else if (obj.obj.properties.final == "true") {
                GameManager.instance.GetPlayerScript().canMove = false;
				InteractionsManager.instance.FinishWithDelay (0.5f);
            }
		}

		public SerializableItem GetSerializableItem(){
			// The arrays are sized from the current counts and filled in list order.
			SerializableItem item = new SerializableItem (listItems.Count,listKey.Count);
			for (int i = 0; i < listItems.Count; i++) {
				item.collectibles [i] = listItems [i];
			}

			for (int i = 0; i < listKey.Count; i++) {
				item.keyCodes [i] = listKey [i];
			}

			return item;
		}

		public bool canSave(){
			// False only when nothing at all has been collected, which lets SaveCurrentRoom skip
			// writing empty item data.
			return listItems.Count != 0 || listKey.Count != 0;
		}

		public bool hasKey(string mapKey){
			for (int i = 0; i < listKey.Count; i++) {
				if (listKey [i].mapkey == mapKey) {
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Counts the collected entries whose name is "8"; keys are not counted.
        /// </summary>
        public int ElementsPicked()
        {
            int n = 0;

            for (int i = 0; i < listItems.Count; i++)
            {
                if (listItems[i].name == "8")
                {
                    n++;
                }
            }

            return n;
        }
	}
}
