// The start: the room prefabs in code (placeholder art: blank sprites, silent clips with a length).
// Rooms/<map, 2 digits>/SoundMap, Rooms/<map>/Missions and Rooms/<map>/<room>/Level for maps 0, 1 and 2,
// as MapController, BoxDescriptionScript and the room pieces load them.
using UnityEngine;
using DG.Tweening;
using Keen.Element;
using Keen.Utils;
using Keen.Utils.Audio;

namespace Keen.Scenes
{
    /// <summary>
    /// Builds and registers the Rooms/... prefabs. Pieces are placed by their Tiled cell (column, row from the
    /// top) of the map data; in the room prefab that is cell (column, 8 - row), the world position plus (7, 4).
    /// </summary>
    public static class Rooms
    {
        // Icon prefabs handed to every DoorIconScript: normal open and locked, key open, locked and default,
        // always open.
        static GameObject normalOpen, normalLocked, keyOpen, keyLocked, keyDefault, alwaysOpen;
        static GameObject switchOn, switchOff, interactButton, walkSplash;
        static SoundClips doorOpenSFX, doorTransitionSFX, doorCloseSFX, switchOnSFX, switchOffSFX;

        public static void Register()
        {
            StandIn.AssetMode = true;

            normalOpen = DoorIcon("icon_door_open");
            normalLocked = DoorIcon("icon_door_locked");
            keyOpen = DoorIcon("icon_key_door_open");
            keyLocked = DoorIcon("icon_key_door_locked");
            keyDefault = DoorIcon("icon_key_door");
            alwaysOpen = DoorIcon("icon_door_always_open");
            switchOn = Piece("switch_on", null, Vector3.zero);
            Draw(switchOn, "switch_on");
            switchOff = Piece("switch_off", null, Vector3.zero);
            Draw(switchOff, "switch_off");
            interactButton = Piece("ButtonAction", null, Vector3.zero);
            Draw(interactButton, "button_space");
            walkSplash = Piece("gfx_walk_splash", null, Vector3.zero);
            walkSplash.AddComponent<ParticleSystem>().maxParticles = 20;
            walkSplash.AddComponent<ParticleSystemRenderer>().sortingLayerName = "Foreground";

            doorOpenSFX = Art.Clip("door_open", 0.6f);
            doorTransitionSFX = Art.Clip("door_transition", 0.5f);
            doorCloseSFX = Art.Clip("door_close", 0.5f);
            switchOnSFX = Art.Clip("switch_on", 0.3f);
            switchOffSFX = Art.Clip("switch_off", 0.3f);

            Map0();
            Map1();
            Map2();

            StandIn.AssetMode = false;
        }

        /// <summary>
        /// Map 0, "The Gate": one room with the final door on the right.
        /// </summary>
        static void Map0()
        {
            SoundClips intro = Art.Clip("theme_gate_intro", 1.5f), loop = Art.Clip("theme_gate_loop", 6f);
            SoundMap("0", Audio("001", intro, loop, new SoundClips()));
            MissionsPrefab("0", 60f, 5, Missions.MAX_TIME, Missions.MOVES);

            Transform room = Room("0", "001", null);
            Door(room, 14, 4, true);
        }

        /// <summary>
        /// Map 1, "The Keep": six rooms; one theme with an intro for most rooms, a battle theme in the
        /// enemies' room, ambiences in 103 and 106.
        /// </summary>
        static void Map1()
        {
            SoundClips intro = Art.Clip("theme_keep_intro", 2f), loop = Art.Clip("theme_keep_loop", 8f);
            SoundClips battle = Art.Clip("theme_keep_battle", 6f);
            SoundClips wind = Art.Clip("ambience_wind", 5f, 0.5f), water = Art.Clip("ambience_water", 4f, 0.6f);
            SoundClips none = new SoundClips();
            SoundMap("1",
                Audio("101", intro, loop, none),
                Audio("102", intro, Volume(loop, 0.8f), none),
                Audio("103", intro, Volume(loop, 0.8f), wind),
                Audio("104", intro, Volume(loop, 0.6f), none),
                Audio("105", none, battle, none),
                Audio("106", intro, Volume(loop, 0.8f), water));
            MissionsPrefab("1", 300f, 60, Missions.MAX_TIME, Missions.KILL_ALL);

            // 101: the start room. The sensei, a banner that fades while the hero passes it, and the wall
            // carving that the hero looks at with Space (dialog, then the camera pans up and back).
            Transform room = Room("1", "101", null);
            Door(room, 14, 4);
            Door(room, 7, 8);
            Door(room, 13, 1);
            Sensei(room, 10, 2);
            Banner(room, 10, 4);
            Carving(room, 7, 0);

            // 102: the switch group that opens the exit; a wall lamp lights when both switches are on, and
            // the camera looks at the exit when the hero stands by it once it is open.
            room = Room("1", "102", null);
            Door(room, 0, 4);
            Door(room, 14, 4);
            SwitchGroup group = Piece("SwitchGroup", room, Vector3.zero).AddComponent<SwitchGroup>();
            group.SwitchOnSFXClip = switchOnSFX;
            group.SwitchOffSFXClip = switchOffSFX;
            group.SwitchCompletedSFXClip = Art.Clip("switch_group_completed", 1f);
            SwitchIconScript a = SwitchIcon(group.transform, 13, 1), b = SwitchIcon(group.transform, 1, 7);
            Lamp(room, 12, 0, a, b);
            DoorCamera(room, 14, 5);

            // 103: the sequential switches.
            room = Room("1", "103", null);
            Door(room, 0, 4);
            Door(room, 13, 8);
            SwitchIcon(room, 1, 1);
            SwitchIcon(room, 13, 1);
            SwitchIcon(room, 13, 7);

            // 104: the final door, with an arch and a pillar sorted by row.
            room = Room("1", "104", null);
            Door(room, 7, 0);
            Door(room, 14, 4);
            Door(room, 7, 8, true);
            Arch(room, 6, 8);
            Pillar(room, 11, 2);

            // 105: the enemies.
            room = Room("1", "105", null);
            Door(room, 0, 4);
            Door(room, 14, 4);

            // 106: the hero splashes as it walks, and a fountain plays its sound where it stands.
            room = Room("1", "106", walkSplash);
            Door(room, 13, 0);
            Door(room, 0, 4);
            Fountain(room, 4, 6);
        }

        /// <summary>
        /// Map 2, "The Tower": one room with the final door on the right.
        /// </summary>
        static void Map2()
        {
            SoundMap("2", Audio("201", new SoundClips(), Art.Clip("theme_tower_loop", 6f), Art.Clip("ambience_wind", 5f, 0.4f)));
            MissionsPrefab("2", 60f, 4, Missions.MOVES, Missions.DONT_DIE);

            Transform room = Room("2", "201", null);
            Door(room, 14, 4, true);
        }

        /// <summary>
        /// Rooms/&lt;map, padded to 2 digits&gt;/SoundMap: one AudioRoom a room, named as MapController.roomLevel.
        /// </summary>
        static void SoundMap(string map, params AudioRoom[] rooms)
        {
            GameObject soundMap = new GameObject("SoundMap");
            soundMap.AddComponent<SoundMapManager>().AudioRooms = rooms;
            StandIn.RegisterPrefab("Rooms/" + UtilsFunctions.FillString(map, "0", 2) + "/SoundMap", soundMap);
        }

        static AudioRoom Audio(string name, SoundClips intro, SoundClips loop, SoundClips environment)
        {
            return new AudioRoom { Name = name, IntroAudio = intro, LoopAudio = loop, EnvironmentAudio = environment };
        }

        /// <summary>
        /// The same clip at another volume, so a theme carries on into the next room at that room's volume.
        /// </summary>
        static SoundClips Volume(SoundClips clip, float volume)
        {
            clip.volume = volume;
            return clip;
        }

        /// <summary>
        /// Rooms/&lt;map&gt;/Missions: the limits of the time and move missions and the two missions shown.
        /// </summary>
        static void MissionsPrefab(string map, float maxTime, int maxMoves, Missions first, Missions second)
        {
            MissionsMenu menu = new GameObject("Missions").AddComponent<MissionsMenu>();
            menu.MaxTime = maxTime;
            menu.MaxMoves = maxMoves;
            menu.missionsMenu = new Missions[] { first, second };
            StandIn.RegisterPrefab("Rooms/" + map + "/Missions", menu.gameObject);
        }

        /// <summary>
        /// Rooms/&lt;map&gt;/&lt;room&gt;/Level: MapManager on the root, RoomManager on child 0, which holds the
        /// room's pieces at their cells. Returns child 0.
        /// </summary>
        static Transform Room(string map, string name, GameObject gfxWalk)
        {
            GameObject level = new GameObject("Level_" + name);
            level.AddComponent<MapManager>();
            RoomManager roomManager = Piece("Room", level.transform, Vector3.zero).AddComponent<RoomManager>();
            roomManager.Background = Art.Sprite("background_" + name);
            roomManager.xPosition = 0;
            roomManager.yPosition = 0;
            roomManager.gfxWalk = gfxWalk;
            StandIn.RegisterPrefab("Rooms/" + map + "/" + name + "/Level", level);
            return roomManager.transform;
        }

        /// <summary>
        /// A door of the map: its animation at the door cell (MapManager.PlayDoorAnimation) and its icon one
        /// cell inside the room (MapManager.ChangeDoorState pulls edge doors in; DoorBehaviour.SetIconType looks
        /// one cell away). An inner door gets its icon on the cell below it.
        /// </summary>
        static void Door(Transform room, int col, int row, bool final = false)
        {
            GameObject door = Piece("Door", room, Cell(col, row));
            DoorAnimation animation = door.AddComponent<DoorAnimation>();
            GameObject leaf = Piece("door_open", door.transform, Vector3.zero);
            Draw(leaf, "door");
            Animator animator = leaf.AddComponent<Animator>();
            animator.AddState("door_closed", 0f);
            animator.AddState("door_open", 0.5f);
            animator.AddState("door_open_backward", 0.5f);
            animation.animation = leaf;
            animation._audioDoorClip = new SoundClips[] { doorOpenSFX };
            animation.DoorTransitionSFXClip = new SoundClips[] { doorTransitionSFX };
            animation.DoorCloseSFXClip = new SoundClips[] { doorCloseSFX };

            bool inner = col > 0 && col < 14 && row > 0 && row < 8;
            int iconCol = col == 0 ? 1 : col == 14 ? 13 : col;
            int iconRow = row == 8 ? 7 : (row == 0 || inner) ? row + 1 : row;
            GameObject icon = Piece("DoorIcon", room, Cell(iconCol, iconRow));
            Draw(Piece("door_indicator", icon.transform, Vector3.zero), "door_indicator");
            DoorIconScript iconScript = icon.AddComponent<DoorIconScript>();
            iconScript._normalDoorOpen = normalOpen;
            iconScript._normalDoorLocked = normalLocked;
            iconScript._keyDoorOpen = keyOpen;
            iconScript._keyDoorLocked = keyLocked;
            iconScript._keyDoorDefault = keyDefault;
            iconScript._alwaysOpenDoor = alwaysOpen;
            iconScript.lockRotation = final;
        }

        /// <summary>
        /// A door icon prefab: child 0 is the glow (particles) with a second particle renderer under it.
        /// </summary>
        static GameObject DoorIcon(string name)
        {
            GameObject icon = Piece(name, null, Vector3.zero);
            Draw(icon, name);
            GameObject glow = Piece("glow", icon.transform, Vector3.zero);
            glow.AddComponent<ParticleSystem>();
            glow.AddComponent<ParticleSystemRenderer>().sortingLayerName = "Foreground";
            Piece("sparks", glow.transform, Vector3.zero).AddComponent<ParticleSystemRenderer>().sortingLayerName = "Foreground";
            return icon;
        }

        /// <summary>
        /// A switch's icon at the switch's cell (MapManager.ChangeSwitchState).
        /// </summary>
        static SwitchIconScript SwitchIcon(Transform parent, int col, int row)
        {
            GameObject icon = Piece("SwitchIcon", parent, Cell(col, row));
            Draw(icon, "switch");
            SwitchIconScript script = icon.AddComponent<SwitchIconScript>();
            script.SwitchOnSFXClip = switchOnSFX;
            script.SwitchOffSFXClip = switchOffSFX;
            script._switchOn = switchOn;
            script._switchOff = switchOff;
            return script;
        }

        /// <summary>
        /// The sensei: turns toward the hero, and keeps its children's sort order above its own.
        /// </summary>
        static void Sensei(Transform room, int col, int row)
        {
            GameObject sensei = Piece("Sensei", room, Cell(col, row));
            SpriteRenderer body = Draw(sensei, "sensei_body");
            Draw(Piece("Beard", sensei.transform, Vector3.zero), "sensei_beard", 1);
            Draw(Piece("Staff", sensei.transform, new Vector3(0.3f, 0f, 0f)), "sensei_staff", 2);
            sensei.AddComponent<Sensei>().parentRenderer = body;
            sensei.AddComponent<FacePlayerScript>();
        }

        /// <summary>
        /// A hanging banner the hero walks through: it fades while the hero touches it. Its collider is
        /// untagged, so it blocks nothing.
        /// </summary>
        static void Banner(Transform room, int col, int row)
        {
            GameObject banner = Piece("Banner", room, Cell(col, row));
            Draw(banner, "banner");
            banner.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            FadeScript fade = banner.AddComponent<FadeScript>();
            fade.EaseFade = Ease.Linear;
            fade.timeFade = 0.2f;
            fade.minValue = 0.3f;
        }

        /// <summary>
        /// A carving in the wall: Space shows its dialog, then the camera pans up to it, zooms, and goes
        /// back (InteractionTrigger steps Dialog, CameraIn, CameraBack). It can be used again.
        /// </summary>
        static void Carving(Transform room, int col, int row)
        {
            GameObject carving = Piece("Carving", room, Cell(col, row));
            InteractionTrigger interaction = carving.AddComponent<InteractionTrigger>();
            interaction.OneShot = false;
            interaction.Editor = new EditorOptions[] { EditorOptions.Dialog, EditorOptions.CameraIn, EditorOptions.CameraBack };
            interaction.ButtonPrefab = interactButton;
            interaction.ButtonClickAudio = Art.Clip("button_click", 0.2f);
            DialogTrigger dialog = carving.AddComponent<DialogTrigger>();
            dialog.DelayDialog = 0.1f;
            dialog.Dialog = new DialogOptions[]
            {
                new DialogOptions { intro = false, text_field = "An old carving shows the keep and its six rooms.", titleCode = "Title_Keen", imageCode = "Portrait_Keen", orientation = "left" },
                new DialogOptions { intro = false, text_field = "Above it, a way out is marked.", titleCode = "Title_Keen", imageCode = "Portrait_Keen", orientation = "left" }
            };
            MoveCameraTrigger pan = carving.AddComponent<MoveCameraTrigger>();
            pan.MovePosition = new Vector3(0f, 3f, 0f);
            pan.TimeMoveIn = 1f;
            pan.TimeMoveBack = 1f;
            pan.TimeDelay = 0.5f;
            pan.EaseIn = Ease.InOutSine;
            pan.EaseOut = Ease.InOutSine;
            pan.ChangeSize = true;
            pan.OrthoSize = 3f;
        }

        /// <summary>
        /// A wall lamp that lights (second state, with a particle burst) once every switch of the group is on.
        /// </summary>
        static void Lamp(Transform room, int col, int row, params SwitchIconScript[] switches)
        {
            GameObject lamp = Piece("Lamp", room, Cell(col, row));
            GameObject off = Piece("lamp_off", lamp.transform, Vector3.zero);
            Draw(off, "lamp_off");
            GameObject on = Piece("lamp_on", lamp.transform, Vector3.zero);
            Draw(on, "lamp_on");
            Piece("lamp_sparks", on.transform, Vector3.zero).AddComponent<ParticleSystem>();
            ChangePrefabScript change = lamp.AddComponent<ChangePrefabScript>();
            change.PrimaryState = off;
            change.SecondState = on;
            change._activeSwitches = switches;
        }

        /// <summary>
        /// A camera trigger one cell from the exit door: when the hero stands by the door once it is open,
        /// the camera looks toward it and comes back (DoorBehaviour.AnimateCamera).
        /// </summary>
        static void DoorCamera(Transform room, int col, int row)
        {
            MoveCameraTrigger look = Piece("DoorCamera", room, Cell(col, row)).AddComponent<MoveCameraTrigger>();
            look.OpenDoor = true;
            look.LockInput = true;
            look.MovePosition = new Vector3(2f, 0f, 0f);
            look.TimeMoveIn = 0.6f;
            look.TimeMoveBack = 0.6f;
            look.TimeDelay = 0.5f;
        }

        // The two row-sorted pieces below have no sprite on their root, so RoomManager.OrganizeLayers (which
        // orders the room's direct Foreground children) leaves their parts to their own sorting script.

        /// <summary>
        /// An arch drawn above everything on its row (OrderLayerAbove), with its glow one below.
        /// </summary>
        static void Arch(Transform room, int col, int row)
        {
            GameObject arch = Piece("Arch", room, Cell(col, row));
            Draw(Piece("arch_stones", arch.transform, Vector3.zero), "arch");
            GameObject glow = Piece("arch_glow", arch.transform, Vector3.zero);
            glow.AddComponent<ParticleSystem>();
            glow.AddComponent<ParticleSystemRenderer>().sortingLayerName = "Foreground";
            arch.AddComponent<OrderLayerAbove>();
        }

        /// <summary>
        /// A pillar whose nested parts sink by depth below its row's order (OrderLayerChanger).
        /// </summary>
        static void Pillar(Transform room, int col, int row)
        {
            GameObject pillar = Piece("Pillar", room, Cell(col, row));
            Draw(Piece("pillar_base", pillar.transform, Vector3.zero), "pillar_base");
            GameObject shaft = Piece("pillar_shaft", pillar.transform, new Vector3(0f, 0.5f, 0f));
            Draw(shaft, "pillar_shaft");
            Draw(Piece("pillar_capital", shaft.transform, new Vector3(0f, 0.5f, 0f)), "pillar_capital");
            pillar.AddComponent<OrderLayerChanger>();
        }

        /// <summary>
        /// A fountain that plays its looping sound where it stands (ObjectSound).
        /// </summary>
        static void Fountain(Transform room, int col, int row)
        {
            GameObject fountain = Piece("Fountain", room, Cell(col, row));
            Draw(fountain, "fountain");
            ObjectSound sound = fountain.AddComponent<ObjectSound>();
            sound.Sound = Art.Clip("fountain", 3f, 0.7f);
            sound.Pitch = 1f;
            sound.MinDistance = 1f;
            sound.MaxDistance = 8f;
            sound.SpatialBlend = 1f;
        }

        /// <summary>
        /// The room prefab cell of the Tiled cell (col, row from the top).
        /// </summary>
        static Vector3 Cell(int col, int row)
        {
            return new Vector3(col, 8 - row, 0f);
        }

        static GameObject Piece(string name, Transform parent, Vector3 at)
        {
            GameObject piece = new GameObject(name);
            if (parent != null)
                piece.transform.SetParent(parent, false);
            piece.transform.localPosition = at;
            return piece;
        }

        /// <summary>
        /// A blank sprite on the Foreground sorting layer, which the room's sorting scripts order.
        /// </summary>
        static SpriteRenderer Draw(GameObject piece, string art, int order = 0)
        {
            SpriteRenderer renderer = piece.AddComponent<SpriteRenderer>();
            renderer.sprite = Art.Sprite(art);
            renderer.sortingLayerName = "Foreground";
            renderer.sortingOrder = order;
            return renderer;
        }
    }
}
