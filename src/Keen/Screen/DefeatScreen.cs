using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Keen.Screen
{
    /// <summary>
    /// The "Defeat" overlay shown when the hero dies. Its buttons (retry from the checkpoint,
    /// restart the stage, back to the map) call MapController; firstButton is selected so the
    /// keyboard can press them.
    /// </summary>
    public class DefeatScreen : ScreenBehaviour
    {
        public Button firstButton;

        public override void Show()
        {
            gameObject.SetActive(true);
            EventSystem.current.SetSelectedGameObject(firstButton.gameObject);
        }
    }
}
