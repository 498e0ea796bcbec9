// Replacement for InControl: action sets whose actions read the stand-in's keyboard through their key
// bindings. Gamepad bindings are kept, but no such device is attached, so they never fire; the mouse's
// left button is the stand-in's KeyCode.Mouse0 (the wheel never turns).
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    /// <summary>A named set of actions, as the game's InputsPlayer builds it.</summary>
    public abstract class PlayerActionSet
    {
        /// <summary>Options for rebinding at run time (kept; nothing listens for new bindings here).</summary>
        public BindingListenOptions ListenOptions = new BindingListenOptions();

        protected PlayerAction CreatePlayerAction(string name)
        {
            return new PlayerAction(name, this);
        }
    }

    public class BindingListenOptions
    {
        public bool IncludeUnknownControllers;
        public uint MaxAllowedBindings;
    }

    /// <summary>One action with its default bindings; only the key bindings can give a value.</summary>
    public class PlayerAction
    {
        public string Name { get; private set; }

        readonly List<Key> keys = new List<Key>();
        readonly List<InputControlType> controls = new List<InputControlType>();
        readonly List<Mouse> mouseControls = new List<Mouse>();

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
        }

        public void AddDefaultBinding(Key key)
        {
            keys.Add(key);
        }

        public void AddDefaultBinding(InputControlType control)
        {
            controls.Add(control);
        }

        public void AddDefaultBinding(Mouse control)
        {
            mouseControls.Add(control);
        }

        /// <summary>1 while a bound key is held, else 0.</summary>
        public float Value
        {
            get { return IsPressed ? 1f : 0f; }
        }

        public bool IsPressed
        {
            get
            {
                foreach (KeyCode key in Codes())
                {
                    if (Input.GetKey(key))
                        return true;
                }
                return false;
            }
        }

        /// <summary>True on the frame a bound key went up and none is held any more.</summary>
        public bool WasReleased
        {
            get
            {
                bool up = false;
                foreach (KeyCode key in Codes())
                    up |= Input.GetKeyUp(key);
                return up && !IsPressed;
            }
        }

        /// <summary>The kind of binding that drives the action: only keys and the mouse button can.</summary>
        public BindingSourceType LastInputType
        {
            get { return mouseControls.Contains(Mouse.LeftButton) && Input.GetKey(KeyCode.Mouse0) ? BindingSourceType.MouseBindingSource : BindingSourceType.KeyBindingSource; }
        }

        IEnumerable<KeyCode> Codes()
        {
            foreach (Key key in keys)
                yield return (KeyCode)key;
            if (mouseControls.Contains(Mouse.LeftButton))
                yield return KeyCode.Mouse0;
        }

        /// <summary>
        /// True on the frame the action turns on: a bound key went down this frame and no other bound key
        /// was already held.
        /// </summary>
        public bool WasPressed
        {
            get
            {
                bool down = false;
                foreach (KeyCode key in Codes())
                {
                    if (Input.GetKeyDown(key))
                        down = true;
                    else if (Input.GetKey(key))
                        return false;
                }
                return down;
            }
        }

        public static implicit operator bool(PlayerAction action)
        {
            return action.IsPressed;
        }
    }

    /// <summary>The keys the game binds; each value is the matching UnityEngine.KeyCode.</summary>
    public enum Key
    {
        A = (int)KeyCode.A,
        D = (int)KeyCode.D,
        S = (int)KeyCode.S,
        W = (int)KeyCode.W,
        Y = (int)KeyCode.Y,
        Space = (int)KeyCode.Space,
        Return = (int)KeyCode.Return,
        PadEnter = (int)KeyCode.KeypadEnter,
        Escape = (int)KeyCode.Escape,
        Tab = (int)KeyCode.Tab,
        LeftArrow = (int)KeyCode.LeftArrow,
        RightArrow = (int)KeyCode.RightArrow,
        UpArrow = (int)KeyCode.UpArrow,
        DownArrow = (int)KeyCode.DownArrow,
        Minus = (int)KeyCode.Minus,
        PadMinus = (int)KeyCode.KeypadMinus,
        Equals = (int)KeyCode.Equals,
        PadPlus = (int)KeyCode.KeypadPlus,
        PageUp = (int)KeyCode.PageUp,
        PageDown = (int)KeyCode.PageDown,
    }

    /// <summary>Gamepad controls the game binds.</summary>
    public enum InputControlType
    {
        LeftStickUp,
        LeftStickDown,
        LeftStickLeft,
        LeftStickRight,
        RightStickUp,
        RightStickDown,
        RightStickLeft,
        RightStickRight,
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        LeftTrigger,
        RightTrigger,
        LeftBumper,
        RightBumper,
        Action1,
        Action2,
        Action4,
        Back,
        Start,
        Select,
        Menu,
        View,
    }

    /// <summary>Mouse controls the game binds.</summary>
    public enum Mouse
    {
        LeftButton,
        PositiveScrollWheel,
        NegativeScrollWheel,
    }

    /// <summary>Kinds of binding an input can come from.</summary>
    public enum BindingSourceType
    {
        DeviceBindingSource,
        KeyBindingSource,
        MouseBindingSource,
    }
}
