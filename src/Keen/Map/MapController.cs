/*
 * Builds and runs the rooms of one tile map. It parses a JSON map into per-room tile arrays and
 * per-room object lists, shows one room at a time from pooled room prefabs, and places blocks,
 * enemies, doors, switches, collectibles and secrets through the shared InteractionsManager.
 * LoadMap is the central sequence: it clears the old room, restores checkpoint data, reparses the
 * map only on a first load or when the map number differs from GamePrefs.lastMap, then runs
 * LoadRoom, LoadResources, GenerateRoom and UpdateRoom in that order and saves progress.
 * ChangingRoom slides the level toward the exit and calls LoadMap when the tween ends, while
 * Restart reloads the current map either from scratch or, through RetryCheckpoint, from the active
 * checkpoint. Room indices are zero-based inside the class, but room numbers passed to
 * LoadMap(string, int) and used in resource and file names are one higher.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json;
using Keen.Utils;
using Keen.SaveLoad;
using Keen.Element;
using Keen.Enemy;
using Keen.Screen;
using DG.Tweening;
using Keen.Sound;

namespace Keen.Map
{
    /// <summary>
    /// Expects GameManager.instance and InteractionsManager.instance to exist when Awake runs,
    /// along with scene objects named "LevelObjects", "TextFeedback" and "CameraBackground" (with a
    /// "Background" child), and a stage controller whose map string parses as an integer.
    /// </summary>
    public class MapController : MonoBehaviour
    {
        /// <summary>
        /// Clear resets this to false at the start of every LoadMap; no other member here reads or
        /// sets it.
        /// </summary>
        [HideInInspector]
        public bool ignoreTrap = false;
        /// <summary>
        /// Deserialized map JSON: layer 0 supplies the tile grid and layer 1 the placed objects. It
        /// is kept between loads and reused while the map number stays the same.
        /// </summary>
        private RootObject _mapObject;
        /// <summary>
        /// Several calculations below use the literal 15 for this value (and 14 for the last column
        /// in RepositionPlayer), so changing the field alone would break the room slicing.
        /// </summary>
        [HideInInspector]
        public int _columns = 15; //number of columns in the map
        /// <summary>
        /// The literal 9 (and 8 for the last row) stands in for this value in OrganizeElements,
        /// AddElements, GenerateRoom and RepositionPlayer, so both must stay equal.
        /// </summary>
        [HideInInspector]
        public int _rows = 9; //number of rows in the map

        /// <summary>
        /// Rooms per map row, from the map width divided by _columns. A 45 by 18 tile map gives 3
        /// here and 2 for _totalRoomsVertical.
        /// </summary>
        [HideInInspector]
        public int _totalRoomsHorizontal;
        [HideInInspector]
        public int _totalRoomsVertical;

        /// <summary>
        /// Awake overwrites this with _columns * _rows, so the initializer only matters before
        /// Awake; 15 * 9 = 135.
        /// </summary>
        private int _totalTilesEachRoom = 135; //total visible elements in one room

        /// <summary>
        /// Tile size in map pixels, read from the JSON; object coordinates are divided by it to get
        /// tile units.
        /// </summary>
        private int _tileheight;
        
        /// <summary>
        /// Instance of the current room's Level prefab. Clear parks it inactive under RoomsPool,
        /// and LoadResources reactivates or replaces it.
        /// </summary>
        [HideInInspector]
        public GameObject _currentPfMap; //current visible room

        /// <summary>
        /// ChangingRoom sets this and the end of LoadMap clears it, so a second room change is
        /// refused while the slide tween runs.
        /// </summary>
        [HideInInspector]
        public bool EnteringRoom;
        /// <summary>
        /// LoadCheckpoints fills this with the first active checkpoint of the current map; its
        /// State decides whether restarts restore positions and saved rooms.
        /// </summary>
        [HideInInspector]
        public CheckpointStateSerializable lastCheckpoint;

        /// <summary>
        /// Zero-based index of the room holding the gid "3" object, found by FindStartingRoom after
        /// each map parse.
        /// </summary>
        private int _startingRoom;
        /// <summary>
        /// Loaded once by LoadVisitedRooms and null until the first LoadMap reaches that call,
        /// which OnApplicationQuit checks before saving.
        /// </summary>
        private SerializableVisitedRooms _visitedRooms;
        public MinimapManager _minimapManager;
        public GameObject RoomsPool;
        /// <summary>
        /// Room indices whose top-left tile is 0; their tiles are not copied into _roomTiles. Clear
        /// empties the list only when the map number changes.
        /// </summary>
        private List<int> _EmptyRooms = new List<int>();
        public bool deleteFiles = true;
        /// <summary>
        /// True while an intro clip plays; Update polls it to start the loop clip once the intro
        /// stops.
        /// </summary>
        private bool verifyIntroSound = false;
        /// <summary>
        /// True between ChangingRoom and the next LoadMap, telling LoadMap to offset the level for
        /// the slide back in and to skip starting the theme and dialog.
        /// </summary>
        private bool moveStage = false;
        /// <summary>
        /// RepositionPlayer sets this for a room change and AddElements clears it at its end, so
        /// the existing player is not moved to the room's spawn point after being placed at the
        /// entry edge.
        /// </summary>
        private bool repositionPlayer;
        /// <summary>
        /// Flat row-major tile ids of the whole map; its length is map columns times map rows.
        /// </summary>
        private List<int> _mapTiles;

        private int _totalMapTiles;
        /// <summary>
        /// Tiles per room: the first index is the row-major room number, the second the tile's
        /// row-major position inside the room (0 to 134).
        /// </summary>
        private int[,] _roomTiles;
        /// <summary>
        /// The current room's tiles indexed [column, row], with row 0 at the bottom; GenerateRoom
        /// rebuilds it on every load.
        /// </summary>
        private int[,] _currentRoomTiles;
        /// <summary>
        /// Map objects grouped as [room column, room row]. An entry stays null for a room with no
        /// objects, and a gid "3" object is kept at the front of its list.
        /// </summary>
        private List<ObjectMap>[,] _elementsRoom;
        private List<ObjectMap> _listRoomObjects;

        private int _totalRooms;
        private int _totalMapCols;
        private int _totalMapsRows;
        /// <summary>
        /// Ids of doors reported by DoorOpened; AddElements opens these doors again when their room
        /// is rebuilt. A checkpoint restore and a full restart clear it.
        /// </summary>
        List<string> doorsOpen = new List<string>();
        [HideInInspector]
        public SoundMapManager SMM;
        [HideInInspector]
        public AudioRoom currentAudioRoom;
        /// <summary>
        /// False only until the first LoadMap completes; while false, a load parses the map,
        /// deletes old files and checkpoints, and resets missions.
        /// </summary>
        private bool alreadyLoaded = false;

        [HideInInspector]
        public SerializableCheckpoints _Checkpoints;
        [HideInInspector]
        public RoomManager currentRoomScript;
        
        /// <summary>
        /// True when LoadRoom found saved state for the current room; DialogEnded then skips the
        /// "Go" overlay.
        /// </summary>
        [HideInInspector]
        public bool _roomLoaded;
        [HideInInspector]
        public bool canInteract;
        public MissionsMenu missionMenu;

        [HideInInspector]
        public Transform _TransformLevel;
        [HideInInspector]
        public Transform _TransformObjects;
        private Transform _TransformEnemies;
        private Transform _TransformMap;
        [HideInInspector]
        public GameObject nextRoom;
        [HideInInspector]
        public string roomLevel;
        private List<ObjectMap> _elements;
        private Vector3 vecDir;
        private Camera _camera;
        public Missions alreadyCompletedMissions;
        private string _map;
        /// <summary>
        /// Zero-based current room. LoadMap decrements it before use, so callers store a value one
        /// higher; anything negative after the decrement selects the starting room.
        /// </summary>
        private int _roomIndex;
        private GameObject _textFeedback;
        /// <summary>
        /// Last spawn or entry position computed for the player, used by AddElements when the
        /// player already exists.
        /// </summary>
        private Vector3 newHeroPosition;
        /// <summary>
        /// True only inside Restart, which lets AddElements move the player to the checkpoint
        /// position after the room is built.
        /// </summary>
        private bool spawningHero;
        private AudioClip _stageAudio;
        private SerializableRoom _savedRoom;
        public PauseScreen pauseScreen;
        public GameObject loadingScreen;
        public GameObject block;
        private int totalElementsMission;
        private int totalEnemiesMission;
        /// <summary>
        /// ShowDialog uses this to choose between showing the intro dialog and going straight to
        /// DialogEnded; Restart(true) sets it to true.
        /// </summary>
        private bool restartDialogues = true;
        private GameManager GM;
        private InteractionsManager IM;
        /// <summary>
        /// Room prefab instances keyed by the names in SMM.AudioRooms, which LoadResources matches
        /// against roomLevel; it is filled only when GM.LoadAllRooms is on.
        /// </summary>
        private Dictionary<string, GameObject> _roomsDictionary;

        void Awake()
        {
            DOTween.Init(); //initializing DOTween so it can work properly
            moveStage = false;
            GM = GameManager.instance;
            IM = InteractionsManager.instance;
            _roomsDictionary = new Dictionary<string, GameObject>();
            _TransformLevel = GameObject.Find("LevelObjects").transform;
            _Checkpoints = new SerializableCheckpoints();
            _totalTilesEachRoom = _columns * _rows;

            _textFeedback = GameObject.Find("TextFeedback");
            // SetMap parses the map name with int.Parse, so a non-numeric stage map name throws
            // here.
            SetMap(GM.getStageController().map);
            
         
            // -1 becomes -2 after the first LoadMap's decrement, which selects the starting room.
            _roomIndex = -1;
            _camera = Camera.main;

            // The Enemies, Objects and Map containers are children of LevelObjects, so moving
            // _TransformLevel during transitions moves the whole room at once.
            _TransformEnemies = new GameObject("Enemies").transform;
            _TransformObjects = new GameObject("Objects").transform;
            _TransformMap = new GameObject("Map").transform;

            _TransformEnemies.SetParent(_TransformLevel);
            _TransformObjects.SetParent(_TransformLevel);
            _TransformMap.SetParent(_TransformLevel);

            
        }

        /// <summary>
        /// Destroys the object two levels above the stage controller's LoadingScreen, which removes
        /// the whole loading hierarchy; nothing happens when there is no LoadingScreen.
        /// </summary>
        private void HideLoadingScreen()
        {
            if (GM.getStageController().LoadingScreen)
            {
                GameObject loading = GM.getStageController().LoadingScreen.transform.parent.gameObject;
                loading = loading.transform.parent.gameObject;
                Destroy(loading);
            }
            
        }

        /// <summary>
        /// Runs after Awake has created the containers and set _map, both of which LoadMap needs.
        /// </summary>
        void Start()
        {
            LoadMap();
            
        }

        /// <summary>
        /// Replaces the previous SoundMap instance with the one under Rooms/&lt;map&gt;/SoundMap
        /// (map name passed through FillString); SMM then supplies each room's audio, looked up by
        /// roomLevel.
        /// </summary>
        private void LoadAudioMap()
        {
            
            if (SMM)
                Destroy(SMM.gameObject);
            GameObject soundMap = Resources.Load("Rooms/" + UtilsFunctions.FillString(getCurrentMap(), "0", 2) + "/SoundMap") as GameObject;
            soundMap = Instantiate(soundMap);
            soundMap.transform.SetParent(_TransformLevel);
            SMM = soundMap.GetComponent<SoundMapManager>();
        }

        private void SetMap(string map)
        {
            // The nested if has no braces, so the player restarts only when the map number differs
            // from GamePrefs.lastMap and a player exists.
            if(GamePrefs.lastMap != int.Parse(map))
            if (GM.GetPlayerScript() != null)
                GM.GetPlayerScript().Restart();
            

            _map = map;

        }

        /// <summary>
        /// With restartDialogues set, this removes the loading screen, finishes the BlackScreen
        /// tween at once and opens the intro dialog; otherwise it calls DialogEnded(false)
        /// directly, as if a dialog had just closed without a door.
        /// </summary>
        public void ShowDialog()
        {
            if (restartDialogues)
            {
                HideLoadingScreen();
                DOTween.Kill("BlackScreen", true);
                Director.ShowOverlay("IntroDialog");
            }
            else
            {
                DialogEnded(false);
            }

            
        }

        /// <summary>
        /// Ends the current turn of every enemy InteractionsManager knows about.
        /// </summary>
        public void FinishTurn()
        {
            for (int i = 0; i < IM.GetEnemies().Count; i++)
            {
                 IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>().FinishTurn();
            }
        }

        /// <summary>
        /// Three outcomes: if the loop is already the theme, only its volume changes; if there is
        /// no intro clip, the loop starts looping; otherwise the intro plays once and
        /// verifyIntroSound hands the switch to Update. The environmental track is handled
        /// afterwards in every case.
        /// </summary>
        public void PlayThemeSound()
        {
            //If Unity has destroyed a object, it loses its reference but do the comparison with an empty object instead of null
            //That's why I used this if, it does the verification with an empty object too.
            if (currentAudioRoom.IntroAudio.sfx == null || currentAudioRoom.LoopAudio.sfx == SoundManager.instance.GetTheme())
            {
                if (currentAudioRoom.LoopAudio.sfx == SoundManager.instance.GetTheme())
                {
                    SoundManager.instance.ChangeThemeVolume(currentAudioRoom.LoopAudio);
                }
                else
                {
                    
                    //if the room doesnt have a intro audio, plays the loop audio right away
                    SoundManager.instance.PlayTheme(currentAudioRoom.LoopAudio, true);
                }
            }
            else
            {
                //if the room have a intro audio, play it and and defines a bool for the update to know that it should use this
                //delay to play the looping audio
                SoundManager.instance.PlayTheme(currentAudioRoom.IntroAudio, false);


                verifyIntroSound = true;
            }

            PlayEnvironmentalSound();   
            
        }

        /// <summary>
        /// Same pattern as the theme: a clip already playing only gets the new volume, a different
        /// clip is started, and a room without one stops the environmental channel.
        /// </summary>
        public void PlayEnvironmentalSound()
        {
            if (currentAudioRoom.EnvironmentAudio.sfx != null)
            {
                if (currentAudioRoom.EnvironmentAudio.sfx == SoundManager.instance.GetEnvionmental())
                {
                    SoundManager.instance.ChangeEnvironmetalVolume(currentAudioRoom.EnvironmentAudio);
                }
                else
                {
                    SoundManager.instance.PlayEnvironmetal(currentAudioRoom.EnvironmentAudio, false, 1, true);
                }
                
            }
            else
            {
                SoundManager.instance.StopEnvionmental();
            }
        }

        /// <summary>
        /// Plays the loop clip of the room named roomLevel. Update calls this when the intro clip
        /// ends, and it does nothing when no room prefab is active.
        /// </summary>
        private void ChangeMusic()
        {
             if(_currentPfMap != null)
                SoundManager.instance.PlayTheme(SMM.GetAudio(roomLevel).Value.LoopAudio, true);
        }

        /// <returns>The room.</returns>
        public SerializableRoom RequestRoom()
        {
            // Passes through to InteractionsManager's serialized state of the current room.
            return IM.GetSerializableRoom();
        }

        /// <returns>The items.</returns>
        public SerializableItem RequestItems()
        {
            // Passes through to InteractionsManager's serialized item state.
            return IM.GetSerializableItems();
        }

        /// <summary>
        /// Funcao que verifica se Ha alguma interacao ocorrendo com os inimigos, caso contrario retorna falso e os inimigos se comportam normalmente
        /// </summary>
        /// <returns></returns>
        public bool EnemiesFree()
        {
            
            // Inactive enemies are skipped, and any active one that is teleporting, about to hit
            // the player or attacking makes the result false. An empty enemy list returns true.
            for (int i = 0; i < IM.GetEnemies().Count; i++)
            {
                EnemyBehaviour enemy = IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>();
                if (!enemy.isActive)
                {
                    continue;
                }
                
                if (enemy.isTeleporting || enemy.willHitPlayer || enemy.isAttacking)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Loads a new level with map name and room number defined by parameter
        /// </summary>
        /// <param name="_mapParam">Map.</param>
        /// <param name="_roomParam">Room.</param>
        public void LoadMap(string _mapParam, int _roomParam)
        {
            // The containers are reset so AddElements places elements at absolute coordinates.
            _TransformEnemies.position = Vector3.zero;
            _TransformObjects.position = Vector3.zero;

            // An empty map name keeps the current map and only changes the room.
            if (_mapParam != string.Empty)
            {
                SetMap(_mapParam);
            }
            // roomParam is one higher than the zero-based room, because LoadMap() subtracts one:
            // LoadMap("2", 3) loads map 2 at room index 2.
            _roomIndex = _roomParam;
            LoadMap();
        }

        public void ChangingRoom(string mapParam, int roomParam, Vector3 currentPos, Vector3 doorPos)
        {
            // Ignored while a previous room change is still loading.
            if (EnteringRoom) return;

            DOTween.Kill("RoomTransition", true);

            EnteringRoom = true;

            // The trail stays off during the slide; FinishedBackTransition turns it back on.
            GM.GetPlayerScript().EnableTrail(false);

            foreach (Transform child in _textFeedback.transform)
            {
                Destroy(child.gameObject);
            }

            // Enemies end their turns before SaveCurrentRoom stores the room being left.
            for (int i = 0; i < IM.GetEnemies().Count; i++)
            {
                EnemyBehaviour enemy = IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>();
                enemy.FinishTurn();
            }

            IM.SaveCurrentRoom();

            // Set here for the destination; LoadResources recomputes it from the room index during
            // the load.
            roomLevel = getCurrentMap() + UtilsFunctions.FillString(roomParam.ToString(), "0", 2);


            Director.ShowOverlay("BlackScreen");


            // Unit direction from the door toward the player: a player at (7,0) next to a door at
            // (6,0) gives (1,0), and the level then slides 2 units that way.
            vecDir = (GM.GetPlayerPosition() - doorPos).normalized;

            DoorBehaviour door = GM.GetPlayerScript().getLastDoor();
            if(door)
                door.PlayDoorTransition();

            // After a 0.08 s delay the whole level moves by 2 * vecDir over GM.TimeTransition; on
            // completion FinishedTransition builds the next room.
            _TransformLevel.DOBlendableMoveBy(vecDir * 2f, GM.TimeTransition).SetEase(GM.EaseTransition).SetDelay(0.08f).OnComplete(() => FinishedTransition(mapParam, roomParam, currentPos)).SetId("RoomTransition");
            // Tells the coming LoadMap that it runs as part of a slide transition.
            moveStage = true;
        }

        /// <summary>
        /// Puts the level back at the origin, moves the player to the entry edge, then loads.
        /// RepositionPlayer must run before LoadMap, because its flag stops AddElements from moving
        /// the player to the spawn marker.
        /// </summary>
        private void FinishedTransition(string mapParam, int roomParam, Vector3 currentPos)
        {
            _TransformLevel.position = Vector3.zero;
            RepositionPlayer(currentPos);
            LoadMap(mapParam,roomParam);
        }

        /// <summary>
        /// Resets per-room state before a load. The room prefab is parked inactive under RoomsPool
        /// rather than destroyed, so LoadResources can reuse it from _roomsDictionary.
        /// </summary>
        public void Clear()
        {
            ignoreTrap = false;
            if (_currentPfMap != null)
            {
                _currentPfMap.transform.SetParent(RoomsPool.transform, true);
                _currentPfMap.gameObject.SetActive(false);
            }
            _roomLoaded = false;
          
            if(IM)
                IM.Clear();
            GM.Clear();
            // Mission totals and the empty-room list are reset only when the map number changes,
            // because OrganizeElements and the tile loop refill them only on a reparse.
            if (int.Parse(getCurrentMap()) != GamePrefs.lastMap)
            {
                _EmptyRooms.Clear();
                totalElementsMission = 0;
                totalEnemiesMission = 0;
            }
            if (GM.GetPlayerScript())
                GM.GetPlayerScript().Clear();

            foreach (Transform child in _textFeedback.transform)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Main load sequence, and its order matters: state is cleared and the save read first,
        /// checkpoint data can then replace the room index, the map is reparsed only when needed,
        /// and LoadRoom, LoadResources, GenerateRoom and UpdateRoom build the room before progress
        /// is saved.
        /// </summary>
        public void LoadMap()
        {
            Time.timeScale = 1f;
            Clear();
            SoundManager.instance.ClearSpecificSound();
            SaveLoadManager.LoadGame();
            
            // Before this line _roomIndex holds the requested room plus one. A value below zero
            // afterwards means the starting room, and LoadCheckpoints may still overwrite it with
            // the checkpoint's room.
            _roomIndex--;

            // Checkpoint retry: without an active checkpoint the saved rooms are dropped so rooms
            // rebuild from the map. Opened doors are forgotten, the checkpoint's rooms, player
            // position and mission stats come back, and saved room files are deleted.
            if (alreadyLoaded && GamePrefs.restoreCheckpoint)
            {
                if (lastCheckpoint.State == CheckpointState.None)
                {
                    IM._Rooms.Clear();
                }
                doorsOpen.Clear();
                LoadCheckpoints();
                RestoreFromCheckpoint();

                GM.DeleteFiles();
            }
            else if (!alreadyLoaded)
            {
                GM.DeleteFiles();
                GM.DeleteCheckpoints();
            }

            // Verifica se troca de mapa ou carregou uma nova instancia(demoro mais)
            if (int.Parse(getCurrentMap()) != GamePrefs.lastMap || !alreadyLoaded )
            {

                LoadAudioMap();
                // The JSON comes from Resources/Maps/<map> and needs at least two layers, tiles
                // first and objects second.
                string jsonString = (Resources.Load("Maps/" + _map) as TextAsset).text;

                //Transforma o mapa de json para objeto, manter cada json na tela (p1_01, p1_02)monta corretamente.
                _mapObject = JsonConvert.DeserializeObject<RootObject>(jsonString);
                _mapTiles = _mapObject.layers[0].data;
                _totalMapCols = _mapObject.layers[0].width;
                _totalMapsRows = _mapObject.layers[0].height;
                _tileheight = _mapObject.tileheight;

                _elements = _mapObject.layers[1].objects;

                pauseScreen.UpdateMapInfo(_mapObject.properties);

                _totalRoomsHorizontal = _totalMapCols / _columns;
                _totalRoomsVertical = _totalMapsRows / _rows;

                _elementsRoom = new List<ObjectMap>[_totalRoomsHorizontal, _totalRoomsVertical];

                _totalMapTiles = _mapTiles.Count;
                // This counts every room-sized block, including empty ones. It is reduced after
                // the tile loop, but _roomTiles keeps its full size, so room numbers stay
                // row-major positions in the map.
                _totalRooms = _totalMapTiles / _totalTilesEachRoom;  //total number of rooms - 2d mapping

                _roomTiles = new int[_totalRooms, _totalTilesEachRoom]; //array that is used to store the tiles of each room
                int room = 0;
                int col = 0;
                int row = 0;


                // Worked example for a map 45 tiles wide: tile i = 61 has col 16 and row 1, so
                // room = 16/15 + (1/9)*3 = 1 and index = 16 + 15 - 15 = 16, the second tile of the
                // second row inside room 1.
                for (int i = 0; i < _totalMapTiles; i++)
                {
                    col = (i % _totalMapCols);
                    row = Mathf.FloorToInt(i / _totalMapCols);

                    room = col / _columns + row / _rows * _totalRoomsHorizontal; //Vai salvando o room de acordo com o mapa
                    int index = (col + (((row % _rows) * 15))) - ((room % _totalRoomsHorizontal) * 15);

                    // Index 0 is a room's top-left tile and the first tile of that room the
                    // row-major scan reaches, so a zero there marks the room empty before any of
                    // its tiles are stored.
                    if (index == 0)
                    {
                        if(_mapTiles[i] == 0)
                        {
                            _EmptyRooms.Add(room);
                        }
                    }

                    if (!_EmptyRooms.Contains(room))
                    {
                        _roomTiles[room, index] = _mapTiles[i]; //passa os tiles para as posicoes in order do array. O tile é passado para a posicao consecutiva de cada sala.
                    }
                }

                // From here _totalRooms counts only rooms with content.
                _totalRooms = _totalRooms - _EmptyRooms.Count;

                // Recorded so later loads of the same map skip this parse.
                GamePrefs.lastMap = int.Parse(_map);
                
                OrganizeElements();
                // Rooms are numbered row-major here too, so the start index lines up with the
                // first index of _roomTiles.
                _startingRoom = FindStartingRoom();

                // A negative index, from a first load or a restart without a checkpoint, falls
                // back to the start room.
                if (_roomIndex < 0)
                {
                    _roomIndex = _startingRoom;
                }

                // Missions reset on a first load, on a checkpoint retry, or when no checkpoint is
                // active. The stored counters are zeroed unless a retry resumes an active
                // checkpoint.
                if (!alreadyLoaded || GamePrefs.restoreCheckpoint || lastCheckpoint.State == CheckpointState.None)
                {
                    MissionsManager.Instance.Reset();

                    UpdateMissions();
                    MissionStats currentMediumMission = GameSave.CurrentGame.GetMission(int.Parse(getCurrentMap()));
                    if (currentMediumMission != null)
                    {
                        if (!GamePrefs.restoreCheckpoint || lastCheckpoint.State == CheckpointState.None)
                        {
                            currentMediumMission.playerDamaged = false;
                            currentMediumMission.movesUsed = 0;
                            currentMediumMission.currentTime = 0;
                            currentMediumMission.enemiesKilled = 0;
                            currentMediumMission.playerDead = false;
                        }

                        MissionsManager.Instance.Update(currentMediumMission);
                        alreadyCompletedMissions = (Missions)currentMediumMission.completedMissions;
                    }
                    else
                    {
                        // A map played for the first time gets a new MissionStats entry for its
                        // map number.
                        GameSave.CurrentGame.AddMission(new MissionStats(int.Parse(getCurrentMap()), 0, 0, 0, 0, false, false, false, 0));
                    }
                    pauseScreen.UpdateMissionInfo(alreadyCompletedMissions, missionMenu);

                }
                
            }
            
            // LoadRoom only reads saved state; UpdateRoom applies it after GenerateRoom has
            // created the objects it indexes.
            LoadRoom();
            LoadResources();
            GenerateRoom();
            UpdateRoom();

            _minimapManager.CreateMinimap(_roomTiles, _elements, _totalRoomsHorizontal, _totalRoomsVertical, _mapObject.properties);

            LoadVisitedRooms();
            // Each load records the room in the visited list, which is written to disk on quit and
            // in BackToMap.
            _visitedRooms.Add(new VisitedRooms(getCurrentRoom(), getCurrentMap()));
           
            GameSave.CurrentGame.lastMap = getCurrentMap();
            GameSave.CurrentGame.lastRoom = getCurrentRoom().ToString();
            UpdateSaveGame();
            GameSave.CurrentGame.AddMap(new MapStats(int.Parse(_map)));
            
            SaveLoadManager.SaveGame();
            alreadyLoaded = true;

            if (GM.GetPlayerScript())
            {
                GM.GetPlayerScript().UpdateWalkTrail();
                GM.GetPlayerScript().VerifyInteractions();
                GM.GetPlayerScript().VerifyCheckpointPosition();
            }
            // After a slide the level is moved 2 units against the exit direction, so the new room
            // starts on the side it is entered from. StartBackTransition tweens it to the origin,
            // and FinishedBackTransition then does the layer, theme and dialog work this branch
            // skips.
            if (moveStage)
            {
                moveStage = false;
                _TransformLevel.position += vecDir * -2f;
            }
            else
            {
                currentRoomScript.OrganizeLayers();
                PlayThemeSound();
                ShowDialog();
            }
            EnteringRoom = false;
            // This load uses up the retry flag, so the next normal load does not restore the
            // checkpoint.
            GamePrefs.restoreCheckpoint = false;
            alreadyCompletedMissions = MissionsManager.Instance.completedMissions;
        }

        /// <summary>
        /// Moves the level to the origin after GM.TimeDelay, then runs FinishedBackTransition.
        /// </summary>
        public void StartBackTransition()
        {          
            _TransformLevel.DOMove(new Vector3(0, 0, 0), GM.TimeTransition).SetEase(GM.EaseTransition).SetDelay(GM.TimeDelay).OnComplete(FinishedBackTransition);
           
        }

        private void CleanMissions()
        {
            MissionsManager.Instance.Reset();
        }

        /// <summary>
        /// Pushes this map's stored MissionStats back into MissionsManager; nothing happens when
        /// the map has no entry.
        /// </summary>
        private void RestoreFromCheckpoint()
        {
            if (GameSave.CurrentGame.GetMission(int.Parse(getCurrentMap())) != null)
            {
                MissionsManager currentMission = MissionsManager.Instance;
                MissionStats currentStats = GameSave.CurrentGame.GetMission(int.Parse(getCurrentMap()));

                currentMission.Update(currentStats);
            }
        }

        /// <summary>
        /// Runs the steps LoadMap skipped for a room change: layer ordering for the room and every
        /// enemy, theme music, a pathfinding rescan with the room in place, the dialog, and the
        /// player trail that ChangingRoom turned off.
        /// </summary>
        private void FinishedBackTransition()
        {
            currentRoomScript.OrganizeLayers();
            for (int i = 0; i < IM.GetEnemies().Count; i++)
            {
                EnemyBehaviour enemy = IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>();
                enemy.layerOrganizer.RearrangeOrder(false);
            }
            PlayThemeSound();

            AstarPath.active.Scan();
            ShowDialog();
            GM.GetPlayerScript().EnableTrail(true);
        }

        /// <summary>
        /// Writes the current map, room and player position into GameSave.CurrentGame without
        /// writing to disk; LoadMap calls SaveLoadManager.SaveGame afterwards. With no player, the
        /// stored position is left unchanged.
        /// </summary>
        public void UpdateSaveGame()
        {
            GameSave save = GameSave.CurrentGame;
            save.lastMap = getCurrentMap();
            save.lastRoom = getCurrentRoom().ToString();
            if (GM.GetPlayerScript())
            {
                save.xLastPos = GM.GetPlayerPosition().x;
                save.yLastPos = GM.GetPlayerPosition().y;
            }
        }

        /// <summary>
        /// When the map has a Missions prefab, this copies its time and move limits and marks
        /// COMPLETED and each listed mission as not done. The element and enemy totals from
        /// OrganizeElements are set either way.
        /// </summary>
        void UpdateMissions()
        {
            pauseScreen.ClearMenu();

            GameObject missions = Resources.Load("Rooms/" + getCurrentMap() + "/Missions") as GameObject;
            if (missions != null)
            {
                missionMenu = missions.GetComponent<MissionsMenu>();

                MissionsManager.Instance.MaxTime = missionMenu.MaxTime;
                MissionsManager.Instance.MaxMoves = missionMenu.MaxMoves;
                MissionsManager.Instance.Set(Missions.COMPLETED, false);

                for (int i = 0; i < missionMenu.missionsMenu.Length; i++)
                {
                    MissionsManager.Instance.Set(missionMenu.missionsMenu[i], false);
                }
                
                
            }
            MissionsManager.Instance.TotalElements = totalElementsMission;
            MissionsManager.Instance.TotalEnemies = totalEnemiesMission;
        }



        /// <summary>
        /// Nothing is saved if no room ever loaded. Checkpoints are written only when at least one
        /// exists.
        /// </summary>
        void OnApplicationQuit()
        {
            if (_visitedRooms == null)
                return;
            SaveLoadManager.Save("visitedRooms", _visitedRooms, ".lune");

            if (_Checkpoints._Checkpoints != null && _Checkpoints._Checkpoints.Count > 0)
            {
                SaveLoadManager.Save("checkpoints", _Checkpoints, ".lune");
            }
            SaveLoadManager.SaveGame();
        }

        /// <summary>
        /// Reads the visited-room file only once per controller; with no file it starts an empty
        /// set.
        /// </summary>
        void LoadVisitedRooms()
        {
            if (_visitedRooms != null)
                return;


            _visitedRooms = SaveLoadManager.Load<SerializableVisitedRooms>("visitedRooms", ".lune");
            if (_visitedRooms == null)
                _visitedRooms = new SerializableVisitedRooms();

        }

        /// <summary>
        /// A loaded file replaces the in-memory checkpoints, and with no file the current set is
        /// kept. The first Active checkpoint of this map then sets the room index, the saved rooms
        /// and the player's last position, which AddElements uses.
        /// </summary>
        void LoadCheckpoints()
        {
            SerializableCheckpoints _loadedCheckpoints = SaveLoadManager.Load<SerializableCheckpoints>("checkpoints", ".lune");
            if (_loadedCheckpoints != null)
            {
                _Checkpoints = _loadedCheckpoints;
            }

            if (_Checkpoints._Checkpoints != null)
            {
                for (int i = 0; i < _Checkpoints._Checkpoints.Count; i++)
                {
                    if (_Checkpoints._Checkpoints[i].State == CheckpointState.Active && _Checkpoints._Checkpoints[i].mapNumber == int.Parse(getCurrentMap()))
                    {
                        lastCheckpoint = _Checkpoints._Checkpoints[i];
                        _roomIndex = lastCheckpoint.roomNumber;
                        // A new list, so adding or removing rooms in IM._Rooms leaves the
                        // checkpoint's own list unchanged.
                        IM._Rooms = new List<SerializableRoom>(lastCheckpoint.checkpointsRooms);
                        GameSave.CurrentGame.xLastPos = lastCheckpoint.xPos;
                        GameSave.CurrentGame.yLastPos = lastCheckpoint.yPos;
                        break;
                    }
                }
            }
        }


        public SerializableVisitedRooms getVisitedRooms()
        {
            return _visitedRooms;
        }

        /// <summary>
        /// Restores collected items, picks the current room's audio entry and Level prefab, and
        /// activates that prefab with its background and RoomManager.
        /// </summary>
        private void LoadResources()
        {
            SerializableItem _loadedCollectibles = null;
            
                _loadedCollectibles = SaveLoadManager.Load<SerializableItem>("collectibleData", ".lune");
            
            if (_loadedCollectibles != null)
            {
                
                    IM._itemManager.Assemble(_loadedCollectibles);
                
            }
            // roomLevel joins the map name with the one-based room number run through FillString,
            // so room index 2 uses room number 3 in the name.
            roomLevel = getCurrentMap() + UtilsFunctions.FillString((getCurrentRoom() + 1).ToString(), "0", 2);
            currentAudioRoom = SMM.GetAudio(roomLevel).Value;
            
            GameObject go;
            // A cached instance is reused as is.
            if (_roomsDictionary.TryGetValue(roomLevel, out go))
            {
                _currentPfMap = go;
            }
            else
            {
                // On a miss the previous room instance is destroyed. With LoadAllRooms, every room
                // named in the sound map is instantiated once, inactive, into the pool; without it
                // only this room is loaded and it is not cached, so the next miss destroys it
                // again.
                Destroy(_currentPfMap);
                for (int i = 0; i < SMM.AudioRooms.Length && GM.LoadAllRooms; i++)
                {
                    if (!_roomsDictionary.ContainsKey(SMM.AudioRooms[i].Name))
                    {
                        GameObject pf = Resources.Load("Rooms/" + getCurrentMap() + "/" + SMM.AudioRooms[i].Name + "/Level") as GameObject;
                        if (pf != null)
                        {
                            pf = Instantiate(pf, new Vector3(-7, -4, 0), Quaternion.identity);
                            pf.gameObject.SetActive(false);
                            pf.transform.SetParent(RoomsPool.transform, true);
                            _roomsDictionary.Add(SMM.AudioRooms[i].Name, pf);
                        }
                    }
                }
                if (!GM.LoadAllRooms)
                {
                    GameObject pf = Resources.Load("Rooms/" + getCurrentMap() + "/" + roomLevel + "/Level") as GameObject;
                    _currentPfMap = Instantiate(pf, new Vector3(-7, -4, 0), Quaternion.identity);
                    _currentPfMap.gameObject.SetActive(false);
                    _currentPfMap.transform.SetParent(RoomsPool.transform, true);
                }
                else
                {
                    _roomsDictionary.TryGetValue(roomLevel, out _currentPfMap);
                }
            }
            System.GC.Collect();
            nextRoom = null;
            if (_currentPfMap)
            {
                // Room prefabs sit at (-7,-4), the same offset as the tile map, so room columns 0
                // to 14 span x from -7 to 7.
                _currentPfMap.transform.position = new Vector3(-7, -4, 0);
                _currentPfMap.gameObject.SetActive(true);
                SpriteRenderer background = GameObject.Find("CameraBackground").transform.FindChild("Background").GetComponent<SpriteRenderer>();
                background.gameObject.SetActive(true);
                // The RoomManager must sit on the prefab's first child.
                currentRoomScript = _currentPfMap.transform.GetChild(0).GetComponent<RoomManager>();
                
                currentRoomScript.StartRoom();
                
                background.sprite = currentRoomScript.Background;
                _currentPfMap.transform.SetParent(_TransformLevel, true);
            }
            else
            {
                // With no room prefab the background is hidden and the dialog starts immediately.
                GameObject.Find("CameraBackground").transform.FindChild("Background").gameObject.SetActive(false);
                ShowDialog();
            }
            
        }

        /// <summary>
        /// Unpauses and clears the player. Leaving through a door on any map other than 0 shows
        /// Victory; otherwise "Go" appears only in the starting room, or with no room selected, and
        /// only when no saved state was found for that room.
        /// </summary>
        public void DialogEnded(bool interactDoor)
        {
            GamePrefs.isPaused = false;
            if (GM.GetPlayerScript())
            {
                GM.GetPlayerScript().Clear();
            }



            if (interactDoor == true && int.Parse(getCurrentMap()) != 0)
            {
                
                Director.ShowOverlay("Victory");
            }
            else if (_roomIndex == _startingRoom || _roomIndex < 0)
                if (!_roomLoaded)
                    Director.ShowOverlay("Go");
        }

        /// <summary>
        /// Asks InteractionsManager whether the key of the current map is held.
        /// </summary>
        public bool hasKey()
        {
            return IM.hasKey(getCurrentMap());
        }

        /// <summary>
        /// Walks the rooms row by row, counting each visited slot in acc, and stops at the first
        /// room whose list holds a gid "3" object; acc - 1 is that room's row-major index. With 3
        /// rooms across and the marker at column 1, row 1, acc reaches 5 and 4 is returned. The map
        /// must contain such a room, because the walk has no other exit before it runs past the
        /// last row.
        /// </summary>
        private int FindStartingRoom()
        {
            int acc = 0;
            int i = 0;
            int j = 0;
            int count = 0;


            while (i < (_elementsRoom.GetLength(0) + 1))
            {
                if (i == _elementsRoom.GetLength(0))
                {
                    j++;
                    i = 0;
                    count = 0;
                }
                else
                {
                    acc++;
                    bool containRoom = false;

                    if (_elementsRoom[i, j] != null)
                    {
                        for (int h = 0; h < _elementsRoom[i, j].Count; h++)
                        {
                            if (_elementsRoom[i, j][h].gid == "3")
                            {
                                containRoom = true;
                                break;
                            }
                        }

                    }

                    if (containRoom)
                    {
                        break;
                    }
                    else
                    {
                        i++;
                    }
                }
                count++;

            }


            return acc - 1;
        }

        /// <summary>
        /// Each door id is stored only once.
        /// </summary>
        public void DoorOpened(string switchDoor)
        {
            if (!doorsOpen.Contains(switchDoor))
            {
                doorsOpen.Add(switchDoor);
            }
        }

        private void Update()
        {
            if (verifyIntroSound)
            {
                // The intro counts as finished when the theme source has stopped while still
                // holding the intro clip; if another clip has replaced it, the flag stays set.
                if (currentRoomScript && !SoundManager.instance.themeSource.isPlaying && SoundManager.instance.themeSource.clip == currentAudioRoom.IntroAudio.sfx)
                {
                    //USING THIS INSTEAD OF THE PLAYLST AND LOOP, BECAUSE ONCE THE PLAYLIST HAS ENDED IT LOSES THE REFERENCE OF THE MUSIC
                    ChangeMusic();
                    verifyIntroSound = false;
                }
            }

            // Hotkeys work only while the player can move: R retries from the checkpoint, and T
            // restarts the map and wipes its progress.
            if (GM.GetPlayerScript() && GM.GetPlayerScript().canMove)
            {
                if (Input.GetKeyDown(KeyCode.R))
                {
                    RetryCheckpoint();
                }
                else if (Input.GetKeyDown(KeyCode.T))
                {
                    Restart(true);
                }
            }
        }

        /// <summary>
        /// The flag makes the LoadMap inside Restart take the checkpoint branch.
        /// </summary>
        public void RetryCheckpoint()
        {
            GamePrefs.restoreCheckpoint = true;
            Restart();
        }

        /// <summary>
        /// Drops saved rooms, the checkpoint's state and rooms, found secrets and checkpoint files,
        /// then runs a full Restart, so the map starts as if never played.
        /// </summary>
        public void RestartAll()
        {
            GamePrefs.restoreCheckpoint = false;
            IM._Rooms.Clear();
            lastCheckpoint.State = CheckpointState.None;
            lastCheckpoint.checkpointsRooms.Clear();
            IM.getSecrets().Clear();
            GM.DeleteCheckpoints();
            Restart(true);

            if(GamePrefs.lastMapOpened == 3 && !GamePrefs.miniMapAlreadyActivated)
            {
                GamePrefs.miniMapAlreadyActivated = false;
            }
        }

        /// <summary>
        /// Applies saved state by position in each InteractionsManager list, so AddElements must
        /// create objects in the same order as when the room was saved. Collectibles are
        /// bounds-checked because AddElements can skip one that was already picked.
        /// </summary>
        private void UpdateRoom()
        {
            if (_savedRoom == null)
                return;

            for (int i = 0; i < _savedRoom.enemies.Length; i++)
            {
                IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>().Assemble(new Vector2(_savedRoom.enemies[i].xPos, _savedRoom.enemies[i].yPos), _savedRoom.enemies[i].isActive, _savedRoom.enemies[i].currentLife);
            }
            for (int i = 0; i < _savedRoom.doors.Length; i++)
            {
                IM.getDoors()[i].element.GetComponent<DoorBehaviour>().Assemble(new Vector2(_savedRoom.doors[i].xPos, _savedRoom.doors[i].yPos), _savedRoom.doors[i].isActive,_savedRoom.doors[i].alreadyAnimated);
            }
            for (int i = 0; i < _savedRoom.switches.Length; i++)
            {
                IM.getSwitches()[i].element.GetComponent<SimpleSwitchBehaviour>().Assemble(new Vector2(_savedRoom.switches[i].xPos, _savedRoom.switches[i].yPos), _savedRoom.switches[i].isActive, _savedRoom.switches[i].activatedCount);
            }
            for (int i = 0; i < _savedRoom.collectibles.Length; i++)
            {
                if(IM.getCollectibles().Count > i)
                    IM.getCollectibles()[i].element.GetComponent<CollectibleBehaviour>().Assemble(new Vector2(_savedRoom.collectibles[i].xPos, _savedRoom.collectibles[i].yPos), _savedRoom.collectibles[i].isActive);
            }

            // Cleared so the same state is not applied again on a later load.
            _savedRoom = null;
        }

        /// <summary>
        /// Funcao que cria os prefabs de acordo com os tiles.
        /// </summary>
        private void GenerateRoom()
        {
            // The container goes to the origin first. Blocks are instantiated at world (col, row)
            // and keep that position when parented, so moving the container to (-7,-4) afterwards
            // shifts them all by the same offset.
            _TransformMap.position = new Vector3(0, 0);
            int col;
            int row;
            _currentRoomTiles = new int[15, 9];

            for (int i = 0; i < _totalTilesEachRoom; i++)
            {
                col = Mathf.FloorToInt(i % _columns);
                // The row is flipped so the room's first tile row, its top, becomes row 8: i = 0
                // lands at (0, 8) and i = 134 at (14, 0).
                row = _rows - 1 - Mathf.CeilToInt(i / _columns);

                _currentRoomTiles[col, row] = _roomTiles[_roomIndex, i]; //Passa os tiles da sala atual para a matrix do room

                // Verifica se possui os blocos de trap, caso verdadeiro cria o prefab na matriz
                if (_roomTiles[_roomIndex, i] == 10)
                {
                    // Each block is registered with IM as "block"; AddElements later calls
                    // IM.DeactivateBlock for replaceable elements placed at the same spot.
                    GameObject _gameObject = Instantiate(block, new Vector3(col, row), Quaternion.identity);
                    _gameObject.transform.SetParent(_TransformMap);
                    ObjectProperties objProp = new ObjectProperties();
                    objProp.element = _gameObject;
                    objProp.type = "block";
                    IM.AddObject(ref objProp);

                }
            }
            // If the camera shows less than 15 units across, the orthographic size becomes 8 /
            // aspect, giving 16 units of width. At aspect 4:3 and size 5 the view is 13.3 units
            // wide, so the size becomes 6.
            float cameraHorizontalSize = _camera.aspect * (_camera.orthographicSize * 2);
            float size = 8 / _camera.aspect;
            if (cameraHorizontalSize < 15)//15 horizontal
            {
                _camera.orthographicSize = size;
            }
            _TransformMap.position = new Vector3(-7, -4);
            // The pathfinding graph is rescanned once the blocks exist and before the elements are
            // added.
            if (AstarPath.active != null)
            {
                AstarPath.active.Scan();
            }
            AddElements();
            IM.VerifyDoors();
        }

        /// <summary>
        /// Every gid "6" door switches to the CLOSED state once the current map's key is held;
        /// other doors, or a missing key, leave states as they are.
        /// </summary>
        public void UpdateDoorState()
        {
            List<ObjectProperties> doors = IM.getDoors();
            foreach(ObjectProperties door in doors)
            {
                if(door.obj.gid == "6")
                {
                    if (hasKey())
                    {
                        door.element.GetComponent<DoorBehaviour>().ChangeDoorState(DoorIconScript.DOOR_STATE.CLOSED);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the current room's objects from its _elementsRoom list, converts map pixel
        /// coordinates to room-local world units, and registers each object with IM by type. It
        /// creates the player when none exists; otherwise it moves the player to the spawn point,
        /// unless a room change already placed it.
        /// </summary>
        private void AddElements()
        {
            _TransformEnemies.position = Vector3.zero;
            _TransformObjects.position = Vector3.zero;

            bool foundHero = false;
            int acc = 0;
            int i = 0;
            int j = 0;
            int count = 0;
            int auxCount = 0;

            // Same row-major walk as FindStartingRoom, stopping when acc reaches _roomIndex + 1 so
            // (i, j) is the room's column and row; index 4 with 3 rooms across gives (1, 1).
            while (i < (_elementsRoom.GetLength(0) + 1))
            {
                if (i == _elementsRoom.GetLength(0))
                {
                    j++;
                    i = 0;
                    count = 0;
                    auxCount = 0;
                }
                else
                {
                    acc++;
                    if (acc == _roomIndex + 1)
                    {
                        break;
                    }

                    i++;
                }
                auxCount++;
            }
            // The room's list must exist, and OrganizeElements creates lists only for rooms
            // holding at least one object.
            _listRoomObjects = _elementsRoom[i, j];

            int size = _listRoomObjects.Count;
            for (int h = 0; h < size; h++)
            {
                
                GameObject obj;
                ObjectProperties objProp = new ObjectProperties();
                
                ObjectMap objMap = _listRoomObjects[h];
                string gid = objMap.gid;

                string _element_key;
                
                // Pixels become tiles, then shift by the container's (-7,-4) and the room's
                // origin. With 32-pixel tiles, x = 512 in room column 1 gives 16 - 7 - 15 = -6,
                // and y = 320 in room row 1 gives 10 - 4 - 9 - 1 = -4, which is flipped to 4
                // because map y grows downward.
                float _x = objMap.x / _tileheight + _TransformMap.position.x - (i * 15);
                float _y = (((objMap.y / _tileheight) + _TransformMap.position.y) - (j * 9) - 1);
                _y *= -1;
                objProp.obj = objMap;

                // Objects with gid "18" are never placed.
                if (gid == "18")
                    continue;

                // Enemies pick their prefab key from the object's type property and everything
                // else from the gid; a gid in neither table is skipped.
                if (CheckType.isEnemyType(gid))
                {

                    _element_key = Elements.enemies[objMap.properties.type];
                    objProp.type = "enemy";
                }
                else if (Elements.objects.ContainsKey(gid))
                {
                    _element_key = Elements.objects[gid];

                    if (CheckType.isHeroType(gid))
                    {
                        objProp.type = "hero";
                        foundHero = true;

                        // On a checkpoint retry, the player spawns at the checkpoint position
                        // instead of the map marker.
                        if(lastCheckpoint.State != CheckpointState.None && GamePrefs.restoreCheckpoint)
                        {
                            _x = lastCheckpoint.xPos;
                            _y = lastCheckpoint.yPos;
                        }

                        newHeroPosition = new Vector3(_x, _y, 0f);
                    }                    
                    else if (CheckType.isDoorType(gid))
                    {
                        objProp.type = "door";
            }
                    else if (CheckType.isSwitchType(gid))
                    {
                        objProp.type = "switch";
                    }
                    else if (CheckType.isCollectibleType(gid))
                    {
                        // Collectibles with gid "8" that were already picked in this map and room
                        // are skipped.
                        if (gid == "8")
                        {
                            if (IM._itemManager.ItemPicked(new CollectibleSerial(gid, new Vector3(_x, _y, 0), getCurrentMap(), getCurrentRoom().ToString(), int.Parse(objMap.properties.type))))
                            {
                                continue;
                            }
                        }
                        objProp.type = "collectible";
                    }
                    else
                    {
                        objProp.type = "element";
                    }
                    // A replaceable element disables the block at its position.
                    if (UtilsFunctions.replaceableElement(gid))
                    {
                        IM.DeactivateBlock(_x, _y);
                    }
                }
                else
                {
                    continue;
                }

                // Only the gid "3" object is special: it is instantiated only when no player
                // exists; otherwise the existing player is moved to the spawn point.
                if ((gid == "3" && GM.GetPlayerScript() == null) || gid != "3")
                {
                    GameObject pfElement = Resources.Load("Blocks/" + _element_key) as GameObject;
                    // Objects whose prefab is missing from Resources/Blocks are skipped.
                    if (pfElement == null)
                    {
                        continue;
                    }
                    GameObject _temp = Instantiate(pfElement);
                    _temp.transform.position = new Vector3(_x, _y, 0f);
                    SetElementParent(objProp.type, _temp);
                    objProp.element = _temp;

                    // Dispatch here uses objProp.type, the strings set above, not the gid.
                    if (CheckType.isEnemyType(objProp.type))
                    {
                        IM.AddEnemy(ref objProp);
                    }
                    else if (CheckType.isDoorType(objProp.type))
                    {
                        IM.AddDoor(ref objProp);
                        DoorBehaviour door = objProp.element.GetComponent<DoorBehaviour>();
                        // Doors with a recorded id, and every gid "4" door, start open; gid "6"
                        // doors show the closed state when the key is held.
                        if (doorsOpen.Contains(objProp.obj.properties.id) || objProp.obj.gid == "4")
                        {
                            door.PlayAnimation();
                            door.OpenDoor(true, false);
                        }
                        if (objProp.obj.gid == "6" )
                        {
                            if (hasKey())
                            {
                                door.ChangeDoorState(DoorIconScript.DOOR_STATE.CLOSED);
                            }
                        }
                        switch (objProp.obj.gid)
                        {
                            case "4":
                                door.SetType(DoorIconScript.DOOR_TYPE.ALWAYS_OPEN);
                                break;
                            case "5":
                                door.SetType(DoorIconScript.DOOR_TYPE.NORMAL);
                                break;
                            case "6":
                                door.SetType(DoorIconScript.DOOR_TYPE.KEY);
                                break;
                        }
                    }
                    else if (CheckType.isSwitchType(objProp.type))
                    {
                        IM.AddSwitch(ref objProp);
                    }
                    else if (CheckType.isCollectibleType(objProp.type))
                    {
                        objProp.element.GetComponent<CollectibleBehaviour>().setCollectibleType(gid);
                        if (gid == "8")
                        {
                            objProp.element.GetComponent<CollectibleBehaviour>().SetElementType(int.Parse(objProp.obj.properties.type));
                        }

                        IM.AddCollectible(ref objProp);
                    }
                    else
                    {
                        // A hero spawner is disabled and never registered with IM.
                        if (CheckType.isHeroSpawner(objProp.obj.gid))
                        {
                            _temp.SetActive(false);
                            continue;
                        }
                        if (CheckType.isHeroType(gid))
                        {
                            newHeroPosition = new Vector3(_x, _y, 0f);
                        }else if (CheckType.isSecretType(gid))
                        {
                            // Room, x and y are set before the Equals match against saved secrets,
                            // so a secret's active state and collider carry over across reloads.
                            SecretElement secret = objProp.element.GetComponent<SecretElement>();
                            secret.roomNumber = getCurrentRoom();
                            secret.xPos = _x;
                            secret.yPos = _y;
                            foreach(SecretElement savedSecret in IM.getSecrets())
                            {
                                if (secret.Equals(savedSecret))
                                {
                                    secret.isActive = savedSecret.isActive;
                                    secret.GetComponent<BoxCollider2D>().enabled = secret.isActive;
                                    break;
                                }
                            }
                            IM.AddSecret(ref secret);
                        }
                    }
                    IM.AddObject(ref objProp);
                }
                else if (GM.GetPlayerScript() != null)
                {
                    // Skipped after a room change, since RepositionPlayer already put the player
                    // at the entry edge.
                    if(!repositionPlayer)
                        GM.GetPlayerScript().Reposition(newHeroPosition);
                }
            }

            if (!foundHero && GM.GetPlayerScript() == null)//procura na sala alguma mascara de spawn da heroina, caso nao ache ele instancia na posicao em que ela estava em outra sala.
            {
                
                // The fallback uses the gid "3" prefab and places it at the last saved position.
                GameObject pfElement = Resources.Load("Blocks/" + Elements.objects["3"]) as GameObject;
                pfElement = Instantiate(pfElement);
                pfElement.transform.SetParent(_TransformObjects, false);
               
                pfElement.transform.position = new Vector3(GameSave.CurrentGame.xLastPos, GameSave.CurrentGame.yLastPos, 0f);
            }

            

            // During Restart with a checkpoint retry, the player goes to the saved position that
            // LoadCheckpoints wrote.
            if (spawningHero && GM.GetPlayerScript() && GamePrefs.restoreCheckpoint && lastCheckpoint.State != CheckpointState.None)
            {
                GM.GetPlayerScript().Reposition(new Vector3(GameSave.CurrentGame.xLastPos, GameSave.CurrentGame.yLastPos, 0));
            }

            // Cleared so the next load without a room change repositions the player as usual.
            repositionPlayer = false;
        }

        /// <summary>
        /// Enemies go under Enemies; every other type goes under Objects.
        /// </summary>
        void SetElementParent(string type, GameObject element)
        {
            if (type == "enemy")
            {
                element.transform.SetParent(_TransformEnemies);
            }
            else
            {
                element.transform.SetParent(_TransformObjects);
            }
        }

        /// <summary>
        /// Assigns each map object to a room from its pixel position: the column is x / (15 *
        /// tileheight) and the row is (y - 1) / tileheight / 9. The -1 keeps an object whose y lies
        /// exactly on a room's bottom edge in that room, so with 32-pixel tiles y = 288 gives row 0
        /// and y = 289 gives row 1. Objects with gid "8" and "14" are counted into the mission
        /// totals, and gid "3" objects go to the front of their list.
        /// </summary>
        private void OrganizeElements()
        {
            int j = 0;
            int i = 0;
            for (int k = 0; k < _elements.Count; k++)
            {
                j = ((_elements[k].y - 1) / _tileheight) / 9;
                i = (_elements[k].x / (15 * _tileheight));

                if (_elementsRoom[i, j] == null)
                {
                    _elementsRoom[i, j] = new List<ObjectMap>();
                }

                if (_elements[k].gid == "8")
                {
                    totalElementsMission++;
                }
                else if (_elements[k].gid == "14")
                {
                    totalEnemiesMission++;
                }
                if (_elements[k].gid == "3")
                {
                    _elementsRoom[i, j].Insert(0, _elements[k]);
                }
                else
                    _elementsRoom[i, j].Add(_elements[k]);
            }

        }



        /// <summary>
        /// Looks for saved state of the current room first in IM._Rooms, then in a file named after
        /// the map and the one-based room number; _roomLoaded records whether either source had it.
        /// </summary>
        private void LoadRoom()
        {
  
            _savedRoom = null;

            for(int i = 0; i < IM._Rooms.Count; i++)
            {
                if(IM._Rooms[i].roomNumber == getCurrentRoom())
                {
                    _savedRoom = IM._Rooms[i];
                    break;
                }
            }
            if (_savedRoom == null)
            {
                _savedRoom = SaveLoadManager.Load<SerializableRoom>(getCurrentMap() + UtilsFunctions.FillString((getCurrentRoom() + 1).ToString(), "0", 2), ".lune");
            }
            if (_savedRoom != null)
            {
                _roomLoaded = true;
            }
            else
            {
                _roomLoaded = false;
            }
        }

        /// <summary>
        /// Funcao que reposiciona a heroina, caso ela tenha pego um item ele armazena para dpois salvar no save
        /// </summary>
        public void RepositionPlayer(Vector3 currentPos)
        {
            // Keeps AddElements from moving the player again during the coming load.
            repositionPlayer = true;
            IM.SaveMissionCheckpoint(true);
            //calcula quantos tiles a heroina está entrando e quantos tiles ela está saindo. Dps insere esse tiles na posicao correta.
            Vector3 newPos = new Vector3(0, 0, 0);
            //Verifica qual o index da heroina nos caminhos pelos quais está caminhando.(esquerda,cima ...)
            if (GamePrefs.lastCol == 0 || GamePrefs.lastCol == 14)
            {
                // Leaving through column 0 or 14 mirrors x, so a player at (7, 2) on the right
                // edge enters at (-7, 2). The room spans x -7 to 7 and y -4 to 4, so mirroring
                // lands on the opposite edge.
                newPos = new Vector3(currentPos.x * -1, currentPos.y, 0);
            }
            else if (GamePrefs.lastRow == 0 || GamePrefs.lastRow == 8)
            {
                // Rows 0 and 8 mirror y the same way. A position on neither edge leaves newPos at
                // the origin.
                newPos = new Vector3(currentPos.x, currentPos.y * -1, 0);
            }
            
            GM.GetPlayerScript().Reposition(newPos);
            newHeroPosition = newPos;

            if(newPos == Vector3.zero)
            {
                newPos = Vector3.zero;
            }
            
        }

        /// <summary>
        /// With deleteFiles the whole map restarts from room 0 and the player object is destroyed
        /// so that AddElements spawns a new one. Without it, a retry goes to the room of the active
        /// checkpoint, and otherwise to the start.
        /// </summary>
        public void Restart(bool deleteFiles = false)
        {
            Director.HideOverlay();
            canInteract = false;


            // AddElements reads this during the LoadMap below to apply the checkpoint position.
            spawningHero = true;

            if (deleteFiles)
            {
                GameManager.instance.DeleteFiles();
                // 0 becomes -1 after LoadMap's decrement, which selects the starting room.
                _roomIndex = 0;
                doorsOpen.Clear();
                IM._itemManager.Clear();
                _minimapManager.lastMap = -1;
                restartDialogues = true;
                // DestroyImmediate removes the player before LoadMap runs later in this same call.
                DestroyImmediate(GM.GetPlayerScript().gameObject);
            }
            else
            {
                
                GM.GetPlayerScript().Restart();
                // Flags the retry as going to a room with an active checkpoint.
                if(GM.GetPlayerScript().lastCheckpoint.State != CheckpointState.None)
                {
                    GamePrefs.retryRoom = true;
                }
                // LoadCheckpoints puts back the room of an active checkpoint; without one the
                // start room is used.
                _roomIndex = -1;

            }


            SetMap(getCurrentMap());


            foreach (Transform child in GameObject.Find("TextFeedback").transform)
            {
                Destroy(child.gameObject);
            }

            // Forces LoadMap to reparse the map, and Clear to reset mission totals and empty
            // rooms, even though the map is unchanged.
            GamePrefs.lastMap = -1;
            GamePrefs.attackDelay = 0;
            LoadMap();
            spawningHero = false;
        }

        /// <summary>
        /// Saves the game and the visited rooms before asking the stage controller for level 0,
        /// then clears all sounds.
        /// </summary>
        public void BackToMap(bool Quit = false)
        {
            GamePrefs.Quit = Quit;
            GamePrefs.returnToMap = true;
            SaveLoadManager.SaveGame();

            SaveLoadManager.Save("visitedRooms", _visitedRooms, ".lune");
            GM.getStageController().ChangeLevel(0);

            SoundManager.instance.ClearSounds();
        }

        /// <summary>
        /// Shakes the camera for 0.3 s and plays the wrong-way sound.
        /// </summary>
        public void WrongWay()
        {
            Camera.main.DOShakePosition(0.3f, GM.ShakeWrongWayStrength, GM.ShakeVibration, 90);
            SoundManager.instance.PlaySound( GM.WrongWaySFX, false);
        }


        public string getCurrentMap()
        {
            return _map;
        }

        public int getCurrentRoom()
        {
            // Zero-based room index.
            return _roomIndex;
        }

        /// <summary>
        /// Counts the pickup globally and for missions, then saves the current room so the pickup
        /// remains after leaving it.
        /// </summary>
        public void ElementPicked()
        {
            GamePrefs.ElementCollected++;
            MissionsManager.Instance.ElementsTaken++;
            IM.SaveCurrentRoom();
        }

        /// <summary>
        /// Stores the raw value. LoadMap() subtracts one, so a value set here before LoadMap() is
        /// read as one-based.
        /// </summary>
        public void SetRoom(int room)
        {
            _roomIndex = room;
        }
    }
}
