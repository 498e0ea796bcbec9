// The start: the scenes in code (placeholder art). The stage scene (build index 1): the objects the stage
// scripts find by name or tag, with the inspector references they read set. The rooms come from the map
// data and the Resources prefabs at run time; this scene only holds what stays.
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using Keen.HUD;
using Keen.Map;
using Keen.Screen;
using Keen.Utils;
using static Keen.Scenes.SceneParts;

namespace Keen.Scenes
{
    /// <summary>
    /// Builds the stage scene. The stand-in calls Build while it loads scene 1; every object and
    /// field is set before the first Awake. Objects are made in the order their Awakes need:
    /// the main camera (its GameManagerCheck makes the StageController), GameManager, then
    /// InteractionsManager, then EnemiesManager and MapController, which read both instances.
    /// </summary>
    public static class StageScene
    {
        public static void Build()
        {
            // Cameras: the main one (tag MainCamera) also makes the StageController when the stage
            // starts on its own.
            GameObject mainCamera = Make("MainCamera", null, new Vector3(0, 0, -10));
            mainCamera.tag = "MainCamera";
            Camera camera = mainCamera.AddComponent<Camera>();
            camera.orthographicSize = 5f;
            mainCamera.AddComponent<Animator>().AddState("Idle", 1f);
            GameManagerCheck check = mainCamera.AddComponent<GameManagerCheck>();
            check.stage_controller = Prefabs.StageController.GetComponent<StageController>();

            Camera backgroundCamera = Make<Camera>("CameraBackground", null, new Vector3(0, 0, -10));
            backgroundCamera.depth = -1f;
            Make<SpriteRenderer>("Background", backgroundCamera.transform, new Vector3(0, 0, 10)).sprite = Art.Sprite("Background");

            Camera glowCamera = Make<Camera>("GlowCamera", null, new Vector3(0, 0, -10));
            glowCamera.gameObject.AddComponent<GlowPulse>();

            Camera uiCamera = Make<Camera>("UICamera", null, new Vector3(0, 0, -10));
            uiCamera.depth = 2f;

            Make<Loader>("Loader").soundManager = Prefabs.SoundManager;

            GameManager gm = Make<GameManager>("GameManager");
            InteractionsManager im = Make<InteractionsManager>("InteractionsManager");
            EnemiesManager em = Make<EnemiesManager>("EnemiesManager");
            em.BlinkFrequency = 0.1f;
            em.ColorTint = new Color(1f, 0.4f, 0.4f, 1f);
            MapController mc = Make<MapController>("MapController");

            Make<InputManager>("InputManager");
            Make<EventSystem>("EventSystem");
            Make("LevelObjects");
            GameObject roomsPool = Make("RoomsPool");
            Make<AstarPath>("AstarPath");

            // The canvas: HUD, screens, minimap, pause menu and the damage numbers.
            GameObject canvasManager = Make("CanvasManager");
            HUDController hud = canvasManager.AddComponent<HUDController>();
            Canvas canvas = MakeUI("Canvas", canvasManager.transform).AddComponent<Canvas>();
            // A screen-space camera canvas: one canvas pixel is one screen pixel through the main camera
            // (MinimapManager turns its markers into screen points with Camera.main).
            canvas.transform.localScale = Vector3.one * (2f * camera.orthographicSize / UnityEngine.Screen.height);
            Transform screens = MakeUI("Screens", canvas.transform).transform;

            BuildHUD(screens, hud);
            BuildScreens(screens, mc);
            MinimapManager minimap = BuildMinimap(canvas, mc);
            PauseScreen pause = BuildPause(canvas.transform, mc);
            MakeUI("TextFeedback", canvas.transform);

            SetGameManager(gm, camera, backgroundCamera, glowCamera, uiCamera);
            im._HUDController = hud;
            mc._minimapManager = minimap;
            mc.RoomsPool = roomsPool;
            mc.pauseScreen = pause;
            mc.block = Prefabs.Block;
        }

        /// <summary>
        /// Tuning values, sounds, minimap markers and cameras.
        /// </summary>
        static void SetGameManager(GameManager gm, Camera main, Camera background, Camera glow, Camera ui)
        {
            gm.EaseDialogFade = Ease.OutQuad;
            gm.TimeDialogFade = 0.3f;
            gm.TimeDialogMove = 0.3f;

            gm.EaseTransition = Ease.OutQuad;
            gm.EaseFade = Ease.Linear;
            gm.TimeDelay = 0.1f;
            gm.TimeTransition = 0.3f;

            gm.TeleportBlinks = 3;
            gm.TeleportTimeDelay = 0.5f;

            gm.TimeFadeOutDoor = 0.3f;
            gm.AshpileSFX = Art.Clip("Ashpile");
            gm.ShowDialogSFX = new[] { Art.Clip("ShowDialog") };
            gm.SkipDialogSFX = Art.Clip("SkipDialog");
            gm.CloseDialogSFX = Art.Clip("CloseDialog");
            gm.DialogTypeSFX = Art.Clip("DialogType", 0.05f);
            gm.UnlockDoorSFX = Art.Clip("UnlockDoor");
            gm.CheckpointActivationSFX = Art.Clip("CheckpointActivation");
            gm.CheckpointPassingSFX = Art.Clip("CheckpointPassing");
            gm.WrongWaySFX = Art.Clip("WrongWay");
            gm.StarSFX = Art.Clip("Star");
            gm.SecretSFX = Art.Clip("Secret");
            gm.VictoryScreenSFX = Art.Clip("VictoryScreen", 3f);

            gm.VictoryBtnGoSFX = Art.Clip("VictoryBtnGo");
            gm.PauseShowSFX = Art.Clip("PauseShow");
            gm.PauseHideSFX = Art.Clip("PauseHide");
            gm.PauseBtnPressSFX = Art.Clip("PauseBtnPress");
            gm.PauseBtnMoveSFX = Art.Clip("PauseBtnMove");
            gm.PauseBtnSlideSFX = Art.Clip("PauseBtnSlide");
            gm.QuitBtnPressSFX = Art.Clip("QuitBtnPress");
            gm.QuitBtnMoveSFX = Art.Clip("QuitBtnMove");

            gm.BlockPF = Prefabs.MinimapBlock;
            gm.DoorPF = Prefabs.MinimapDoor;
            gm.SwitchPF = Prefabs.MinimapSwitch;
            gm.PlayerPF = Prefabs.MinimapPlayer;
            gm.ElementPF = Prefabs.MinimapElement;
            gm.ObstaclePF = Prefabs.MinimapObstacle;
            gm.HealthPF = Prefabs.MinimapHealth;
            gm.CheckpointPF = Prefabs.MinimapCheckpoint;

            gm.StarsTime = 0.5f;
            gm.StarsShakeGameStrength = 0.2f;
            gm.StarsShakeScreenStrength = 10f;
            gm.StarsShakeTime = 0.3f;

            gm.MainCamera = main;
            gm.BackgroundCamera = background;
            gm.GlowCamera = glow;
            gm.UICamera = ui;

            gm.SecretTimeDelayFade = 1f;
            gm.SecretTimeFade = 0.5f;
            gm.SecretEaseFade = Ease.Linear;

            gm.MinimapTip = 3;
        }

        /// <summary>
        /// Screens/HUD: lives, keys, elements, the door tips (in Tips order), the secret tip and the
        /// minimap tip.
        /// </summary>
        static void BuildHUD(Transform screens, HUDController hud)
        {
            Transform panel = MakeUI("HUD", screens).transform;
            hud.lives = MakeText("Lives", panel, "5", new Vector3(-300, 200));
            hud.keys = MakeText("Keys", panel, "0", new Vector3(-250, 200));

            hud._itemsController = MakeUI("Items", panel, new Vector3(-200, 200)).AddComponent<ItemsController>();
            hud._itemsController.elements = MakeText("Elements", hud._itemsController.transform, "0");

            hud._tipsController = MakeUI("Tips", panel, new Vector3(0, -200)).AddComponent<TipsController>();
            hud._tipsController.secretTip = Off(MakeImage("SecretTip", hud._tipsController.transform));
            hud.tips = new[]
            {
                Off(MakeText("EnterDoorTip", hud._tipsController.transform, "Enter").gameObject),
                Off(MakeText("KeyDoorTip", hud._tipsController.transform, "Key needed").gameObject),
                Off(MakeText("ClosedDoorTip", hud._tipsController.transform, "Closed").gameObject),
            };
            hud.minimapTip = Off(MakeText("MinimapTip", panel, "Tab: map", new Vector3(300, 200)).gameObject);
        }

        /// <summary>
        /// The overlays Director shows by name. The dialog screens stay active (their panels are
        /// found under them); the others start hidden.
        /// </summary>
        static void BuildScreens(Transform screens, MapController mc)
        {
            FadeBlackScreen black = MakeUI("BlackScreen", screens).AddComponent<FadeBlackScreen>();
            MakeImage("Black", black.transform).color = new Color(0f, 0f, 0f, 0f);
            Off(black);

            BuildVictory(screens, mc);

            FlashScreen flash = MakeUI("FlashScreen", screens).AddComponent<FlashScreen>();
            MakeImage("Flash", flash.transform);
            flash.FlashProperties = new[]
            {
                new FlashOptions { Name = "CheckpointActivate", InitialColor = new Color(1f, 1f, 1f, 0.8f), FlashTime = 0.5f, FlashEase = Ease.OutQuad },
                new FlashOptions { Name = "CheckpointPass", InitialColor = new Color(1f, 1f, 1f, 0.4f), FlashTime = 0.3f, FlashEase = Ease.OutQuad },
                new FlashOptions { Name = "Damage", InitialColor = new Color(1f, 0f, 0f, 0.6f), FlashTime = 0.3f, FlashEase = Ease.OutQuad },
            };
            Off(flash);

            GoScreen go = MakeUI("Go", screens).AddComponent<GoScreen>();
            MakeText("Text", go.transform, "Go!");
            Off(go);

            DefeatScreen defeat = MakeUI("Defeat", screens).AddComponent<DefeatScreen>();
            MakeText("Text", defeat.transform, "Defeat", new Vector3(0, 100));
            defeat.firstButton = MakeButton("Retry", defeat.transform, new Vector3(0, 0), mc.RetryCheckpoint);
            MakeButton("Restart", defeat.transform, new Vector3(0, -50), mc.RestartAll);
            MakeButton("Map", defeat.transform, new Vector3(0, -100), () => mc.BackToMap(false));
            Off(defeat);

            Dialog(screens, "IntroDialog", DialogScreen.DialogType.Intro);
            Dialog(screens, "CloseDialog", DialogScreen.DialogType.Close);
            Dialog(screens, "InteractionDialog", DialogScreen.DialogType.Interaction);
        }

        static void Dialog(Transform screens, string name, DialogScreen.DialogType type)
        {
            MakeUI(name, screens).AddComponent<DialogScreen>().type = type;
        }

        /// <summary>
        /// Screens/Victory: the stars of the map's missions and the button back to the world map.
        /// </summary>
        static void BuildVictory(Transform screens, MapController mc)
        {
            VictoryScreen victory = MakeUI("Victory", screens).AddComponent<VictoryScreen>();
            MakeText("Text", victory.transform, "Victory", new Vector3(0, 150));
            victory.StarsParent = MakeUI("Stars", victory.transform).transform;
            victory.StarObject = VictoryStar();
            // The screen is not hidden first: that would unpause the stage in the same frame, and the
            // hero, still by the final door, would take the same Return as a second use of it.
            victory.firstButton = MakeButton("Next", victory.transform, new Vector3(0, -150), () =>
            {
                victory.ButtonPressed();
                mc.BackToMap(false);
            });
            Off(victory);
        }

        /// <summary>
        /// The star prefab of the victory screen: the Finish and Collected triggers and the mission texts.
        /// </summary>
        static GameObject VictoryStar()
        {
            StandIn.AssetMode = true;
            GameObject star = MakeImage("VictoryStar", null).gameObject;
            Animator animator = star.AddComponent<Animator>();
            animator.AddState("Empty", 0.1f);
            animator.AddState("Finish", 0.5f);
            animator.AddState("Collected", 0.5f);
            StarVictoryScreen texts = star.AddComponent<StarVictoryScreen>();
            texts.TextName = MakeText("TextName", star.transform);
            texts.TextDescription = MakeText("TextDescription", star.transform);
            StandIn.AssetMode = false;
            return star;
        }

        /// <summary>
        /// The minimap: "Background" and "Interface" (with the stage name) are kept when it is rebuilt.
        /// </summary>
        static MinimapManager BuildMinimap(Canvas canvas, MapController mc)
        {
            MinimapManager minimap = MakeUI("Minimap", canvas.transform).AddComponent<MinimapManager>();
            MakeImage("Background", minimap.transform);
            Transform ui = MakeUI("Interface", minimap.transform).transform;
            minimap._stageNameText = MakeText("StageName", ui);
            minimap.rectParent = canvas;
            minimap._mapController = mc;
            minimap.showElements = true;
            minimap._switchOn = Art.Sprite("SwitchOn");
            minimap._switchOff = Art.Sprite("SwitchOff");
            minimap._checkpointActive = Art.Sprite("CheckpointActive");
            minimap._checkpointInactive = Art.Sprite("CheckpointInactive");
            minimap._playerSprite = Art.Sprite("Player");
            return minimap;
        }

        /// <summary>
        /// The pause screen stays active to read Esc; its menu shows the stage, the two missions and
        /// the buttons: resume, restart the stage, back to the world map.
        /// </summary>
        static PauseScreen BuildPause(Transform canvas, MapController mc)
        {
            PauseScreen pause = MakeUI("PauseScreen", canvas).AddComponent<PauseScreen>();
            pause.menu = MakeUI("Menu", pause.transform);
            pause.stageName = MakeText("StageName", pause.menu.transform, "", new Vector3(0, 200));
            pause.stageDescription = MakeText("StageDescription", pause.menu.transform, "", new Vector3(0, 170));
            pause.missions = new MissionTextUpdate[2];
            pause.completedMarks = new GameObject[2];
            for (int i = 0; i < 2; i++)
            {
                MissionTextUpdate mission = MakeUI("Mission" + (i + 1), pause.menu.transform, new Vector3(0, 120 - 50 * i)).AddComponent<MissionTextUpdate>();
                MakeText("MissionName", mission.transform);
                MakeText("MissionDescription", mission.transform);
                pause.missions[i] = mission;
                pause.completedMarks[i] = MakeImage("Completed" + (i + 1), pause.menu.transform, new Vector3(-150, 120 - 50 * i)).gameObject;
            }
            pause.firstButton = MakeButton("Resume", pause.menu.transform, new Vector3(0, -50), pause.Hide);
            MakeButton("Restart", pause.menu.transform, new Vector3(0, -100), () =>
            {
                pause.Hide();
                mc.RestartAll();
            });
            MakeButton("Map", pause.menu.transform, new Vector3(0, -150), () =>
            {
                pause.Hide();
                mc.BackToMap(true);
            });
            Off(pause.menu);
            return pause;
        }
    }
}
