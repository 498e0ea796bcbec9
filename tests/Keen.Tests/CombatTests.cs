using System;
using System.Linq;
using Keen.Element;
using Keen.Enemy;
using Keen.Example;
using Keen.Map;
using Keen.Player;
using Keen.Utils;
using UnityEngine;
using Xunit;

namespace Keen.Tests
{
    /// <summary>Issue 5: start a stage, slide, enemy turns, combat, clearing a room (map 1, rooms 101 and 105).</summary>
    public class CombatTests
    {
        /// <summary>From the start of map 1 to room 105, where the Left slide goes through the three foes on row 4.</summary>
        internal static readonly string[] ToRoom105 = { "Return", "Return", "RightArrow", "UpArrow", "UpArrow", "LeftArrow", "UpArrow", "DownArrow", "LeftArrow" };

        /// <summary>
        /// Joins a base key list with more keys, so `Then(ToRoom105, "LeftArrow")` yields ten keys,
        /// the last one a slide Left inside room 105.
        /// </summary>
        internal static string[] Then(string[] first, params string[] more)
        {
            return first.Concat(more).ToArray();
        }

        /// <summary>Presses a key (one frame) and runs frames until the game settles, telling whether seen() held on any frame.</summary>
        internal static bool PressSeeing(Host host, string key, Func<bool> seen)
        {
            // The key must be an exact `KeyCode` member name such as "Return" or "D"; `Enum.Parse`
            // throws on any other name.
            KeyCode code = (KeyCode)Enum.Parse(typeof(KeyCode), key);
            // The key is held for exactly one `RunFrame`, so `Input.down` reports it on that frame
            // only, since `RunFrame` clears down and up at its end.
            StandIn.Press(code);
            StandIn.RunFrame();
            StandIn.Release(code);
            // The condition is sampled right after the press frame too, because some effects can
            // start on that frame.
            bool any = seen();
            // 240 frames of 1/60 s each is four seconds of game time, with `seen()` checked after
            // every frame; `seen()` is not checked while `host.Settle` runs.
            for (int i = 0; i < 240; i++)
            {
                StandIn.RunFrame();
                any |= seen();
            }
            host.Settle();
            return any;
        }

        internal static bool Heard(string clip)
        {
            // Only sources playing at this moment count, so a clip that has already stopped is
            // missed; sources with no clip are skipped.
            return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip != null && s.clip.name == clip);
        }

        static EnemyBehaviour Enemy(string name)
        {
            // Takes the first enemy, in `GetEnemies` order, whose name starts with the prefix;
            // `First` throws if none matches.
            return InteractionsManager.instance.GetEnemies().Select(e => e.element.GetComponent<EnemyBehaviour>()).First(e => e.name.StartsWith(name));
        }

        static PlayerController Hero()
        {
            return GameManager.instance.GetPlayerScript();
        }

        [Fact]
        public void StartingAStageBuildsTheStartRoomPlaysItsMusicAndGoesAfterTheIntro()
        {
            Host host = TestGame.Start(1);

            Assert.Contains("map 1 room 101 | hero (7,4) | lives 5", host.Status());
            Assert.Contains("screen IntroDialog", host.Status());
            Assert.True(GameObject.FindGameObjectsWithTag("Obstacle").Length > 30);
            Assert.True(Keen.Sound.SoundManager.instance.themeSource.isPlaying);
            // The first Return is played by the host; the second is watched, because the Go screen
            // shows only for a while and then the status reads "screen -".
            host.Press("Return");
            Assert.True(PressSeeing(host, "Return", () => GameObject.Find("CanvasManager/Canvas/Screens/Go")));
            Assert.EndsWith("screen -", host.Status());
        }

        [Fact]
        public void TheHeroSlidesUntilBlockedAndEachMoveCountsAndStartsTheClock()
        {
            // The clock stays at zero until the first move.
            Host host = TestGame.Start(1, "Return", "Return");
            Assert.Equal(0f, MissionsManager.Instance.Time);

            host.Press("RightArrow");

            // One press slides the hero from (7,4) to (13,4) and counts as a single move, however
            // far the slide goes.
            Assert.Contains("hero (13,4) | lives 5 keys 0 elements 0 | moves 1", host.Status());
            Assert.True(MissionsManager.Instance.Time > 0f);
        }

        [Fact]
        public void WasdSlidesAndABumpIntoAWallIsTheWrongWayShakeWithoutAMove()
        {
            // D and S act like the right and down arrows: (7,4) to (13,4), then (13,7).
            Host host = TestGame.Start(1, "Return", "Return", "D", "S");
            Assert.Contains("hero (13,7) | lives 5 keys 0 elements 0 | moves 2", host.Status());

            Vector3 camera = Camera.main.transform.position;
            bool shook = false;
            // `shook` keeps any frame on which the camera moved, because the shake ends before the
            // game settles.
            Assert.True(PressSeeing(host, "S", () => { shook |= Camera.main.transform.position != camera; return Heard("WrongWay"); }));

            Assert.True(shook);
            // The bump leaves both the cell and the move count unchanged.
            Assert.Contains("hero (13,7) | lives 5 keys 0 elements 0 | moves 2", host.Status());
        }

        [Fact]
        public void AKeyPressedWhileTheHeroSlidesIsTheNextMove()
        {
            Host host = TestGame.Start(1, "Return", "Return");

            // Right is held for three frames so a slide is under way; Up is pressed while it runs.
            StandIn.Press(KeyCode.RightArrow);
            StandIn.RunFrames(3);
            StandIn.Release(KeyCode.RightArrow);
            StandIn.Press(KeyCode.UpArrow);
            StandIn.RunFrame();
            StandIn.Release(KeyCode.UpArrow);
            // Checked before settling, to show the Up press arrived mid-slide.
            Assert.True(Hero().isMoving);
            host.Settle();

            // Right then the queued Up: (7,4) to (13,4) to (13,2), two moves.
            Assert.Contains("hero (13,2) | lives 5 keys 0 elements 0 | moves 2", host.Status());
        }

        [Fact]
        public void AfterEachMoveTheFoesStepTowardTheHeroAndOneNextToItHitsIt()
        {
            Host host = TestGame.Start(1, Then(ToRoom105, "LeftArrow", "UpArrow", "DownArrow", "UpArrow", "DownArrow"));
            Assert.Contains("room 105 | hero (1,4) | lives 5", host.Status());
            EnemyBehaviour[] foes = { Enemy("TELEPORTER"), Enemy("NINJA") };

            Vector3[] before = foes.Select(f => f.transform.position).ToArray();
            bool flashed = false;
            bool shown = PressSeeing(host, "UpArrow", () =>
            {
                GameObject flash = GameObject.Find("CanvasManager/Canvas/Screens/FlashScreen");
                // The flash counts on any frame where the first child's image has a green channel
                // of zero.
                flashed |= flash && flash.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().color.g == 0f;
                return GameObject.Find("TextFeedback").GetComponentsInChildren<DamageText>().Any(t => t.GetComponent<UnityEngine.UI.Text>().text == "-1");
            });

            // The Up slide ends at (1,1) and costs one life, 5 to 4.
            Assert.Contains("hero (1,1) | lives 4", host.Status());
            Assert.True(shown);
            Assert.True(flashed);
            Vector3 hero = Hero().transform.position;
            for (int i = 0; i < foes.Length; i++)
            {
                Vector3 step = foes[i].transform.position - before[i];
                // Each foe moved exactly one cell along one axis.
                Assert.Equal(1f, Mathf.Abs(step.x) + Mathf.Abs(step.y));
                // Each foe ended closer to the hero than before its step.
                Assert.True(Vector3.Distance(foes[i].transform.position, hero) < Vector3.Distance(before[i], hero));
            }
            // The two foes never end on the same cell.
            Assert.NotEqual(foes[0].transform.position, foes[1].transform.position);
        }

        [Fact]
        public void SlidingThroughFoesSlashesThemTheZombieDiesTheTeleporterJumpsAndTheNinjaLeavesATrap()
        {
            Host host = TestGame.Start(1, ToRoom105);
            Vector3 teleporterAt = Enemy("TELEPORTER").transform.position;

            host.Press("LeftArrow");

            Assert.Contains("room 105 | hero (1,4) | lives 5", host.Status());
            EnemyBehaviour zombie = Enemy("ZOMBIE"), teleporter = Enemy("TELEPORTER"), ninja = Enemy("NINJA");
            // The slide kills the zombie, which stays in place with an ash pile child.
            Assert.False(zombie.isActive);
            Assert.Contains(zombie.transform.Cast<Transform>(), t => t.name.StartsWith("ashpile"));
            Assert.Equal(1, MissionsManager.Instance.EnemyKilled);
            // The teleporter survives with one hit point and has jumped away from its old
            // position.
            Assert.Equal(1f, teleporter.healthPoints);
            Assert.NotEqual(teleporterAt, teleporter.transform.position);
            Assert.True(teleporter.transform.GetChild(0).gameObject.activeInHierarchy);
            Assert.True(Hero().canMove);
            Assert.Equal(1f, ninja.healthPoints);
            // `Single` fails unless exactly one Trap-tagged object exists after the ninja is hit.
            GameObject trap = GameObject.FindGameObjectsWithTag("Trap").Single();
            Assert.Equal(new Vector3(-3, 0, 0), trap.transform.position);
        }

        [Fact]
        public void ATrapLastsItsTurnsAndStopsTheHeroOnItsCell()
        {
            Host host = TestGame.Start(1, Then(ToRoom105, "LeftArrow", "RightArrow"));

            // The trap stops the Right slide at (4,4).
            Assert.Contains("hero (4,4)", host.Status());
            host.Press("RightArrow");
            // One more turn removes the trap, and the slide runs on to (13,4).
            Assert.Empty(GameObject.FindGameObjectsWithTag("Trap"));
            Assert.Contains("hero (13,4)", host.Status());
        }

        [Fact]
        public void MovingIntoAnAdjacentFoeAgainstAWallPunchesAndStunsIt()
        {
            Host host = TestGame.Start(1, Then(ToRoom105, "LeftArrow", "UpArrow", "DownArrow", "UpArrow", "DownArrow", "UpArrow", "DownArrow"));
            EnemyBehaviour ninja = Enemy("NINJA");
            Assert.Equal(new Vector3(-6, 3, 0), ninja.transform.position);
            // Three hit points make sure the punch leaves the ninja alive at 2, so the stun can be
            // checked.
            ninja.healthPoints = 3;

            host.Press("UpArrow");

            Assert.Contains("hero (1,2) | lives 4", host.Status());
            Assert.Equal(2f, ninja.healthPoints);
            Assert.True(ninja.stunned);
            // The stunned ninja stays on its cell after the punch.
            Assert.Equal(new Vector3(-6, 3, 0), ninja.transform.position);
        }

        [Fact]
        public void ADeadTeleporterStaysAsAshWhereItDied()
        {
            Host host = TestGame.Start(1, Then(ToRoom105, "LeftArrow", "UpArrow", "DownArrow", "UpArrow", "DownArrow", "UpArrow", "DownArrow", "UpArrow", "UpArrow"));
            EnemyBehaviour teleporter = Enemy("TELEPORTER");
            Vector3 at = teleporter.transform.position;

            host.Press("RightArrow");

            Assert.False(teleporter.isActive);
            // The dying teleporter does not jump: it stays where it was hit.
            Assert.Equal(at, teleporter.transform.position);
            Assert.False(teleporter.transform.GetChild(0).gameObject.activeInHierarchy);
        }

        [Fact]
        public void TheDoorsOfARoomOpenWhenItsLastFoeDies()
        {
            Host host = TestGame.Start(1, Then(ToRoom105, "LeftArrow", "UpArrow", "DownArrow", "UpArrow", "DownArrow", "UpArrow", "DownArrow", "UpArrow", "UpArrow"));
            DoorBehaviour[] doors = InteractionsManager.instance.getDoors().Select(d => d.element.GetComponent<DoorBehaviour>()).ToArray();
            // Before the last Right press exactly one foe is active, and every door is shut.
            Assert.Equal(1, InteractionsManager.instance.ActiveEnemies());
            Assert.All(doors, d => Assert.False(d.isOpen));

            host.Press("RightArrow");

            Assert.Equal(0, InteractionsManager.instance.ActiveEnemies());
            // The three kills in room 105 include this last one.
            Assert.Equal(3, MissionsManager.Instance.EnemyKilled);
            Assert.All(doors, d => Assert.True(d.isOpen));
        }

        [Fact]
        public void TheHeroAnimatorRestsAfterASlide()
        {
            Host host = TestGame.Start(1, "Return", "Return", "RightArrow");

            // After the slide settles, the animator on the "keen" child is back in the keen_idle
            // state.
            Assert.Equal("keen_idle", Hero().transform.Find("keen").GetComponent<Animator>().CurrentState);
        }
    }
}
