using UnityEngine;

namespace Keen.Screen
{
    /// <summary>
    /// The "Go" overlay shown when play starts in the starting room. It hides itself after
    /// ShowTime seconds.
    /// </summary>
    public class GoScreen : ScreenBehaviour
    {
        public float ShowTime = 1f;

        public override void Show()
        {
            gameObject.SetActive(true);
            Invoke("HideGo", ShowTime);
        }

        public override void Hide()
        {
            // Another overlay may replace this one before the time is up.
            CancelInvoke("HideGo");
            gameObject.SetActive(false);
        }

        private void HideGo()
        {
            Director.HideOverlay();
        }
    }
}
