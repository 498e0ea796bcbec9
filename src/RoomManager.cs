/*
 * Prepares a room: Start sets sorting orders for foreground sprites and shows or hides the minimap
 * tip. StartRoom moves the three cameras to the room's coordinates and, while the map controller
 * reports the room unloaded, builds dialog panels. On the first call it reads the map's JSON
 * dialog resource and splits the entry matching this room into intro and close lists. Later calls
 * rebuild panels from those kept lists.
 */
using System.Collections.Generic;
using UnityEngine;
using Keen.Utils;
using Keen.Sound;
using Keen.SaveLoad;
using Keen.Map;

public class RoomManager : MonoBehaviour {
	[HideInInspector]
	public MapController _mapController;
	[HideInInspector]
	public List<GameObject> _intro = new List<GameObject>();
	[HideInInspector]
	public List<GameObject> _close = new List<GameObject>();
	List<DialogOptions> _introDialogs = new List<DialogOptions>();
	List<DialogOptions> _closeDialogs = new List<DialogOptions>();
	GameObject _baseDialog;
	GameObject introParent, closeParent;
	GameManagerCheck gm;
	bool alreadyStarted;
	public float yPosition = 0, xPosition = 0;
	public Sprite Background;
	public GameObject gfxWalk;
	// Use this for initialization
	void Start () {
		OrganizeLayers ();
		// The tip shows until the minimap has been opened MinimapTip times.
		if (GameSave.CurrentGame.minimapOpened < GameManager.instance.MinimapTip)
			InteractionsManager.instance._HUDController.ShowMinimapTip();
		else
			InteractionsManager.instance._HUDController.HideMinimapTip();

	}

	public void OrganizeLayers () {
		GetElementSprites (transform);
	}

	void LoadDialogMap () {
		// A map named "Forest" gives "dialogs/Maps/Forest/dialogs"; a missing resource leaves
		// gm.lastMapDialog unchanged.
		string path = "dialogs/Maps/" + _mapController.getCurrentMap () + "/dialogs";
		Object jsonFile = Resources.Load (path);
		if (jsonFile) {
			string jsonString = (jsonFile as TextAsset).text;
			gm.lastMapDialog = Newtonsoft.Json.JsonConvert.DeserializeObject<SerializableDialog>(jsonString);
		}
	}

	void CreateDialog () {
		// Panels left from an earlier visit are replaced, so they never pile up.
		foreach (GameObject old in _intro) Destroy (old);
		foreach (GameObject old in _close) Destroy (old);
		_intro.Clear ();
		_close.Clear ();

		for (int i = 0; i < _introDialogs.Count; i++) {
			DialogOptions dlgOtp = _introDialogs [i];
			GameObject dlg = Instantiate (_baseDialog);
			dlg.transform.SetParent (introParent.transform, false);
			// Only the last panel of each list gets true.
			dlg.GetComponent<DialogManager> ().Create (dlgOtp, (i == _introDialogs.Count - 1));
			_intro.Add (dlg);
		}

		for (int i = 0; i < _closeDialogs.Count; i++) {
			DialogOptions dlgOtp = _closeDialogs [i];
			GameObject dlg = Instantiate (_baseDialog);
			dlg.transform.SetParent (closeParent.transform, false);
			dlg.GetComponent<DialogManager> ().Create (dlgOtp, (i == _closeDialogs.Count - 1));
			_close.Add (dlg);
		}
	}

	void Awake () {
		alreadyStarted = false;
		_mapController = GameObject.Find ("MapController").GetComponent<MapController> ();
	}

	public void StartRoom () {
		GameObject mainCamera = GameObject.Find ("MainCamera");
		GameObject backgroundCamera = GameObject.Find ("CameraBackground");
		GameObject GlowCamera = GameObject.Find ("GlowCamera");

		if (mainCamera != null) {
			mainCamera.transform.position = new Vector3 (xPosition, yPosition, mainCamera.transform.position.z);
			GlowCamera.transform.position = new Vector3 (xPosition, yPosition, mainCamera.transform.position.z);
			backgroundCamera.transform.position = new Vector3 (xPosition, yPosition, mainCamera.transform.position.z);
			// gm is only set when MainCamera exists, and LoadDialogMap below reads it.
			gm = mainCamera.GetComponent<GameManagerCheck> ();
		}

		if (!_mapController._roomLoaded) {
			LoadDialogMap ();
			bool hasDoor = false;

			if (alreadyStarted) {
				hasDoor = true;
			} else if (gm.lastMapDialog != null) {
				for (int i = 0; i < gm.lastMapDialog.dialogs.Length; i++) {
					DialogMap dialogMap = gm.lastMapDialog.dialogs [i];
					// roomName holds a 1-based number and the room index is 0-based, so room index
					// 2 matches "3"; int.Parse throws on non-numeric names.
					if (int.Parse(dialogMap.roomName) == (_mapController.getCurrentRoom () + 1)) {
						DialogOptions[] comingFrom = dialogMap.dialogs;

						for (int j = 0; j < comingFrom.Length; j++) {
							// A matched entry with no dialogs leaves hasDoor false, so no panels
							// are built.
							hasDoor = true;
							DialogOptions d = comingFrom [j];
							if (d.intro) {
								_introDialogs.Add (d);
							} else {
								_closeDialogs.Add (d);
							}
						}

						break;
					}
				}
			}

			if (hasDoor) {
				_baseDialog = Resources.Load ("Dialogs/_modelDialog") as GameObject;
				introParent = GameObject.Find ("CanvasManager/Canvas/Screens/IntroDialog");
				closeParent = GameObject.Find ("CanvasManager/Canvas/Screens/CloseDialog");
				CreateDialog ();
			}
		}

		alreadyStarted = true;
	}

	/// <summary>
	/// At the top level a Foreground sprite gets |round(localY)| × LayerRange, so y = -3.4 gives 3
	/// × LayerRange. Nested calls give round(parentY) × LayerRange plus a running count 1, 2, … in
	/// child order. Recursion only enters children that have both a SpriteRenderer and children,
	/// and it always passes 1.
	/// </summary>
	public void GetElementSprites (Transform trans, int layerDifference = 0, float yParent = 0) {
		int val = 0;

		for (int i = 0; i < trans.childCount; i++) {
			// The active check is on the parent, not the child being sorted.
			if (trans.GetChild (i).GetComponent<SpriteRenderer> () != null && trans.gameObject.activeInHierarchy) {
				SpriteRenderer sp = trans.GetChild (i).GetComponent<SpriteRenderer> ();
				if (sp.sortingLayerName == "Foreground") {
					if (layerDifference == 1) {
						val += 1;
						sp.sortingOrder = (Mathf.RoundToInt (yParent) * GamePrefs.LayerRange) + val;
					} else {
						sp.sortingOrder = Mathf.Abs (Mathf.RoundToInt (sp.transform.localPosition.y)) * GamePrefs.LayerRange;
					}
				}
			}

			if (trans.GetChild (i).childCount > 0 && trans.GetChild (i).GetComponent<SpriteRenderer> () != null) {
				GetElementSprites (trans.GetChild (i), 1, trans.GetChild (i).GetComponent<SpriteRenderer> ().transform.localPosition.y);
			}
		}
	}
}
