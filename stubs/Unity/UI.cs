// Stand-in for the Unity engine: the UI (UnityEngine.UI), UI events (UnityEngine.Events) and the event system
// (UnityEngine.EventSystems). Graphics keep their properties and draw nothing; the event system keeps the
// selected button, moves the selection with the up/down arrows and clicks the selected button on Return.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Font : Object
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { m_Calls.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in m_Calls.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        Color m_Color = Color.white;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        internal override void CopyFrom(Component source)
        {
            base.CopyFrom(source);
            m_Color = ((Graphic)source).m_Color;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }

        internal override void CopyFrom(Component source)
        {
            base.CopyFrom(source);
            sprite = ((Image)source).sprite;
        }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;

        /// <summary>
        /// Height of the text wrapped at the width of its RectTransform: lines * fontSize, with a character
        /// taken as half the font size wide (no font metrics here).
        /// </summary>
        public virtual float preferredHeight
        {
            get
            {
                if (string.IsNullOrEmpty(text)) return 0f;
                RectTransform rect = GetComponent<RectTransform>();
                float width = rect != null ? rect.sizeDelta.x : 0f;
                int perLine = width > 0f ? System.Math.Max(1, (int)(width / (fontSize * 0.5f))) : int.MaxValue;
                int lines = 0;
                foreach (string paragraph in text.Split('\n'))
                {
                    lines++;
                    int used = 0;
                    foreach (string word in paragraph.Split(' '))
                    {
                        if (used > 0 && used + 1 + word.Length > perLine)
                        {
                            lines++;
                            used = word.Length;
                        }
                        else
                        {
                            used += (used > 0 ? 1 : 0) + word.Length;
                        }
                    }
                }
                return lines * fontSize;
            }
        }

        internal override void CopyFrom(Component source)
        {
            base.CopyFrom(source);
            Text t = (Text)source;
            text = t.text;
            font = t.font;
            fontSize = t.fontSize;
        }
    }

    public class Selectable : MonoBehaviour
    {
        /// <summary>The enabled selectables, for the event system's navigation.</summary>
        internal static readonly List<Selectable> s_Selectables = new List<Selectable>();

        static Selectable()
        {
            StandIn.OnReset += () => s_Selectables.Clear();
        }

        public bool interactable { get; set; } = true;

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        protected virtual void OnEnable()
        {
            if (!s_Selectables.Contains(this)) s_Selectables.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_Selectables.Remove(this);
        }

        internal override void CopyFrom(Component source)
        {
            base.CopyFrom(source);
            interactable = ((Selectable)source).interactable;
        }
    }

    /// <summary>
    /// onClick runs when the event system submits the selected button. Listeners added from code are not
    /// copied by Instantiate, as in Unity.
    /// </summary>
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        static EventSystem()
        {
            StandIn.OnReset += () => current = null;
        }

        GameObject m_CurrentSelected;

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        public void SetSelectedGameObject(GameObject selected)
        {
            m_CurrentSelected = selected;
        }

        protected virtual void OnEnable()
        {
            current = this;
        }

        protected virtual void OnDisable()
        {
            if (current == this) current = null;
        }

        /// <summary>
        /// Return (or keypad Enter) clicks the selected button when it is active and interactable; the up and
        /// down arrows select the previous or next such button, ordered top to bottom, then left to right.
        /// </summary>
        protected virtual void Update()
        {
            if (current != this) return;

            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                if (m_CurrentSelected != null && m_CurrentSelected.activeInHierarchy)
                {
                    UI.Button button = m_CurrentSelected.GetComponent<UI.Button>();
                    if (button != null && button.enabled && button.interactable) button.onClick.Invoke();
                }
            }
            else if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                MoveSelection(-1);
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                MoveSelection(1);
            }
        }

        void MoveSelection(int step)
        {
            List<UI.Selectable> buttons = UI.Selectable.s_Selectables.FindAll(s =>
                s != null && s is UI.Button && s.enabled && s.interactable && s.gameObject.activeInHierarchy);
            if (buttons.Count == 0) return;
            buttons.Sort((a, b) =>
            {
                Vector3 pa = a.transform.position, pb = b.transform.position;
                int c = pb.y.CompareTo(pa.y);
                return c != 0 ? c : pa.x.CompareTo(pb.x);
            });
            int index = m_CurrentSelected == null ? -1 : buttons.FindIndex(s => s.gameObject == m_CurrentSelected);
            int next = index < 0 ? 0 : index + step;
            if (next >= 0 && next < buttons.Count) SetSelectedGameObject(buttons[next].gameObject);
        }
    }
}
