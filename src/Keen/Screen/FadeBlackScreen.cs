using Keen.Sound;
using Keen.Utils;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace Keen.Screen
{
    /// <summary>
    /// Covers a room change with a black fade. Show freezes the player and activates the object.
    /// OnEnable then fades the child image to opaque and fades out theme or ambient audio the new
    /// room changes. On completion, FadeOut starts the map's back transition, clears the image
    /// after a delay and fades audio in.
    /// </summary>
    public class FadeBlackScreen : ScreenBehaviour
    {
        private Image BlackScreen;

        private GameManager GM;
        private void Awake()
        {
            GM = GameManager.instance;
            BlackScreen = transform.GetChild(0).GetComponent<Image>();
        }

        public void OnEnable()
        {
            BlackScreen.color = new Color(0f, 0f, 0f, 0f);
            BlackScreen.DOFade(1f, GM.TimeTransition)
                .SetEase(GM.EaseFade).OnComplete(FadeOut);

            // Reads the audio set for the room level being entered; .Value expects an entry to
            // exist.
            AudioRoom audioToChange = GM._MapController.SMM.GetAudio(GM._MapController.roomLevel).Value;

            // The theme fades only if the new loop differs from both the playing theme and the
            // current room's loop, so shared music continues uninterrupted.
            if (audioToChange.LoopAudio.sfx != SoundManager.instance.GetTheme()
                && audioToChange.LoopAudio.sfx != GM._MapController.currentAudioRoom.LoopAudio.sfx)
            {
                UtilsFunctions.FadeOut(SoundManager.instance.themeSource, GM.TimeTransition, 0f);
            }

            if (audioToChange.EnvironmentAudio.sfx != SoundManager.instance.GetEnvionmental())
            {
                UtilsFunctions.FadeOut(SoundManager.instance.environmentalSource, GM.TimeTransition, 0f);
            }
        }

        private void FadeOut()
        {
            GM._MapController.StartBackTransition();
            BlackScreen.DOFade(0f, GM.TimeTransition).SetDelay(GM.TimeDelay)
                .SetEase(GM.EaseFade).SetId("BlackScreen")
                .OnComplete(() => Director.HideOverlay());

            //Poner la musica que corresponda con el room
            UtilsFunctions.FadeIn(SoundManager.instance.themeSource, GM.TimeTransition, GM.TimeDelay + GM.TimeTransition);
            UtilsFunctions.FadeIn(SoundManager.instance.environmentalSource, GM.TimeTransition, GM.TimeDelay + GM.TimeTransition);
        }

        public void OnDisable()
        {
            // Movement is restored whenever the object deactivates, however it was hidden.
            GameManager.instance.GetPlayerScript().canMove = true;
        }

        public override void Show()
        {
            GameManager.instance.GetPlayerScript().canMove = false;
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }

    }
}
