/*
 * Draws an editor grid the size of one 15 by 9 room and previews blocks from a tile-map JSON
 * resource. OnDrawGizmos runs whenever the editor draws gizmos; without a resource or with
 * stage.drawDebug off it destroys the preview parent, otherwise it calls LoadMap and draws grid
 * lines centred on the origin. LoadMap resets the counters, replaces the GridEditor object, parses
 * the JSON, splits the first layer's tiles into rooms and spawns blockPF for each tile of value 10
 * in the requested room.
 */
using System.Collections.Generic;
using Keen.Utils;
using UnityEngine;
using System;
using Newtonsoft.Json;

namespace Keen.Utils {
    public class GridEditor : MonoBehaviour {
        public StageController stage;
        public GameObject blockPF;

        private string mapJson;
        private RootObject currentMap;
        private List<int> mapTiles;
        private int _totalMapTiles = 0;
        private int _totalMapCols = 0;
        private int _totalRoomsHorizontal = 0;
        private int[,] _roomTiles;
        private UnityEngine.Object _resource;

        private int _totalRooms;
        private GameObject _parent;
        private int _columns = 15;
        private int _rows = 9;
        /// <summary>
        /// Equals _columns times _rows, so all three must change together.
        /// </summary>
        private int _totalTilesEachRoom = 135;
        private List<int> _EmptyRooms = new List<int>();

        // Use this for initialization
        void Start() {

        }

        // Update is called once per frame
        void Update() {

        }

        void OnDrawGizmos() {
            if(!isMapValid() || !stage.drawDebug) {
                if(_parent)
                    DestroyImmediate(_parent);
                return;
            }

            // With -1, LoadMap returns at its room range check, so the parent is recreated but no
            // blocks are spawned.
            int currentRoom = -1;

            LoadMap(currentRoom);

            // For 9 rows, y runs from -4 to 5, giving 10 lines from -4.5 to 4.5 that bound the
            // rows; the 15 columns likewise give 16 lines from -7.5 to 7.5.
            for(float y = -(_rows / 2f) + 0.5f; y < (_rows / 2f) + 1.5f; y++) {
                Gizmos.DrawLine(new Vector3(-(_columns / 2f), y - 0.5f, 0), new Vector3(_columns / 2f, y - 0.5f, 0));
            }
            for(float x = -(_columns / 2f) + 0.5f; x < (_columns / 2f) + 1.5f; x++) {
                Gizmos.DrawLine(new Vector3(x - 0.5f, -_rows / 2f, 0), new Vector3(x - 0.5f, _rows / 2f, 0));
            }
        }

        void Clear() {
            _totalMapTiles = 0;
            _totalMapCols = 0;
            _totalRoomsHorizontal = 0;

            _EmptyRooms.Clear();
        }

        void LoadMap(int room) {

            Clear();

            mapJson = string.Empty;
            _parent = GameObject.Find("GridEditor");
            if(_parent != null)
                DestroyImmediate(_parent);

            _parent = new GameObject("GridEditor");

            if(_resource != null) {

                mapJson = ((TextAsset)_resource).text;

                currentMap = JsonConvert.DeserializeObject<RootObject>(mapJson);
                mapTiles = currentMap.layers[0].data;

                _totalMapTiles = mapTiles.Count;
                _totalMapCols = currentMap.layers[0].width;

                int currentRoom = 0;
                int xTile = 0;
                int yTile = 0;

                // Integer division: rooms are counted from whole blocks of 135 tiles.
                _totalRooms = _totalMapTiles / _totalTilesEachRoom;

                if(room < 0 || room >= _totalRooms) return;

                _totalRoomsHorizontal = _totalMapCols / _columns;

                _roomTiles = new int[_totalRooms, _totalTilesEachRoom];

                for(int i = 0; i < _totalMapTiles; i++) {

                    xTile = i % _totalMapCols;
                    yTile = Mathf.FloorToInt(i / _totalMapCols);

                    //Current Room
                    currentRoom = (xTile / _columns) + ((yTile / _rows) * _totalRoomsHorizontal);

                    //Current Tile of Current Room
                    var currentTile = xTile + ((yTile % _rows) * _columns) - ((currentRoom % _totalRoomsHorizontal) * _columns);

                    // A room whose top-left tile is 0 is marked empty; tiles arrive in row order,
                    // so that tile comes before the rest of its room, which is then skipped.
                    if(currentTile == 0 && mapTiles[i] == 0)
                        _EmptyRooms.Add(currentRoom);

                    if(!_EmptyRooms.Contains(currentRoom)) {
                        _roomTiles[currentRoom, currentTile] = mapTiles[i];
                    }
                }

                for(int i = 0; i < _totalTilesEachRoom; i++) {
                    int x = Mathf.FloorToInt(i % _columns);
                    // Row 0 of the room becomes the top, y 8; i 16 gives x 1, y 7 and a block at
                    // (-6, 3).
                    int y = (_rows - 1) - Mathf.CeilToInt(i / _columns);
                    if(_roomTiles[room, i] == 10) {
                        GameObject block = Instantiate(blockPF, new Vector3(x - (_columns / 2), y - (_rows / 2), 0), Quaternion.identity);
                        block.transform.SetParent(_parent.transform);
                    }
                }
            }
        }

        bool isMapValid() {
            return _resource != null;
        }
    }
}
