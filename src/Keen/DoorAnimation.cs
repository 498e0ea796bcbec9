/*
 * Plays a door's open and close animations and sounds. Play and PlayBackwards drive the Animator
 * on the assigned animation object by state name. The opening clip returned by SoundManager is
 * kept so that the closing and transition sounds can pause it first.
 */
using UnityEngine;
using Keen.Sound;
using Keen.Utils.Audio;
using Keen.Screen;

namespace Keen
{
    namespace Element
    {
        public class DoorAnimation : MonoBehaviour
        {
            public GameObject animation;
            private Animator animator;

            public SoundClips[] _audioDoorClip;
            public SoundClips[] DoorTransitionSFXClip;
            public SoundClips[] DoorCloseSFXClip;
            private SoundClips lastDoorSFXClip;

            void Awake()
            {
                if (animation != null)
                {
                    animator = animation.GetComponent<Animator>();
                }
            }

			// Use this for initialization
			void Start ()
            {

            }
	
            // Update is called once per frame
            void Update()
            {
		
            }

            public void Play()
            {
                PlaySound();

                if (animator != null)
                {
                    // The Animator state is expected to share the animation object's name; the
                    // reverse state adds the _backward suffix.
                    animator.Play(animation.name);
                }
            }

            public void PlayBackwards()
            {
                // Pausing the remembered opening clip stops it from overlapping the close sound.
                SoundManager.instance.PauseSound(lastDoorSFXClip);
                SoundManager.instance.PlayRandomSound(DoorCloseSFXClip);

                if (animator != null)
                {
                    animator.Play(animation.name + "_backward");
                }
            }

            public void PlayTransitionDoor()
            {
                SoundManager.instance.PauseSound(lastDoorSFXClip);
                
                SoundManager.instance.PlayRandomSound(DoorTransitionSFXClip);
            }

            /// <summary>
            /// True while the open animation has not yet run once.
            /// </summary>
            public bool isPlaying()
            {
                if (animator == null)
                {
                    return false;
                }
                AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
                // Reads layer 0 only; normalizedTime reaches 1 at the end of the first loop, and
                // without an Animator the door counts as not playing.
                return info.IsName(animation.name) && info.normalizedTime < 1;
            }

            private void PlaySound()
            {
                if (_audioDoorClip != null)
                {
                    // While a room is being entered no sound plays, and lastDoorSFXClip keeps its
                    // earlier value.
                    if (!GameManager.instance._MapController.EnteringRoom)
                    {
                        lastDoorSFXClip = SoundManager.instance.PlayRandomSound(_audioDoorClip);
                    }
                }
            }
        }
    }
}
