using System.Collections.Generic;
using UnityEngine;
using Keen.Utils;

namespace Keen.Screen
{
    /// <summary>
    /// Plays a row of DialogManager panels, one after another. Action (Return) or Space shows the
    /// whole text of a panel that is still typing, and otherwise moves to the next panel.
    /// - Intro ("IntroDialog") and Close ("CloseDialog") play the panels RoomManager made for the
    ///   current room, remove them, then call MapController.DialogEnded(false) or (true).
    /// - Interaction ("InteractionDialog") plays its children firstDialog to lastDialog (exclusive)
    ///   from parms, then calls parentTrigger.TriggerFinished(ReturnType.Dialog).
    /// The screen object stays active (RoomManager and DialogTrigger find it by path); only the
    /// panels are shown and hidden.
    /// </summary>
    public class DialogScreen : ScreenBehaviour
    {
        public enum DialogType { Intro, Close, Interaction }

        public DialogType type;

        private List<GameObject> dialogs;
        private int current;
        private bool skipFrame;

        public override void Show()
        {
            GamePrefs.isPaused = true;

            if (type == DialogType.Interaction)
            {
                dialogs = new List<GameObject>();
                for (int i = (int)parms["firstDialog"]; i < (int)parms["lastDialog"]; i++)
                {
                    dialogs.Add(transform.GetChild(i).gameObject);
                }
            }
            else
            {
                RoomManager room = GameManager.instance._MapController.currentRoomScript;
                dialogs = room == null ? new List<GameObject>() : (type == DialogType.Intro ? room._intro : room._close);
            }

            // The key that opened the screen must not also skip its first panel.
            skipFrame = true;
            current = -1;
            Next();
        }

        public override void Hide()
        {
            if (dialogs != null && current < dialogs.Count)
            {
                dialogs[current].SetActive(false);
            }
            dialogs = null;
        }

        /// <summary>
        /// Input is read after every Update, so the game unpaused by the last panel does not take
        /// the same key press.
        /// </summary>
        void LateUpdate()
        {
            if (dialogs == null || skipFrame)
            {
                skipFrame = false;
                return;
            }

            InputsPlayer actions = InputManager.instance.playerActions;
            if (!actions.Action.WasPressed && !actions.KeyboardSpace.WasPressed)
                return;

            DialogManager dialog = dialogs[current].GetComponent<DialogManager>();
            if (dialog.canType)
            {
                dialog.canType = false;
            }
            else
            {
                Next();
            }
        }

        private void Next()
        {
            if (current >= 0)
            {
                dialogs[current].GetComponent<DialogManager>().FinishDialog();
                dialogs[current].SetActive(false);
            }

            current++;

            if (current < dialogs.Count)
            {
                DialogManager dialog = dialogs[current].GetComponent<DialogManager>();
                // A panel that already typed its text once (replayed interaction) starts over.
                if (!dialog.canType)
                {
                    dialog.Reset();
                }
                dialog.FirstRoom(current == 0);
                dialogs[current].SetActive(true);
                return;
            }

            if (type != DialogType.Interaction)
            {
                // Room dialogs play once: the panels are removed, so the room does not replay them.
                foreach (GameObject dialog in dialogs)
                {
                    Destroy(dialog);
                }
                dialogs.Clear();
            }

            Director.HideOverlay();

            if (type == DialogType.Interaction)
            {
                ((Trigger)parms["parentTrigger"]).TriggerFinished(ReturnType.Dialog);
            }
            else
            {
                GameManager.instance._MapController.DialogEnded(type == DialogType.Close);
            }
        }
    }
}
