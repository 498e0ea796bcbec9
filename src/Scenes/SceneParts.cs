// The start: the scenes in code (placeholder art). Small helpers that the two scene builds share to
// make plain objects and UI objects.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Keen.Scenes
{
    /// <summary>
    /// Makes the objects of a scene: named, parented, with the components the scripts read.
    /// </summary>
    static class SceneParts
    {
        /// <summary>
        /// A plain object under parent (or a root when parent is null), at local position at.
        /// </summary>
        public static GameObject Make(string name, Transform parent = null, Vector3 at = default(Vector3))
        {
            GameObject go = new GameObject(name);
            if (parent != null)
                go.transform.SetParent(parent, false);
            go.transform.localPosition = at;
            return go;
        }

        /// <summary>
        /// An object with a component of type T.
        /// </summary>
        public static T Make<T>(string name, Transform parent = null, Vector3 at = default(Vector3)) where T : Component
        {
            return Make(name, parent, at).AddComponent<T>();
        }

        /// <summary>
        /// A UI object: a RectTransform instead of the Transform.
        /// </summary>
        public static GameObject MakeUI(string name, Transform parent, Vector3 at = default(Vector3))
        {
            GameObject go = Make(name, parent, at);
            go.AddComponent<RectTransform>();
            return go;
        }

        public static Text MakeText(string name, Transform parent, string text = "", Vector3 at = default(Vector3))
        {
            Text label = MakeUI(name, parent, at).AddComponent<Text>();
            label.text = text;
            return label;
        }

        public static Image MakeImage(string name, Transform parent, Vector3 at = default(Vector3))
        {
            Image image = MakeUI(name, parent, at).AddComponent<Image>();
            image.sprite = Art.Sprite(name);
            return image;
        }

        /// <summary>
        /// A button with an Image and a label (child 0); onClick, when given, runs when the event system submits it.
        /// </summary>
        public static Button MakeButton(string name, Transform parent, Vector3 at, UnityAction onClick)
        {
            Image image = MakeImage(name, parent, at);
            Button button = image.gameObject.AddComponent<Button>();
            MakeText("Label", button.transform, name);
            if (onClick != null)
                button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>
        /// Deactivates the object, as unticked in the editor.
        /// </summary>
        public static T Off<T>(T component) where T : Component
        {
            component.gameObject.SetActive(false);
            return component;
        }

        public static GameObject Off(GameObject go)
        {
            go.SetActive(false);
            return go;
        }
    }
}
