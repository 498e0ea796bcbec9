// The start: the prefabs in code (placeholder art: blank sprites, silent clips with a length). Those the code
// loads from Resources (Blocks/<name>, Other/..., Dialogs/...) are registered with the stand-in; those handed
// over in inspector fields are the static properties below, for the scene builds. The hero and the enemies are
// in PrefabsCharacters.cs.
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Keen.Element;
using Keen.Screen;

namespace Keen.Scenes
{
    /// <summary>
    /// Builds the prefabs as assets (StandIn.AssetMode) and registers the Resources ones.
    /// </summary>
    public static partial class Prefabs
    {
        public static GameObject StageController { get; private set; }
        public static GameObject SoundManager { get; private set; }
        public static GameObject Hero { get; private set; }
        public static GameObject Block { get; private set; }
        public static GameObject Trap { get; private set; }
        public static GameObject DamageText { get; private set; }

        public static GameObject MinimapBlock { get; private set; }
        public static GameObject MinimapDoor { get; private set; }
        public static GameObject MinimapSwitch { get; private set; }
        public static GameObject MinimapPlayer { get; private set; }
        public static GameObject MinimapElement { get; private set; }
        public static GameObject MinimapObstacle { get; private set; }
        public static GameObject MinimapHealth { get; private set; }
        public static GameObject MinimapCheckpoint { get; private set; }

        public static GameObject ElementIcon { get; private set; }
        public static GameObject Checkmark { get; private set; }
        public static GameObject SmallStar { get; private set; }
        public static GameObject SmallEmptyStar { get; private set; }
        public static GameObject ButtonUnlocked { get; private set; }
        public static GameObject BriefingBox { get; private set; }
        public static GameObject MissionRow { get; private set; }

        /// <summary>
        /// Builds every prefab; call it after each StandIn.Reset, which forgets them.
        /// </summary>
        public static void Register()
        {
            StandIn.AssetMode = true;
            try
            {
                StageController = BuildStageController();
                SoundManager = BuildSoundManager();
                DamageText = BuildDamageText();
                Block = Obstacle("Block", "block");
                Trap = BuildTrap();
                BuildOther();
                BuildDialogs();
                BuildMinimap();
                BuildWorldMap();

                Hero = BuildHero();
                BuildBlocks();
                BuildEnemies();
            }
            finally
            {
                StandIn.AssetMode = false;
            }
        }

        /// <summary>
        /// Kept across scenes; MapController destroys the loading screen's grandparent once the stage is up,
        /// so the screen sits three levels down.
        /// </summary>
        static GameObject BuildStageController()
        {
            GameObject root = new GameObject("StageController");
            root.tag = "StageController";
            StageController stage = root.AddComponent<StageController>();
            stage.map = "1";
            GameObject canvas = Make("LoadingCanvas", root.transform);
            canvas.AddComponent<Canvas>();
            GameObject panel = MakeImage("Panel", canvas.transform, "loading_panel").gameObject;
            GameObject loading = MakeUI("LoadingScreen", panel.transform);
            MakeText("Text", loading.transform, "Loading...");
            stage.LoadingScreen = loading.AddComponent<LoadingScreen>();
            loading.SetActive(false);
            return root;
        }

        /// <summary>
        /// The theme and environmental sources are the first two on the root; the children are the SFX pool.
        /// </summary>
        static GameObject BuildSoundManager()
        {
            GameObject root = new GameObject("SoundManager");
            AudioSource theme = root.AddComponent<AudioSource>();
            AudioSource environmental = root.AddComponent<AudioSource>();
            for (int i = 0; i < 4; i++)
            {
                Make("SFX" + i, root.transform).AddComponent<AudioSource>();
            }
            Keen.Sound.SoundManager manager = root.AddComponent<Keen.Sound.SoundManager>();
            manager.themeSource = theme;
            manager.environmentalSource = environmental;
            return root;
        }

        /// <summary>
        /// A floating number under TextFeedback.
        /// </summary>
        static GameObject BuildDamageText()
        {
            GameObject root = MakeUI("DamageText", null);
            root.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 40);
            Text text = root.AddComponent<Text>();
            text.fontSize = 28;
            text.color = new Color(1f, 0f, 0f, 1f);
            root.AddComponent<DamageText>();
            return root;
        }

        /// <summary>
        /// Dropped by the trap spawner: on the Obstacle layer but tagged Trap, so the hero may step on it.
        /// </summary>
        static GameObject BuildTrap()
        {
            GameObject trap = new GameObject("Trap");
            trap.tag = "Trap";
            trap.layer = LayerMask.NameToLayer("Obstacle");
            Draw(trap, "trap");
            trap.AddComponent<BoxCollider2D>();
            trap.AddComponent<TrapBehaviour>();
            return trap;
        }

        /// <summary>
        /// Other/ashpile (a dead enemy's ash), Other/slash (the hit effect), Other/floor (a minimap floor label).
        /// </summary>
        static void BuildOther()
        {
            GameObject ashpile = new GameObject("ashpile");
            Draw(ashpile, "ashpile").sortingLayerName = "Background";
            Particles(Make("smoke", ashpile.transform), 1f);
            StandIn.RegisterPrefab("Other/ashpile", ashpile);

            GameObject slash = new GameObject("slash");
            Particles(slash, 0.3f).playOnAwake = false;
            StandIn.RegisterPrefab("Other/slash", slash);

            Text floor = MakeText("floor", null);
            floor.fontSize = 40;
            StandIn.RegisterPrefab("Other/floor", floor.gameObject);
        }

        /// <summary>
        /// The dialog panel (inactive, as RoomManager and DialogTrigger leave their copies until shown),
        /// and the title and portrait the dialogs name.
        /// </summary>
        static void BuildDialogs()
        {
            GameObject model = MakeUI("_modelDialog", null);
            MakeImage("Overlay", model.transform, "dialog_overlay").color = new Color(0f, 0f, 0f, 0.6f);
            DialogManager dialog = model.AddComponent<DialogManager>();
            dialog._button = MakeImage("Button", model.transform, "dialog_button");
            dialog._buttonText = MakeText("ButtonText", model.transform, "Next");
            dialog._textSize = 24;
            model.SetActive(false);
            StandIn.RegisterPrefab("Dialogs/_modelDialog", model);

            StandIn.RegisterPrefab("Dialogs/Title_Keen", MakeText("Title_Keen", null, "Keen").gameObject);
            StandIn.RegisterPrefab("Dialogs/Portrait_Keen", MakeImage("Portrait_Keen", null, "portrait_keen").gameObject);
        }

        /// <summary>
        /// Minimap markers: UI images, 128 units a tile. Switch and element markers are told apart by name.
        /// </summary>
        static void BuildMinimap()
        {
            MinimapBlock = Marker("minimap_block");
            MinimapDoor = Marker("minimap_door");
            MinimapSwitch = Marker("minimap_switch");
            MinimapPlayer = Marker("minimap_player");
            MinimapElement = Marker("minimap_element");
            MinimapObstacle = Marker("minimap_obstacle");
            MinimapHealth = Marker("minimap_health");
            MinimapCheckpoint = Marker("minimap_checkpoint");
        }

        static GameObject Marker(string name)
        {
            Image image = MakeImage(name, null, name);
            image.GetComponent<RectTransform>().sizeDelta = new Vector2(128, 128);
            return image.gameObject;
        }

        /// <summary>
        /// The world map's icons, stars, unlocked-button sprite, briefing box and mission row.
        /// </summary>
        static void BuildWorldMap()
        {
            ElementIcon = Icon("element_icon", 20);
            Checkmark = Icon("checkmark", 15);
            SmallStar = Icon("small_star", 15);
            SmallEmptyStar = Icon("small_empty_star", 15);
            ButtonUnlocked = Icon("button_unlocked", 64);

            // Its collapsed size is BoxDescriptionScript's initial 190 x 61.
            GameObject box = MakeImage("BriefingBox", null, "briefing_box").gameObject;
            box.GetComponent<RectTransform>().sizeDelta = new Vector2(190, 61);
            MakeText("TextName", box.transform);
            MakeText("TextDescription", box.transform).GetComponent<RectTransform>().sizeDelta = new Vector2(240, 40);
            MakeUI("Elements", box.transform).GetComponent<RectTransform>().sizeDelta = new Vector2(0, 20);
            MakeUI("Stars", box.transform);
            BoxDescriptionScript description = box.AddComponent<BoxDescriptionScript>();
            description.tweenTime = 0.3f;
            description.tweenEase = Ease.OutQuad;
            description.ElementsBox = new System.Collections.Generic.List<GameObject>();
            BriefingBox = box;

            GameObject row = MakeUI("MissionRow", null);
            MakeText("MissionName", row.transform);
            MakeText("MissionDescription", row.transform);
            MakeImage("Star", row.transform, "small_empty_star");
            row.AddComponent<MissionTextUpdate>();
            MissionRow = row;
        }

        static GameObject Icon(string name, float size)
        {
            Image image = MakeImage(name, null, name);
            image.GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);
            return image.gameObject;
        }

        /// <summary>
        /// Blocks/&lt;name&gt; for every object of the maps; the enemies are in BuildEnemies.
        /// </summary>
        static void BuildBlocks()
        {
            GameObject starting = new GameObject("STARTING_HERO_SPAWNER");
            starting.AddComponent<StartingHeroSpawner>().hero = Hero;
            StandIn.RegisterPrefab("Blocks/STARTING_HERO_SPAWNER", starting);
            // MapController makes it inactive at once and never registers it.
            StandIn.RegisterPrefab("Blocks/HERO_SPAWNER", new GameObject("HERO_SPAWNER"));

            Door("OPEN_DOOR");
            Door("CLOSED_DOOR");
            Door("KEY_LOCKED_DOOR");

            Pickup("KEY", "key");
            Pickup("SWORD", "sword");
            Pickup("GEM", "gem");
            Pickup("ONE_HP_REFILL", "heart");
            Element();

            Switch("SWITCH");
            Switch("SEQUENTIAL_SWITCH");
            Checkpoint();

            GameObject secret = new GameObject("SECRET_FOUND");
            secret.tag = "Collectible";
            secret.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            secret.AddComponent<SecretElement>();
            StandIn.RegisterPrefab("Blocks/SECRET_FOUND", secret);
        }

        /// <summary>
        /// A wall block: tag and layer Obstacle, so rays, the hero and A* stop at it.
        /// </summary>
        static GameObject Obstacle(string name, string sprite)
        {
            GameObject block = new GameObject(name);
            block.tag = "Obstacle";
            block.layer = LayerMask.NameToLayer("Obstacle");
            Draw(block, sprite);
            block.AddComponent<BoxCollider2D>();
            return block;
        }

        /// <summary>
        /// A door piece: it blocks like a wall; its icon and animations are in the room prefab.
        /// </summary>
        static void Door(string name)
        {
            GameObject door = new GameObject(name);
            door.tag = "Obstacle";
            Draw(door, name.ToLower());
            door.AddComponent<BoxCollider2D>();
            door.AddComponent<DoorBehaviour>();
            StandIn.RegisterPrefab("Blocks/" + name, door);
        }

        /// <summary>
        /// A pickup the hero takes on the way: a collider tagged Collectible, the bobbing sprite on a child
        /// (ItemsManager hides the children once it is picked); no child when sprite is null.
        /// </summary>
        static GameObject Pickup(string name, string sprite)
        {
            GameObject pickup = new GameObject(name);
            pickup.tag = "Collectible";
            pickup.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            CollectibleBehaviour collectible = pickup.AddComponent<CollectibleBehaviour>();
            collectible._collected = new[] { Art.Clip(name.ToLower() + "_collected", 0.4f) };
            if (sprite != null)
            {
                Bobbing(Make(sprite, pickup.transform), sprite);
            }
            StandIn.RegisterPrefab("Blocks/" + name, pickup);
            return pickup;
        }

        /// <summary>
        /// An element: SetElementType puts elementInfo[type].elementPrefab under it. The maps use type 0.
        /// </summary>
        static void Element()
        {
            GameObject icon = new GameObject("element_0");
            Bobbing(icon, "element_0");
            GameObject element = Pickup("ELEMENT", null);
            element.GetComponent<CollectibleBehaviour>().elementInfo = new[]
            {
                new Keen.Element.ELEMENT_INFO { elementPrefab = icon, elementAudio = Art.Clip("element_collected", 1f) }
            };
        }

        static void Bobbing(GameObject go, string sprite)
        {
            Draw(go, sprite);
            ItemAnimation bob = go.AddComponent<ItemAnimation>();
            bob.yVariation = 0.1f;
            bob.MoveTime = 0.8f;
            bob.MoveEase = Ease.InOutSine;
        }

        /// <summary>
        /// A floor switch: not tagged, so the hero walks over it; it tints its own sprite.
        /// </summary>
        static void Switch(string name)
        {
            GameObject button = new GameObject(name);
            Draw(button, name.ToLower()).color = new Color(0f, 1f, 1f);
            button.AddComponent<SimpleSwitchBehaviour>();
            StandIn.RegisterPrefab("Blocks/" + name, button);
        }

        /// <summary>
        /// A checkpoint: CheckpointElement makes its three state sprites from the prefabs it holds.
        /// </summary>
        static void Checkpoint()
        {
            GameObject checkpoint = new GameObject("CHECKPOINT");
            checkpoint.tag = "Collectible";
            checkpoint.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            CheckpointElement element = checkpoint.AddComponent<CheckpointElement>();
            element.CheckpointUncollected = Sprite("checkpoint_uncollected");
            element.CheckpointInactive = Sprite("checkpoint_inactive");
            element.CheckpointActive = Sprite("checkpoint_active");
            StandIn.RegisterPrefab("Blocks/CHECKPOINT", checkpoint);
        }

        // ---- small builders ----

        static GameObject Make(string name, Transform parent, Vector3 at = default(Vector3))
        {
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            go.transform.localPosition = at;
            return go;
        }

        static GameObject MakeUI(string name, Transform parent)
        {
            GameObject go = Make(name, parent);
            go.AddComponent<RectTransform>();
            return go;
        }

        static Text MakeText(string name, Transform parent, string text = "")
        {
            Text label = MakeUI(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }

        static Image MakeImage(string name, Transform parent, string sprite)
        {
            Image image = MakeUI(name, parent).AddComponent<Image>();
            image.sprite = Art.Sprite(sprite);
            return image;
        }

        static SpriteRenderer Draw(GameObject go, string sprite, int order = 0)
        {
            SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
            renderer.sprite = Art.Sprite(sprite);
            renderer.sortingOrder = order;
            return renderer;
        }

        /// <summary>
        /// A sprite-only prefab.
        /// </summary>
        static GameObject Sprite(string name)
        {
            GameObject go = new GameObject(name);
            Draw(go, name);
            return go;
        }

        static ParticleSystem Particles(GameObject go, float duration)
        {
            go.AddComponent<ParticleSystemRenderer>();
            ParticleSystem particles = go.AddComponent<ParticleSystem>();
            particles.duration = duration;
            particles.maxParticles = 50;
            return particles;
        }
    }
}
