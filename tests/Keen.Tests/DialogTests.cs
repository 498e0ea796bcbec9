/*
 * Plays the game through a Host and checks its dialog screens: the start room's intro panels, a
 * room dialog that plays only once, the final door's close dialog, the carving's interaction
 * dialog with its camera pan, and the camera's look at the exit. Each test starts a game with a
 * list of key presses, then reads the host's status line and the panels under
 * CanvasManager/Canvas/Screens. The helpers find a screen by name, take a panel by child index and
 * read its typed text. Tap advances exactly one frame so a test can catch a dialog mid-typing;
 * host.Press is used where only the key's final effect is checked.
 */
using Keen.Example;
using Keen.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Keen.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// GameObject.Find returns null for a missing or inactive object, so reading .transform
        /// then throws and fails the test.
        /// </summary>
        static Transform Screen(string name)
        {
            return GameObject.Find("CanvasManager/Canvas/Screens/" + name).transform;
        }

        /// <summary>
        /// GetChild throws when the index is at or past childCount, and GetComponent gives null if
        /// that child has no DialogManager.
        /// </summary>
        static DialogManager Panel(string screen, int index)
        {
            return Screen(screen).GetChild(index).GetComponent<DialogManager>();
        }

        /// <summary>
        /// While the panel is still typing, this can be a prefix of currentDialog.text_field.
        /// </summary>
        static string Typed(DialogManager panel)
        {
            return panel.transform.Find("TextField").GetComponent<Text>().text;
        }

        /// <summary>Presses a key for one frame, without waiting for the game to settle.</summary>
        static void Tap(KeyCode key)
        {
            StandIn.Press(key);
            // A single RunFrame between press and release keeps the key down for exactly one
            // frame.
            StandIn.RunFrame();
            StandIn.Release(key);
        }

        [Fact]
        public void TheStartRoomsIntroTypesItsPanelsThenLetsPlayStart()
        {
            // No keys are given, so the intro dialog is up before any input.
            Host host = TestGame.Start(1);

            Assert.Contains("screen IntroDialog", host.Status());
            DialogManager first = Panel("IntroDialog", 0), second = Panel("IntroDialog", 1);
            // The first panel is fully typed on entry, so its shown text equals the dialog text
            // and its button reads Next.
            Assert.Equal(first.currentDialog.text_field, Typed(first));
            Assert.Equal("Next", first._buttonText.text);
            Assert.Equal("Keen", first.transform.Find("Title").GetComponent<Text>().text);
            Transform portrait = first.transform.Find("ImageCharacter");
            // The precision arguments are decimal places: x must match -260 to one place, and
            // alpha must match 1 to two.
            Assert.Equal(-260f, portrait.localPosition.x, 1);
            Assert.Equal(1f, portrait.GetComponent<Image>().color.a, 2);

            // The second panel types letter by letter under Skip; Return shows the whole text.
            Tap(KeyCode.Return);
            // Fifteen frames is long enough for some letters to appear but not all, and the two
            // asserts bound the typed length from both sides.
            host.Frames(15);
            Assert.False(second.transform.Find("TextField").GetComponent<Text>().text.Length == 0);
            Assert.True(Typed(second).Length < second.currentDialog.text_field.Length);
            Assert.Equal("Skip", second._buttonText.text);
            // A second Return while the panel is typing completes the text at once and turns the
            // button to Close.
            Tap(KeyCode.Return);
            host.Frames(3);
            Assert.Equal(second.currentDialog.text_field, Typed(second));
            Assert.Equal("Close", second._buttonText.text);

            // Return on Close ends the dialog: the screen reads "-", the panels are destroyed and
            // the game is unpaused, so RightArrow moves the hero to (13,4).
            host.Press("Return");
            Assert.Contains("screen -", host.Status());
            Assert.Equal(0, Screen("IntroDialog").childCount);
            Assert.False(GamePrefs.isPaused);
            host.Press("RightArrow");
            Assert.Contains("hero (13,4)", host.Status());
        }

        [Fact]
        public void ARoomsDialogPlaysOnlyOnTheFirstVisit()
        {
            // 101 -> 102 -> 101: no intro again, and no panels made again.
            Host host = TestGame.Start(1, "Return", "Return", "RightArrow", "RightArrow", "LeftArrow");

            // Coming back into 101 by its right door puts the hero at (13,4). IntroDialog has no
            // children, so no panels were built again.
            Assert.Contains("room 101 | hero (13,4)", host.Status());
            Assert.Contains("screen -", host.Status());
            Assert.Equal(0, Screen("IntroDialog").childCount);
        }

        [Fact]
        public void TheFinalDoorsCloseDialogEndsTheStage()
        {
            // Takes the key, opens 101's key door, goes down into 104 and on to (7,7), where the
            // close dialog opens.
            Host host = TestGame.Start(1, "Return", "Return", "LeftArrow", "UpArrow", "RightArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow");

            Assert.Contains("room 104 | hero (7,7)", host.Status());
            Assert.Contains("screen CloseDialog", host.Status());
            Assert.Equal("Close", Panel("CloseDialog", 0)._buttonText.text);

            // Closing this last dialog ends the stage with the Victory screen.
            host.Press("Return");
            Assert.Contains("screen Victory", host.Status());
        }

        [Fact]
        public void SpaceAtTheCarvingRunsItsDialogThenPansTheCameraAndBack()
        {
            // Space interacts with the carving from where UpArrow leaves the hero.
            Host host = TestGame.Start(1, "Return", "Return", "UpArrow", "Space");

            Assert.Contains("screen InteractionDialog", host.Status());
            // While the dialog is up, the game is paused and the hero cannot move.
            Assert.True(GamePrefs.isPaused);
            Assert.False(GameManager.instance.GetPlayerScript().canMove);
            Assert.Equal("Title_Keen", Panel("InteractionDialog", 0).currentDialog.titleCode);
            // One full Press and one Tap of Return take the dialog to its end; the frames after
            // that run the camera sequence.
            host.Press("Return");
            Tap(KeyCode.Return);

            // The pan up to the carving and the zoom, held for TimeDelay, then back.
            host.Frames(70);
            Assert.Contains("screen -", host.Status());
            // Seventy frames into the sequence, both the main and the background camera sit at y =
            // 3 with orthographic size 3, and the game is still paused.
            Assert.Equal(new Vector3(0f, 3f, -10f), Camera.main.transform.position);
            Assert.Equal(3f, Camera.main.orthographicSize, 2);
            Assert.Equal(new Vector3(0f, 3f, -10f), GameManager.instance.BackgroundCamera.transform.position);
            Assert.True(GamePrefs.isPaused);
            // Settle lets the sequence finish: the camera returns to the origin with size 5, the
            // game is unpaused and the hero can move again.
            host.Settle();
            Assert.Equal(new Vector3(0f, 0f, -10f), Camera.main.transform.position);
            Assert.Equal(5f, Camera.main.orthographicSize, 2);
            Assert.False(GamePrefs.isPaused);
            Assert.True(GameManager.instance.GetPlayerScript().canMove);

            // Not a one-shot: Y uses it again, and the panel types anew.
            host.Press("Y");
            Assert.Contains("screen InteractionDialog", host.Status());
            Assert.Equal("Next", Panel("InteractionDialog", 0)._buttonText.text);
        }

        [Fact]
        public void AOneShotTriggerIsSpentForGood()
        {
            Host host = TestGame.Start(1, "Return", "Return");
            // OneShot is set at run time on the Carving object before it is used, so the one run
            // below is its last.
            GameObject.Find("Carving").GetComponent<InteractionTrigger>().OneShot = true;
            foreach (string key in new[] { "Space", "Return", "Return" })
                host.Press(key);
            Assert.Contains("screen -", host.Status());

            // A second Space neither opens a dialog nor moves the camera.
            host.Press("Space");
            Assert.Contains("screen -", host.Status());
            Assert.Equal(new Vector3(0f, 0f, -10f), Camera.main.transform.position);

            // Its state is kept by room and map: back in 101 it is still spent.
            foreach (string key in new[] { "RightArrow", "RightArrow", "LeftArrow", "Space" })
                host.Press(key);
            Assert.Contains("room 101", host.Status());
            Assert.Contains("screen -", host.Status());
        }

        [Fact]
        public void TheCameraLooksAtTheExitOnceTheSwitchGroupOpensIt()
        {
            // 102: by the closed exit first (the camera waits), then the group, then by the open exit.
            Host host = TestGame.Start(1, "Return", "Return", "RightArrow", "RightArrow", "RightArrow");
            Assert.Contains("room 102 | hero (13,4)", host.Status());
            // With the exit still closed, the camera stays at x = 0.
            Assert.Equal(0f, Camera.main.transform.position.x, 2);

            // These four presses turn on both switches and leave the hero at (13,1); the one-frame
            // Down below slides it back to the exit at (13,4).
            foreach (string key in new[] { "LeftArrow", "DownArrow", "UpArrow", "RightArrow" })
                host.Press(key);
            Tap(KeyCode.DownArrow);
            // furthest keeps the largest camera x seen over 120 single frames, so a pan that
            // starts and ends inside that window is still caught.
            float furthest = 0f;
            for (int i = 0; i < 120; i++)
            {
                StandIn.RunFrame();
                furthest = Mathf.Max(furthest, Camera.main.transform.position.x);
            }
            host.Settle();

            Assert.Contains("hero (13,4)", host.Status());
            // The camera went as far as x = 2 and came back to 0, and the hero can move again.
            Assert.Equal(2f, furthest, 2);
            Assert.Equal(0f, Camera.main.transform.position.x, 2);
            Assert.True(GameManager.instance.GetPlayerScript().canMove);
        }
    }
}
