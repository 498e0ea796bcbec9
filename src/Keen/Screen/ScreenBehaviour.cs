using System.Collections;
using UnityEngine;

namespace Keen.Screen
{
    /// <summary>
    /// Base of the overlays under "CanvasManager/Canvas/Screens" that Director shows by name.
    /// Director sets parms before Show; Show and Hide toggle the object unless a screen overrides
    /// them.
    /// </summary>
    public class ScreenBehaviour : MonoBehaviour
    {
        [HideInInspector]
        public Hashtable parms;

        public virtual void Show()
        {
            gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
