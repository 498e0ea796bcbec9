/*
 * Defines the game's input actions as an InControl action set, creating each action in the
 * constructor and then giving it default keyboard, mouse and controller bindings. Many actions
 * share inputs, so one press can report several actions at once and callers choose which one
 * applies. Listen options allow unknown controllers and limit listened bindings.
 */
using System;
using InControl;

public class InputsPlayer : PlayerActionSet
{
    /// <summary>
    /// Confirm action, bound to Return and controller Action1.
    /// </summary>
    public PlayerAction Action;
    public PlayerAction Cancel;
    public PlayerAction Left;
    public PlayerAction Right;
    public PlayerAction Up;
    public PlayerAction Down;

    /// <summary>
    /// Pause or menu action, bound to controller Start/Menu and Escape.
    /// </summary>
    public PlayerAction Start;
    public PlayerAction Select;

    /// <summary>
    /// Zoom, driven by the triggers or the mouse scroll wheel.
    /// </summary>
    public PlayerAction ZoomIn;
    public PlayerAction ZoomOut;

    /// <summary>
    /// Floor stepping from minus/plus keys, page keys and the bumpers.
    /// </summary>
    public PlayerAction FloorRight;
    public PlayerAction FloorLeft;

    /// <summary>
    /// Like Left/Right/Up/Down but also read the right stick; MoveFloorMouse is the left mouse
    /// button.
    /// </summary>
    public PlayerAction MoveFloorLeft;
    public PlayerAction MoveFloorRight;
    public PlayerAction MoveFloorUp;
    public PlayerAction MoveFloorDown;
    public PlayerAction MoveFloorMouse;

    public PlayerAction BackMinimap;
    /// <summary>
    /// Device-specific buttons, so code can tell which physical key or button was pressed instead
    /// of the shared action.
    /// </summary>
    public PlayerAction ControllerPause;
    public PlayerAction ControllerButtonY;
    public PlayerAction ControllerButtonA;
    public PlayerAction KeyboardSpace;
    public PlayerAction KeyboardY;
    public PlayerAction KeyboardEsc;
    public PlayerAction Enter;

    /// <summary>
    /// Every action is created before CreateWithDefaultBindings runs, since bindings are added to
    /// these fields; the strings are the action names within the set.
    /// </summary>
    public InputsPlayer()
    {
        ControllerButtonY = CreatePlayerAction("Controller Y");
        ControllerButtonA = CreatePlayerAction("Controller A");
        ControllerPause = CreatePlayerAction("Controller Pause");
        KeyboardSpace =  CreatePlayerAction("Keyboard Space");
        KeyboardY = CreatePlayerAction("Keyboard Y");
        KeyboardEsc = CreatePlayerAction("Keyboard Esc");
        Enter = CreatePlayerAction("Enter");

        // Action is registered under the name "Fire".
        Action = CreatePlayerAction("Fire");
        Cancel = CreatePlayerAction("Cancel");
        Start = CreatePlayerAction("Start");
        Left  = CreatePlayerAction("Move Left");
        Right = CreatePlayerAction("Move Right");
        Up = CreatePlayerAction("Move Up");
        Down = CreatePlayerAction("Move Down");
        Select = CreatePlayerAction("Select");

        ZoomIn = CreatePlayerAction("Zoom In");
        ZoomOut = CreatePlayerAction("Zoom Out");

        FloorRight = CreatePlayerAction("Floor Right");
        FloorLeft = CreatePlayerAction("Floor Left");

        MoveFloorLeft = CreatePlayerAction("Move Floor Left");
        MoveFloorRight = CreatePlayerAction("Move Floor Right");
        MoveFloorUp = CreatePlayerAction("Move Floor Up");
        MoveFloorDown = CreatePlayerAction("Move Floor Down");
        BackMinimap = CreatePlayerAction("BackMinimap");

        MoveFloorMouse = CreatePlayerAction("Move Floor Mouse");

        CreateWithDefaultBindings();
    }

    /// <summary>
    /// Keyboard (WASD and arrows), D-pad and left stick all feed the same four direction actions,
    /// so any of them moves.
    /// </summary>
    public void CreateWithDefaultBindings() {

        ControllerPause.AddDefaultBinding(InputControlType.Start);
        ControllerPause.AddDefaultBinding(InputControlType.Menu);

        ControllerButtonA.AddDefaultBinding(InputControlType.Action1);
        ControllerButtonY.AddDefaultBinding(InputControlType.Action4);

        KeyboardSpace.AddDefaultBinding(Key.Space);
        KeyboardY.AddDefaultBinding(Key.Y);
        KeyboardEsc.AddDefaultBinding(Key.Escape);
        // Enter takes both the keypad and main Return keys plus Action1, so it overlaps with
        // Action and ControllerButtonA.
        Enter.AddDefaultBinding(Key.PadEnter);
        Enter.AddDefaultBinding(InputControlType.Action1);
        Enter.AddDefaultBinding(Key.Return);

        Action.AddDefaultBinding(Key.Return);
        Action.AddDefaultBinding(InputControlType.Action1);

        Start.AddDefaultBinding(InputControlType.Start);
        Start.AddDefaultBinding(InputControlType.Menu);
        // Escape is also bound to Cancel, BackMinimap and KeyboardEsc, so one press reports all
        // four.
        Start.AddDefaultBinding(Key.Escape);

        // Cancel and BackMinimap share controller Action2 and Escape.
        Cancel.AddDefaultBinding(InputControlType.Action2);
        Cancel.AddDefaultBinding(Key.Escape);

        Left.AddDefaultBinding(Key.A);
        Right.AddDefaultBinding(Key.D);
        Up.AddDefaultBinding(Key.W);
        Down.AddDefaultBinding(Key.S);

        Left.AddDefaultBinding(Key.LeftArrow);
        Right.AddDefaultBinding(Key.RightArrow);
        Up.AddDefaultBinding(Key.UpArrow);
        Down.AddDefaultBinding(Key.DownArrow);

        Left.AddDefaultBinding(InputControlType.LeftStickLeft);
        Right.AddDefaultBinding(InputControlType.LeftStickRight);
        Up.AddDefaultBinding(InputControlType.LeftStickUp);
        Down.AddDefaultBinding(InputControlType.LeftStickDown);

        Left.AddDefaultBinding(InputControlType.DPadLeft);
        Right.AddDefaultBinding(InputControlType.DPadRight);
        Up.AddDefaultBinding(InputControlType.DPadUp);
        Down.AddDefaultBinding(InputControlType.DPadDown);

        Select.AddDefaultBinding(Key.Tab);
        // Back, View and Select are separate control types, so the select button is found across
        // controller layouts.
        Select.AddDefaultBinding(InputControlType.Back);
        Select.AddDefaultBinding(InputControlType.View);
        Select.AddDefaultBinding(InputControlType.Select);

        BackMinimap.AddDefaultBinding(InputControlType.Action2);
        BackMinimap.AddDefaultBinding(Key.Escape);

        // FloorRight takes Minus, keypad minus, PageDown and the right bumper.
        FloorRight.AddDefaultBinding(Key.Minus);
        FloorRight.AddDefaultBinding(Key.PadMinus);
        FloorRight.AddDefaultBinding(InputControlType.RightBumper);
        FloorRight.AddDefaultBinding(Key.PageDown);

        // FloorLeft takes the Equals key, keypad plus, PageUp and the left bumper.
        FloorLeft.AddDefaultBinding(Key.Equals);
        FloorLeft.AddDefaultBinding(Key.PadPlus);
        FloorLeft.AddDefaultBinding(Key.PageUp);
        FloorLeft.AddDefaultBinding(InputControlType.LeftBumper);

        // Right trigger or scroll up zooms in; left trigger or scroll down zooms out.
        ZoomIn.AddDefaultBinding(InputControlType.RightTrigger);
        ZoomIn.AddDefaultBinding(Mouse.PositiveScrollWheel);

        ZoomOut.AddDefaultBinding(InputControlType.LeftTrigger);
        ZoomOut.AddDefaultBinding(Mouse.NegativeScrollWheel);

        MoveFloorLeft.AddDefaultBinding(Key.A);
        MoveFloorLeft.AddDefaultBinding(Key.LeftArrow);
        MoveFloorLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
        MoveFloorLeft.AddDefaultBinding(InputControlType.RightStickLeft);
        MoveFloorLeft.AddDefaultBinding(InputControlType.DPadLeft);

        MoveFloorMouse.AddDefaultBinding(Mouse.LeftButton);

        MoveFloorRight.AddDefaultBinding(Key.D);
        MoveFloorRight.AddDefaultBinding(Key.RightArrow);
        MoveFloorRight.AddDefaultBinding(InputControlType.LeftStickRight);
        MoveFloorRight.AddDefaultBinding(InputControlType.RightStickRight);
        MoveFloorRight.AddDefaultBinding(InputControlType.DPadRight);

        MoveFloorUp.AddDefaultBinding(Key.W);
        MoveFloorUp.AddDefaultBinding(Key.UpArrow);
        MoveFloorUp.AddDefaultBinding(InputControlType.LeftStickUp);
        MoveFloorUp.AddDefaultBinding(InputControlType.RightStickUp);
        MoveFloorUp.AddDefaultBinding(InputControlType.DPadUp);

        MoveFloorDown.AddDefaultBinding(Key.S);
        MoveFloorDown.AddDefaultBinding(Key.DownArrow);
        MoveFloorDown.AddDefaultBinding(InputControlType.LeftStickDown);
        MoveFloorDown.AddDefaultBinding(InputControlType.RightStickDown);
        MoveFloorDown.AddDefaultBinding(InputControlType.DPadDown);

        // When bindings are set by listening, unknown controllers are accepted and each action is
        // limited to one binding.
        ListenOptions.IncludeUnknownControllers = true;
        ListenOptions.MaxAllowedBindings = 1;
    }

}
