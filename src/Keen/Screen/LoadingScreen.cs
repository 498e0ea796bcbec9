using UnityEngine;

namespace Keen.Screen
{

    /// <summary>
    /// A screen whose Show and Hide only toggle the game object's active state; Start and Update do
    /// nothing.
    /// </summary>
    public class LoadingScreen : ScreenBehaviour
    {
        void Start()
        {

        }

        void Update()
        {

        }

        public override void Show()
        {
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
