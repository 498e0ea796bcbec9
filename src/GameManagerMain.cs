using UnityEngine;
using Keen.Utils.Audio;

/// <summary>
/// Scene-wide singleton of the world map: intro timings and sounds, the briefing's sounds and
/// element icons, and the look and timing of the line that unlocks the next stage.
/// </summary>
public class GameManagerMain : MonoBehaviour
{
    [Header("Intro")]
    public float FadeTime;
    public float DelayTime;
    public SoundClips IntroSFX;
    public SoundClips LoopSFX;

    [Header("Briefing")]
    public SoundClips ShowBriefingSFX;
    public SoundClips CloseBriefingSFX;
    /// <summary>
    /// Indexed by element id.
    /// </summary>
    public ELEMENT_INFO[] Elements;
    public GameObject CheckmarkPF;

    [Header("Unlock line")]
    public Color ColorLine;
    public float TimeLine;
    public SoundClips StartLineSFX;
    public SoundClips FinishLineSFX;
    public float ShakeBlipTime;
    public float ShakeBlipStrength;
    public int ShakeBlipVibration;
    public float TimeToSelectBlip;

    public static GameManagerMain instance = null;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }
}
