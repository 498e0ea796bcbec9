/*
 * Builds and switches the icon objects for one door marker. AssignDoor is the entry point. Its
 * first call finds the nearby door, works out a facing, creates a holder child for the door type,
 * instantiates that type's icon prefabs under it and applies the open flag. Every call then
 * replays the last DOOR_STATE requested. The state methods work only through which child of the
 * holder is active, so they depend on the child order that CreateDoorIcons sets. Glow sorting
 * orders come from the marker's row, and a layer request made before any icon exists is kept and
 * applied once the icons are created.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Keen;
using Keen.Utils;

namespace Keen.Element
{
    public class DoorIconScript : MonoBehaviour
    {
        /// <summary>
        /// The values double as quarter turns. The int cast times 90 degrees gives the icon
        /// rotation, so RIGHT is 0, UP 90, LEFT 180 and DOWN 270.
        /// </summary>
        enum DOOR_DIRECTION
        {
            RIGHT,
            UP,
            LEFT,
            DOWN
        };

        public enum DOOR_STATE
        {
            OPEN,
            CLOSED,
            DEACTIVATED,
            NOT_USED
        };

        [System.Serializable]
        public enum DOOR_TYPE
        {
            KEY,
            NORMAL,
            ALWAYS_OPEN
        }

        [Header("Normal Door")]
        public GameObject _normalDoorOpen;
        public GameObject _normalDoorLocked;

        [Header("Key Door")]
        public GameObject _keyDoorDefault;
        public GameObject _keyDoorOpen;
        public GameObject _keyDoorLocked;

        [Header("Always Open Door")]
        public GameObject _alwaysOpenDoor;

        private GameObject _normalDoor;
        private GameObject _keyDoor;
        private GameObject _openDoor;
        private GameObject _activeDoor;
        /// <summary>
        /// NOT_USED means no state has been requested. AssignDoor replays any other value after
        /// building the icons, so a SetState call made before AssignDoor is not lost.
        /// </summary>
        private DOOR_STATE _latestState = DOOR_STATE.NOT_USED;
        /// <summary>
        /// Read by UpdateDoor. It is set through SetState(bool), or forced to true for always-open
        /// doors.
        /// </summary>
        private bool isOpen;
        /// <summary>
        /// Holds a DOOR_DIRECTION as an int. It stays 0 (RIGHT) when DefineDirection finds no
        /// matching neighbour.
        /// </summary>
        private int _doorDirection;
        private DOOR_TYPE _doorType;
        private Quaternion currentRotation;
        /// <summary>
        /// Set after the first AssignDoor call so the holder and icons are built only once per
        /// marker.
        /// </summary>
        private bool alreadyCreated;
        /// <summary>
        /// Every instantiated icon, in creation order. While it is empty, ChangeToLayer has to
        /// defer its request.
        /// </summary>
        private List<GameObject> iconDoors;
        /// <summary>
        /// Together with lastLayer, this holds a layer request made before any icon existed.
        /// </summary>
        private bool needToChange;
        private string lastLayer;

        [Header("Final Door")]
        public bool lockRotation;

        private void Awake()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            // Hides the child named door_indicator, if there is one, before the created icons are
            // added beside it.
            if (transform.FindChild("door_indicator"))
            {
                transform.FindChild("door_indicator").gameObject.SetActive(false);
            }
            iconDoors = new List<GameObject>();
        }

        public void AssignDoor(DOOR_TYPE doorType)
        {
            if (!alreadyCreated)
            {
                // The order matters. The direction feeds the rotation in CreateDoorIcons, the type
                // picks the holder in CreateParents, the icons need that holder as their parent,
                // and UpdateDoor needs _activeDoor.
                DefineDirection();
                _doorType = doorType;
                CreateParents();
                CreateDoorIcons();
                UpdateDoor();
                alreadyCreated = true;
            }

            // This runs on every call, so a later AssignDoor re-applies the stored state without
            // rebuilding anything.
            if (_latestState != DOOR_STATE.NOT_USED)
            {
                SetState(_latestState);
            }
        }

        // Use this for initialization
        void Start()
        {

        }

        private void DefineDirection()
        {
            // Takes the first door within 1.3 units. If none is that close, doorPosition stays at
            // the marker's own position; both coordinates then match, no branch fires and the
            // direction keeps its current value.
            var doorList = Keen.Map.InteractionsManager.instance.getDoors();
            Vector3 doorPosition = transform.position;
            Vector3 ownPosition = new Vector3(transform.position.x, transform.position.y);
            foreach (var door in doorList)
            {
                if (Vector3.Distance(door.element.transform.position, transform.position) < 1.3f)
                {
                    doorPosition = door.element.transform.position;
                    break;
                }
            }

            // Coordinates are rounded to whole cells, so Approximately works as an integer
            // compare. With a door at (5,3) and the marker at (5,2), x matches and 3 − 1 = 2, so
            // the result is UP. With the marker at (6,3), y matches and 5 + 1 = 6, so the result
            // is LEFT. Diagonal or farther offsets set nothing.
            if (Mathf.Approximately(Mathf.Round(doorPosition.x), Mathf.Round(ownPosition.x)))
            {
                if (Mathf.Approximately(Mathf.Round(doorPosition.y) - 1, Mathf.Round(ownPosition.y)))        //UP
                {
                    _doorDirection = (int)DOOR_DIRECTION.UP;
                }
                else if (Mathf.Approximately(Mathf.Round(doorPosition.y) + 1, Mathf.Round(ownPosition.y))) //DOWN
                {
                    _doorDirection = (int)DOOR_DIRECTION.DOWN;
                }
            }
            else if (Mathf.Approximately(Mathf.Round(doorPosition.y), Mathf.Round(ownPosition.y)))
            {
                if (Mathf.Approximately(Mathf.Round(doorPosition.x) + 1, Mathf.Round(ownPosition.x))) //LEFT
                {
                    _doorDirection = (int)DOOR_DIRECTION.LEFT;
                }
                else if (Mathf.Approximately(Mathf.Round(doorPosition.x) - 1, Mathf.Round(ownPosition.x))) //RIGHT
                {
                    _doorDirection = (int)DOOR_DIRECTION.RIGHT;
                }
            }
        }

        /// <summary>
        /// Stores the open flag and reapplies it to the current holder's children through
        /// UpdateDoor.
        /// </summary>
        public void SetState(bool isOpen)
        {
            this.isOpen = isOpen;
            UpdateDoor();
        }

        public void SetState(DOOR_STATE state)
        { 
            // The state is stored before the null check so AssignDoor can replay it once the
            // holder exists.
            _latestState = state;
            if (_activeDoor != null)
            {
                // Three children occur only for a key door with all three prefabs set, and the
                // third child is the default icon.
                bool hasOpenDoor = _activeDoor.transform.childCount == 3;
                // Child 0 is the open icon and child 1 the locked one. DEACTIVATED hides both and
                // shows the default, OPEN shows only child 0, and CLOSED shows only child 1.
                // NOT_USED is stored but changes no child.
                if (state == DOOR_STATE.DEACTIVATED)
                {
                    _activeDoor.transform.GetChild(0).gameObject.SetActive(false);
                    if(_activeDoor.transform.childCount >= 2)
                    {
                        _activeDoor.transform.GetChild(1).gameObject.SetActive(false);
                    }
                    if(hasOpenDoor)
                    {
                        _activeDoor.transform.GetChild(2).gameObject.SetActive(true);
                    }
                }
                else if (state == DOOR_STATE.OPEN)
                {
                    _activeDoor.transform.GetChild(0).gameObject.SetActive(true);
                    if (_activeDoor.transform.childCount >= 2)
                    {
                        _activeDoor.transform.GetChild(1).gameObject.SetActive(false);
                    }
                    if (hasOpenDoor)
                    {
                        _activeDoor.transform.GetChild(2).gameObject.SetActive(false);
                    }
                }
                else if (state == DOOR_STATE.CLOSED)
                {
                    _activeDoor.transform.GetChild(0).gameObject.SetActive(false);
                    if (_activeDoor.transform.childCount >= 2)
                    {
                        _activeDoor.transform.GetChild(1).gameObject.SetActive(true);
                    }
                    if (hasOpenDoor)
                    {
                        _activeDoor.transform.GetChild(2).gameObject.SetActive(false);
                    }
                }
            }
        }

        public void ChangeLockedDoors()
        {
            // Only key doors with a third child are affected: the locked icon is shown and the
            // open and default icons are hidden.
            if(_doorType == DOOR_TYPE.KEY && _activeDoor.transform.childCount > 2)
            {
                _activeDoor.transform.GetChild(0).gameObject.SetActive(false);
                _activeDoor.transform.GetChild(1).gameObject.SetActive(true);
                _activeDoor.transform.GetChild(2).gameObject.SetActive(false);
            }
        }

        public void ChangeToLayer(string layerName)
        {
            // Before CreateDoorIcons has added any icon, the request is saved; CreateDoorIcons
            // applies it at its end and clears the flag.
            if(iconDoors.Count == 0)
            {
                lastLayer = layerName;
                needToChange = true;
                return;
            }
            // The same row order as ChangeGlowOrder: world y plus YMap.
            int orderZ = Mathf.Abs(Mathf.RoundToInt(transform.position.y) + GamePrefs.YMap) * GamePrefs.LayerRange;
            // Example: with y 4, YMap 10 and LayerRange 100, orderZ is |4 + 10| × 100 = 1400.
            // "Top" then gives 1650, and any other name gives 1400.
            for (int i = 0; i < iconDoors.Count; i++)
            {
                var icon = iconDoors[i];
                // Only the glow at child 0 of each icon, and that glow's own first child, are
                // re-sorted. Icons without children are skipped.
                if (icon.transform.childCount > 0)
                {
                    var iconGlow = icon.transform.GetChild(0);
                    if (iconGlow != null)
                    {
                        var iconRenderer = iconGlow.GetComponent<ParticleSystemRenderer>();
                        if (iconRenderer != null)
                        {
                            if(layerName == "Top")
                            {
                                iconRenderer.sortingOrder = orderZ + 250;
                            }
                            else
                            {
                                iconRenderer.sortingOrder = orderZ;
                            }
                        }

                        if (iconGlow.childCount > 0)
                        {
                            var secondIconGlow = iconGlow.GetChild(0);
                            var secondIconRenderer = secondIconGlow.GetComponent<ParticleSystemRenderer>();
                            if (secondIconRenderer != null)
                            {
                                if (layerName == "Top")
                                {
                                    secondIconRenderer.sortingOrder = orderZ + 250;
                                }
                                else
                                {
                                    secondIconRenderer.sortingOrder = orderZ;
                                }
                            }
                        }
                    }
                }
            }
        }

        public void UpdateDoor()
        {
            // Maps isOpen onto the holder's children. Open shows child 0 alone. Closed shows child
            // 1 alone, except on a key door with a third child, where only that default icon
            // shows. A holder with a single child just shows or hides it.
            Transform firstDoor = null;
            Transform secondDoor = null;
            Transform openDoor = null;
            // Needs _activeDoor, which CreateParents assigns. A single-child holder leaves
            // secondDoor and openDoor null.
            if(_activeDoor.transform.childCount >= 2)
            {
                firstDoor = _activeDoor.transform.GetChild(0);
                secondDoor = _activeDoor.transform.GetChild(1);
                if(_activeDoor.transform.childCount >= 3)
                {
                    openDoor = _activeDoor.transform.GetChild(2);
                }
            }
            else
            {
                firstDoor = _activeDoor.transform.GetChild(0);
            }

            if (isOpen)
            {
                if (firstDoor != null)
                {
                    firstDoor.gameObject.SetActive(true);
                }

                if (secondDoor != null)
                {
                    secondDoor.gameObject.SetActive(false);
                }

                if (openDoor != null)
                {
                    openDoor.gameObject.SetActive(false);
                }
            }
            else
            {
                if (firstDoor != null)
                {
                    firstDoor.gameObject.SetActive(false);
                }

                if (secondDoor != null)
                {
                    secondDoor.gameObject.SetActive(true);
                }

                if (openDoor != null && _doorType == DOOR_TYPE.KEY)
                {
                    firstDoor.gameObject.SetActive(false);
                    secondDoor.gameObject.SetActive(false);
                    openDoor.gameObject.SetActive(true);
                }
            }
        }

        // Update is called once per frame
        void Update()
        {

        }

        private void CreateDoorIcons()
        {
            // The rotation is a number of quarter turns about z taken from the direction; for
            // example, DOWN (3) gives 270 degrees.
            currentRotation = Quaternion.Euler(0, 0, 90 * _doorDirection);
            // Creation order fixes the child indices the state methods use: open is 0, locked is 1
            // and, for key doors, default is 2. An unset prefab shifts every later icon down by
            // one index.
            if (_doorType == DOOR_TYPE.NORMAL)
            {
                if (_normalDoorOpen)
                {
                    GameObject doorObject = Instantiate(_normalDoorOpen);
                    doorObject.transform.SetParent(_normalDoor.transform);
                    doorObject.transform.localPosition = new Vector3(0f, 0f, 0f);
                    if (!lockRotation)
                    {
                        doorObject.transform.localRotation = currentRotation;
                    }
                    ChangeGlowOrder(doorObject);
                    iconDoors.Add(doorObject);
                }

                if (_normalDoorLocked)
                {
                    GameObject doorObject = Instantiate(_normalDoorLocked);
                    doorObject.transform.SetParent(_normalDoor.transform);
                    doorObject.transform.localPosition = new Vector3(0f, 0f, 0f);
                    if (!lockRotation)
                    {
                        doorObject.transform.localRotation = currentRotation;
                    }
                    ChangeGlowOrder(doorObject);
                    iconDoors.Add(doorObject);
                }
            }
            else if (_doorType == DOOR_TYPE.KEY)
            {

                GameObject keyDoorOpen = null;
                GameObject keyDoorLocked = null;
                GameObject keyDoorDefault = null;

                if (_keyDoorOpen)
                {
                    keyDoorOpen = Instantiate(_keyDoorOpen);
                    keyDoorOpen.transform.SetParent(_keyDoor.transform);
                    keyDoorOpen.transform.localPosition = new Vector3(0f, 0f, 0f);
                    if (!lockRotation)
                    {
                        keyDoorOpen.transform.localRotation = currentRotation;
                    }
                    ChangeGlowOrder(keyDoorOpen);
                    iconDoors.Add(keyDoorOpen);
                }

                // Unlike the other icons, the locked key icon keeps its prefab rotation.
                if (_keyDoorLocked)
                {
                    keyDoorLocked = Instantiate(_keyDoorLocked);
                    keyDoorLocked.transform.SetParent(_keyDoor.transform);
                    keyDoorLocked.transform.localPosition = new Vector3(0f, 0f, 0f);
                    ChangeGlowOrder(keyDoorLocked);
                    iconDoors.Add(keyDoorLocked);
                }

                // When a default prefab is set, the open and locked key icons start hidden, so
                // only the default is visible.
                if (_keyDoorDefault)
                {
                    keyDoorOpen.SetActive(false);
                    keyDoorLocked.SetActive(false);
                    keyDoorDefault = Instantiate(_keyDoorDefault);
                    keyDoorDefault.transform.SetParent(_keyDoor.transform);
                    keyDoorDefault.transform.localPosition = new Vector3(0f, 0f, 0f);
                    ChangeGlowOrder(keyDoorDefault);
                    iconDoors.Add(keyDoorDefault);
                }
            }
            else if (_doorType == DOOR_TYPE.ALWAYS_OPEN)
            {
                if (_alwaysOpenDoor)
                {
                    GameObject doorObject = Instantiate(_alwaysOpenDoor);
                    doorObject.transform.SetParent(_openDoor.transform);
                    doorObject.transform.localPosition = new Vector3(0f, 0f, 0f);
                    if (!lockRotation)
                    {
                        doorObject.transform.localRotation = currentRotation;
                    }
                    // An always-open door has just this one icon, so isOpen is forced to true and
                    // UpdateDoor shows it.
                    isOpen = true;
                    ChangeGlowOrder(doorObject);
                    iconDoors.Add(doorObject);
                }
            }

            // Applies the layer request that ChangeToLayer deferred because no icons existed yet.
            if(needToChange)
            {
                ChangeToLayer(lastLayer);
                needToChange = false;
            }
        }

        private void ChangeGlowOrder(GameObject doorObject)
        {
            // This is the same row-based order that ChangeToLayer gives for layers other than
            // "Top".
            int orderZ = Mathf.Abs(Mathf.RoundToInt(transform.position.y) + GamePrefs.YMap) * GamePrefs.LayerRange;
            if (doorObject.transform.childCount > 0)
            {
                var doorGlow = doorObject.transform.GetChild(0);
                if (doorGlow != null)
                {
                    var doorGlowRendered = doorGlow.GetComponent<ParticleSystemRenderer>();
                    if (doorGlowRendered != null)
                    {
                        doorGlowRendered.sortingOrder = orderZ;
                        var glowParticles = doorGlow.GetComponent<ParticleSystem>();
                        // startRotation is in radians, so the glow's world y angle is converted;
                        // for example, 180 degrees becomes about 3.14.
                        glowParticles.startRotation = doorGlow.rotation.eulerAngles.y * Mathf.Deg2Rad;
                    }

                    if (doorGlow.childCount > 0)
                    {
                        var particleChild = doorGlow.GetChild(0);
                        var childRenderer = particleChild.GetComponent<ParticleSystemRenderer>();
                        if (childRenderer != null)
                        {
                            childRenderer.sortingOrder = orderZ;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must run before CreateDoorIcons, which parents the icons to the holder made here. The
        /// branch for the door type creates one named holder at the marker's local origin and makes
        /// it _activeDoor.
        /// </summary>
        public void CreateParents()
        {
            if (_doorType == DOOR_TYPE.NORMAL)
            {
                _normalDoor = new GameObject("normalDoorIcons");
                _normalDoor.transform.SetParent(transform);
                _normalDoor.transform.localPosition = new Vector3(0f, 0f, 0f);
                _activeDoor = _normalDoor;
            }
            else if (_doorType == DOOR_TYPE.KEY)
            {
                _keyDoor = new GameObject("keyDoorIcons");
                _keyDoor.transform.SetParent(transform);
                _keyDoor.transform.localPosition = new Vector3(0f, 0f, 0f);
                _activeDoor = _keyDoor;
            }
            else if (_doorType == DOOR_TYPE.ALWAYS_OPEN)
            {
                _openDoor = new GameObject("openDoorIcons");
                _openDoor.transform.SetParent(transform);
                _openDoor.transform.localPosition = new Vector3(0f, 0f, 0f);
                _activeDoor = _openDoor;
            }
        }
    }
}
