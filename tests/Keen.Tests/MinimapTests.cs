/*
 * Opens the minimap on maps 1 and 2 and checks which rooms it shows, where it is centred, how it
 * pans, zooms and changes floor, when its tip hides, and that a restart rebuilds it. The minimap
 * hangs off GameManager's map controller. Floors are children named by a letter, or by a single
 * space on a map without a floor list, and rooms are their children named by index. While the map
 * is open, the floors sit under the player marker clone; after it closes they are back under the
 * minimap itself, which is why Room tries both paths.
 */
using Keen.Example;
using Keen.HUD;
using Keen.Map;
using Keen.SaveLoad;
using Keen.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Keen.Tests
{
    public class MinimapTests
    {
        static MinimapManager Minimap()
        {
            // The minimap is read through GameManager.instance on each call, so the minimap
            // rebuilt after a restart is found anew.
            return GameManager.instance._MapController._minimapManager;
        }

        /// <summary>The marker parent: the player marker, which holds the floors while the minimap is open.</summary>
        static Transform Marker()
        {
            // Null when no marker clone exists.
            return Minimap().transform.Find("minimap_player(Clone)");
        }

        static Transform Room(string floor, int room)
        {
            // Looks under the open marker first, then directly under the minimap; gives null if
            // the room is under neither.
            return Minimap().transform.Find("minimap_player(Clone)/" + floor + "/" + room) ?? Minimap().transform.Find(floor + "/" + room);
        }

        static Transform Child(Transform room, string name)
        {
            // Scans direct children only and returns the first exact name match, or null when
            // there is none.
            foreach (Transform child in room)
                if (child.name == name)
                    return child;
            return null;
        }

        [Fact]
        public void TabOpensTheMinimapOfTheVisitedRoomsAndTabClosesIt()
        {
            // 102 with the switch group done: both switches on, the hero at (13,1).
            Host host = TestGame.Start(1, "Return", "Return", "RightArrow", "RightArrow", "DownArrow", "UpArrow", "RightArrow", "Tab");

            Assert.Contains("room 102 | hero (13,1)", host.Status());
            Assert.Contains("screen Minimap", host.Status());
            Assert.True(GamePrefs.isPaused);
            // Each opening counts up minimapOpened in the current save, and this is the first one.
            Assert.Equal(1, GameSave.CurrentGame.minimapOpened);
            Assert.Equal("The Keep", Minimap()._stageNameText.text);
            // Rooms 0 and 1 have been visited and are shown; room 2 has not and stays hidden.
            Assert.True(Room("A", 0).gameObject.activeInHierarchy);
            Assert.True(Room("A", 1).gameObject.activeInHierarchy);
            Assert.False(Room("A", 2).gameObject.activeInHierarchy);
            // The map is centred on the hero: room 1, cell (13,1) is minimap tile (28,1).
            Assert.Equal(new Vector3(-28 * 128, -1 * 128, 0), Room("A", 0).parent.localPosition);
            // Every switch marker in room 1 shows the SwitchOn sprite once the group is done.
            foreach (Transform marker in Room("A", 1))
                if (marker.name.Contains("switch"))
                    Assert.Equal("SwitchOn", marker.GetComponent<Image>().sprite.name);

            host.Press("Tab");

            Assert.Contains("screen -", host.Status());
            Assert.False(GamePrefs.isPaused);
            // After closing, floor A is again a direct child of the minimap and no longer sits
            // under the marker.
            Assert.Equal(Minimap().transform, Minimap().transform.Find("A").parent);
            // Down moves the hero, so input reaches the game again once the map is closed.
            host.Press("DownArrow");
            Assert.Contains("hero (13,4)", host.Status());
        }

        [Fact]
        public void AMapWithoutAFloorListShowsItsRoomsOnOneFloor()
        {
            // Map 2 has no intro to pass, so Tab opens the map at once in room 201.
            Host host = TestGame.Start(2, "Tab");

            Assert.Contains("map 2 room 201 | hero (7,4)", host.Status());
            Assert.Contains("screen Minimap", host.Status());
            Assert.Equal("The Tower", Minimap()._stageNameText.text);
            // On a map without a floor list, its rooms all sit on the floor named by a single
            // space.
            Assert.True(Room(" ", 0).gameObject.activeInHierarchy);
            Assert.NotNull(Marker());
        }

        [Fact]
        public void MarkersShowPickedElementsAndTheActiveCheckpoint()
        {
            // 106: the element at (10,4) picked, then the checkpoint at (7,7) passed over.
            Host host = TestGame.Start(1, "Return", "Return", "RightArrow", "UpArrow", "UpArrow", "RightArrow", "DownArrow", "LeftArrow", "Tab");

            Assert.Contains("room 106", host.Status());
            Assert.Contains("elements 1", host.Status());
            Transform room = Room("B", 5);
            Assert.True(room.gameObject.activeInHierarchy);
            // The marker of the picked element is hidden, and the passed checkpoint's marker shows
            // the CheckpointActive sprite.
            Assert.False(Child(room, "minimap_element(Clone)").gameObject.activeInHierarchy);
            Assert.Equal("CheckpointActive", Child(room, "minimap_checkpoint(Clone)").GetComponent<Image>().sprite.name);
        }

        [Fact]
        public void ArrowsAndAMouseDragPanTheMapAndTheZoomKeepsItsLimits()
        {
            Host host = TestGame.Start(1, "Return", "Return", "Tab");
            // The marker is fetched once here; its position, parent and scale are checked after
            // each step below.
            Transform marker = Marker();
            Vector3 start = marker.position;

            // With the map open, RightArrow pans the map, moving the marker right, while the hero
            // stays at (7,4).
            host.Press("RightArrow");
            Assert.True(marker.position.x > start.x);
            Assert.Contains("hero (7,4)", host.Status());

            // Drag: button down, two moves, release; the pivot made for the drag is dropped again.
            Vector3 before = marker.position;
            // Each RunFrame lets the minimap see one step of the drag; during the drag the marker
            // is reparented under a MapPivot object.
            StandIn.Press(KeyCode.Mouse0);
            StandIn.RunFrame();
            StandIn.MoveMouse(0f, 40f);
            StandIn.RunFrame();
            Assert.Equal("MapPivot", marker.parent.name);
            StandIn.MoveMouse(0f, 40f);
            StandIn.RunFrame();
            StandIn.Release(KeyCode.Mouse0);
            host.Frames(2);
            // After release, the marker is back under the minimap and has moved, and its scale is
            // still 0.1.
            Assert.Equal(Minimap().transform, marker.parent);
            Assert.NotEqual(before, marker.position);
            Assert.Equal(0.1f, marker.localScale.x, 3);

            // Zoom (wheel or triggers; no such device here, so the calls the HUD makes for them).
            Minimap().ZoomIn(1f, InControl.BindingSourceType.MouseBindingSource);
            Assert.Equal(0.13f, marker.localScale.x, 3);
            Minimap().ZoomIn(10f, InControl.BindingSourceType.KeyBindingSource);
            Assert.Equal(0.2f, marker.localScale.x, 3);
            Minimap().ZoomOut(20f, InControl.BindingSourceType.KeyBindingSource);
            Assert.Equal(0.1f, marker.localScale.x, 3);
        }

        [Fact]
        public void FloorKeysChangeToAnotherFloorWithAVisitedRoom()
        {
            // 101 only: floor B has no visited room, so the floor keys keep floor A.
            Host host = TestGame.Start(1, "Return", "Return", "Tab", "Equals");
            Assert.True(Room("A", 0).gameObject.activeInHierarchy);
            // Floor B's container stays inactive after Equals because none of its rooms has been
            // visited.
            Assert.False(Room("B", 3).parent.gameObject.activeInHierarchy);
            host.Press("Tab");

            // Down through the key door to 104 on floor B; Minus shows floor A, Equals floor B again.
            foreach (string key in new[] { "LeftArrow", "UpArrow", "RightArrow", "DownArrow", "DownArrow", "Tab" })
                host.Press(key);
            // Now in 104 on floor B, the map opens on that floor and floor A is hidden.
            Assert.Contains("room 104", host.Status());
            Assert.True(Room("B", 3).gameObject.activeInHierarchy);
            Assert.False(Room("A", 0).parent.gameObject.activeInHierarchy);
            Assert.Equal(2, Minimap().transform.Find("Interface").childCount - 1);

            // Minus shows floor A, where only room 0 has been visited. Floor B is hidden, and the
            // marker image is off while the shown floor is not the hero's; Equals turns it back
            // on.
            host.Press("Minus");
            Assert.True(Room("A", 0).gameObject.activeInHierarchy);
            Assert.False(Room("A", 1).gameObject.activeInHierarchy);
            Assert.False(Room("B", 3).parent.gameObject.activeInHierarchy);
            Assert.False(Marker().GetComponent<Image>().enabled);

            host.Press("Equals");
            Assert.True(Room("B", 3).gameObject.activeInHierarchy);
            Assert.True(Marker().GetComponent<Image>().enabled);
        }

        [Fact]
        public void TheTipHidesAfterMinimapTipOpeningsAndEscClosesWithoutPausing()
        {
            // Tab opens (count 1), Escape closes, Tab opens (count 2), Tab closes.
            Host host = TestGame.Start(1, "Return", "Return", "Tab", "Escape", "Tab", "Tab");
            GameObject tip = GameObject.Find("CanvasManager").GetComponent<HUDController>().minimapTip;

            Assert.Contains("screen -", host.Status());
            Assert.Equal(2, GameSave.CurrentGame.minimapOpened);
            // After two openings the tip is still shown; the third opening hides it.
            Assert.True(tip.activeInHierarchy);

            host.Press("Tab");
            Assert.Equal(3, GameSave.CurrentGame.minimapOpened);
            Assert.False(tip.activeInHierarchy);
        }

        [Fact]
        public void RestartingTheStageRebuildsTheMinimap()
        {
            // The pause menu's Restart (MapController sets lastMap to -1): the markers are made anew;
            // the visited rooms are kept (visitedRooms.lune survives the restart).
            Host host = TestGame.Start(1, "Return", "Return", "RightArrow", "RightArrow", "Tab", "Tab");
            // The old room object is kept so its destruction by the rebuild can be seen, since
            // Unity's == makes a destroyed object compare equal to null.
            Transform oldRoom = Room("A", 1);
            // Escape opens the pause menu and Down and Return choose Restart; the next two Returns
            // pass the intro again, and Tab opens the rebuilt map.
            foreach (string key in new[] { "Escape", "DownArrow", "Return", "Return", "Return", "Tab" })
                host.Press(key);

            Assert.Contains("room 101 | hero (7,4)", host.Status());
            Assert.True(oldRoom == null);
            Assert.True(Room("A", 0).gameObject.activeInHierarchy);
            Assert.True(Room("A", 1).gameObject.activeInHierarchy);
        }
    }
}
