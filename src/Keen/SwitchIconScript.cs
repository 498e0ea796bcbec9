/*
 * Shows the on or off icon for one switch. Awake hides this object's own sprite, instantiates both
 * state prefabs as children at its origin and sets the off state silently. Start then links the
 * switch behaviour found in the same grid cell and copies the on and off sounds from a SwitchGroup
 * parent, if there is one. SetState changes which icon is active and can play the matching sound,
 * and GetState returns the stored flag.
 */
using Keen.Map;
using UnityEngine;
using Keen;
using Keen.Utils.Audio;
using Keen.Element;

namespace Keen
{
    namespace Utils
    {
        public class SwitchIconScript : MonoBehaviour
        {
            [Header("SFX")]
            public SoundClips SwitchOnSFXClip;
            public SoundClips SwitchOffSFXClip;

            [Header("Switch State Prefabs")]
            public GameObject _switchOn;
            public GameObject _switchOff;

            private GameObject _pfSwitchOn;
            private GameObject _pfSwitchOff;
            private bool isActive;
            public int activatedCount;
            public SimpleSwitchBehaviour switchScript;

            private void Start()
            {
                foreach (var switchElement in InteractionsManager.instance.getSwitches())
                {
                    // Only entries typed "switch" are checked. The loop does not stop at a match,
                    // so the last match found wins.
                    if (switchElement.type == "switch")
                    {
                        // The icon position is rounded to whole units with z set to 0 and must
                        // match within 0.0001. For example, an icon at (3.2, 7.6) pairs with a
                        // switch at (3, 8, 0).
                        if (UtilsFunctions.V3Equal(switchElement.element.transform.position, new Vector3(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y)), 0.0001f))
                        {
                            switchScript = switchElement.element.GetComponent<SimpleSwitchBehaviour>();
                        }
                    }
                }

                // A parent is required here. Clips from a SwitchGroup replace any set in the
                // inspector.
                var group = transform.parent.GetComponent<SwitchGroup>();
                if (group)
                {
                    this.SwitchOnSFXClip = group.SwitchOnSFXClip;
                    this.SwitchOffSFXClip = group.SwitchOffSFXClip;
                }
            }

            private void Awake()
            {
                transform.GetComponent<SpriteRenderer>().enabled = false;
                _pfSwitchOn = Instantiate(_switchOn);
                _pfSwitchOff = Instantiate(_switchOff);

                _pfSwitchOff.transform.SetParent(transform);
                _pfSwitchOn.transform.SetParent(transform);

                _pfSwitchOff.transform.localPosition = new Vector3(0f, 0f, 0f);
                _pfSwitchOn.transform.localPosition = new Vector3(0f, 0f, 0f);

                // The switch starts off and silent, so no sound plays on load.
                SetState(false, false);
            }

            // Update is called once per frame
            void Update()
            {

            }

            public void SetState(bool isActivated, bool playSound = false)
            {
                _pfSwitchOn.SetActive(isActivated);
                _pfSwitchOff.SetActive(!isActivated);
                if (playSound)
                {
                    if (isActivated)
                    {
                        Keen.Sound.SoundManager.instance.PlaySound(SwitchOnSFXClip, false);
                    }
                    else
                    {
                        Keen.Sound.SoundManager.instance.PlaySound(SwitchOffSFXClip, false);
                    }
                }
                isActive = isActivated;
            }

            public bool GetState()
            {
                return isActive;
            }
        }
    }
}
