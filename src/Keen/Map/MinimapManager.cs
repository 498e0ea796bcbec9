/*
 * Builds and drives a canvas minimap from a room tile matrix, a list of map objects and a
 * floor-assignment string. CreateMinimap fills roomFloors, creates one child object per floor, one
 * room object per room under its floor, tile and object dots under each room, and a player marker.
 * When the same map was already built, it only resets switch and checkpoint sprites. Show picks
 * the floor that holds the player's room, restores switch, item and checkpoint states, and moves
 * every floor under the player marker, so zooming and panning that one transform moves the whole
 * map; Hide moves the floors back. CreateMinimap must run before Show, and Show before ChangeFloor
 * or either Move, since these rely on GM, the markers and the floor layout set up there.
 */
using System;
using System.IO;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

using UnityEngine.EventSystems;
using UI = UnityEngine.UI;

using Keen.Utils;

namespace Keen.Map
{
    using SaveLoad = Keen.SaveLoad.SaveLoadManager;
    using Utils = Keen.Utils.UtilsFunctions;

    public class MinimapManager : MonoBehaviour 
    {        
        /// <summary>
        /// Uniform local scale given to each floor object as GenerateFloors creates it.
        /// </summary>
        [NonSerialized]
        static float STARTING_SCALE = 0.1f;
        
        /// <summary>
        /// Raw position passed to MouseDown at the start of a drag; CanMoveMouse compares later
        /// drag positions with it to get a direction.
        /// </summary>
        Vector3 mouseDownPosition;
        /// <summary>
        /// Set from GameManager.instance on each full build in CreateMinimap; it supplies the dot
        /// prefabs, the glow camera and the player position, so members that use it need a prior
        /// build.
        /// </summary>
        GameManager GM;

        /// <summary>
        /// Canvas whose pixel rect limits how far the map may be panned; see isPointInsideCanvas.
        /// </summary>
        public Canvas rectParent;

        /// <summary>
        /// Scale change per unit of zoom input; ZoomIn and ZoomOut keep the marker's scale between
        /// 0.1 and 0.2.
        /// </summary>
        public float zoomSpeed = 0.02f;

        /// <summary>
        /// Base pan speed; Move(Vector2) squares it together with the current scale.
        /// </summary>
        public float scrollSpeed = 15f;

        /// <summary>
        /// Maps 1-based room numbers to floor names; room objects are named with 0-based indices,
        /// hence the +1 on every lookup.
        /// </summary>
        Dictionary<int, string> roomFloors = new Dictionary<int, string>();
        /// <summary>
        /// Floor names in the order GenerateFloors created them; ChangeFloor steps through this
        /// order and UpdateFloorInterface lists labels in it.
        /// </summary>
        List<string> floors = new List<string>();
        /// <summary>
        /// Floor label objects currently shown in the interface, rebuilt by UpdateFloorInterface.
        /// </summary>
        List<GameObject> floorsList = new List<GameObject>();

        /// <summary>
        /// Every checkpoint and switch dot created by GenerateElements, across all rooms and
        /// floors, so their sprites can be reset without walking the hierarchy.
        /// </summary>
        List<GameObject> _Checkpoints = new List<GameObject>();
        List<GameObject> _Switches = new List<GameObject>();

        public MapController _mapController;

        public Sprite _switchOn;
        public Sprite _switchOff;

        public Sprite _checkpointActive;
        public Sprite _checkpointInactive;

        public Sprite _playerSprite;

        public UI::Text _stageNameText;

        /// <summary>
        /// Whether collectible element dots are drawn; GenerateElements and LoadRoom read the field
        /// directly, while the ShowElements property also builds missing dots.
        /// </summary>
        public bool showElements;
        /// <summary>
        /// When false, objects whose hidden property is "true" are drawn as plain blocks instead of
        /// by their own type.
        /// </summary>
        public bool showHiddenTiles;

        /// <summary>
        /// Map id of the last full build, parsed from getCurrentMap; Clear resets it to -1 so the
        /// next CreateMinimap rebuilds.
        /// </summary>
        [NonSerialized]
        public int lastMap = -1;

        /// <summary>
        /// Second player marker, created by Show and destroyed by Hide; it follows drags and is
        /// hidden along with the real marker when another floor is shown.
        /// </summary>
        GameObject playerFake;
        /// <summary>
        /// Prefab for floor labels, loaded in Awake.
        /// </summary>
        GameObject floorPF;

        /// <summary>
        /// Floor on screen, and the floor that held the player's room when Show ran; ChangeFloor
        /// shows the player markers only while the two match.
        /// </summary>
        string _currentFloor;
        string _startingFloor;

        /// <summary>
        /// Tile codes indexed [room, tile], with 135 tiles per room in rows of 15.
        /// </summary>
        int[,] _roomTiles;

        List<ObjectMap> _elements;

        /// <summary>
        /// Grid column and row of the next room that GenerateRoom places; they advance row by row
        /// and wrap at _horizontalRooms.
        /// </summary>
        int roomOffsetX;
        int roomOffsetY;

        /// <summary>
        /// Rooms per grid row and per column; the row width drives every room index and position
        /// formula below.
        /// </summary>
        int _horizontalRooms;
        int _verticalRooms;

        string _stageName;

        /// <summary>
        /// Player marker; while the map is shown, it is the parent of all floor objects, so its
        /// scale and position act as zoom and pan.
        /// </summary>
        GameObject _playerObject;
        /// <summary>
        /// Floor object now active; SelectRooms, UpdateSwitch, UpdateElement and CanMove look up
        /// rooms under it.
        /// </summary>
        GameObject _currentFloorObject;
        GameObject _interfaceObject;

        /// <summary>
        /// True once collectible element dots exist, so ShowElements does not build them twice.
        /// </summary>
        bool elementsCreated;

        UI::Image playerImage;

        /// <summary>
        /// Number of rooms that SelectRooms made visible on the current floor.
        /// </summary>
        int roomsEnabled;

        /// <summary>
        /// Temporary parent created at the cursor during a mouse drag and removed by CleanPivot.
        /// </summary>
        GameObject mapPivot;

        /// <summary>
        /// Floor of the most recent room that had a floor entry; rooms without an entry are placed
        /// under it.
        /// </summary>
        Transform lastFoundParent;

        /// <summary>
        /// Set by the first CreateMinimap and not reset in this class; together with lastMap it
        /// decides whether a rebuild is skipped.
        /// </summary>
        bool alreadyCreated;

        void Start () 
        {        
        }


        void Awake () 
        {
            // Both lookups must succeed before the floor labels can be built: InsertFloor
            // instantiates floorPF and parents each label to the Interface child.
            floorPF = Resources.Load("Other/floor") as GameObject;
            _interfaceObject = transform.FindChild("Interface").gameObject;
        }

        void Update () 
        {
        }

        /// <summary>
        /// Turning elements on after a build without them creates the element dots once; turning
        /// them off only changes the flag read by later builds and LoadRoom, and existing dots stay
        /// in place.
        /// </summary>
        public bool ShowElements
        {
            set
            {
                showElements = value;
                if (showElements && !elementsCreated)
                {
                    CreateElement();
                }
            }
            get
            {
                return showElements;
            }
        }

        public void Clear()
        {
            lastMap = -1;
            roomOffsetX = 0;
            roomOffsetY = 0;
            roomFloors.Clear();
            floors.Clear();

            // Removes every child except Background and Interface. DestroyImmediate lowers
            // childCount at once, so i is stepped back to read the child that moved into the same
            // index; a deferred Destroy would leave the child counted and the loop would revisit
            // it without end.
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);

                if (child.name != "Background" && child.name != "Interface")
                {
                    DestroyImmediate(child.gameObject);
                    i -= 1;
                }
            }
        }

        /// <summary>
        /// Create the minimap objects.
        /// </summary>
        /// <param name="mapTiles">Bi-dimensional matrix representing the tiles of the room.</param>
        /// <param name="elements">Elements list of the room.</param>
        /// <param name="horizontalRoom">Number of horizontal rooms.</param>
        /// <param name="verticalRoom">Number of vertical rooms.</param>
        public void CreateMinimap(int[,] mapTiles, List<ObjectMap> elements, int horizontalRoom, int verticalRoom, Properties properties)
        {
            // check if the map already has been created
            if (Int32.Parse(_mapController.getCurrentMap()) == lastMap && alreadyCreated)
            {
                // The same map is already built, so switch and checkpoint sprites only go back to
                // their off state, and Show's LoadRoom then reapplies the saved states for the
                // floor it shows.
                for(int i = 0; i < _Switches.Count; i++)
                {
                    _Switches[i].GetComponent<UI::Image>().sprite = _switchOff;
                }

                for(int i = 0; i < _Checkpoints.Count; i++)
                {
                    _Checkpoints[i].GetComponent<UI::Image>().sprite = _checkpointInactive;
                }

                return; 
            }

            // From here on the minimap is rebuilt in full. Clear runs before lastMap is stored
            // because Clear sets lastMap back to -1.
            alreadyCreated = true;
            GM = GameManager.instance;

            //Clear Hierarchy Children
            Clear(); 

            //First, we ensure that we are at a different map, otherwise save the map number and continue
            lastMap = Int32.Parse(_mapController.getCurrentMap());
            
            _roomTiles = mapTiles;
            _elements = elements;
            
            // The room counts must be stored before RoomFloors runs, because its default case
            // fills one entry per room from them.
            _horizontalRooms = horizontalRoom;
            _verticalRooms = verticalRoom;

            _stageName = properties.stage_name;

            // Order matters: floors are created from roomFloors, rooms are parented to floors
            // found by name, and element dots are parented to rooms found by name, so each step
            // needs the one before it.
            RoomFloors(properties.floors);

            GenerateFloors();
            
            //Then, Generate all elements requested
            for (int i = 0; i < _roomTiles.GetLength(0); i++) 
            {
                // The first dimension of _roomTiles is the room count; each pass also advances the
                // grid position kept in roomOffsetX and roomOffsetY.
                GenerateRoom(i);
            }
            
            // Generate elements
            GenerateElements();

            _playerObject = GameObject.Instantiate(GM.PlayerPF);
            // SetParent with the world position kept changes the local scale to preserve world
            // scale, so the scale is set back to 1 right after.
            _playerObject.transform.SetParent(transform, true);
            _playerObject.transform.localScale = new Vector3(1, 1, 1); //fix bug

            playerImage = _playerObject.GetComponent<UI::Image>();

            _stageNameText.text = _stageName;
        }

        /// <summary>
        /// Parses the floor string into roomFloors. Characters other than digits, ',' and ';' are
        /// appended to the floor name, so names cannot contain digits. Digit runs ended by ',' or
        /// ';' become room numbers, and ';' assigns every collected number to the name and starts a
        /// new group. Example: "Ground1,2;Upper3;" gives rooms 1 and 2 to "Ground" and room 3 to
        /// "Upper". A group is committed only at ';', and a room number listed twice makes
        /// Dictionary.Add throw.
        /// </summary>
        void RoomFloors(string floors)
        {
            // With no floor data, every room from 1 up to the room count gets the single-space
            // floor name.
            if (floors == null || floors == String.Empty) // set default all floors to normal if floors is null or empty
            {
                for (int i = 1; i <= _horizontalRooms * _verticalRooms; i++)
                {
                    roomFloors.Add(i, " ");
                }
                return;
            }

            string currentFloor = String.Empty;
            string numbers = String.Empty;

            List<int> ids = new List<int>();

            for(int i = 0; i < floors.Length; i++)
            {
                // Character codes 48 to 57 are the digits 0 to 9, 44 is ',' and 59 is ';'.
                int value = floors[i];

                if (value < 48 || value > 57) // if the char is not a number
                {
                    if (value != 44 && value != 59) // dont add , and ;
                    {
                        currentFloor += (char)value; // add it to the string
                        continue;
                    }
                }   

                if (value >= 48 && value <= 57 && value != 44 && value != 59) // if the char is a number
                {
                    numbers += (char)value;
                }
                else if (value == 44 || value == 59)
                {
                    // A ',' or ';' with no digits before it adds no room number.
                    if (numbers != String.Empty)
                    {
                        ids.Add(Int32.Parse(numbers));
                        numbers = String.Empty;
                    }

                    if(value == 59)
                    {
                        foreach(int id in ids)
                        {
                            roomFloors.Add(id, currentFloor);
                        }
                        
                        numbers = String.Empty;
                        currentFloor = String.Empty;
                        ids.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Walks the roomFloors values in the dictionary's enumeration order and creates a floor
        /// object, named after the floor, each time the value differs from the one before. Only
        /// adjacent repeats are skipped, so the values A, A, B give floors A and B, recorded in
        /// floors in that order.
        /// </summary>
        void GenerateFloors()
        {
            string floor = String.Empty;

            for (int i = 0; i < roomFloors.Values.ToArray().Length; i++)
            {
                if (roomFloors.Values.ToArray()[i] != floor) // prevent repetition 
                {
                    // Create floor object
                    GameObject newFloor = new GameObject(roomFloors.Values.ToArray()[i]);
                    // Parented without keeping the world position, so the floor sits at the
                    // minimap's origin.
                    newFloor.transform.SetParent(transform, false);
                    newFloor.transform.localScale = new Vector3(STARTING_SCALE, STARTING_SCALE, STARTING_SCALE);

                    floor = roomFloors.Values.ToArray()[i];
                    floors.Add(floor);
                }
            }
        }

        /// <summary>
        /// Creates a dot for each map object that matches a known type and parents it to the room
        /// object that contains it.
        /// </summary>
        void GenerateElements()
        {
            // Element dots are made here only when showElements is on, so the flag records whether
            // they now exist.
            elementsCreated = showElements;

            int count = 0;

            GameObject tileObjectCreated = null;

            foreach (ObjectMap elementMap in _elements)
            {
                tileObjectCreated = null;

                string elementName = elementMap.gid;

                // Object coordinates use 64 units per tile and minimap dots use 128 per tile; y is
                // also reduced by one tile.
                float x = (elementMap.x / 64);
                float y = (elementMap.y / 64) - 1;

                x *= 128;
                y *= 128;

                count++;

                // The branch order sets priority: a hidden object becomes a plain block before its
                // type is checked, and an object that matches no branch gets no dot.
                if (!showHiddenTiles && elementMap.properties != null && elementMap.properties.hidden == "true")
                {
                    tileObjectCreated = Instantiate(GM.BlockPF, new Vector3(x, y, 0), GM.BlockPF.transform.rotation);
                }
                else if (CheckType.isDoorType(elementName))
                {
                    tileObjectCreated = Instantiate(GM.DoorPF, new Vector3(x, y, 0), GM.DoorPF.transform.rotation);
                }
                else if (CheckType.isSwitchType(elementName))
                {
                    tileObjectCreated = Instantiate(GM.SwitchPF, new Vector3(x, y, 0), GM.SwitchPF.transform.rotation);
                    // Switch and checkpoint dots are also kept in lists so their sprites can be
                    // reset on a repeat CreateMinimap.
                    _Switches.Add(tileObjectCreated);
                }
                else if (CheckType.isElementType(elementName) && showElements)
                {
                    tileObjectCreated = Instantiate(GM.ElementPF, new Vector3(x, y, 0), GM.ElementPF.transform.rotation);
                }
                else if (CheckType.isCheckpointType(elementName))
                {
                    tileObjectCreated = Instantiate(GM.CheckpointPF, new Vector3(x, y, 0), GM.CheckpointPF.transform.rotation);
                    _Checkpoints.Add(tileObjectCreated);
                }
                else if (CheckType.isHealthType(elementName))
                {
                    tileObjectCreated = Instantiate(GM.HealthPF, new Vector3(x, y, 0), GM.HealthPF.transform.rotation);
                }

                if (tileObjectCreated)
                {
                    // get the correct room its currently insert
                    int nRoomWH;
                
                    // Rounding in 128-unit space before dividing back means a tile value a hair
                    // below a whole number is not truncated to the tile below it.
                    x = Mathf.Round(x);
                    y = Mathf.Round(y);

                    x /= 128;
                    y /= 128;

                    // The room index counts row by row over rooms of 15 x 9 tiles. Example with
                    // _horizontalRooms 3: tile (20, 10) is in column 1, row 1, giving room 1 + 1 *
                    // 3 = 4, which is roomFloors key 5 and the room object named "4".
                    nRoomWH = ((int)x / 15) + (((int)y / 9) * _horizontalRooms);
                    
                    // get the correct floor
                    string floor;
                    
                    // Dots whose room has no floor entry stay unparented.
                    if(roomFloors.TryGetValue(nRoomWH + 1, out floor))
                    {
                        Transform newParent = transform.FindChild(floor).FindChild(nRoomWH.ToString());
                        tileObjectCreated.transform.SetParent(newParent, false);
                    }
                }
            }
        }

        /// <summary>
        /// Builds only the collectible element dots for a minimap first built without them. It uses
        /// the same room placement as GenerateElements, without the rounding step, and relies on
        /// _elements and GM from the last build.
        /// </summary>
        void CreateElement()
        {
            elementsCreated = true;

            GameObject tileObjectCreated = null;

            foreach (ObjectMap elementMap in _elements)
            {
                tileObjectCreated = null;

                string elementName = elementMap.gid;

                float x = (elementMap.x / 64);
                float y = (elementMap.y / 64) - 1;

                if (CheckType.isElementType(elementName))
                {
                    tileObjectCreated = Instantiate(GM.ElementPF, new Vector3(x * 128, y * 128, 0), Quaternion.identity);
                }

                if (tileObjectCreated)
                {
                    // get the correct room its currently insert; x and y are already tiles
                    int nRoomWH;

                    nRoomWH = ((int)x / 15) + (((int)y / 9) * _horizontalRooms);

                    // get the correct floor
                    string floor;

                    if (roomFloors.TryGetValue(nRoomWH + 1, out floor))
                    {
                        tileObjectCreated.transform.SetParent(transform.FindChild(floor).FindChild(nRoomWH.ToString()), false);
                    }
                }
            }
        }


        /// <summary>
        /// Creates the room object, named by its 0-based index, under its floor, then one block per
        /// tile except bound tiles.
        /// </summary>
        void GenerateRoom(int room)
        {
            GameObject tileObjectCreated;
            Transform roomFloor = null;
            GameObject newRoom = new GameObject(room.ToString());
            RoomMinimapProperties rmp = newRoom.AddComponent<RoomMinimapProperties>();

            // get the correct floor number
            string floor;
            // A room with no floor entry is placed under the floor of the last room that had one.
            if (roomFloors.TryGetValue(room + 1, out floor))
            {
                roomFloor = transform.FindChild(floor);
                lastFoundParent = roomFloor;
                newRoom.transform.SetParent(roomFloor, false);
            }
            else
            {
                newRoom.transform.SetParent(lastFoundParent, false);
            }

            // Wraps to the next grid row once a row holds _horizontalRooms rooms; with 3 per row,
            // the fourth room gets offsets (0, 1).
            if (roomOffsetX >= _horizontalRooms)
            {
                roomOffsetX = 0;
                roomOffsetY++;
            }

            // generate blocks
            for (int i = 0; i < 135; i++) // room has 15 x 9 tiles
            {
                // Tile index i maps to column i % 15 and row i / 15 inside the room, shifted by
                // the room's grid position; i = 134 is column 14, row 8.
                int x = Mathf.FloorToInt(i % 15) + (roomOffsetX * 15);
                int y = Mathf.CeilToInt(i / 15) + (roomOffsetY * 9);

                // Bound tiles get no visible block. Only the first and last tile get a hidden
                // block, stored in RoomMinimapProperties as the room's corners, which CanMove
                // reads.
                if(_roomTiles[room, i] == 10 || _roomTiles[room, i] == 7) // is bounds
                {
                    if (i == 0 || i == 134)
                    {
                        tileObjectCreated = Instantiate(GM.BlockPF, new Vector3(x * 128, y * 128, 0), Quaternion.identity);
                        tileObjectCreated.transform.SetParent(newRoom.transform, false);
                        tileObjectCreated.SetActive(false);

                        if (i == 0)
                        {
                            rmp.boundLeftTop = tileObjectCreated;
                        }

                        if (i == 134)
                        {
                            rmp.boundRightDown = tileObjectCreated;
                        }
                    }
                }
                else
                {
                    tileObjectCreated = Instantiate(GM.BlockPF, new Vector3(x * 128, y * 128, 0), Quaternion.identity);
                    tileObjectCreated.transform.SetParent(newRoom.transform, false);
                }
            }

            // Advanced after the tiles so the next room starts one grid column over.
            roomOffsetX++;
        }

        public void Show()
        {
            // Raises the glow camera's depth; Hide sets it back to 0.
            GM.GlowCamera.depth = 1f;
            GM.GlowCamera.GetComponent<GlowPulse>().Pulse();

            ChooseFloor();
            LoadRoom();
            
            // The marker is positioned while it sits under the player's floor. RepositionRooms
            // then moves every floor under it and resets it to the origin, which shifts the whole
            // map so the player's spot lands at the minimap's centre.
            RepositionPlayer();
            RepositionRooms();

            playerImage.enabled = true;
            // Sibling index 1 puts the marker right after the first child in draw order.
            _playerObject.transform.SetSiblingIndex(1);

            // 0.1 is the lowest zoom level ZoomOut allows, so the map opens fully zoomed out.
            _playerObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

            SelectRooms();

            UpdateFloorInterface();

            // create a fake player, for floor change
            playerFake = GameObject.Instantiate(GM.PlayerPF);
            // The name lets ChangeFloor keep the fake marker active while it hides other floors.
            playerFake.name = "FakePlayer";
            playerFake.transform.SetParent(_playerObject.transform, true);
            playerFake.transform.position = _playerObject.transform.position;
            playerFake.transform.localScale = new Vector3(3, 3, 3);
        }

        /// <summary>
        /// Rebuilds the floor labels from scratch and lists only floors that hold at least one
        /// visited room of the current map.
        /// </summary>
        private void UpdateFloorInterface()
        {
            foreach(GameObject floorObject in floorsList)
            {
                Destroy(floorObject);
            }
            floorsList.Clear();

            for(int i = 0; i < floors.Count; i++)
            {
                if (FloorEnabled(floors[i]))
                {
                    InsertFloor(floors[i]);
                }
            }
        }

        /// <summary>
        /// Highlights the label of the current floor, matching labels by their text.
        /// </summary>
        void UpdateFocusFloor()
        {
            foreach (GameObject floor in floorsList)
            {
                UI::Text floorText = floor.GetComponent<UI::Text>();

                if (floorText.text == _currentFloor)
                {
                    floorText.color = Color.white;
                    floorText.fontSize = 15;
                }
                else
                {
                    floorText.color = Color.grey;
                    floorText.fontSize = 14;
                }
            }
        }

        /// <summary>
        /// Shows only the rooms of the current floor that appear in the visited list for the
        /// current map. The match is made by the list's Contains on a VisitedRooms built from the
        /// room object's name, which must parse as an integer.
        /// </summary>
        private void SelectRooms()
        {
            roomsEnabled = 0;

            for (int i = 0; i < _currentFloorObject.transform.childCount; i++)
            {
                VisitedRooms vr = new VisitedRooms(Int32.Parse(_currentFloorObject.transform.GetChild(i).name), _mapController.getCurrentMap());

                if (!_mapController.getVisitedRooms()._visitedRooms.Contains(vr))
                {
                    _currentFloorObject.transform.GetChild(i).gameObject.SetActive(false);
                }
                else
                {
                    _currentFloorObject.transform.GetChild(i).gameObject.SetActive(true);
                    roomsEnabled += 1;
                }
            }
        }

        /// <summary>
        /// Hide this minimap
        /// </summary>
        public void Hide()
        {
            GM.GlowCamera.depth = 0f;

            // return floors rooms to background
            for (int i = 0; i < _playerObject.transform.childCount; i++)
            {
                // The loop always takes the marker's first child and steps i back after moving it,
                // so floors keep moving to the minimap root while children remain; world positions
                // are kept so the layout stays the same.
                Transform _floor = _playerObject.transform.GetChild(0);

                if (_floor.name != "Background" && _floor.name != "Interface")
                {
                    _floor.transform.SetParent(transform, true);
                    i -= 1;
                }
            }

            if (playerFake)
                Destroy(playerFake);

            // Returns the marker to scale 1, so the next Show starts its reparenting from that
            // scale.
            _playerObject.transform.localScale = new Vector3(1, 1, 1); //fix bug
        }

        /// <summary>
        /// put room inside floor
        /// </summary>
        void RepositionRooms()
        {
            // The marker is first moved to the minimap root so the loop does not reparent it, and
            // world positions are kept so the floors do not jump.
            _playerObject.transform.SetParent(transform, true);

            for (int i = 0; i < transform.childCount; i++)
            {
                Transform _floor = transform.GetChild(i);

                if (_floor.name != "Background" && _floor.name != "Interface" && _floor != _playerObject.transform)
                {
                    _floor.transform.SetParent(_playerObject.transform, true);
                    // Each move removes a child from the root, so i is stepped back to read the
                    // child that shifted into this index.
                    i -= 1;
                }
            }
            // Moving the marker to the origin carries all floors with it and centres the map on
            // the player's position.
            _playerObject.transform.localPosition = new Vector3(0, 0, 0);
        }

        /// <summary>
        /// Load up a room data
        /// </summary>
        private void LoadRoom()
        {
            // Restores the saved state of every room on the current floor. Room i has key i + 1 in
            // roomFloors; a missing key leaves floor null.
            for (int i = 0; i < _horizontalRooms * _verticalRooms; i++)
            {
                string floor = string.Empty;
                roomFloors.TryGetValue(i + 1, out floor);

                if (floor == _currentFloor)
                {
                    // Saved room files live under the persistent data path. The name is the map id
                    // followed by the 1-based room number passed through Utils.FillString with "0"
                    // and 2, with a ".lune" extension.
                    string path = (Application.persistentDataPath + "/" + _mapController.getCurrentMap() + Utils.FillString(((i + 1).ToString()), "0", 2));

                    if (File.Exists(path + ".lune"))
                    {
                        UpdateSwitch(SaveLoad.Load<SerializableRoom>(_mapController.getCurrentMap() + Utils.FillString(((i + 1).ToString()), "0", 2), ".lune"), i);
                    }
                    else
                    {
                        // Without a save file, the state comes from _mapController.RequestRoom and
                        // is applied to the current room's index rather than to room i.
                        UpdateSwitch(_mapController.RequestRoom(), _mapController.getCurrentRoom());
                    }

                    if (showElements)
                    {
                        // Collected items come from RequestItems for each room, and UpdateElement
                        // filters them to room i.
                        UpdateElement(_mapController.RequestItems(), i);
                    }

                    UpdateCheckpoints(i);
                }                
            }
        }

        /// <summary>
        /// Sets checkpoint sprites from the last checkpoint reached, but only when that
        /// checkpoint's room is roomNumber. Every listed checkpoint dot, in any room, then gets the
        /// active sprite if it sits at the checkpoint's position and the state is Active, and the
        /// inactive sprite otherwise.
        /// </summary>
        private void UpdateCheckpoints(int roomNumber)
        {
            CheckpointStateSerializable lc = GM._MapController.lastCheckpoint;

            int nActualRoomNumber = roomNumber;

            // Column and row of the room in the grid, each plus one; the integer division already
            // truncates, so CeilToInt leaves the value unchanged.
            int roomNumberWidth = Mathf.FloorToInt(nActualRoomNumber % _horizontalRooms) + 1;
            int roomNumberheight = Mathf.CeilToInt(nActualRoomNumber / _horizontalRooms) + 1;

            // gridH and gridV are the room's last tile column and row. Positions are relative to
            // the room centre: xPos -7 to 7 spans the first to last column, and yPos -4 to 4 spans
            // the last to first row. Example with _horizontalRooms 3, room 4, xPos 0, yPos 0:
            // gridH 29 and gridV 17 give (22 * 128, 13 * 128). Dots match when Utils.V3Equal finds
            // their local position equal to this within 0.0001.
            float gridH = 15 * roomNumberWidth - 1;
            float gridV = 9 * roomNumberheight - 1;

            if (lc.roomNumber == nActualRoomNumber)
            {
                Vector3 pos = new Vector3(((gridH + (lc.xPos - 7.0f)) * 128f), ((gridV - (lc.yPos + 4.0f)) * 128f), 0);

                for (int i = 0; i < _Checkpoints.Count; i++)
                {
                    if (Utils.V3Equal(_Checkpoints[i].transform.localPosition, pos, 0.0001f) && lc.State == CheckpointState.Active)
                    {
                        _Checkpoints[i].GetComponent<UI::Image>().sprite = _checkpointActive;
                    }
                    else
                    {
                        _Checkpoints[i].GetComponent<UI::Image>().sprite = _checkpointInactive;
                    }
                }
            }
        }

        /// <summary>
        /// Update the switch of the current room
        /// </summary>
        private void UpdateSwitch(SerializableRoom room, int roomNumber)
        {
            // Rooms that are not on the current floor are not found and are skipped. Each saved
            // switch is located among the room's dots by a name containing "switch", taken from
            // the instantiated prefab's name, and by position.
            int roomNumberWidth = Mathf.FloorToInt(roomNumber % _horizontalRooms) + 1;
            int roomNumberheight = Mathf.CeilToInt(roomNumber / _horizontalRooms) + 1;

            float gridH = 15 * roomNumberWidth - 1;
            float gridV = 9 * roomNumberheight - 1;

            Transform roomObj = _currentFloorObject.transform.FindChild(roomNumber.ToString());

            if (roomObj != null)
            {
                for (int j = 0; j < room.switches.Length; j++)
                {
                    Vector3 pos = new Vector3(((gridH + room.switches[j].xPos - 7.0f) * 128f), ((gridV - (room.switches[j].yPos + 4.0f)) * 128f), 0);

                    foreach (Transform dot in roomObj)
                    {
                        if (dot.gameObject.name.Contains("switch") && Utils.V3Equal(dot.localPosition, pos, 0.0001f))
                        {
                            if (room.switches[j].isActive)
                            {
                                dot.gameObject.GetComponent<UI::Image>().sprite = _switchOn; //set switch to on
                            }
                            else
                            {
                                dot.gameObject.GetComponent<UI::Image>().sprite = _switchOff; //set switch to off
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hide the collected elements of the current room
        /// </summary>
        private void UpdateElement(SerializableItem items, int roomNumber)
        {
            // Hides the dot of each item collected in this room of this map, found by a name
            // containing "element" and by position; nothing in this class activates those dots
            // again.
            int roomNumberWidth = Mathf.FloorToInt(roomNumber % _horizontalRooms) + 1;
            int roomNumberheight = Mathf.CeilToInt(roomNumber / _horizontalRooms) + 1;

            float gridH = 15 * roomNumberWidth - 1;
            float gridV = 9 * roomNumberheight - 1;

            Transform roomObj = _currentFloorObject.transform.FindChild(roomNumber.ToString());

            if (roomObj != null)
            {
                for (int j = 0; j < items.collectibles.Length; j++)
                {
                    // Only the items picked in this room of this map.
                    if (items.collectibles[j].room != roomNumber.ToString() || items.collectibles[j].map != _mapController.getCurrentMap())
                        continue;
                    Vector3 pos = new Vector3(((gridH + items.collectibles[j].xPos - 7.0f) * 128f), ((gridV - (items.collectibles[j].yPos + 4.0f)) * 128f), 0);

                    foreach (Transform dot in roomObj)
                    {
                        if (dot.gameObject.name.Contains("element") && Utils.V3Equal(dot.localPosition, pos, 0.0001f))
                        {
                            dot.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Put the player in the correct room and position
        /// </summary>
        void RepositionPlayer(Nullable<Vector3> playerFakePos = null, int room = 0)
        {
            // Places the marker at the player's room-relative position inside the player's room,
            // with the same grid formula as UpdateCheckpoints. When playerFakePos is given, only
            // its presence matters: the room becomes room, while the position still comes from
            // GetPlayerPosition.
            Vector3 playerPos = GameManager.instance.GetPlayerPosition();
            int currentRoom = _mapController.getCurrentRoom();

            if (playerFakePos != null)
            {
                currentRoom = room;
            }

            int roomNumberWidth = Mathf.FloorToInt(currentRoom % _horizontalRooms) + 1;
            int roomNumberheight = Mathf.CeilToInt(currentRoom / _horizontalRooms) + 1;

            float gridH = 15 * roomNumberWidth - 1;
            float gridV = 9 * roomNumberheight - 1;

            _playerObject.transform.localPosition = new Vector3(((gridH + playerPos.x - 7.0f) * 128f), ((gridV - (playerPos.y + 4.0f)) * 128f), 0);
        }

        /// <summary>
        /// Return the player to the starting floor
        /// </summary>
        void ChooseFloor()
        {
            // The player's room index is 0-based, so one is added to get the roomFloors key. If
            // the room has no entry, TryGetValue sets _currentFloor to null and nothing else
            // changes.
            int room = _mapController.getCurrentRoom() + 1;

            if (roomFloors.TryGetValue(room, out _currentFloor))
            {
                _startingFloor = _currentFloor;

                // change position of player too ---------
                foreach (Transform tile in transform)
                {
                    if (tile.name == _currentFloor) //change player to the neccessary layer
                    {
                        // Parented without keeping the world position, so the marker keeps its
                        // local values under the floor until RepositionPlayer places it.
                        _playerObject.transform.SetParent(tile, false);
                    }
                }

                SetFloor();
            }
        }

        /// <summary>
        /// Activates Background, Interface and the current floor, hides every other floor, and
        /// reloads room state for the floor shown. It walks the minimap root, so it finds floors
        /// only before RepositionRooms moves them under the marker.
        /// </summary>
        void SetFloor()
        {
            // change current sprite (hide current floor object) and set current floor to the new value
            foreach (Transform floor in transform)
            {
                if (floor.gameObject == _playerObject)
                {
                    continue;
                }

                if (floor.name == "Background" || floor.name == "Interface")
                {
                    floor.gameObject.SetActive(true);
                }
                else if (floor.name != _currentFloor)
                {
                    floor.gameObject.SetActive(false);
                }
                else
                {
                    _currentFloorObject = floor.gameObject;
                    _currentFloorObject.SetActive(true);

                    LoadRoom();
                }
            }
        }

        /// <summary>
        /// Change the current floor of the minimap
        /// </summary>
        /// <param name="right">True to go to the previous floor, false to go to the next one</param>
        public void ChangeFloor(bool right)
        {
            // Finds the current floor's index in floors, falling back to 0 if it is absent, and
            // steps one back when right is true or one forward otherwise. The floor changes only
            // if the target exists and holds a visited room. The loop walks the marker's children,
            // where the floors sit between Show and Hide.
            int index = 0;

            for (int i = 0; i < floors.Count; i++)
            {
                if (floors[i] == _currentFloor)
                {
                    index = i;
                    break;
                }
            }

            index = right ? index - 1 : index + 1;

            if (index >= 0 && index < floors.Count && FloorEnabled(floors[index]) && index >= 0 && index < floors.Count)
            {
                _currentFloor = floors[index];

                // change current sprite (hide current floor object) and set current floor to the new value
                foreach (Transform floor in _playerObject.transform)
                {
                    if (floor.gameObject == _playerObject)
                    {
                        continue;
                    }

                    // The fake marker is a child of the marker too, so it stays active along with
                    // Background and Interface.
                    if (floor.name == "Background" || floor.name == "Interface" || floor.name == "FakePlayer")
                    {
                        floor.gameObject.SetActive(true);
                    }
                    else if (floor.name != _currentFloor)
                    {
                        floor.gameObject.SetActive(false);
                    }
                    else
                    {
                        _currentFloorObject = floor.gameObject;
                        _currentFloorObject.SetActive(true);

                        LoadRoom();

                        // Both markers are visible only on the floor that held the player when the
                        // map opened.
                        if (_currentFloor == _startingFloor)
                        {
                            playerImage.enabled = true;
                            playerFake.GetComponent<UI::Image>().enabled = true;
                        }
                        else
                        {
                            playerImage.enabled = false;
                            playerFake.GetComponent<UI::Image>().enabled = false;
                        }

                        SelectRooms();
                        UpdateFocusFloor();
                    }
                }
            }
        }

        /// <summary>
        /// Adds one floor label under the Interface object, stacked 22 units per label: with two
        /// labels already listed, the new one gets offsets of -44. Only the current floor's label
        /// is styled here; the others keep the prefab's look.
        /// </summary>
        private void InsertFloor(string floor)
        {
            float y = -22;

            GameObject floorObject = Instantiate(floorPF, Vector3.zero, transform.rotation);
            UI::Text txt = floorObject.GetComponent<UI::Text>();
            txt.text = floor;

            floorObject.transform.SetParent(_interfaceObject.transform, false);

            if(floor == _currentFloor)
            {
                txt.color = Color.white;
                txt.fontSize = 15;
            }

            floorObject.GetComponent<RectTransform>().offsetMin = new Vector2(0, y * floorsList.Count);
            floorObject.GetComponent<RectTransform>().offsetMax = new Vector2(0, y * floorsList.Count);

            floorsList.Add(floorObject);
        }

        /// <summary>
        /// Returns true if the current floor is enabled on the minimap
        /// </summary>
        bool FloorEnabled(string floor)
        {
            // Scans the visited list for a room of the current map whose floor is the one asked
            // for; visited room numbers are 0-based, matching the +1 lookup key. An empty list
            // gives false.
            for (int i = 0; i < _mapController.getVisitedRooms()._visitedRooms.Count; i++)
            {
                VisitedRooms vr = _mapController.getVisitedRooms()._visitedRooms[i];

                string floorOfRoom;
                if (vr.mapNumber == Int32.Parse(_mapController.getCurrentMap()) && roomFloors.TryGetValue(vr.roomNumber + 1, out floorOfRoom) && floorOfRoom == floor)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Zoom in the map
        /// </summary>
        /// <param name="valuePressed">Amount of the zoom input</param>
        /// <param name="type">Source of the zoom input</param>
        public void ZoomIn(float valuePressed, InControl.BindingSourceType type)
        {
            // Mouse input gets an extra 0.5. The uniform scale of the marker, and so of every
            // floor under it, grows by zoomSpeed times the input and is capped at 0.2. Example:
            // scale 0.15, zoomSpeed 0.02 and mouse value 1 give 0.15 + 0.02 * 1.5 = 0.18. At 0.2
            // or above, nothing changes.
            Vector3 scale = _playerObject.transform.localScale;

            if (type == InControl.BindingSourceType.MouseBindingSource)
            {
                valuePressed += 0.5f;
            }

            if (scale.x < 0.2f)
            {
                if (scale.x + (zoomSpeed * valuePressed) > 0.2f)
                {
                    _playerObject.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                }
                else
                {
                    _playerObject.transform.localScale = new Vector3(scale.x + (zoomSpeed * valuePressed), scale.y + (zoomSpeed * valuePressed), scale.z + (zoomSpeed * valuePressed));
                }
            }
        }

        /// <summary>
        /// Zoom out the map
        /// </summary>
        /// <param name="valuePressed">Amount of the zoom input</param>
        /// <param name="type">Source of the zoom input</param>
        public void ZoomOut(float valuePressed, InControl.BindingSourceType type)
        {
            // Mirrors ZoomIn with a lower limit of 0.1: from 0.11, a step of 0.03 would give 0.08,
            // so the scale is set to 0.1 instead.
            Vector3 scale = _playerObject.transform.localScale;

            if (type == InControl.BindingSourceType.MouseBindingSource)
            {
                valuePressed += 0.5f;
            }

            if (scale.x > 0.1f)
            {
                if (scale.x - (zoomSpeed * valuePressed) < 0.1f)
                {
                    _playerObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                }
                else
                {
                    _playerObject.transform.localScale = new Vector3(scale.x - (zoomSpeed * valuePressed), scale.y - (zoomSpeed * valuePressed), scale.z - (zoomSpeed * valuePressed));
                }
            }
        }

       /// <summary>
       /// Ends a mouse drag. The marker goes back to the minimap root at sibling index 1, whatever
       /// remains under the pivot, such as the fake marker, moves under the marker with world
       /// positions kept, and the pivot is destroyed. Nothing happens when no drag is in progress.
       /// </summary>
       public void CleanPivot()
       {
           if (mapPivot != null)
           {
               // SetParent keeps the world position here, so the map stays where the drag left it.
               _playerObject.transform.SetParent(transform);
               _playerObject.transform.SetSiblingIndex(1);

               foreach (Transform t in mapPivot.transform)
               {
                   t.SetParent(_playerObject.transform, true);
               }

               Destroy(mapPivot);
               mapPivot = null;
           }
       }

        public void MouseDown(Vector3 mousePosition)
        {
            mouseDownPosition = mousePosition;            
        }

        public void MouseUp()
        {
            CleanPivot();
        }

        /// <summary>
        /// Pans the map with the mouse. The first call after a release creates a pivot at the
        /// cursor's world point with the marker's rotation and scale, then moves both markers under
        /// it with world positions kept, so moving the pivot drags the map. Later calls move the
        /// pivot 40% of the way toward the cursor each time, for example from x 0 toward 10 gives
        /// 4, and only when CanMoveMouse allows that direction.
        /// </summary>
        public void Move(Vector3 position)
        {
            Vector3 positionOriginal = position;
            position = Camera.main.ScreenToWorldPoint(position);

            if (mapPivot == null)
            {
                mapPivot = new GameObject("MapPivot");
                mapPivot.transform.SetParent(transform, false);

                mapPivot.transform.localRotation = _playerObject.transform.localRotation;
                mapPivot.transform.localScale = _playerObject.transform.localScale;

                mapPivot.transform.position = position;
                mapPivot.transform.SetSiblingIndex(1);

                _playerObject.transform.SetParent(mapPivot.transform, true);

                playerFake.transform.SetParent(mapPivot.transform, true);
            }
            else
            {
                Vector3 newMapPivotPos = Vector3.Lerp(mapPivot.transform.position, position, 0.4f);

                if (CanMoveMouse(positionOriginal))
                {
                    mapPivot.transform.position = newMapPivotPos;
                }
            }
        }

        /// <summary>
        /// Turns the drag into a direction of -1, 0 or 1 per axis by comparing the raw position
        /// given to Move with the one MouseDown stored, then asks CanMove.
        /// </summary>
        bool CanMoveMouse(Vector3 position)
        {
            Vector2 values = Vector2.zero;

            //X
            if (position.x > mouseDownPosition.x)
            {
                values.x = 1;
            }
            else if (position.x < mouseDownPosition.x)
            {
                values.x = -1;
            }

            //Y
            if (position.y > mouseDownPosition.y)
            {
                values.y = 1;
            }
            else if (position.y < mouseDownPosition.y)
            {
                values.y = -1;
            }

            return CanMove(values);
        }

        /// <summary>
        /// Converts a world point to screen pixels through Camera.main and tests it against the
        /// canvas pixel rect, allowing an inverted rect.
        /// </summary>
        bool isPointInsideCanvas(Vector3 position)
        {
            return rectParent.pixelRect.Contains(Camera.main.WorldToScreenPoint(position), true);
        }

        /// <summary>
        /// Allows movement when at least one active room of the current floor still has the
        /// relevant corner, nudged half a world unit outward, inside the canvas: left and up test
        /// the top-left corner, right and down the bottom-right. A diagonal needs both its vertical
        /// and horizontal test on the same room, and a zero direction matches no branch and gives
        /// false. Each room needs both corner markers, which GenerateRoom creates only when tiles 0
        /// and 134 hold code 7 or 10.
        /// </summary>
        bool CanMove(Vector2 values)
        {
            int rightVal = 0;

            foreach (Transform t in _currentFloorObject.transform)
            {
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }

                Vector3 bLeftTop = t.gameObject.GetComponent<RoomMinimapProperties>().boundLeftTop.transform.position;
                Vector3 bRightDown = t.gameObject.GetComponent<RoomMinimapProperties>().boundRightDown.transform.position;

                if (values.x != 0  && values.y != 0)
                {
                    if (values.y == 1 && isPointInsideCanvas(bLeftTop + (Vector3.up / 2)))
                    {
                        if (values.x == -1 && isPointInsideCanvas(bLeftTop + (Vector3.left / 2)))
                        {
                            rightVal += 1;
                        }
                        if (values.x == 1 && isPointInsideCanvas(bRightDown + (Vector3.right / 2)))
                        {
                            rightVal += 1;
                        }
                    }
                    else if (values.y == -1 && isPointInsideCanvas(bRightDown + (Vector3.down / 2)))
                    {
                        if (values.x == -1 && isPointInsideCanvas(bLeftTop + (Vector3.left / 2)))
                        {
                            rightVal += 1;
                        }
                        if (values.x == 1 && isPointInsideCanvas(bRightDown + (Vector3.right / 2)))
                        {
                            rightVal += 1;
                        }
                    }
           
                    continue;
                }

                if (values.x == -1)
                {
                    if (isPointInsideCanvas(bLeftTop + (Vector3.left / 2)))
                    {
                        rightVal += 1;
                        continue;
                    }
                }
                else if (values.x == 1)
                {
                    if (isPointInsideCanvas(bRightDown + (Vector3.right / 2)))
                    {
                        rightVal += 1;
                        continue;
                    }
                }
                else if (values.y == 1)
                {
                    if (isPointInsideCanvas(bLeftTop + (Vector3.up / 2)))
                    {
                        rightVal += 1;
                        continue;
                    }
                }
                else if (values.y == -1)
                {
                    if (isPointInsideCanvas(bRightDown + (Vector3.down / 2)))
                    {
                        rightVal += 1;
                        continue;
                    }
                }
            }

            if (rightVal == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pans by a step of (scale * scrollSpeed) squared world units per call, so the step grows
        /// with zoom: scale 0.1 and speed 15 give 2.25, and scale 0.2 gives 9. The marker carries
        /// the floors, z is set to 0, and the fake marker is moved to the same spot.
        /// </summary>
        public void Move(Vector2 values)
        {
            float scrollSpeedNormalized = _playerObject.transform.localScale.x * scrollSpeed * (_playerObject.transform.localScale.x * scrollSpeed);

            if (CanMove(values))
            {
                _playerObject.transform.position = new Vector3(_playerObject.transform.position.x + scrollSpeedNormalized * values.x, _playerObject.transform.position.y + scrollSpeedNormalized * values.y);
            
                playerFake.transform.position = _playerObject.transform.position; // position the player fake                
            }
        }
    }
}
