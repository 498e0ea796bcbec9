/*
 * Drives the game through Host, TestGame and StandIn, then checks the results in several areas:
 * sound on the sources under SoundManager.instance, scene pieces found by name, sprite sorting
 * orders, the default keys and cursor, and the EventDispatcher bus. Each test starts a new game
 * with TestGame.Start, giving a map number and a key sequence. It then asserts on the
 * host.Status() text and on components reached by object name or hierarchy path. Theme, Ambience
 * and Sfx read whichever SoundManager.instance exists at the moment of the call. Tests share these
 * singletons and GamePrefs, so they rely on TestGame's assembly attribute that turns off parallel
 * test runs.
 */
using System.Collections.Generic;
using Keen.Example;
using Keen.Sound;
using Keen.Utils;
using UnityEngine;
using Xunit;

namespace Keen.Tests
{
    public class SoundAndSceneTests
    {
        /// <summary>
        /// Expression-bodied, so each read looks up SoundManager.instance again and follows the
        /// game started last.
        /// </summary>
        static AudioSource Theme => SoundManager.instance.themeSource;
        static AudioSource Ambience => SoundManager.instance.environmentalSource;

        /// <summary>The SFX pool's source that last got this clip, or null.</summary>
        static AudioSource Sfx(string clip)
        {
            // GetComponentsInChildren also returns sources on the manager's own object, so the
            // transform check limits the search to child sources. The first match in hierarchy
            // order is returned. A source keeps its clip after the sound ends, so a finished
            // one-shot still matches.
            foreach (AudioSource source in SoundManager.instance.GetComponentsInChildren<AudioSource>())
                if (source.transform != SoundManager.instance.transform && source.clip != null && source.clip.name == clip)
                    return source;
            return null;
        }

        /// <summary>
        /// Holds the key for exactly one frame and runs no frame after the release. The caller then
        /// runs its own frames and can watch what happens in each one.
        /// </summary>
        static void Tap(KeyCode key)
        {
            StandIn.Press(key);
            StandIn.RunFrame();
            StandIn.Release(key);
        }

        [Fact]
        public void TheThemeCarriesOnAtEachRoomsVolumeAndTheAmbienceFollowsTheRoom()
        {
            // 101 -> 102 (theme at 0.8) -> switch group -> 103 (wind at 0.5) -> back to 102 (no ambience).
            Host host = TestGame.Start(1, "Return", "Return", "RightArrow", "RightArrow");
            // The two Returns go through the intro dialog, and the two RightArrows lead from room
            // 101 into 102.
            Assert.Contains("room 102", host.Status());
            Assert.Equal("theme_keep_loop", Theme.clip.name);
            Assert.True(Theme.isPlaying);
            // The third argument is xUnit's decimal precision, so the volumes are compared after
            // rounding to 2 places.
            Assert.Equal(0.8f, Theme.volume, 2);
            Assert.False(Ambience.isPlaying);
            // Found by clip name, so this only shows that some pool source got the door clip when
            // the hero entered 102.
            Assert.NotNull(Sfx("door_transition"));

            // This route completes the switch group on the way into room 103, which also plays
            // that group's completion sound.
            foreach (string key in new[] { "DownArrow", "UpArrow", "RightArrow", "DownArrow", "RightArrow" })
                host.Press(key);
            Assert.Contains("room 103", host.Status());
            Assert.NotNull(Sfx("switch_group_completed"));
            Assert.Equal("ambience_wind", Ambience.clip.name);
            Assert.True(Ambience.isPlaying);
            Assert.Equal(0.5f, Ambience.volume, 2);
            // Entering 103 changes the ambience but leaves the theme's volume at 102's value.
            Assert.Equal(0.8f, Theme.volume, 2);

            host.Press("LeftArrow");
            Assert.Contains("room 102", host.Status());
            Assert.False(Ambience.isPlaying);
            // A room without ambience leaves GetEnvionmental returning null, as well as stopping
            // the source.
            Assert.Null(SoundManager.instance.GetEnvionmental());
            Assert.Equal(0.8f, Theme.volume, 2);
        }

        [Fact]
        public void ARoomPlaysItsIntroClipFirstThenTheLoop()
        {
            Host host = TestGame.Start(1, "Return", "Return", "RightArrow");
            // Stopping the theme by hand makes the next room entry start the theme from scratch,
            // so the intro clip is heard first.
            SoundManager.instance.StopTheme();
            Tap(KeyCode.RightArrow);

            // At 60 frames the intro is still running and does not loop. After 180 more frames the
            // loop clip has taken over, with loop set and the room's 0.8 volume.
            host.Frames(60);
            Assert.Equal("theme_keep_intro", Theme.clip.name);
            Assert.True(Theme.isPlaying);
            Assert.False(Theme.loop);
            host.Frames(180);
            Assert.Equal("theme_keep_loop", Theme.clip.name);
            Assert.True(Theme.loop);
            Assert.Equal(0.8f, Theme.volume, 2);
        }

        [Fact]
        public void PausingPausesTheSoundsAndTheFountainPlaysWhereItStands()
        {
            // Two UpArrows from 102 reach room 106, where the fountain sound plays.
            Host host = TestGame.Start(1, "Return", "Return", "RightArrow", "UpArrow", "UpArrow");
            Assert.Contains("room 106", host.Status());
            AudioSource fountain = Sfx("fountain");
            Assert.True(fountain.isPlaying);
            Assert.Equal("SpecificSound", fountain.tag);
            // The source sits at the Fountain object's x. A spatialBlend of 1 makes Unity treat it
            // as fully 3D, heard within a maxDistance of 8.
            Assert.Equal(GameObject.Find("Fountain").transform.position.x, fountain.transform.position.x);
            Assert.Equal(1f, fountain.spatialBlend);
            Assert.Equal(8f, fountain.maxDistance);
            Assert.Equal(0.7f, fountain.volume, 2);

            // Escape opens Pause, which stops the fountain. A second Escape closes the screen
            // ("screen -") and the fountain plays again.
            host.Press("Escape");
            Assert.Contains("screen Pause", host.Status());
            Assert.False(fountain.isPlaying);
            host.Press("Escape");
            Assert.Contains("screen -", host.Status());
            Assert.True(fountain.isPlaying);
        }

        [Fact]
        public void VictoryStopsTheThemeAndTheAmbience()
        {
            // Map 2's stage starts with the wind ambience already playing, before any key is
            // pressed.
            Host host = TestGame.Start(2);
            Assert.Equal("ambience_wind", Ambience.clip.name);
            Assert.True(Ambience.isPlaying);

            // Two RightArrows finish the stage. The victory screen stops the ambience and puts the
            // VictoryScreen clip on the theme source.
            host.Press("RightArrow");
            host.Press("RightArrow");
            Assert.Contains("screen Victory", host.Status());
            Assert.False(Ambience.isPlaying);
            Assert.Equal("VictoryScreen", Theme.clip.name);
            host.Press("Return");
            // Return leaves for the world map, and the ambience stays off there.
            Assert.Contains("scene 0 WorldMap", host.Status());
            Assert.False(Ambience.isPlaying);
        }

        [Fact]
        public void TheDefaultKeysDriveTheGameAndTheCursorHidesWhenTheMouseRests()
        {
            // D moves the hero from the start at (7,4) to (13,4), the same result RightArrow
            // gives. With only keys used so far, the cursor is hidden.
            Host host = TestGame.Start(1, "Return", "Return", "D");
            Assert.Contains("hero (13,4)", host.Status());
            Assert.False(Cursor.visible);

            // Moving the mouse shows the cursor. It is still shown after 80 more frames and hidden
            // again by 40 frames after that, so the hide delay ends within that window.
            StandIn.MoveMouse(5f, 0f);
            StandIn.RunFrame();
            Assert.True(Cursor.visible);
            host.Frames(80);
            Assert.True(Cursor.visible);
            host.Frames(40);
            Assert.False(Cursor.visible);

            // A moves left to (1,4). W then moves up to (1,1), where the key is picked up ("keys
            // 1"). Y opens the interaction dialog.
            host.Press("A");
            Assert.Contains("hero (1,4)", host.Status());
            host.Press("W");
            Assert.Contains("hero (1,1) | lives 5 keys 1", host.Status());
            host.Press("Y");
            Assert.Contains("screen InteractionDialog", host.Status());
            // The two Returns step through and close the dialog before Escape pauses.
            host.Press("Return");
            host.Press("Return");
            host.Press("Escape");
            Assert.Contains("screen Pause", host.Status());
            // While paused, a mouse move keeps the cursor visible even after 200 frames, well past
            // the delay that hides it during play.
            StandIn.MoveMouse(5f, 0f);
            host.Frames(200);
            Assert.True(Cursor.visible);
            // Return on the pause menu takes its first button, which resumes play.
            host.Press("Return");
            Assert.Contains("screen -", host.Status());
        }

        [Fact]
        public void TheStartRoomsPiecesFadeTurnAndBob()
        {
            Host host = TestGame.Start(1, "Return", "Return");
            SpriteRenderer banner = GameObject.Find("Banner").GetComponent<SpriteRenderer>();
            Transform sensei = GameObject.Find("Sensei").transform;
            // The key's moving art is the first child of the spawned KEY(Clone) object, not the
            // root.
            Transform keyArt = GameObject.Find("KEY(Clone)").transform.GetChild(0);
            // Facing left (the hero is on its left), then turned half round the y axis.
            Assert.Equal(0f, sensei.rotation.y, 2);
            // The body's order is not zero. Beard and Staff sit one and two above it, so they draw
            // over the body.
            int body = sensei.GetComponent<SpriteRenderer>().sortingOrder;
            Assert.NotEqual(0, body);
            Assert.Equal(body + 1, sensei.Find("Beard").GetComponent<SpriteRenderer>().sortingOrder);
            Assert.Equal(body + 2, sensei.Find("Staff").GetComponent<SpriteRenderer>().sortingOrder);

            // The hero slides right through the banner at (10,4): it fades while touched, then comes back.
            Tap(KeyCode.RightArrow);
            // The fade and the bob only show up mid-motion, so the test records the lowest alpha
            // and the height range frame by frame over 90 frames instead of checking the end
            // state.
            float faintest = 1f, lowest = keyArt.position.y, highest = keyArt.position.y;
            for (int i = 0; i < 90; i++)
            {
                StandIn.RunFrame();
                faintest = Mathf.Min(faintest, banner.color.a);
                lowest = Mathf.Min(lowest, keyArt.position.y);
                highest = Mathf.Max(highest, keyArt.position.y);
            }
            // Settle lets the slide finish, so the end state is read after all motion has stopped.
            host.Settle();

            Assert.Contains("hero (13,4)", host.Status());
            // The banner dipped below 0.8 alpha while the hero touched it and is back at 1 once
            // the hero has passed.
            Assert.True(faintest < 0.8f);
            Assert.Equal(1f, banner.color.a, 2);
            // rotation.y is a quaternion component, sin(θ/2). A value of 0 means no turn, and ±1
            // means θ = 180° about y. Abs accepts either sign.
            Assert.Equal(1f, Mathf.Abs(sensei.rotation.y), 2);
            // The key art rose and fell by more than 0.05 units during the 90 frames.
            Assert.True(highest - lowest > 0.05f);
        }

        [Fact]
        public void TheLampLightsWhenTheSwitchGroupIsDone()
        {
            // The lamp starts with its off child shown. The final RightArrow completes the switch
            // group, which swaps the lamp to its on child.
            Host host = TestGame.Start(1, "Return", "Return", "RightArrow", "RightArrow", "DownArrow", "UpArrow");
            Transform lamp = GameObject.Find("Lamp").transform;
            Assert.True(lamp.Find("lamp_off").gameObject.activeInHierarchy);
            Assert.False(lamp.Find("lamp_on").gameObject.activeInHierarchy);

            host.Press("RightArrow");
            Assert.False(lamp.Find("lamp_off").gameObject.activeInHierarchy);
            Assert.True(lamp.Find("lamp_on").gameObject.activeInHierarchy);
        }

        [Fact]
        public void TheArchAndThePillarSortTheirPartsByRow()
        {
            // This route ends in room 104, where the arch and the pillar stand.
            Host host = TestGame.Start(1, "Return", "Return", "LeftArrow", "UpArrow", "RightArrow", "DownArrow", "DownArrow");
            Assert.Contains("room 104", host.Status());

            // The arch on row 8 (local y 0): 250 above the rows, its glow one below.
            Transform arch = GameObject.Find("Arch").transform;
            int stones = arch.Find("arch_stones").GetComponent<SpriteRenderer>().sortingOrder;
            // Worked number: 4 × −1000 + 350 = −3650. The glow's particle renderer is expected at
            // −3651.
            Assert.Equal(4 * -1000 + 350, stones);
            Assert.Equal(stones - 1, arch.Find("arch_glow").GetComponent<ParticleSystemRenderer>().sortingOrder);

            // The pillar: 40 a row below zero, the nested parts one lower.
            Transform pillar = GameObject.Find("Pillar").transform;
            int pillarBase = pillar.Find("pillar_base").GetComponent<SpriteRenderer>().sortingOrder;
            // The base must be a negative multiple of 40. The shaft and the capital nested under
            // it both take one less than the base, so the deeper child is not pushed a further
            // step down.
            Assert.Equal(0, pillarBase % 40);
            Assert.True(pillarBase < 0);
            Assert.Equal(pillarBase - 1, pillar.Find("pillar_shaft").GetComponent<SpriteRenderer>().sortingOrder);
            Assert.Equal(pillarBase - 1, pillar.Find("pillar_shaft/pillar_capital").GetComponent<SpriteRenderer>().sortingOrder);
        }

        [Fact]
        public void TheHerosPartsKeepTheirOrderWhenItIsTurnedOffAndOn()
        {
            Host host = TestGame.Start(1, "Return", "Return");
            GameObject hero = GameObject.FindWithTag("Player");
            SpriteRenderer body = hero.transform.Find("keen/body").GetComponent<SpriteRenderer>();
            SpriteRenderer sword = hero.transform.Find("keen/sword").GetComponent<SpriteRenderer>();
            int bodyOrder = body.sortingOrder;
            Assert.Equal(bodyOrder + 1, sword.sortingOrder);

            // Turning the hero off and on must reapply the same orders, not shift them, and the
            // sword stays one above the body.
            hero.SetActive(false);
            hero.SetActive(true);
            Assert.Equal(bodyOrder, body.sortingOrder);
            Assert.Equal(bodyOrder + 1, sword.sortingOrder);
        }

        [Fact]
        public void TheEventBusCallsTheListenersOfAName()
        {
            List<string> heard = new List<string>();
            DelegatedEvent first = p => heard.Add("first " + p), second = p => heard.Add("second " + p);
            EventDispatcher bus = EventDispatcher.Instance;
            // Instance returns the same object each time it is read.
            Assert.Same(bus, EventDispatcher.Instance);

            // first is added twice. The expected list has "second 1" then "first 1", each once, so
            // the repeated add leaves one entry for first, called after second.
            bus.addListener("door", first);
            bus.addListener("door", second);
            bus.addListener("door", first);
            bus.dispatch("door", 1);
            // Dispatching a name with no listeners adds nothing. Removing a listener from that
            // unknown name is also a no-op.
            bus.dispatch("nobody", 2);
            bus.removeListener("door", second);
            bus.removeListener("nobody", second);
            // With second removed only "first 3" is heard, and once first is removed the dispatch
            // of 4 is heard by nobody.
            bus.dispatch("door", 3);
            bus.removeListener("door", first);
            bus.dispatch("door", 4);

            // A listener that removes itself while called: the next one is still called.
            DelegatedEvent once = null;
            // once takes itself off the bus during its own call. Dispatch 5 still reaches second
            // afterwards, and dispatch 6 reaches only second.
            once = p => { heard.Add("once " + p); bus.removeListener("key", once); };
            bus.addListener("key", once);
            bus.addListener("key", second);
            bus.dispatch("key", 5);
            bus.dispatch("key", 6);

            Assert.Equal(new[] { "second 1", "first 1", "first 3", "once 5", "second 5", "second 6" }, heard);
        }
    }
}
