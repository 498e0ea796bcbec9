/*
 * Tracks every interactive object of the loaded room in typed lists and resolves the player's
 * contact with doors, collectibles, switches, checkpoints and the map's final object. Loaders
 * register objects through the Add methods, and Clear empties the lists before the next room.
 * Interactions read these shared lists: doors open when no enemy is active and every switch
 * pointing at them is on, switches open doors by group or by order, and picked collectibles go to
 * ItemsManager. Room state is captured into SerializableRoom for saves and checkpoints, and
 * mission stats are written to the save at checkpoints and at the end.
 */
using UnityEngine;
using System.Collections;
using Keen.Utils;
using Keen.SaveLoad;
using System.Collections.Generic;
using Keen.Sound;
using Keen.Element;
using Keen.Enemy;
using System;
using Keen.Screen;
using DG.Tweening;

namespace Keen.Map
{

	public class InteractionsManager : MonoBehaviour
	{

		/// <summary>
		/// Index of the next switch expected in a sequential puzzle, or -1 once the sequence is
		/// solved.
		/// </summary>
		private int _nextSwitch = 0;
		private MapController _mapController;

		public HUD.ItemsManager _itemManager;

		private GameManager GM;

		public HUD.HUDController _HUDController;

		public static InteractionsManager instance = null;              //Static instance of InteractionsManager which allows it to be accessed by any other script.


		private List<CheckpointElement> _checkpoints = new List<CheckpointElement>();
		private List<SecretElement> _secrets = new List<SecretElement>();
		/// <summary>
		/// Every registered object; getObject, hasBlock and GetBlockProperties search only this
		/// list, and Clear destroys its elements.
		/// </summary>
		private List<ObjectProperties> _objectsProperties = new List<ObjectProperties>();
		private List<ObjectProperties> _doorsProperties = new List<ObjectProperties>();
		private List<ObjectProperties> _enemiesProperties = new List<ObjectProperties>();
		private List<ObjectProperties> _switchesProperties = new List<ObjectProperties>();
		private List<ObjectProperties> _collectibleProperties = new List<ObjectProperties>();
		private List<ObjectProperties> _floorProperties = new List<ObjectProperties>();
		private List<TriggerState> _triggers = new List<TriggerState>();

		/// <summary>
		/// Room snapshots kept across room changes; an activated checkpoint copies this list.
		/// </summary>
		public List<SerializableRoom> _Rooms = new List<SerializableRoom>();

		/// <summary>
		/// InteractWithFinal shows the CloseDialog overlay on its first call and acts only on later
		/// calls; Clear sets this back to true.
		/// </summary>
		private bool firstDialogue=true;


		void Awake()
		{
		   
			
			// GM is read before the singleton check; for a duplicate, Destroy is deferred, so the
			// rest of Awake still runs on it.
			GM = GameManager.instance;


	        //Check if instance already exists
	        if (instance == null)
	        {
	            //if not, set instance to this
	            instance = this;
	        }
	        //If instance already exists and it's not this:
	        else if (instance != this)
	        {
	            //Then destroy this. This enforces our singleton pattern, meaning there can only ever be one instance of an InteractionsManager.
	            Destroy(gameObject);    
	        }


	        // A manager is created here only when none was assigned; hasKey repeats the same lazy
	        // creation.
	        if (_itemManager == null) {
				_itemManager = new HUD.ItemsManager ();
	        }
			_mapController = GameObject.Find ("MapController").GetComponent<MapController> ();

			// _HUDController must be assigned before Awake, because it is used here
			// unconditionally.
			_HUDController.SetLives (GamePrefs.currentHealth);

		}


		public void Clear(){
			// Elements are destroyed only through _objectsProperties; the typed lists below are
			// emptied without destroying anything.
			for (var i = 0; i < _objectsProperties.Count; i++) {
				Destroy (_objectsProperties [i].element);
			}
			_HUDController._tipsController.HideSecretTip ();
			_objectsProperties.Clear ();
			_doorsProperties.Clear ();
			_enemiesProperties.Clear ();
			_switchesProperties.Clear ();
			_checkpoints.Clear ();
			_collectibleProperties.Clear ();
			firstDialogue = true;
			// Resetting to 0 restarts any sequential switch puzzle for the new room.
			_nextSwitch = 0;
		}

		public void DeactivateBlock(float x, float y){
			for (var i = 0; i < _objectsProperties.Count; i++) {
				if (_objectsProperties[i].type == "block") {
					// Positions are compared with exact float equality, and every matching block
					// is deactivated, not just the first.
					if (_objectsProperties [i].element.transform.position.x == x) {
						if (_objectsProperties [i].element.transform.position.y == y) {
							_objectsProperties [i].element.SetActive (false);
						}
					}
				}
			}
		}

		public bool hasKey(string map){
			// In debug mode every locked door counts as unlocked.
			if (GamePrefs.DebugMode)
				return true;

			if (_itemManager == null) {
				_itemManager = new HUD.ItemsManager ();
			}
			return _itemManager.hasKey (map);
		}

		public bool VerifyDoors(){
			bool resp = false;

			bool doorChange = false;
			// A collectible that carries door_change means some door waits on a pickup, which
			// blocks the automatic opening below.
			for (var i = 0; i < _collectibleProperties.Count; i++) {
				if (_collectibleProperties [i].obj.properties.door_change != null) {
					doorChange = true;
				}
			}

			// Doors with gid "5" open here only when the room has no switches, no active enemies
			// and no pickup tied to a door; the return value reports whether that held, even when
			// no door exists.
			if (_switchesProperties.Count == 0 && ActiveEnemies()==0 && !doorChange) {
				resp = true;
				for (var i = 0; i < _doorsProperties.Count; i++) {
					if (_doorsProperties [i].obj.gid == "5") {
						_doorsProperties [i].element.GetComponent<DoorBehaviour> ().OpenDoor (true);
					}
				}
			}
			return resp;
		}

		public void DestroyEnemy(GameObject enemy){
			// Only the first entry holding this GameObject is marked inactive, and it stays in the
			// list.
			for (var i = 0; i < _enemiesProperties.Count; i++) {
				if (_enemiesProperties [i].element == enemy) {
					_enemiesProperties [i].element.GetComponent<EnemyBehaviour> ().isActive = false;
					break;
				}
			}
			// Opening doors after the last enemy still goes through DoorCanOpen, so doors tied to
			// unfinished switches stay shut.
			if (ActiveEnemies () == 0) {
				for (var i = 0; i < _doorsProperties.Count; i++) {
					if (_doorsProperties[i].obj != null && _doorsProperties [i].obj.gid == "5" && DoorCanOpen (_doorsProperties[i].obj.properties.id)) {
						_doorsProperties [i].element.GetComponent<DoorBehaviour> ().OpenDoor (true);
					}
				}
			}
		}



		/// <summary>
		/// Returns 0 when the door is closed, and -1 once a room change, board change or the final
		/// sequence has handled the interaction.
		/// </summary>
		public int InteractWithDoor(ObjectProperties lastObjectFound, Vector3 currentPos){
			if (!lastObjectFound.element.GetComponent<DoorBehaviour> ().isDoorOpen ()) {
				return 0;					
			}

			Properties p = lastObjectFound.obj.properties;

			if (p.final != "true") {
				if (p.to_board == null || p.to_board == string.Empty ) { //door inside room

					int nextRoom = 0;

					// The offsets turn the world position into a grid cell whose edges are rows 0
					// and 8 and columns 0 and 14; for example, a door at (7, 0) gives row 4 and
					// column 14, so the next room is the current room plus 1.
					GamePrefs.lastRow = (int)lastObjectFound.element.transform.position.y + 4;
					GamePrefs.lastCol = (int)lastObjectFound.element.transform.position.x + 7;

					// The top and bottom edges move by a whole row of rooms,
					// _totalRoomsHorizontal; a door on none of the four edges leaves nextRoom at
					// 0.
					if (GamePrefs.lastRow == 8) {
						nextRoom = _mapController.getCurrentRoom() - _mapController._totalRoomsHorizontal;	
					}
					else if (GamePrefs.lastRow == 0) {
						nextRoom = _mapController.getCurrentRoom() + _mapController._totalRoomsHorizontal;
					}
					else if (GamePrefs.lastCol == 14) {
						nextRoom = _mapController.getCurrentRoom()+1;
					}
					else if (GamePrefs.lastCol == 0) {
						nextRoom = _mapController.getCurrentRoom()-1;	
					}

					// The room passed is nextRoom plus one, the same plus one that SaveCurrentRoom
					// uses for room keys.
					_mapController.ChangingRoom (string.Empty, nextRoom+1, currentPos,lastObjectFound.element.transform.position);
					return -1;
				} 
			} 

			// A set to_board moves to that board and must parse as an int; this applies to final
			// doors as well.
			if (!string.IsNullOrEmpty(p.to_board)) {
				GamePrefs.lastRow = (int)lastObjectFound.element.transform.position.y + 4;
				GamePrefs.lastCol = (int)lastObjectFound.element.transform.position.x + 7;
				_mapController.ChangingRoom (string.Empty, int.Parse (lastObjectFound.obj.properties.to_board), currentPos,lastObjectFound.element.transform.position);
				return -1;
			} 
			else if (_mapController.getCurrentRoom () >= 1 && p.final != "true") {
				GamePrefs.lastRow = (int)lastObjectFound.element.transform.position.y + 4;
				GamePrefs.lastCol = (int)lastObjectFound.element.transform.position.x + 7;
				if (!_mapController._roomLoaded && firstDialogue) {
					firstDialogue = false;
					Director.ShowOverlay("CloseDialog");
					return -1;
				} else {
					_mapController.LoadMap (string.Empty, _mapController.getCurrentRoom ());
				}

				return -1;
			}
			else if (p.final == "true") {
				
				InteractWithFinal ();

				return -1;
			}

			return 0;
		}

		/// <summary>
		/// The door result is passed through for doors; everything else, a handled collectible
		/// included, yields -1.
		/// </summary>
		public int Interact(ObjectProperties lastObjectFound, Vector3 currentPos){
			if(lastObjectFound.obj != null)
			{
				if (CheckType.isDoorType (lastObjectFound.obj.gid)) {
					return InteractWithDoor(lastObjectFound, currentPos);
				}
				if (CheckType.isCollectibleType (lastObjectFound.obj.gid)){
					InteractWithCollectible (lastObjectFound.element);
				}
			}

			return -1;
		}

		public void InteractWithSecret(GameObject go){
			SecretElement secret = go.GetComponent<SecretElement> ();
			secret.ShowSecret ();
		}

		public void InteractWithCheckpoint(GameObject go){
			CheckpointElement checkpoint = go.GetComponent<CheckpointElement> ();

			// Lives are restored from GamePrefs.currentHealth on every checkpoint touch, whether
			// the checkpoint activates or is only passed.
			GM.GetPlayerScript().SetLives(GamePrefs.currentHealth);

			// When SetCheckpointState returns true, the activation sound and flash play; otherwise
			// the pass versions play.
			if (checkpoint.SetCheckpointState (CheckpointState.Active)) {
				SoundManager.instance.PlaySound (GM.CheckpointActivationSFX, false);
				Hashtable hash = new Hashtable ();
				hash.Add ("Name","CheckpointActivate");
				Director.ShowOverlay ("FlashScreen", hash);
			} else {
				Hashtable hash = new Hashtable ();
				hash.Add ("Name","CheckpointPass");
				Director.ShowOverlay ("FlashScreen", hash);
				SoundManager.instance.PlaySound (GM.CheckpointPassingSFX, false);
			}

			// IndexOf gives -1 when currentCheckpoint is not in the list, and the indexer below
			// then throws.
			int idx = _mapController._Checkpoints._Checkpoints.IndexOf (checkpoint.currentCheckpoint);

			// The checkpoint first gets a copy of the stored rooms, and then the live state of the
			// current room is applied on top of it.
			_mapController._Checkpoints._Checkpoints[idx].checkpointsRooms = new List<SerializableRoom>(_Rooms);

			_mapController._Checkpoints._Checkpoints[idx].UpdateRooms(GetSerializableRoom());

			_mapController.lastCheckpoint = _mapController._Checkpoints._Checkpoints[idx];

			// Every other registered checkpoint is toggled, whatever its current state.
			for (var i = 0; i < _checkpoints.Count; i++) {
				if (_checkpoints [i].gameObject != go) {
					_checkpoints [i].GetComponent<CheckpointElement>().ToggleState ();
				}
			}
			_mapController._Checkpoints.ResetAll (checkpoint.currentCheckpoint);

			// UpdateMissionStats saves the game, and the checkpoint list is then saved separately.
			UpdateMissionStats ();
	

			SaveLoadManager.Save("checkpoints",_mapController._Checkpoints,".lune");
		}

		public void InteractWithCollectible(GameObject go){

			// Checkpoints and secrets are handled by their own methods, so they are skipped here.
			CheckpointElement c = go.GetComponent<CheckpointElement> ();
			SecretElement s = go.GetComponent<SecretElement> ();
			if (c != null || s != null) {
				return;
			}

			go.GetComponent<CollectibleBehaviour> ().Picked ();

			ObjectProperties obj = getObject (go);
			_itemManager.AddItem (obj);

			// A door opens here only when its id equals the pickup's door_change and DoorCanOpen
			// agrees.
			if (obj != null) {
				for (var i = 0; i < _doorsProperties.Count; i++) {
					if (_doorsProperties[i].obj!=null &&_doorsProperties [i].obj.gid == "5" && obj.obj.properties.door_change== _doorsProperties[i].obj.properties.id && DoorCanOpen (_doorsProperties[i].obj.properties.id)) {
						_doorsProperties [i].element.GetComponent<DoorBehaviour> ().OpenDoor (true);
					}
				}
			}
		}

		public ObjectProperties getObject(GameObject go){
			// Linear search by reference; returns null when the GameObject was never registered
			// with AddObject.
			for (var i = 0; i < GetObjects ().Count; i++) {
				if (GetObjects () [i].element == go) {
					return GetObjects () [i];
				}
			}

			return null;
		}

		/// <summary>
		/// Enemies stay in the list after they are destroyed, so only those whose isActive is still
		/// true are counted.
		/// </summary>
		public int ActiveEnemies(){
			int enemies = 0;
			for (var i = 0; i < _enemiesProperties.Count; i++) {
				EnemyBehaviour e = _enemiesProperties[i].element.GetComponent<EnemyBehaviour>();
				if (e.isActive) {
					enemies++;
				}
			}
			return enemies;
		}

		/// <summary>
		/// When the map has no stats yet, a new MapStats is added and the mission is not updated on
		/// this call; either way the game is saved.
		/// </summary>
		public void UpdateMissionStats(){
			MapStats map = GameSave.CurrentGame.GetMap (int.Parse(_mapController.getCurrentMap()));
			if (map == null) {
				GameSave.CurrentGame.AddMap (new MapStats (int.Parse(_mapController.getCurrentMap())));
			} else {
				MissionStats mission = GameSave.CurrentGame.GetMission (int.Parse(_mapController.getCurrentMap()));
				if (mission != null) {
					MissionsManager ms = MissionsManager.Instance;
					// The leading 0 and the false flag record progress without marking the mission
					// completed.
					mission.Update(0, ms.ElementsTaken, ms.Moved, ms.EnemyKilled, ms.PlayerDead, ms.PlayerDamaged,false, ms.Time);
				}
			}
			SaveLoadManager.SaveGame ();
		}

		public void SaveMissionFinal(bool completed){
			// The previous Completed value is copied to GamePrefs before the argument overwrites
			// it, so this order must stay.
			GamePrefs.MapCompleted = MissionsManager.Instance.Completed;
			MissionsManager.Instance.Completed = completed;
			Missions missionCompleted = MissionsManager.Instance.FinishMissions ();
			MapStats map = GameSave.CurrentGame.GetMap (int.Parse(_mapController.getCurrentMap()));
			if (map == null) {
				GameSave.CurrentGame.AddMap (new MapStats (int.Parse(_mapController.getCurrentMap())));
			} else {
				MissionStats mission = GameSave.CurrentGame.GetMission (int.Parse(_mapController.getCurrentMap()));
				if (mission != null) {
					MissionsManager ms = MissionsManager.Instance;
					mission.Update((int)missionCompleted, ms.ElementsTaken, ms.Moved, ms.EnemyKilled, ms.PlayerDead, ms.PlayerDamaged,completed,ms.Time);
				}
			}
			SaveLoadManager.SaveGame ();
		}

		public void SaveMissionCheckpoint(bool updateCheckpoint = true){
			// By default the checkpoint copy of the mission counters is refreshed first, and those
			// stored values, not the live ones, are written.
			if(updateCheckpoint)
				MissionsManager.Instance.UpdateCheckpoint ();
			MapStats map = GameSave.CurrentGame.GetMap (int.Parse(_mapController.getCurrentMap()));
			if (map == null) {
				GameSave.CurrentGame.AddMap (new MapStats (int.Parse(_mapController.getCurrentMap())));
			} else {
				MissionStats mission = GameSave.CurrentGame.GetMission (int.Parse(_mapController.getCurrentMap()));
				if (mission != null) {
					MissionsManager ms = MissionsManager.Instance.CheckpointInstance;
					mission.Update((int)ms.completedMissions, ms.ElementsTaken, ms.Moved, ms.EnemyKilled, ms.PlayerDead, ms.PlayerDamaged,ms.Completed,ms.Time);
				}
			}
			SaveLoadManager.SaveGame ();
		}

		void InteractWithFinal()
		{
			// Checkpoints are deleted and the final mission state is saved on every call,
			// including the first call that only shows the dialog.
			GM.DeleteCheckpoints ();
			SaveMissionFinal (true);

			// Only a later call moves on, and only from map 0, which loads map 1 at room 0.
			if (firstDialogue) {
				firstDialogue = false;

				Director.ShowOverlay("CloseDialog");

			} else {
				//Go to next scene
				if(int.Parse(_mapController.getCurrentMap()) == 0)
				{

					int nextLevel = int.Parse(_mapController.getCurrentMap()) + 1 ;
					_mapController.LoadMap(nextLevel.ToString(),0);
				}
			}
		}

		public void FinishWithDelay(float delayTime){
			// Invoke finds the method by name, so renaming InteractWithFinal stops the delayed
			// call without a compile error.
			Invoke ("InteractWithFinal",delayTime);
		}

		public void InteractWithSwitch(ObjectProperties lastObjectFound){
			// Switches do nothing while any enemy is active.
			if (ActiveEnemies () != 0) {
				return;
			}

			// A final switch starts the end sequence, and the switch logic below still runs.
			if (lastObjectFound.obj.properties.final == "true") {
				InteractWithFinal ();
			}

			lastObjectFound.element.GetComponent<SimpleSwitchBehaviour> ().ActivateSwitch (true,true);

			bool canOpen = true;
			string doorChange = lastObjectFound.obj.properties.door_change;

			string groupChange = lastObjectFound.obj.properties.group;
			// The door opens only when every gid "11" switch in the same group is activated; the
			// pressed switch was activated just above, so it passes.
			foreach(ObjectProperties element in _switchesProperties ){
				bool switchState = element.element.GetComponent<SimpleSwitchBehaviour> ().isSwitchActivated ();
				if (element.obj.gid == "11" && element.obj.properties.group == groupChange && !switchState) {
					canOpen = false;
					break;
				}

			}

			if (canOpen) {
				lastObjectFound.element.GetComponent<SimpleSwitchBehaviour> ().Completed ();
				// MapController is told which door id changed, and then every gid "5" door with
				// that id opens.
				_mapController.DoorOpened (doorChange);

				foreach (ObjectProperties element in _doorsProperties) {
					if (element.obj.gid == "5" && element.obj.properties.id == doorChange) {
						element.element.GetComponent<DoorBehaviour> ().OpenDoor (true);
					}
				}

			}	
		}


		public void InteractWithFinalBlock(){
			InteractWithFinal ();
		}

		/// <summary>
		/// Turns every switch off, shakes the camera, then flashes the pressed switch on and off
		/// once, waiting 0.2 s after each step.
		/// </summary>
		IEnumerator DeactivateSwitches (GameObject element, float WaitTime){
			bool state = true;
			for (var i = 0; i < _switchesProperties.Count; i++) {
				_switchesProperties[i].element.GetComponent<SimpleSwitchBehaviour> ().ActivateSwitch (false,false);
			}

			Camera.main.DOShakePosition (.3f, GameManager.instance.ShakeSwitchStrength,GameManager.instance.ShakeVibration);

			for (int i = 0; i < 2; i++) {
				element.GetComponent<SimpleSwitchBehaviour> ().ActivateSwitch (state, !state);
				state = !state;
				yield return new WaitForSeconds(0.2f);
			}
		}

		public void InteractWithSequentialSwitch(ObjectProperties lastObjectFound){

			// Ignored after the sequence is done, while any enemy is active, or on an already
			// active switch.
			if (_nextSwitch == -1 || ActiveEnemies()!=0 || lastObjectFound.element.GetComponent<SimpleSwitchBehaviour>().isActivated) {
				return;
			}

			// order must parse as an int; switches are expected in the order 0, 1, 2 and so on.
			int currentSwitch = int.Parse(lastObjectFound.obj.properties.order);
			string doorChange = lastObjectFound.obj.properties.door_change;

			// For example, with three switches, pressing order 0 then 2 leaves _nextSwitch at 1,
			// so 2 mismatches, all switches turn off and the count restarts at 0; pressing 0, 1, 2
			// reaches 3, which equals the switch count and solves the puzzle.
			if(currentSwitch != _nextSwitch){
				StartCoroutine (DeactivateSwitches (lastObjectFound.element, 0.2f));
				_nextSwitch = 0;
			}else{
				_nextSwitch++;
				lastObjectFound.element.GetComponent<SimpleSwitchBehaviour> ().ActivateSwitch (true,true);
				if (_nextSwitch == _switchesProperties.Count) {
					lastObjectFound.element.GetComponent<SimpleSwitchBehaviour> ().Completed ();
					// -1 marks the sequence as solved, so the early return above ignores further
					// presses.
					_nextSwitch = -1;

					_mapController.DoorOpened (doorChange);
					for (var i = 0; i < _doorsProperties.Count; i++) {
						// Doors here are matched by id alone, without a gid or DoorCanOpen check.
						if (_doorsProperties [i].obj.properties.id == doorChange) {
							_doorsProperties [i].element.GetComponent<DoorBehaviour> ().OpenDoor (true);
						}
					}
				}

			}
		}

		/// <summary>
		/// Returns false while enemies are active, unless verifyEnemies is false, or while any
		/// switch whose door_change equals doorID is off; a null doorID is not equal to
		/// string.Empty, so it still checks switches whose door_change is null.
		/// </summary>
		private bool DoorCanOpen(string doorID, bool verifyEnemies = true){
			if (verifyEnemies && ActiveEnemies () != 0) {
				return false;
			}

			if (doorID != string.Empty) {
				for (var i = 0; i < _switchesProperties.Count; i++) {
					if (_switchesProperties [i].obj.properties.door_change == doorID && !_switchesProperties [i].element.GetComponent<SimpleSwitchBehaviour> ().isSwitchActivated ()) {
						return false;
					}
				}
			}
			return true;
		}
			

		public SerializableItem GetSerializableItems(){
			return _itemManager.GetSerializableItem ();
		}

		public SerializableRoom GetSerializableRoom(){

			// The arrays are sized from the four lists, so the room holds one state per registered
			// enemy, switch, door and collectible.
			SerializableRoom room = new SerializableRoom (_enemiesProperties.Count, _switchesProperties.Count, _doorsProperties.Count, _collectibleProperties.Count);
			room.roomNumber = _mapController.getCurrentRoom ();
			int index = 0;
			for (int i = 0; i < _enemiesProperties.Count; i++) {
				EnemyBehaviour enemy = _enemiesProperties[i].element.GetComponent<EnemyBehaviour>();
				// Enemy positions are rounded to whole units; switch, door and collectible
				// positions are stored as they are.
				room.enemies[index++] = new EnemyState(enemy.isActive,Mathf.Round(enemy.transform.position.x),Mathf.Round(enemy.transform.position.y),enemy.healthPoints);
			}

			index = 0;
			for (int i = 0; i < _switchesProperties.Count; i++) {
				SimpleSwitchBehaviour swi = _switchesProperties[i].element.GetComponent<SimpleSwitchBehaviour>();
				room.switches[index++] = new SwitchState(swi.isActivated, swi.transform.position.x,swi.transform.position.y,swi.activatedCount);
			}

			index = 0;
			for (int i = 0; i < _doorsProperties.Count; i++) {
				DoorBehaviour door = _doorsProperties[i].element.GetComponent<DoorBehaviour>();
				room.doors[index++] = new DoorState(door.isOpen, door.transform.position.x,door.transform.position.y, door.alreadyAnimated);
			}

			index = 0;
			for (int i = 0; i < _collectibleProperties.Count; i++) {
				CollectibleBehaviour collectible = _collectibleProperties[i].element.GetComponent<CollectibleBehaviour>();
				room.collectibles[index++] = new CollectibleState(collectible.picked, collectible.transform.position.x,collectible.transform.position.y);
			}

			return room;
		}

		public void SaveCurrentRoom(){
			// Item data is written only when something has been collected.
			if (_itemManager.canSave ()) {
				SaveLoadManager.Save("collectibleData",GetSerializableItems(), ".lune");
			}


			SerializableRoom room = GetSerializableRoom ();

			// The key joins the map id with the room index plus one, passed through
			// FillString("0", 2); the room saved here is a second snapshot from
			// GetSerializableRoom, not the one stored in _Rooms.
			SaveLoadManager.Save(_mapController.getCurrentMap()+(_mapController.getCurrentRoom()+1).ToString().FillString("0",2), GetSerializableRoom(),".lune");

			// Contains relies on SerializableRoom's equality, and a matching entry is updated in
			// place instead of being added again.
			if (!_Rooms.Contains (room)) {
				_Rooms.Add (room);
			} else {
				_Rooms[_Rooms.IndexOf (room)].Update(room);
			}

		}

		/// <summary>
		/// True when an Obstacle-tagged object or the player sits at the position, with V3Equal
		/// given a tolerance of 0.0001.
		/// </summary>
		public bool hasBlock (Vector3 position){
			for (int i = 0; i < GetObjects ().Count; i++) {
				if (GetObjects () [i].element.tag == "Obstacle" && GetObjects () [i].element.transform.position.V3Equal(position,0.0001f)  ) {
					return true;
				}
			}
			if (GM.GetPlayerPosition().V3Equal(position,0.0001f)) {
				return true;
			}
			return false;
		}

		public ObjectProperties GetBlockProperties(Vector3 blockPosition){
			foreach (ObjectProperties element in GetObjects ()) {
				// Returns the first registered object at that position, obstacle or not, or null
				// if there is none.
				if (element.element.transform.position.V3Equal(blockPosition,0.0001f)) {
					return element;
				}
			}
			return null;
		}

		public void AddSecret(ref SecretElement Secret){
			// A secret already present replaces every entry that Equals it.
			if (!_secrets.Contains (Secret)) {
				_secrets.Add (Secret);
			} else {
				for (var i = 0; i < _secrets.Count; i++) {
					if (Secret.Equals (_secrets [i])) {
						_secrets [i] = Secret;
					}
				}
			}
		}

		public void AddCheckpoint(CheckpointElement Checkpoint){
			_checkpoints.Add (Checkpoint);
		}

		public List<ObjectProperties> GetObjects(){
			return _objectsProperties;
		}

		public List<ObjectProperties> GetEnemies(){
			return _enemiesProperties;
		}

		public List<ObjectProperties> getSwitches(){
			return _switchesProperties;
		}

		public List<ObjectProperties> getDoors(){
			return _doorsProperties;
		}

		public List<ObjectProperties> getCollectibles(){
			return _collectibleProperties;
		}

		public List<SecretElement> getSecrets(){
			return _secrets;
		}

		public List<ObjectProperties> getFloor(){
			return _floorProperties;
		}

		public void AddObject(ref ObjectProperties obj){
			_objectsProperties.Add (obj);
		}

		public void AddDoor(ref ObjectProperties obj){
			_doorsProperties.Add (obj);
		}

		public void AddEnemy(ref ObjectProperties obj){
			_enemiesProperties.Add (obj);
		}

		public void AddSwitch(ref ObjectProperties obj){
			_switchesProperties.Add (obj);
		}

		public void AddCollectible(ref ObjectProperties obj){
			_collectibleProperties.Add (obj);
		}

		public void AddFloor(ref ObjectProperties obj){
			_floorProperties.Add (obj);
		}

		public void AddTrigger(ref TriggerState trigger){
			_triggers.Add (trigger);
		}

		/// <summary>
		/// Contains and IndexOf rely on TriggerState's own equality.
		/// </summary>
		public bool hasTrigger(TriggerState trigger){
			return _triggers.Contains (trigger);
		}

		public int getTriggerIndex(TriggerState trigger){
			return _triggers.IndexOf (trigger);
		}

		public List<TriggerState> getTriggers(){
			return _triggers;
		}

	}
}
