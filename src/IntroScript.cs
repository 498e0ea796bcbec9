/*
 * Plays the opening splash unless GamePrefs.returnToMap is set. A DOTween sequence fades two logo
 * images in and out one after the other. When the second fade-out ends, Completed turns on the
 * main camera's Animator, shows the title logo and background, plays the intro sound and
 * deactivates this object, and a final step fades the backdrop image. With returnToMap set, the
 * splash is skipped: the title background is shown, the backdrop is hidden and the looping theme
 * starts at once.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Keen.Utils;

public class IntroScript : MonoBehaviour {

    public Image BrateVexLogo;
    public Image LuneLogo;
    public Image Background;

    public GameObject KeenLogo;
    public GameObject KeenBackground;

    private void Start()
    {
        if (!Keen.Utils.GamePrefs.returnToMap)
        {
            // Alpha is set to zero and the colour is kept, so each fade-in starts from invisible.
            LuneLogo.color = new Color(LuneLogo.color.r, LuneLogo.color.g, LuneLogo.color.b, 0);
            BrateVexLogo.color = new Color(BrateVexLogo.color.r, BrateVexLogo.color.g, BrateVexLogo.color.b, 0);

            Sequence sequence = DOTween.Sequence();
            // Each step starts when the one before it ends, including its delay. With FadeTime 1
            // and DelayTime 2, the first logo is fully shown at 1s and fades out from 3s to 4s.
            // The second logo fades in from 4s to 5s and out from 7s to 8s, then Completed runs
            // and the backdrop fades from 8s to 9s.
            sequence.Append(BrateVexLogo.DOFade(1, GameManagerMain.instance.FadeTime).SetEase(Ease.Linear))
                .Append(BrateVexLogo.DOFade(0, GameManagerMain.instance.FadeTime).SetDelay(GameManagerMain.instance.DelayTime).SetEase(Ease.Linear))
                .Append(LuneLogo.DOFade(1, GameManagerMain.instance.FadeTime).SetEase(Ease.Linear))
                .Append(LuneLogo.DOFade(0, GameManagerMain.instance.FadeTime).SetDelay(GameManagerMain.instance.DelayTime).SetEase(Ease.Linear).OnComplete(Completed))
                .Append(Background.DOFade(0, 1).SetEase(Ease.Linear));
        }
        else
        {
            KeenBackground.SetActive(true);
            Background.gameObject.SetActive(false);
            Keen.Sound.SoundManager.instance.PlayTheme(GameManagerMain.instance.LoopSFX, true);
        }
    }

    private void Completed()
    {
        Camera.main.GetComponent<Animator>().enabled = true;
        KeenLogo.SetActive(true);
        KeenBackground.SetActive(true);
        // Completed is only scheduled from the splash branch of Start, so the else branch runs
        // only if returnToMap changes while the sequence is playing.
        if (!Keen.Utils.GamePrefs.returnToMap)
        {
            Keen.Sound.SoundManager.instance.PlaySound(GameManagerMain.instance.IntroSFX, false);
        }
        else
        {
            Keen.Sound.SoundManager.instance.PlayTheme(GameManagerMain.instance.LoopSFX, true);
        }
        gameObject.SetActive(false);
    }
}
