/*
 * Links a door in the level to the map's door icon, trigger and animations, each looked up by the
 * door's position through a MapManager. The MapController is found by object name, and the
 * MapManager is taken from its current map; both are fetched lazily because several public methods
 * can run before Start. Assemble places the door and sets its open state. PlayAnimation and
 * PlayCloseAnimation toggle animationPlayed, and isDoorOpen combines isOpen with that flag and the
 * map's animation status to report whether the door counts as open.
 */
using UnityEngine;

namespace Keen.Element
{
    public class DoorBehaviour : MonoBehaviour
    {

        /// <summary>
        /// alreadyAnimated stops AnimateCamera from firing the camera trigger more than once.
        /// </summary>
        public bool isOpen = false, alreadyAnimated;
        /// <summary>
        /// True between PlayAnimation and PlayCloseAnimation; isDoorOpen reads it to keep the door
        /// shut until the open animation has finished.
        /// </summary>
        bool animationPlayed = false;
        private MapManager _mapManager;
        private Keen.Map.MapController mapController;
        DoorIconScript.DOOR_TYPE _type;
        private Trigger AssociatedTrigger;
        // Use this for initialization
        void Start()
        {
            mapController = GameObject.Find("MapController").gameObject.GetComponent<Keen.Map.MapController>();
            // SetIconType reads mapController, so the lookup above must come first.
            SetIconType();
            GetComponent<SpriteRenderer>().enabled = false;
        }

        void Awake()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void Assemble(Vector2 pos, bool isActive, bool alreadyAnimated)
        {
            // Reassembling resets the animation flag so the open animation can play again for this
            // placement.
            animationPlayed = false;
            this.alreadyAnimated = alreadyAnimated;
            transform.position = pos;
            OpenDoor(isActive, true);
        }

        public void AnimateCamera()
        {
            // Positions are rounded to whole cells before the lookup. When the door's cell has no
            // trigger, alreadyAnimated is set so the search is not repeated. _mapManager is not
            // resolved here; OpenDoor in Assemble resolves it when a current map exists.
            if (AssociatedTrigger == null && !alreadyAnimated)
            {
                Transform tTf = _mapManager.FindPrefabByElement(new Vector3(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y), 0), "Trigger");
                if (tTf)
                {
                    AssociatedTrigger = tTf.GetComponent<Trigger>();
                }
                else
                {
                    alreadyAnimated = true;
                }

            }
            if (AssociatedTrigger && !alreadyAnimated)
            {
                // The associated trigger must be a MoveCameraTrigger, or the cast throws. When
                // that trigger waits for an opened door and this door is still closed, the method
                // returns without marking itself animated, so a later call can retry.
                if (((MoveCameraTrigger)AssociatedTrigger).OpenDoor && !isOpen)
                {
                    return;
                }
                AssociatedTrigger.DoAction();
                alreadyAnimated = true;
            }
        }

        public void SetType(DoorIconScript.DOOR_TYPE type)
        {
            _type = type;
        }

        /// <summary>
        /// Passes the layer name to the door icon on the same rounded cell. Does nothing when no
        /// map is loaded or no icon is found.
        /// </summary>
        public void ChangeGlowOrder(string layerName)
        {
            if (mapController == null)
            {
                mapController = GameObject.Find("MapController").gameObject.GetComponent<Keen.Map.MapController>();
            }
            if (_mapManager == null && mapController._currentPfMap)
            {
                _mapManager = mapController._currentPfMap.GetComponent<MapManager>();
            }
            if (_mapManager != null)
            {

                Transform tTf = _mapManager.FindPrefabByElement(new Vector3(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y), 0), "DoorIconScript");
                if (tTf)
                {
                    DoorIconScript tDoor = tTf.GetComponent<DoorIconScript>();
                    tDoor.ChangeToLayer(layerName);
                }
            }

        }

        /// <summary>
        /// Opens or closes the door through light change
        /// </summary>
        /// <param name="state">The bool that represents state that door gets set to</param>
        public void OpenDoor(bool state = true, bool assembled = false)
        {
            if (mapController == null)
            {
                mapController = GameObject.Find("MapController").gameObject.GetComponent<Keen.Map.MapController>();
            }
            // Closing only clears isOpen; the map icon and the sprite colour are left as they
            // were.
            isOpen = state;
            if (_mapManager == null && mapController._currentPfMap != null)
            {
                _mapManager = mapController._currentPfMap.GetComponent<MapManager>();
            }
            if (state)
            {
                if (_mapManager)
                {
                    _mapManager.ChangeDoorState(new Vector3(transform.position.x, transform.position.y, 0), DoorIconScript.DOOR_STATE.OPEN);
                }
                // A green sprite marks an open door; it is set even when no MapManager is
                // available.
                gameObject.GetComponent<SpriteRenderer>().color = new Color(0f, 1f, 0f);
            }
        }
        public void SetIconType()
        {
            // Requires mapController to be set, as Start does just before calling this. The icon
            // receives the type stored by SetType, so SetType must run before this call for the
            // type to apply.
            if (_mapManager == null && mapController._currentPfMap != null)
            {
                _mapManager = mapController._currentPfMap.GetComponent<MapManager>();
            }
            Transform tTf = null;
            if (_mapManager != null)
            {
                tTf = _mapManager.FindPrefabByElement(new Vector3(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y), 0), "DoorIconScript");

            }
            if (tTf != null)
            {
                if (tTf.GetComponent<DoorIconScript>())
                {
                    tTf.GetComponent<DoorIconScript>().AssignDoor(_type);

                }
            }
        }

        public void ChangeDoorState(DoorIconScript.DOOR_STATE state)
        {
            if (mapController == null)
            {
                mapController = GameObject.Find("MapController").gameObject.GetComponent<Keen.Map.MapController>();
            }
            if (_mapManager == null && mapController._currentPfMap)
            {
                _mapManager = mapController._currentPfMap.GetComponent<MapManager>();
            }
            if (_mapManager)
            {


                _mapManager.ChangeDoorState(new Vector3(transform.position.x, transform.position.y, 0), state);
            }
        }

        public void PlayAnimation()
        {
            // Plays at most once per opening: animationPlayed blocks repeats until
            // PlayCloseAnimation or Assemble clears it.
            if (_mapManager && isOpen && !animationPlayed)
            {
                _mapManager.PlayDoorAnimation(new Vector3(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y), 0));
                animationPlayed = true;
            }
        }

        public void PlayDoorTransition()
        {
            if (_mapManager)
            {
                _mapManager.PlayDoorTransition(new Vector3(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y)));
            }
        }

        public void PlayCloseAnimation()
        {
            // Only an open door whose open animation has played can close, and closing re-arms
            // PlayAnimation.
            if (_mapManager && isOpen && animationPlayed)
            {

                _mapManager.PlayCloseAnimation(new Vector3(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y), 0));
                animationPlayed = false;
            }
        }

        public bool hasAnimation()
        {
            Vector3 v3 = new Vector3(transform.position.x, transform.position.y, 0);
            // Needs _mapManager to be resolved already; it is not looked up here.
            return _mapManager.hasAnimation(v3);
        }

        public bool isDoorOpen()
        {
            Vector3 v3 = new Vector3(transform.position.x, transform.position.y, 0);
            // There are three cases. An open door whose animation has not played counts as open
            // only when the map has no animation for this spot. After the animation, it counts as
            // open once the map says the animation is no longer playing. A closed door is never
            // open. Example: a door with an animation returns false on opening, false while the
            // animation plays, then true.
            if (isOpen && !animationPlayed)
            {
                if (!_mapManager ||
                    !_mapManager.hasAnimation(v3))
                {
                    return true;
                }
                return false;
            }
            else if (isOpen)
            {
                if (_mapManager &&
                    _mapManager.isDoorPlaying(v3))
                {
                    return false;
                }
                return true;
            }
            return false;

        }
    }
}
