/*
 * Swaps an object from its primary look to its second look once every listed switch reports on,
 * playing the second look's particle systems at most once. Start turns off playOnAwake for those
 * particles and shows the primary look, and Update checks the switches every frame.
 */
using UnityEngine;

namespace Keen
{
    namespace Utils
    {
        public class ChangePrefabScript : MonoBehaviour
        {
            public GameObject PrimaryState;
            public GameObject SecondState;

            public SwitchIconScript[] _activeSwitches;
            private bool alreadyPlayed = false;

            private bool canPlayParticles = true;

            // Use this for initialization
            void Start()
            {
                foreach (Transform child in SecondState.transform)
                {
                    if (child.GetComponent<ParticleSystem>() != null)
                    {
                        // Without this, activating SecondState would start the particles on its
                        // own, bypassing the once-only check in Change.
                        child.GetComponent<ParticleSystem>().playOnAwake = false;
                    }
                }
                Change(false);
            }

            // Update is called once per frame
            void Update()
            {
                bool allSwitches = true;
                for (int i = 0; i < _activeSwitches.Length; i++)
                {
                    // canPlayParticles ends up reflecting the last switch examined, whose
                    // activatedCount must be exactly 1.
                    if (_activeSwitches[i].switchScript.activatedCount == 1)
                    {
                        canPlayParticles = true;
                    }
                    else
                    {
                        canPlayParticles = false;
                    }

                    if (!_activeSwitches[i].GetState())
                    {
                        allSwitches = false;
                        break;
                    }
                }

                // An empty switch list leaves allSwitches true, so the change happens on the first
                // frame; once all switches are on, Change(true) runs again every frame.
                if (allSwitches)
                {
                    Change(true);
                }
            }

            public void Change(bool isActivated)
            {
                if (isActivated)
                {
                    PrimaryState.SetActive(false);
                    SecondState.SetActive(true);

                    foreach (Transform child in SecondState.transform)
                    {
                        if (child.GetComponent<ParticleSystem>() != null && !alreadyPlayed && canPlayParticles)
                        {
                            child.GetComponent<ParticleSystem>().Play();
                        }
                    }
                    // alreadyPlayed is set only when particles were allowed, so a skipped play can
                    // still happen on a later call.
                    if (canPlayParticles)
                    {
                        alreadyPlayed = true;
                    }

                }
                else
                {
                    SecondState.SetActive(false);
                    PrimaryState.SetActive(true);
                }
            }
        }
    }
}
