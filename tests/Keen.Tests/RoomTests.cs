/*
 * Walks map 1 room by room and checks doors, saved room state, switches, collectibles and the
 * secret. Play starts map 1, passes the two-panel intro with Return and turns each direction name
 * into an arrow key. The other helpers find a door by id, a switch by its grid cell, a collectible
 * by gid, a loaded clip or a tip, going through InteractionsManager on each call so they see the
 * current room's objects. The status line gives the room, the hero's cell, lives, keys and
 * elements, and the tests compare it after each press.
 */
using System.IO;
using System.Linq;
using Keen.Element;
using Keen.Example;
using Keen.Map;
using Keen.SaveLoad;
using Keen.Sound;
using Keen.Utils;
using UnityEngine;
using Xunit;

namespace Keen.Tests
{
    /// <summary>Doors and room changes, room state, switches, items and secrets on map 1.</summary>
    public class RoomTests
    {
        static InteractionsManager IM => InteractionsManager.instance;

        static Host Play(params string[] keys)
        {
            // Example: Play("Right", "Up") presses Return, Return, RightArrow, UpArrow.
            return TestGame.Start(1, new[] { "Return", "Return" }.Concat(keys.Select(k => k + "Arrow")).ToArray());
        }

        /// <summary>
        /// First throws when no door in the list has that id.
        /// </summary>
        static ObjectProperties Door(string id) => IM.getDoors().First(d => d.obj.properties.id == id);

        static bool Open(string id) => Door(id).element.GetComponent<DoorBehaviour>().isOpen;

        /// <summary>
        /// Worked: cell (13,1) maps to world position (6, 3, 0) and cell (1,7) to (-6, -3, 0);
        /// columns grow to the right and rows grow downward.
        /// </summary>
        static SimpleSwitchBehaviour Switch(int col, int row) =>
            IM.getSwitches().Select(s => s.element.GetComponent<SimpleSwitchBehaviour>())
                .First(s => s.transform.position == new Vector3(col - 7, 4 - row, 0));

        /// <summary>
        /// The gid is compared as a string: in these tests "16" is the key, "8" an element, "7" the
        /// gem and "13" the heart.
        /// </summary>
        static CollectibleBehaviour Item(string gid) =>
            IM.getCollectibles().First(c => c.obj.gid == gid).element.GetComponent<CollectibleBehaviour>();

        /// <summary>
        /// True if any AudioSource in the scene has a clip of that name assigned, whether or not it
        /// is playing right now.
        /// </summary>
        static bool Played(string clip) =>
            Object.FindObjectsOfType<AudioSource>().Any(s => s.clip != null && s.clip.name == clip);

        /// <summary>
        /// The Tips value's int is used as the index into the HUD's tips array.
        /// </summary>
        static bool Tip(Tips tip) => IM._HUDController.tips[(int)tip].activeInHierarchy;

        [Fact]
        public void EdgeDoorSavesTheRoomAndLeadsBehindTheBlackScreenToTheNextRoom()
        {
            string folder = TestGame.NewDataFolder();
            Host host = TestGame.StartIn(folder, 1, "Return", "Return", "RightArrow");

            // The key is held for one frame only, then 10 frames pass to catch the black screen
            // between rooms before Settle.
            StandIn.Press(KeyCode.RightArrow);
            host.Frames(1);
            StandIn.Release(KeyCode.RightArrow);
            host.Frames(10);
            Assert.Contains("screen BlackScreen", host.Status());
            host.Settle();

            Assert.Contains("room 102 | hero (1,4)", host.Status());
            Assert.Contains("screen -", host.Status());
            // Leaving 101 wrote 101.lune to the folder, and in 102 the theme is still the keep
            // loop.
            Assert.True(File.Exists(Path.Combine(folder, "101.lune")));
            Assert.Equal("theme_keep_loop", SoundManager.instance.GetTheme().name);
        }

        [Fact]
        public void NextRoomFollowsTheDoorEdgeAndToBoardLeadsToItsRoom()
        {
            // Right twice to 102, then Left back to 101's right edge.
            Host host = Play("Right", "Right", "Left");
            Assert.Contains("room 101 | hero (13,4)", host.Status());

            // The inner door with to_board "6" leads to room 106; the hero lands at the room's middle.
            host.Press("UpArrow");
            host.Press("UpArrow");
            Assert.Contains("room 106 | hero (7,4)", host.Status());
            Assert.Equal("ambience_water", SoundManager.instance.GetEnvionmental().name);

            // A door in the top row leads to the room above; the hero comes in by its bottom door.
            host.Press("RightArrow");
            host.Press("UpArrow");
            host.Press("UpArrow");
            // The hero enters 103 at (13,7), its bottom row.
            Assert.Contains("room 103 | hero (13,7)", host.Status());
            Assert.Equal("ambience_wind", SoundManager.instance.GetEnvionmental().name);
        }

        [Fact]
        public void RoomComesBackAsItWasLeft()
        {
            Host host = Play("Right", "Right", "Down", "Up", "Right", "Down", "Left", "Left");
            Assert.Contains("room 101 | hero (13,4)", host.Status());
            // Load reads 102's saved state straight from its file, with both switches saved as on.
            SerializableRoom saved = SaveLoadManager.Load<SerializableRoom>("102");
            Assert.All(saved.switches, s => Assert.True(s.isActive));

            // Re-entering 102 restores the switches and the open exit from that file.
            host.Press("RightArrow");

            Assert.Contains("room 102 | hero (1,4)", host.Status());
            Assert.True(Switch(13, 1).isActivated);
            Assert.True(Switch(1, 7).isActivated);
            Assert.True(Open("102_exit"));
        }

        [Fact]
        public void ClearedRoomCanBeLeftAndStaysCleared()
        {
            // 101 -> 106 (gem opens its door) -> 105: slash through the guards until the last one dies.
            Host host = Play("Right", "Up", "Up", "Left", "Up", "Down", "Left", "Left", "Right", "Left", "Right", "Up", "Left");
            Assert.Contains("room 105", host.Status());
            // No enemy in 105 is left active.
            Assert.Equal(0, IM.ActiveEnemies());

            host.Press("DownArrow");
            host.Press("LeftArrow");
            Assert.Contains("room 104 | hero (13,4)", host.Status());
            host.Press("RightArrow");

            Assert.Contains("room 105 | hero (1,4)", host.Status());
            // Back in 105, the three enemies are still listed but none is active, and both doors
            // stay open.
            Assert.Equal(3, IM.GetEnemies().Count);
            Assert.Equal(0, IM.ActiveEnemies());
            Assert.True(Open("105_left") && Open("105_right"));
        }

        [Fact]
        public void SwitchGroupOpensItsDoorWhenEverySwitchIsOn()
        {
            // Only the switch at (1,7) is on, so the exit stays shut until the one at (13,1) is on
            // too.
            Host host = Play("Right", "Right", "Down", "Up");
            Assert.True(Switch(1, 7).isActivated);
            Assert.False(Open("102_exit"));

            host.Press("RightArrow");

            Assert.True(Switch(13, 1).isActivated);
            Assert.True(Open("102_exit"));
        }

        [Fact]
        public void ClosedDoorShowsItsTipAndLetsNobodyThrough()
        {
            Host host = Play("Right", "Right", "Right");
            Assert.Contains("room 102 | hero (13,4)", host.Status());
            // At the closed exit the tip is shown, and a further Right leaves the hero where it
            // is.
            Assert.True(Tip(Tips.CLOSED_DOOR));

            host.Press("RightArrow");

            Assert.Contains("room 102 | hero (13,4)", host.Status());
        }

        [Fact]
        public void SequentialSwitchesInOrderOpenTheirDoor()
        {
            // The presses turn on 103's sequential switches in order; the exit opens and the hero
            // goes down into 106 at (13,1).
            Host host = Play("Right", "Right", "Down", "Up", "Right", "Down", "Right", "Up", "Right", "Down");
            Assert.Contains("room 103 | hero (13,7)", host.Status());
            Assert.True(Open("103_exit"));

            host.Press("DownArrow");

            Assert.Contains("room 106 | hero (13,1)", host.Status());
        }

        [Fact]
        public void WrongSequentialPressTurnsAllOffShakesAndBlinks()
        {
            // In 103 at (1,4): Right to (13,4), then Down presses order 2 first.
            Host host = Play("Right", "Right", "Down", "Up", "Right", "Down", "Right", "Right");
            // The camera position before the wrong press; any later difference counts as a shake.
            Vector3 camera = Camera.main.transform.position;
            StandIn.Press(KeyCode.DownArrow);
            host.Frames(1);
            StandIn.Release(KeyCode.DownArrow);
            bool shaken = false, blinked = false;
            // Sampled for 90 frames, with shaken and blinked latching true through |=, so a short
            // effect seen in one frame is enough.
            for (int i = 0; i < 90; i++)
            {
                host.Frames(1);
                shaken |= Camera.main.transform.position != camera;
                blinked |= Switch(13, 7).isActivated;
            }
            host.Settle();

            Assert.Contains("room 103 | hero (13,7)", host.Status());
            Assert.True(shaken);
            Assert.True(blinked);
            // After settling, every switch in the room is off and the exit is closed.
            Assert.All(IM.getSwitches(), s => Assert.False(s.element.GetComponent<SimpleSwitchBehaviour>().isActivated));
            Assert.False(Open("103_exit"));
        }

        [Fact]
        public void KeyShowsOnTheHudAndOpensTheKeyDoorWithTheUnlockSound()
        {
            Host host = Play("Left", "Up");
            Assert.Contains("keys 1", host.Status());
            // The picked key hides its first child.
            Assert.True(Item("16").picked);
            Assert.False(Item("16").transform.GetChild(0).gameObject.activeInHierarchy);

            host.Press("RightArrow");
            host.Press("DownArrow");
            // Down at the key door while holding the key opens it, and the UnlockDoor clip is
            // assigned to an AudioSource.
            Assert.True(Open("101_key"));
            Assert.True(Played("UnlockDoor"));

            host.Press("DownArrow");
            // Through the key door into 104 at (7,1).
            Assert.Contains("room 104 | hero (7,1)", host.Status());
        }

        [Fact]
        public void KeyDoorWithoutTheKeyShowsItsTipAndStaysShut()
        {
            // Down leaves the hero at the key door (7,7) without the key.
            Host host = Play("Down");
            Assert.Contains("room 101 | hero (7,7)", host.Status());
            Assert.True(Tip(Tips.KEY_DOOR));

            host.Press("DownArrow");

            Assert.Contains("room 101 | hero (7,7)", host.Status());
            Assert.False(Open("101_key"));
        }

        [Fact]
        public void ElementCountsOnTheHudAndIsSavedWithTheMap()
        {
            string folder = TestGame.NewDataFolder();
            Host host = TestGame.StartIn(folder, 1, "Return", "Return", "RightArrow", "UpArrow", "UpArrow", "RightArrow");

            // The element in 106 raises elements to 1. The first saved game lists element 0 of map
            // 1 as taken, and collectibleData holds a collectible named "8".
            Assert.Contains("room 106 | hero (13,4) | lives 5 keys 0 elements 1", host.Status());
            Assert.True(Item("8").picked);
            GameSave saved = SaveLoadManager.Load<System.Collections.Generic.List<GameSave>>("savedGames")[0];
            Assert.Equal(new[] { 0 }, saved.GetMap(1).elementsTaken);
            SerializableItem items = SaveLoadManager.Load<SerializableItem>("collectibleData");
            Assert.Contains(items.collectibles, c => c.name == "8");
        }

        [Fact]
        public void GemIsRecordedAndOpensItsDoor()
        {
            // Right, Up, Up reach 106 and Left goes to its left side; the next Up takes gem "7".
            Host host = Play("Right", "Up", "Up", "Left");
            Assert.False(Open("106_left"));

            host.Press("UpArrow");

            Assert.True(Item("7").picked);
            Assert.True(Open("106_left"));
            Assert.Contains(IM.GetSerializableItems().collectibles, c => c.name == "7");
        }

        [Fact]
        public void SwordIsShownOnTheHeroAndAHeartGivesALife()
        {
            Host host = Play("Left");
            // The sword picked up by Left is drawn on the hero.
            Assert.True(GameManager.instance.GetPlayerScript().swordSprite.activeInHierarchy);

            // A new game takes the key route into 104, where the life removed by hand is restored
            // to 5 by the heart at (1,7).
            host = Play("Left", "Up", "Right", "Down", "Down");
            GameManager.instance.GetPlayerScript().RemoveLife(1);
            Assert.Contains("lives 4", host.Status());
            host.Press("LeftArrow");
            host.Press("DownArrow");

            Assert.Contains("room 104 | hero (1,7) | lives 5", host.Status());
            Assert.True(Item("13").picked);
        }

        [Fact]
        public void SecretShowsItsTipAndStaysFound()
        {
            Host host = Play("Left");
            // A one-frame Down, then 30 frames to see the secret tip while it is still up.
            StandIn.Press(KeyCode.DownArrow);
            host.Frames(1);
            StandIn.Release(KeyCode.DownArrow);
            host.Frames(30);
            Assert.True(IM._HUDController._tipsController.secretTip.gameObject.activeInHierarchy);
            host.Settle();
            Assert.Contains("room 101 | hero (1,7)", host.Status());
            // Single also checks that the room holds exactly one secret, and it is now active.
            Assert.True(IM.getSecrets().Single().isActive);
            Assert.True(Played("Secret"));

            host.Press("UpArrow");
            host.Press("RightArrow");
            host.Press("DownArrow");
            host.Press("DownArrow");
            host.Press("UpArrow");

            // After these moves the hero is back at (7,7) in 101, the secret is still active and
            // 101_key is open.
            Assert.Contains("room 101 | hero (7,7)", host.Status());
            Assert.True(Object.FindObjectsOfType<SecretElement>().Single().isActive);
            Assert.True(Open("101_key"));
        }
    }
}
