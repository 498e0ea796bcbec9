/*
 * Tests the end of a stage: the final door, the close dialog, the victory screen's stars, and the
 * mission bits saved in GameSave.CurrentGame. It also covers the MissionsManager counting rules,
 * map 0 leading into map 1, and the pause screen with its buttons. Most tests walk map 1 with
 * ToFinalDoor and then read the UI through fixed hierarchy paths. Tests that pass one folder from
 * NewDataFolder to several StartIn calls share the save written there, so an earlier run's stars
 * are already known when a later run finishes.
 */
using System.IO;
using System.Linq;
using Keen.Example;
using Keen.Map;
using Keen.SaveLoad;
using Keen.Utils;
using UnityEngine;
using Xunit;

namespace Keen.Tests
{
    /// <summary>Issue 8: finishing a stage, the victory screen and missions, map 0 into map 1, the pause screen.</summary>
    public class VictoryTests
    {
        /// <summary>Map 1 from the intro dialog to the final door of room 104, with the key (see maps.md).</summary>
        static readonly string[] ToFinalDoor = { "Return", "Return", "LeftArrow", "UpArrow", "RightArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow" };

        /// <summary>
        /// Concat and ToArray build a new array, so the shared ToFinalDoor keys are never changed.
        /// </summary>
        static string[] Then(string[] keys, params string[] more)
        {
            return keys.Concat(more).ToArray();
        }

        [Fact]
        public void FinalDoorSavesTheResultsAndShowsTheCloseDialogThenVictory()
        {
            Host host = TestGame.Start(1, ToFinalDoor);

            // The last DownArrow reaches the final door at (7,7). The finish is saved before the
            // close dialog is closed.
            Assert.Contains("room 104 | hero (7,7)", host.Status());
            Assert.Contains("screen CloseDialog", host.Status());
            MissionStats stats = GameSave.CurrentGame.GetMission(1);
            Assert.True(stats.completed);
            // completedMissions is a bit field. A non-zero AND means the COMPLETED bit is set.
            Assert.NotEqual(0, stats.completedMissions & (int)Missions.COMPLETED);
            // Finishing the stage clears the map controller's checkpoint list.
            Assert.Empty(GameManager.instance._MapController._Checkpoints._Checkpoints);

            host.Press("Return");
            // The screen is the last field of the status line, so EndsWith pins it exactly.
            Assert.EndsWith("screen Victory", host.Status());
        }

        [Fact]
        public void VictoryAnimatesTheNewStarsSavesThemAndGoesBackToTheMap()
        {
            // A folder of its own, so the save file and the reload can be checked afterwards.
            string folder = TestGame.NewDataFolder();
            Host host = TestGame.StartIn(folder, 1, ToFinalDoor);
            CloseTheDialogUntilVictory();

            // Finish and the time limit are met, one star after the other; no enemy was killed, so KILL_ALL is not.
            Assert.Equal(new[] { "Collected", "Empty", "Empty" }, StarStates());
            // After 32 more frames the second star has turned to Collected, while the third is
            // still Empty.
            host.Frames(32);
            Assert.Equal("Collected", StarStates()[1]);
            Assert.Equal("Empty", StarStates()[2]);
            Assert.Equal(new[] { "Finish Stage", "Time Limit", "Kill Everybody" }, StarNames());
            host.Settle();
            // Two new stars are counted. The victory screen leaves GamePrefs paused.
            Assert.Equal(2, GamePrefs.starsCollected);
            Assert.True(GamePrefs.isPaused);
            Assert.Equal(Missions.COMPLETED | Missions.MAX_TIME, MapMissions());
            // The save lands in the test's data folder under this file name.
            Assert.True(File.Exists(Path.Combine(folder, "savedGames.lune")));

            host.Press("Return");
            Assert.StartsWith("scene 0 WorldMap", host.Status());
            // Reloading from disk gives the same two bits back, so they were written, not just
            // held in memory.
            SaveLoadManager.LoadGame();
            Assert.Equal(Missions.COMPLETED | Missions.MAX_TIME, MapMissions());
        }

        [Fact]
        public void StarsEarnedInAnEarlierRunShowAsDoneAndAreNotCountedAgain()
        {
            string folder = TestGame.NewDataFolder();
            // The first run also presses Return on the victory screen to leave it. The second run
            // reaches victory again in the same folder.
            TestGame.StartIn(folder, 1, Then(ToFinalDoor, "Return"));
            TestGame.StartIn(folder, 1, ToFinalDoor);
            CloseTheDialogUntilVictory();

            // Stars already earned show as Finish instead of animating to Collected, and none are
            // added to starsCollected.
            Assert.Equal(new[] { "Finish", "Finish", "Empty" }, StarStates());
            Assert.Equal(0, GamePrefs.starsCollected);
        }

        [Fact]
        public void FinishMissionsCountsOnlyTheGoalsTheCountersMeet()
        {
            // Starting map 0 only provides a running game with a MissionsManager.Instance to call.
            TestGame.Start(0);
            MissionsManager m = MissionsManager.Instance;

            // Not finished: nothing is added.
            m.Reset();
            Assert.Equal(Missions.NONE, m.FinishMissions());

            m.Reset();
            m.Completed = true;
            // 10.5 over a limit of 10 misses MAX_TIME, while 5 moves against a maximum of 5 still
            // earns MOVES. Killing 2 of 3 earns neither kill goal, and 0 of 1 elements misses
            // ALL_ELEMENTS. Being damaged does not keep DONT_DIE out of the result.
            m.MaxTime = 10; m.Time = 10.5f;
            m.MaxMoves = 5; m.Moved = 5;
            m.TotalEnemies = 3; m.EnemyKilled = 2;
            m.TotalElements = 1; m.ElementsTaken = 0;
            m.PlayerDamaged = true;
            Assert.Equal(Missions.COMPLETED | Missions.MOVES | Missions.DONT_DIE, m.FinishMissions());

            // Missions earned before stay earned.
            m.Time = 0; m.Moved = 9; m.EnemyKilled = 0; m.ElementsTaken = 1;
            Assert.Equal(Missions.COMPLETED | Missions.MOVES | Missions.DONT_DIE | Missions.MAX_TIME | Missions.NO_KILL | Missions.ALL_ELEMENTS,
                m.FinishMissions());
        }

        [Fact]
        public void FinishingMapZeroGoesOnToTheStartRoomOfMapOne()
        {
            // Two RightArrows leave the hero at (13,4) in room 001 with no victory screen yet.
            Host host = TestGame.Start(0, "RightArrow", "RightArrow");
            Assert.Contains("map 0 room 001 | hero (13,4)", host.Status());
            Assert.DoesNotContain("Victory", host.Status());

            // The third RightArrow finishes map 0, which goes straight to map 1's start room with
            // a fresh status and no victory screen.
            host.Press("RightArrow");
            Assert.Contains("map 1 room 101 | hero (7,4) | lives 5 keys 0 elements 0 | moves 0 | screen IntroDialog", host.Status());
            Assert.True(GameSave.CurrentGame.GetMission(0).completed);
        }

        [Fact]
        public void EscPausesWithTheStageAndLiveMissionsAndResumes()
        {
            Host host = TestGame.Start(1, "Return", "Return", "LeftArrow", "Escape");

            Assert.EndsWith("screen Pause", host.Status());
            // Pausing sets the time scale to 0.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(GamePrefs.isPaused);
            GameObject menu = GameObject.Find("PauseScreen/Menu");
            Assert.Equal("The Keep", menu.transform.Find("StageName").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal("Time Limit", Text(menu, "Mission1/MissionName"));
            // The elapsed time is shown as mm:ss against the 05:00 limit. The kill row shows 0 of
            // 3.
            Assert.Matches(@"^\d\d:\d\d/05:00$", Text(menu, "Mission1/MissionDescription"));
            Assert.Equal("Kill Everybody", Text(menu, "Mission2/MissionName"));
            Assert.Equal("0/3", Text(menu, "Mission2/MissionDescription"));
            float time = MissionsManager.Instance.Time;
            // 120 frames pass while paused and the mission clock does not move.
            host.Frames(120);
            Assert.Equal(time, MissionsManager.Instance.Time);

            host.Press("Escape");
            Assert.EndsWith("screen -", host.Status());
            Assert.Equal(1f, Time.timeScale);
            Assert.False(GamePrefs.isPaused);
            // After resuming, the time scale is back to 1 and arrow keys move the hero again.
            host.Press("RightArrow");
            Assert.Contains("hero (13,4)", host.Status());
        }

        [Fact]
        public void PauseButtonsRestartTheStageOrGoBackToTheMap()
        {
            // DownArrow then Return picks the pause menu's second button. The stage restarts from
            // room 101 with everything reset and the time scale back to 1.
            Host host = TestGame.Start(1, "Return", "Return", "LeftArrow", "Escape", "DownArrow", "Return");
            Assert.Contains("room 101 | hero (7,4) | lives 5 keys 0 elements 0 | moves 0 | screen IntroDialog", host.Status());
            Assert.Equal(1f, Time.timeScale);

            // Two DownArrows pick the third button, which goes back to the world map.
            host = TestGame.Start(1, "Return", "Return", "Escape", "DownArrow", "DownArrow", "Return");
            Assert.StartsWith("scene 0 WorldMap | focus Stage1 | unlocked Stage1 |", host.Status());
        }

        [Fact]
        public void EscDoesNotPauseOverTheVictoryScreen()
        {
            // Escape pressed on the victory screen opens no pause menu.
            Host host = TestGame.Start(1, Then(ToFinalDoor, "Return", "Escape"));

            Assert.EndsWith("screen Victory", host.Status());
            Assert.Null(GameObject.Find("PauseScreen/Menu"));
        }

        /// <summary>Return on the close dialog, then frames until the victory screen shows (the stars animate for a short while only).</summary>
        static void CloseTheDialogUntilVictory()
        {
            // Return is held for one frame. Frames then run until the Victory object exists,
            // capped at 300. GameObject.Find returns null until then, which tests false.
            StandIn.Press(KeyCode.Return);
            StandIn.RunFrame();
            StandIn.Release(KeyCode.Return);
            for (int i = 0; i < 300 && !GameObject.Find("CanvasManager/Canvas/Screens/Victory"); i++)
                StandIn.RunFrame();
            // One extra frame so the victory screen's first frame has run before the states are
            // read.
            StandIn.RunFrame();
        }

        /// <summary>The saved missions of map 1 among its three stars.</summary>
        static Missions MapMissions()
        {
            // The mask keeps only the three star missions of map 1, so other saved bits do not
            // affect the comparison.
            return (Missions)GameSave.CurrentGame.GetMission(1).completedMissions & (Missions.COMPLETED | Missions.MAX_TIME | Missions.KILL_ALL);
        }

        static string Text(GameObject menu, string path)
        {
            return menu.transform.Find(path).GetComponent<UnityEngine.UI.Text>().text;
        }

        static Transform Stars()
        {
            // Looked up again on each call, so every read sees the current victory screen.
            return GameObject.Find("CanvasManager/Canvas/Screens/Victory/Stars").transform;
        }

        static string[] StarStates()
        {
            // Reads each star's current animator state by child index, in the star order.
            return Enumerable.Range(0, Stars().childCount).Select(i => Stars().GetChild(i).GetComponent<Animator>().CurrentState).ToArray();
        }

        static string[] StarNames()
        {
            return Enumerable.Range(0, Stars().childCount).Select(i => Stars().GetChild(i).GetComponent<StarVictoryScreen>().TextName.text).ToArray();
        }
    }
}
