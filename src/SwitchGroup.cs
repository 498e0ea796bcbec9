/*
 * Holds sound clips shared by the switches under this object: SwitchIconScript copies the on and
 * off clips in Start, and Completed plays the completion clip.
 */
using UnityEngine;
using Keen;
using Keen.Sound;
using Keen.Utils.Audio;

public class SwitchGroup : MonoBehaviour {

    public AudioClip SwitchOnSFX;
    public AudioClip SwitchOffSFX;
    public AudioClip SwitchCompletedSFX;

    public SoundClips SwitchOnSFXClip;
    public SoundClips SwitchOffSFXClip;
    public SoundClips SwitchCompletedSFXClip;

    public void Completed()
    {
        SoundManager.instance.PlaySound(SwitchCompletedSFXClip, false);
    }
}
