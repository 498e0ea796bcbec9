using System.Collections;
using UnityEngine;

namespace Keen.Screen
{
    /// <summary>
    /// Shows the overlay screens by the name of their object under "CanvasManager/Canvas/Screens".
    /// One overlay is current at a time: showing one hides the one before, and HideOverlay hides
    /// the current one.
    /// </summary>
    public static class Director
    {
        private static ScreenBehaviour current;

        public static void ShowOverlay(string name)
        {
            ShowOverlay(name, null);
        }

        /// <summary>
        /// The screen is current before its Show runs, so a screen that ends at once can hide
        /// itself with HideOverlay. Show itself activates the screen (FlashScreen needs parms read
        /// before its OnEnable).
        /// </summary>
        public static void ShowOverlay(string name, Hashtable args)
        {
            HideOverlay();

            // GameObject.Find sees active objects only, so the screen is looked up under its parent.
            Transform screens = GameObject.Find("CanvasManager/Canvas/Screens").transform;
            current = screens.Find(name).GetComponent<ScreenBehaviour>();
            current.parms = args;
            current.Show();
        }

        public static void HideOverlay()
        {
            // A screen destroyed with its scene compares equal to null.
            if (current == null)
                return;

            ScreenBehaviour screen = current;
            current = null;
            screen.Hide();
        }
    }
}
