/*
 * Tracks an on/off switch in the level, tinting its sprite blue when on and cyan when off. Each
 * state change is reported, with the switch's position, to the MapManager of the current map.
 * MapController and MapManager are found lazily on the first real state change. Assemble restores
 * position, count and state without sound.
 */
using UnityEngine;
using Keen.Map;

namespace Keen.Element
{
    public class SimpleSwitchBehaviour : MonoBehaviour
    {

        public bool isActivated = false;
        private MapManager _mapManager;
        private Keen.Map.MapController mapController;
        /// <summary>
        /// Counts activations that reached a MapManager; Assemble overwrites it with the value it
        /// is given.
        /// </summary>
        public int activatedCount = 0;

        [System.Serializable]
        public struct SoundClips
        {
            public AudioClip sfx;
            [Range(0, 1)]
            public float volume;
        }
        [Header("SoundFX")]
        public SoundClips _switchOn;
        public SoundClips _switchOff;
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
        }
        public void Assemble(Vector2 pos, bool isActive, int activatedCount)
        {
            this.activatedCount = activatedCount;
            transform.position = pos;
            // The state is applied after the count is set, so this call can raise the count.
            // Example: Assemble(pos, true, 3) on a fresh switch ends with activatedCount 4 when a
            // MapManager is found.
            ActivateSwitch(isActive, false);
        }

        public void ActivateSwitch(bool state = true, bool playSound = true)
        {
            // Setting the current state again does nothing: no colour change, no count and no map
            // call.
            if (isActivated == state)
            {
                return;
            }
            isActivated = state;
            if (mapController == null)
            {
                mapController = GameObject.Find("MapController").gameObject.GetComponent<Keen.Map.MapController>();
            }
            if (_mapManager == null &&
                mapController._currentPfMap != null)
            {
                _mapManager = mapController._currentPfMap.GetComponent<MapManager>();
            }
            if (isActivated)
            {
                transform.GetComponent<SpriteRenderer>().color = new Color(0f, 0f, 1f);
                if (_mapManager != null)
                {
                    activatedCount++;
                    _mapManager.ChangeSwitchState(transform.position, playSound, true);
                }
            }
            else
            {
                transform.GetComponent<SpriteRenderer>().color = new Color(0f, 1f, 1f);
                if (_mapManager != null)
                {
                    _mapManager.ChangeSwitchState(transform.position, playSound, false);
                }
            }
        }

        public void Completed()
        {
            // Needs _mapManager, which ActivateSwitch resolves only after a real state change.
            _mapManager.SwitchCompleted(transform.position);
        }

        public bool isSwitchActivated()
        {
            return isActivated;
        }

    }

}
