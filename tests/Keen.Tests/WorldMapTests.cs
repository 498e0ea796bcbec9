/*
 * Tests the world map, which TestGame.Start opens for map -1. It covers the intro and title,
 * moving the focus over unlocked stages, the briefing box, starting a stage, showing a new element
 * after returning, and the line that unlocks the next stage. Progress is carried between runs by
 * reusing one data folder. Running FinishMapOne there unlocks Stage2 for any later start in that
 * folder. Most checks compare host.Status() text and read components found by path.
 */
using System.Linq;
using Keen.Example;
using Keen.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Keen.Tests
{
    /// <summary>Issue 11: the world map: intro and title, stage buttons and briefing, starting a stage, the unlock line.</summary>
    public class WorldMapTests
    {
        /// <summary>Map 1 from the intro dialog through the final door and the victory button, back to the world map.</summary>
        static readonly string[] FinishMapOne = { "Return", "Return", "LeftArrow", "UpArrow", "RightArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return", "Return" };

        [Fact]
        public void IntroFadesBothLogosThenShowsTheTitleWithTheIntroSoundThenTheMenuLoop()
        {
            Host host = TestGame.Start(-1);

            // By the time Start returns, the intro has already run. Its object is off and both
            // logos have faded to alpha 0.
            Assert.Equal("scene 0 WorldMap | focus Stage1 | unlocked Stage1 | title | screen -", host.Status());
            IntroScript intro = GameObject.Find("Canvas").transform.Find("Intro").GetComponent<IntroScript>();
            Assert.False(intro.gameObject.activeInHierarchy);
            Assert.Equal(0f, intro.BrateVexLogo.color.a);
            Assert.Equal(0f, intro.LuneLogo.color.a);
            Assert.True(GameObject.Find("Canvas/TitleBackground"));
            Assert.True(Camera.main.GetComponent<Animator>().enabled);
            // Some source under the manager holds the Intro clip, while the theme source has moved
            // on to the looping menu music.
            Assert.Contains(Keen.Sound.SoundManager.instance.GetComponentsInChildren<AudioSource>(), s => s.clip && s.clip.name == "Intro");
            // The title's camera move ends with the menu loop.
            AudioSource theme = Keen.Sound.SoundManager.instance.themeSource;
            Assert.Equal("WorldMapLoop", theme.clip.name);
            Assert.True(theme.isPlaying);
        }

        [Fact]
        public void ArrowsMoveTheFocusOverUnlockedStagesAndReturnOpensTheBriefing()
        {
            string folder = TestGame.NewDataFolder();
            // With only Stage1 unlocked, RightArrow leaves the focus where it is.
            Host host = TestGame.StartIn(folder, -1, "RightArrow");
            Assert.Contains("focus Stage1 | unlocked Stage1 |", host.Status());

            // Finishing map 1 in the same folder unlocks Stage2. A new world map started there
            // lets RightArrow reach it.
            TestGame.StartIn(folder, 1, FinishMapOne);
            host = TestGame.StartIn(folder, -1, "RightArrow");
            Assert.Contains("focus Stage2 | unlocked Stage1,Stage2 |", host.Status());
            host.Press("LeftArrow");
            Transform box = GameObject.Find("WorldMapManager").GetComponent<WorldMapManager>().buttons[0].boxStage.transform;
            // The description height is recorded before the briefing opens, so the test can check
            // it is restored when the briefing closes.
            float textHeight = box.Find("TextDescription").GetComponent<RectTransform>().sizeDelta.y;
            // Return opens Stage1's briefing ("The Keep") and moves the focus to Play.
            host.Press("Return");
            Assert.Contains("focus Play | unlocked Stage1,Stage2 | title | briefing The Keep |", host.Status());

            Assert.False(string.IsNullOrEmpty(box.Find("TextDescription").GetComponent<Text>().text));
            MissionTextUpdate[] rows = box.GetComponentsInChildren<MissionTextUpdate>();
            Assert.Equal(new[] { "Finish Stage", "Time Limit", "Kill Everybody" }, rows.Select(r => r.transform.Find("MissionName").GetComponent<Text>().text));
            // The sprites mirror the two missions FinishMapOne earned, Finish Stage and Time
            // Limit, out of three.
            Assert.Equal(new[] { "Star", "Star", "EmptyStar" }, rows.Select(r => r.transform.Find("Star").GetComponent<Image>().sprite.name));
            Assert.Equal(new[] { "small_star(Clone)", "small_star(Clone)", "small_empty_star(Clone)" },
                box.Find("Stars").Cast<Transform>().Select(t => t.name));

            // Escape closes the briefing, gives the focus back to Stage1, hides the mission rows
            // and restores the description's height.
            host.Press("Escape");
            Assert.Contains("focus Stage1 | unlocked Stage1,Stage2 | title | screen -", host.Status());
            Assert.All(rows, r => Assert.False(r.gameObject.activeInHierarchy));
            Assert.Equal(textHeight, box.Find("TextDescription").GetComponent<RectTransform>().sizeDelta.y);
        }

        [Fact]
        public void ReturnInTheBriefingStartsThatStage()
        {
            // The first Return opens the briefing and the second plays Stage1, which loads map 1
            // in the Stage scene.
            Host host = TestGame.Start(-1, "Return", "Return");

            Assert.Contains("scene 1 Stage | map 1 room 101 | hero (7,4)", host.Status());
            Assert.Equal("1", GameObject.FindWithTag("StageController").GetComponent<StageController>().map);
        }

        [Fact]
        public void BackFromAStageTheNewElementShowsAfterAWhileButNothingUnlocksWithoutAFinish()
        {
            // Picks the element in room 106, then the pause menu's Map button.
            Host host = TestGame.Start(1, "Return", "Return", "RightArrow", "UpArrow", "UpArrow", "RightArrow", "Escape", "DownArrow", "DownArrow");
            // The same one-frame Return as in the victory helper. Frames then run until the world
            // map's manager exists, capped at 300, plus one more frame.
            StandIn.Press(KeyCode.Return);
            StandIn.RunFrame();
            StandIn.Release(KeyCode.Return);
            for (int i = 0; i < 300 && !GameObject.Find("WorldMapManager"); i++)
                StandIn.RunFrame();
            StandIn.RunFrame();

            BoxDescriptionScript box = GameObject.Find("WorldMapManager").GetComponent<WorldMapManager>().buttons[0].boxStage.GetComponent<BoxDescriptionScript>();
            // Right after the return, the element box and its checkmark are still hidden. After
            // Settle both are shown.
            Assert.False(box.ElementsBox.Single().activeInHierarchy);
            Assert.False(box.elementInstanceCheckmark.activeInHierarchy);

            host.Settle();
            Assert.True(box.ElementsBox.Single().activeInHierarchy);
            Assert.True(box.elementInstanceCheckmark.activeInHierarchy);
            // The counter reads 0 after the reveal. With no finish, Stage2's button stays
            // non-interactable.
            Assert.Equal(0, GamePrefs.ElementCollected);
            Assert.Contains("scene 0 WorldMap | focus Stage1 | unlocked Stage1 | screen -", host.Status());
            Assert.False(GameObject.Find("Canvas/Stages/Stage2").GetComponent<Button>().interactable);
        }

        [Fact]
        public void FirstFinishDrawsTheLineThatUnlocksTheNextStageAndOnlyThen()
        {
            string folder = TestGame.NewDataFolder();
            Host host = TestGame.StartIn(folder, 1, FinishMapOne);

            // A first finish lands back on the map with Stage2 unlocked and its briefing ("The
            // Tower") open. The line runs from Stage1's position to Stage2's.
            Assert.Equal("scene 0 WorldMap | focus Play | unlocked Stage1,Stage2 | briefing The Tower | screen -", host.Status());
            Transform stage1 = GameObject.Find("Canvas/Stages/Stage1").transform, stage2 = GameObject.Find("Canvas/Stages/Stage2").transform;
            LineRenderer line = GameObject.Find("Canvas/Stages/Line").GetComponent<LineRenderer>();
            Assert.Equal(stage1.position, line.GetPosition(0));
            Assert.Equal(stage2.position, line.GetPosition(1));
            Assert.Equal(new Vector3(3, 0), stage2.localPosition);

            // A line to a node off the axes joins it too, and the node is selected.
            host.Press("Escape");
            WorldMapManager map = GameObject.Find("WorldMapManager").GetComponent<WorldMapManager>();
            // Stage2 is moved to an off-axis spot, (2.1, 1.4), and a line is drawn to it directly.
            // After Settle the node has not moved and the briefing is open again.
            stage2.localPosition = new Vector3(2.1f, 1.4f);
            Vector3 node = stage2.position;
            map.drawLine.DrawLineOverTime(stage1.position, node, stage1.parent, map.lineMaterial, stage2, map);
            host.Settle();
            Assert.Equal(node, stage2.position);
            Assert.Contains("focus Play | unlocked Stage1,Stage2 | briefing The Tower | screen -", host.Status());

            // A second finish draws no line and gives the focus back to the stage played.
            host = TestGame.StartIn(folder, 1, FinishMapOne);
            Assert.Equal("scene 0 WorldMap | focus Stage1 | unlocked Stage1,Stage2 | screen -", host.Status());
            Assert.Null(GameObject.Find("Canvas/Stages/Line"));
        }
    }
}
