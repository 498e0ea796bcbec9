/*
 * Drives map 1 through lives, death, checkpoints and the save files. A hero left with one life
 * dies on the next hit and gets the Defeat screen, a checkpoint refills lives and is saved, R
 * retries at the last checkpoint with its rooms reset, and T restarts the stage. The Defeat
 * buttons retry or restart everything, saved progress carries into a new run, and Ctrl+R wipes it.
 * Tests that check files start in a fresh folder from TestGame.NewDataFolder and compare the file
 * names there. The helpers look objects up on each call, so after a retry or restart they find the
 * new ones.
 */
using System.IO;
using System.Linq;
using Keen.Example;
using Keen.Map;
using Keen.Player;
using Keen.SaveLoad;
using Keen.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Keen.Tests.CombatTests;

namespace Keen.Tests
{
    /// <summary>Issue 7: damage and death, checkpoints, retry and restart, saved progress, wipe (map 1).</summary>
    public class ProgressTests
    {
        /// <summary>From the start of map 1 through the to_board door onto the checkpoint of room 106 at (7,7).</summary>
        static readonly string[] ToCheckpoint = { "Return", "Return", "RightArrow", "UpArrow", "UpArrow", "DownArrow" };

        static PlayerController Hero()
        {
            return GameManager.instance.GetPlayerScript();
        }

        static CheckpointElement Checkpoint()
        {
            // Single throws unless the scene holds exactly one CheckpointElement, so each use also
            // checks that the room has one.
            return GameObject.FindObjectsOfType<CheckpointElement>().Single();
        }

        /// <summary>106_left, the door the gem of room 106 opens.</summary>
        static Keen.Element.DoorBehaviour GemDoor()
        {
            // The door is chosen by world position. With the (col - 7, 4 - row) mapping, (-7, 0,
            // 0) is column 0, row 4, the room's left edge. Single throws unless exactly one door
            // stands there.
            return InteractionsManager.instance.getDoors().Select(d => d.element.GetComponent<Keen.Element.DoorBehaviour>()).Single(d => d.transform.position == new Vector3(-7, 0, 0));
        }

        static string[] Files(string folder)
        {
            // Only the file names are kept, sorted so that arrays of expected names compare in a
            // fixed order.
            return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void TheLastLifeLostKillsTheHeroSavesTheDeathAndShowsDefeatWithItsButtons()
        {
            string folder = TestGame.NewDataFolder();
            // Then and ToRoom105 come from CombatTests through the using static; the extra presses
            // bring the hero in 105 to where the next UpArrow costs a life.
            Host host = TestGame.StartIn(folder, 1, Then(ToRoom105, "LeftArrow", "UpArrow", "DownArrow", "UpArrow", "DownArrow"));
            // With one life left, the single hit below is fatal.
            Hero().SetLives(1);

            host.Press("UpArrow");

            Assert.Contains("lives 0", host.Status());
            // EndsWith: the screen name is the last field of the status line.
            Assert.EndsWith("screen Defeat", host.Status());
            Assert.False(Hero().isAlive);
            Assert.True(MissionsManager.Instance.PlayerDead);
            Assert.True(GameSave.CurrentGame.GetMission(1).playerDead);
            // The death is written to savedGames.lune in the fresh folder.
            Assert.Contains("savedGames.lune", Files(folder));
            GameObject defeat = GameObject.Find("CanvasManager/Canvas/Screens/Defeat");
            // The buttons come in hierarchy order Retry, Restart, Map, and Retry is selected, so a
            // plain Return retries.
            Assert.Equal(new[] { "Retry", "Restart", "Map" }, defeat.GetComponentsInChildren<UnityEngine.UI.Button>().Select(b => b.name).ToArray());
            Assert.Equal("Retry", EventSystem.current.currentSelectedGameObject.name);
        }

        [Fact]
        public void DamagePastTheLastLifeStillKillsAndADeadHeroTakesNoMoreHits()
        {
            Host host = TestGame.Start(1, "Return", "Return");
            Hero().SetLives(1);

            // Worked: one life minus 2 leaves -1. The second hit lands on a dead hero and does not
            // lower it further, so healthPoints stays -1.
            Hero().TakeDamage(2);
            Hero().TakeDamage(1);

            Assert.False(Hero().isAlive);
            Assert.Equal(-1f, Hero().healthPoints);
            host.Settle();
            Assert.EndsWith("screen Defeat", host.Status());
        }

        [Fact]
        public void SlidingOntoACheckpointActivatesItRefillsLivesAndSavesIt()
        {
            string folder = TestGame.NewDataFolder();
            Host host = TestGame.StartIn(folder, 1, "Return", "Return", "RightArrow", "UpArrow", "UpArrow");
            // Two lives, so the refill to 5 can be seen.
            Hero().SetLives(2);
            Assert.Equal(CheckpointState.Uncollected, Checkpoint().currentCheckpoint.State);

            // PressSeeing from CombatTests reports whether the activation clip was heard while the
            // key took effect.
            Assert.True(PressSeeing(host, "DownArrow", () => Heard("CheckpointActivation")));

            // Activation brings lives back from 2 to 5.
            Assert.Contains("room 106 | hero (7,7) | lives 5", host.Status());
            Assert.Equal(CheckpointState.Active, Checkpoint().currentCheckpoint.State);
            Assert.True(Checkpoint().CheckpointActive.activeInHierarchy);
            Assert.Contains("checkpoints.lune", Files(folder));
        }

        [Fact]
        public void ACheckpointShowsActiveWhenItsRoomIsEnteredAgainAndPassingItPlaysThePassFlash()
        {
            // After the checkpoint is activated, T restarts the stage, the intro is passed, and
            // the hero walks back into 106 through the to_board door, landing at (7,4).
            Host host = TestGame.Start(1, Then(ToCheckpoint, "T", "Return", "Return", "RightArrow", "UpArrow", "UpArrow"));
            Assert.Contains("room 106 | hero (7,4)", host.Status());
            Assert.Equal(CheckpointState.Active, Checkpoint().currentCheckpoint.State);
            Assert.True(Checkpoint().CheckpointActive.activeInHierarchy);

            // Crossing a checkpoint that is already active plays the passing clip instead of the
            // activation clip.
            Assert.True(PressSeeing(host, "DownArrow", () => Heard("CheckpointPassing")));
            Assert.Contains("room 106 | hero (7,7)", host.Status());
        }

        [Fact]
        public void RRetriesAtTheCheckpointWithItsRoomsAsTheyWere()
        {
            // Up and Left take the gem at (1,1), which opens 106_left.
            Host host = TestGame.Start(1, Then(ToCheckpoint, "UpArrow", "LeftArrow"));
            Assert.Contains("room 106 | hero (1,1)", host.Status());
            Assert.True(GemDoor().isOpen);

            // R reloads 106 as it was at the checkpoint: the gem door is closed again, and the
            // hero stands on the checkpoint with full lives.
            host.Press("R");

            Assert.Contains("room 106 | hero (7,7) | lives 5", host.Status());
            Assert.False(GemDoor().isOpen);
            Assert.Equal(CheckpointState.Active, Checkpoint().currentCheckpoint.State);
        }

        [Fact]
        public void RetryWithoutACheckpointAndTheDefeatRetryButton()
        {
            // With no checkpoint, R puts the hero back at the start cell (7,4) of 101.
            Host host = TestGame.Start(1, "Return", "Return", "RightArrow", "UpArrow");
            host.Press("R");
            Assert.Contains("room 101 | hero (7,4) | lives 5", host.Status());

            // host is replaced by a new game for the Defeat part, walking from the checkpoint to a
            // spot where the next UpArrow is a hit.
            host = TestGame.Start(1, Then(ToCheckpoint, "UpArrow", "LeftArrow", "DownArrow", "LeftArrow", "LeftArrow", "UpArrow", "DownArrow", "UpArrow", "DownArrow"));
            Hero().SetLives(1);
            host.Press("UpArrow");
            Assert.EndsWith("screen Defeat", host.Status());
            // Return presses the selected Retry button, which brings the hero back alive at the
            // checkpoint.
            host.Press("Return");
            Assert.Contains("room 106 | hero (7,7) | lives 5", host.Status());
            Assert.True(Hero().isAlive);
        }

        [Fact]
        public void TRestartsTheStageFromItsStartRoom()
        {
            string folder = TestGame.NewDataFolder();
            Host host = TestGame.StartIn(folder, 1, Then(ToCheckpoint, "RightArrow"));

            // T starts over from 101 but keeps checkpoints.lune, so R afterwards still goes to the
            // checkpoint in 106.
            host.Press("T");

            Assert.Contains("room 101 | hero (7,4) | lives 5", host.Status());
            Assert.Contains("checkpoints.lune", Files(folder));
            host.Press("R");
            Assert.Contains("room 106 | hero (7,7)", host.Status());
        }

        [Fact]
        public void RestartAllForgetsTheCheckpointAndTheRooms()
        {
            string folder = TestGame.NewDataFolder();
            Host host = TestGame.StartIn(folder, 1, Then(ToCheckpoint, "UpArrow", "LeftArrow", "DownArrow", "LeftArrow", "LeftArrow", "UpArrow", "DownArrow", "UpArrow", "DownArrow"));
            Hero().SetLives(1);
            host.Press("UpArrow");

            // On the Defeat screen, Down selects Restart and Return presses it.
            host.Press("DownArrow");
            host.Press("Return");

            // Everything is back at the start: no keys, elements or moves, the checkpoint file is
            // deleted and _Rooms holds no room state, so R now leads to 101.
            Assert.Contains("room 101 | hero (7,4) | lives 5 keys 0 elements 0 | moves 0", host.Status());
            Assert.DoesNotContain("checkpoints.lune", Files(folder));
            Assert.Empty(InteractionsManager.instance._Rooms);
            host.Press("R");
            Assert.Contains("room 101 | hero (7,4)", host.Status());
        }

        [Fact]
        public void ProgressIsSavedKeptByARestartAndContinuedInANewRun()
        {
            string folder = TestGame.NewDataFolder();
            Host host = TestGame.StartIn(folder, 1, "Return", "Return", "RightArrow", "UpArrow", "UpArrow", "RightArrow", "UpArrow", "UpArrow");
            Assert.Contains("room 103 | hero (13,7) | lives 5 keys 0 elements 1", host.Status());
            // The walk saved room files for 101 and 106, which the hero left, along with the
            // collectible data and the list of saved games.
            Assert.Equal(new[] { "101.lune", "106.lune", "collectibleData.lune", "savedGames.lune" }, Files(folder));

            // T deletes the room files but keeps the collectibles and the saved games.
            host.Press("T");
            Assert.Equal(new[] { "collectibleData.lune", "savedGames.lune" }, Files(folder));
            // Escape, two Downs and Return choose the pause menu item that loads the world map,
            // scene 0, and visitedRooms.lune is then in the folder.
            host.Press("Escape");
            host.Press("DownArrow");
            host.Press("DownArrow");
            host.Press("Return");
            Assert.StartsWith("scene 0 WorldMap", host.Status());
            Assert.Contains("visitedRooms.lune", Files(folder));

            // A new host on the same folder, started with -1. The save's lastMap is "1", element 0
            // of map 1 is still taken, and the world map's one description box lists that element.
            host = TestGame.StartIn(folder, -1);
            Assert.Equal("1", GameSave.CurrentGame.lastMap);
            Assert.Equal(new[] { 0 }, GameSave.CurrentGame.GetMap(1).elementsTaken.ToArray());
            Assert.Single(GameObject.FindObjectsOfType<BoxDescriptionScript>().Single().ElementsBox);
        }

        [Fact]
        public void CtrlRWipesTheDataFolderAndTheProgressAndLoadsTheWorldMap()
        {
            string folder = TestGame.NewDataFolder();
            Host host = TestGame.StartIn(folder, 1, "Return", "Return", "RightArrow", "UpArrow", "UpArrow", "RightArrow", "DownArrow", "LeftArrow");
            Assert.Contains("room 106 | hero (1,7) | lives 5 keys 0 elements 1", host.Status());
            Assert.Contains("checkpoints.lune", Files(folder));

            // LeftControl+R returns to the world map. The checkpoint, room and collectible files
            // are gone, map 1 has no elements taken, and the element count is 0.
            host.Press("LeftControl+R");

            Assert.StartsWith("scene 0 WorldMap", host.Status());
            Assert.DoesNotContain("checkpoints.lune", Files(folder));
            Assert.DoesNotContain("106.lune", Files(folder));
            Assert.DoesNotContain("collectibleData.lune", Files(folder));
            Assert.Empty(GameSave.CurrentGame.GetMap(1).elementsTaken);
            Assert.Equal(0, GamePrefs.ElementCollected);
        }
    }
}
