using UnityEngine;
using UnityEngine.UI;
using Keen.Map;
using Keen.Utils;
using Keen.SaveLoad;

namespace Keen.HUD{

	/// <summary>
	/// The stage HUD, on "CanvasManager": lives and keys, the elements (_itemsController), the
	/// door and minimap tips and the secret tip (_tipsController).
	/// It also runs the minimap: the Select action opens it (pausing the game and counting
	/// GameSave.minimapOpened, which hides the minimap tip after GameManager.MinimapTip times);
	/// while it is open the minimap actions zoom, pan and change floor, and Select or BackMinimap
	/// close it.
	/// </summary>
	public class HUDController : MonoBehaviour {

		public Text lives;
		public Text keys;
		public ItemsController _itemsController;
		public TipsController _tipsController;
		/// <summary>
		/// One tip per Tips value, in the enum's order.
		/// </summary>
		public GameObject[] tips;
		public GameObject minimapTip;

		private int livesCount;
		private int keysCount;
		private bool minimapShown;

		public void SetLives(int count){
			livesCount = count;
			lives.text = livesCount.ToString ();
		}

		public void AddLife(){
			SetLives (livesCount + 1);
		}

		public void RemoveLife(){
			SetLives (livesCount - 1);
		}

		public void AddKey(){
			keysCount++;
			keys.text = keysCount.ToString ();
		}

		/// <summary>
		/// Empties the keys and elements, as the items are cleared.
		/// </summary>
		public void Clear(){
			keysCount = 0;
			keys.text = "0";
			_itemsController.Clear ();
		}

		public void ShowTip(Tips tip){
			for (int i = 0; i < tips.Length; i++) {
				tips [i].SetActive (i == (int)tip);
			}
		}

		public void HideTips(){
			foreach (GameObject tip in tips) {
				tip.SetActive (false);
			}
		}

		public void ShowMinimapTip(){
			minimapTip.SetActive (true);
		}

		public void HideMinimapTip(){
			minimapTip.SetActive (false);
		}

		void Update(){
			InputsPlayer actions = InputManager.instance.playerActions;
			MinimapManager minimap = GameManager.instance._MapController._minimapManager;

			if (!minimapShown) {
				// Not over a menu, a dialog or the pause screen.
				if (actions.Select.WasPressed && !GamePrefs.isPaused) {
					minimapShown = true;
					minimap.Show ();
					GamePrefs.Pause ();
					if (++GameSave.CurrentGame.minimapOpened >= GameManager.instance.MinimapTip)
						HideMinimapTip ();
				}
				return;
			}

			// Resume unpauses at the end of the frame, so the Esc that closes the minimap does not
			// open the pause screen too.
			if (actions.Select.WasPressed || actions.BackMinimap.WasPressed) {
				minimapShown = false;
				minimap.Hide ();
				GamePrefs.Resume ();
				return;
			}

			if (actions.ZoomIn.IsPressed)
				minimap.ZoomIn (actions.ZoomIn.Value, actions.ZoomIn.LastInputType);
			if (actions.ZoomOut.IsPressed)
				minimap.ZoomOut (actions.ZoomOut.Value, actions.ZoomOut.LastInputType);

			if (actions.FloorRight.WasPressed)
				minimap.ChangeFloor (true);
			else if (actions.FloorLeft.WasPressed)
				minimap.ChangeFloor (false);

			Vector2 move = new Vector2 (actions.MoveFloorRight.Value - actions.MoveFloorLeft.Value, actions.MoveFloorUp.Value - actions.MoveFloorDown.Value);
			if (move != Vector2.zero)
				minimap.Move (move);

			// Dragging with the mouse pans around a pivot, dropped again on release.
			if (actions.MoveFloorMouse.WasPressed)
				minimap.MouseDown (Input.mousePosition);
			else if (actions.MoveFloorMouse.IsPressed)
				minimap.Move (Input.mousePosition);
			else if (actions.MoveFloorMouse.WasReleased)
				minimap.MouseUp ();
		}
	}
}
