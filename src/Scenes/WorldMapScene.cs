// The start: the scenes in code (placeholder art). The world-map scene (build index 0): the intro and
// title, one button per stage, the briefing boxes' parent, the unlock line, and the StageController that
// carries the chosen map to the stage scene.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Keen.Utils;
using static Keen.Scenes.SceneParts;

namespace Keen.Scenes
{
    /// <summary>
    /// Builds the world map. Maps 1 and 2 are the stages on it: buttons[i] plays map i + 1, as
    /// WorldMapManager and DrawLine count them (GamePrefs.lastMap - 1 is the button of the map just
    /// played). Map 0, the prologue, has no button; finishing it goes on to map 1.
    /// </summary>
    public static class WorldMapScene
    {
        static readonly string[] Stages = { "1", "2" };

        public static void Build()
        {
            // The main camera (its Animator is enabled when the title shows: its title move ends with
            // the menu loop, through AnimationTriggerManager). Its GameManagerCheck makes the
            // StageController from the prefab only when none survived from a stage.
            GameObject mainCamera = Make("MainCamera", null, new Vector3(0, 0, -10));
            mainCamera.tag = "MainCamera";
            mainCamera.AddComponent<Camera>().orthographicSize = 5f;
            Animator animator = mainCamera.AddComponent<Animator>();
            animator.AddState("Title", 2f, Prefabs.Frames((-1f, AnimationEventManager.Acions.PlayMenuTheme)));
            animator.enabled = false;
            mainCamera.AddComponent<AnimationTriggerManager>();
            mainCamera.AddComponent<GameManagerCheck>().stage_controller = Prefabs.StageController.GetComponent<StageController>();

            Make<Loader>("Loader").soundManager = Prefabs.SoundManager;
            SetGameManagerMain(Make<GameManagerMain>("GameManagerMain"));
            Make<InputManager>("InputManager");
            Make<EventSystem>("EventSystem");

            WorldMapManager map = Make<WorldMapManager>("WorldMapManager");
            map.drawLine = map.gameObject.AddComponent<DrawLine>();
            map.drawLine.shakeAmount = 0.02f;

            Transform canvas = MakeUI("Canvas", null).AddComponent<Canvas>().transform;

            // The stage buttons; the briefing boxes are made next to them, under the same parent.
            Transform stages = MakeUI("Stages", canvas).transform;
            map.buttons = new ButtonLevelScript[Stages.Length];
            for (int i = 0; i < Stages.Length; i++)
            {
                Button button = MakeButton("Stage" + Stages[i], stages, new Vector3(-3 + 6 * i, 0), null);
                GameObject blip = button.gameObject;
                button.onClick.AddListener(() => map.OnClick_Select(blip));
                // DrawLine plays the particles of child 1 when the line reaches the button.
                Make<ParticleSystem>("Particles", blip.transform).playOnAwake = false;
                ButtonLevelScript level = blip.AddComponent<ButtonLevelScript>();
                level.levelNumber = Stages[i];
                level.gfxButton = button.transform.GetChild(0).gameObject;
                map.buttons[i] = level;
            }

            map.backButtons = new[]
            {
                MakeButton("Play", canvas, new Vector3(0, -2), map.StartGame),
                MakeButton("Back", canvas, new Vector3(0, -3), map.OnClick_Back),
            };
            map.buttonsInterface = MakeText("ButtonsInterface", canvas, "Return: select", new Vector3(0, -4)).gameObject;

            map.boxPF = Prefabs.BriefingBox;
            map.missionPF = Prefabs.MissionRow;
            map.buttonUnlockedPF = Prefabs.ButtonUnlocked;
            map.smallStar = Prefabs.SmallStar;
            map.smallEmptyStar = Prefabs.SmallEmptyStar;
            map.Star = Art.Sprite("Star");
            map.emptyStar = Art.Sprite("EmptyStar");
            map.lineMaterial = Material.Blank("Line");
            map.lineWidth = 0.1f;

            // The intro: two logos fade in and out on the background, then the title shows. Back from a
            // stage the background is turned off at once, and the logos with it.
            IntroScript intro = MakeUI("Intro", canvas).AddComponent<IntroScript>();
            intro.Background = MakeImage("Background", intro.transform);
            intro.BrateVexLogo = MakeImage("Logo1", intro.Background.transform);
            intro.LuneLogo = MakeImage("Logo2", intro.Background.transform);
            intro.KeenLogo = Off(MakeImage("Title", canvas)).gameObject;
            intro.KeenBackground = Off(MakeImage("TitleBackground", canvas)).gameObject;
        }

        /// <summary>
        /// Intro timings, sounds, the element icons of the briefing and the unlock line.
        /// </summary>
        static void SetGameManagerMain(GameManagerMain gm)
        {
            gm.FadeTime = 1f;
            gm.DelayTime = 0.5f;
            gm.IntroSFX = Art.Clip("Intro", 2f);
            gm.LoopSFX = Art.Clip("WorldMapLoop", 10f);
            gm.ShowBriefingSFX = Art.Clip("ShowBriefing");
            gm.CloseBriefingSFX = Art.Clip("CloseBriefing");
            gm.Elements = new[] { new ELEMENT_INFO { ElementPF = Prefabs.ElementIcon } };
            gm.CheckmarkPF = Prefabs.Checkmark;
            gm.ColorLine = Color.white;
            gm.TimeLine = 1f;
            gm.StartLineSFX = Art.Clip("StartLine");
            gm.FinishLineSFX = Art.Clip("FinishLine");
            gm.ShakeBlipTime = 0.3f;
            gm.ShakeBlipStrength = 0.1f;
            gm.ShakeBlipVibration = 10;
            gm.TimeToSelectBlip = 0.5f;
        }
    }
}
