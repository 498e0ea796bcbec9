/*
 * Turns the other Trigger components on the same object into an ordered sequence started by an
 * interact press. Start looks up or registers a persistent TriggerState for the current room and
 * map and shows a prompt button. Update starts the chain, and each child reports back through
 * TriggerFinished, which walks the Editor list alongside the component list. FinishTrigger
 * restores control and, for one-shot triggers, deactivates the stored state.
 */
using UnityEngine;
using Keen.Element;
using Keen.Map;
using System.Collections.Generic;
using Keen.Utils;
using InControl;
using Keen.Utils.Audio;
using Keen.Sound;

public class InteractionTrigger : Trigger
{
    public bool OneShot;
    public EditorOptions[] Editor;
    public GameObject ButtonPrefab;
    public SoundClips ButtonClickAudio;

    private int currentTrigger;
    private int currentEditor;

    private InputManager InputManager;
    private List<Trigger> totalTriggers;

    private GameObject ButtonAction;

    private int roomNumber;
    private int mapNumber;
    private TriggerState currentState;

    private bool canInteract = true;
    private MoveCameraTrigger lastCameraTrigger = null;

    // Use this for initialization
    void Start ()
    {
        InteractionsManager IM = InteractionsManager.instance;

        GameManager GM = GameManager.instance;

        roomNumber = GM._MapController.getCurrentRoom();
        mapNumber = int.Parse(GM._MapController.getCurrentMap());

        currentState = new TriggerState(true, roomNumber, mapNumber);
        
        if (IM.hasTrigger(currentState))
        {
            currentState = IM.getTriggers()[IM.getTriggerIndex(currentState)];
            // Returning here leaves InputManager, totalTriggers and the button unset; Update never
            // reaches them because it checks isActive first.
            if (!currentState.isActive)            
               return;
        }
        else
        {
            IM.AddTrigger(ref currentState);
        }

        InputManager = global::InputManager.instance;

        totalTriggers = new List<Trigger>(GetComponents<Trigger>());
        totalTriggers.RemoveAt(0); // The first Trigger will always be the InteractionTrigger

        CreateButton();
    }

    /// <summary>
    /// Generate all trigger components based on Editor value
    /// </summary>
    public void Generate()
    {
        Trigger[] ComponentList = gameObject.GetComponents<Trigger>();

        // Index 0 is kept, matching the InteractionTrigger that Start drops from totalTriggers;
        // only Dialog and CameraIn entries add a component, so CameraBack entries have none.
        for (int i = 1; i < ComponentList.Length; i++)
        {
            DestroyImmediate(ComponentList[i]);
        }
        
        for (int i = 0; i < Editor.Length; i++)
        {
            if (Editor[i] == EditorOptions.Dialog)
            {
                gameObject.AddComponent<DialogTrigger>();
            }
            else if (Editor[i] == EditorOptions.CameraIn)
            {
                gameObject.AddComponent<MoveCameraTrigger>();
            }
        }
    }

    void Update()
    {
        if (currentState.isActive)
        {
            if (InputManager.playerActions.KeyboardSpace.WasPressed || InputManager.playerActions.KeyboardY.WasPressed ||
                InputManager.playerActions.ControllerButtonY.WasPressed)
            {
                // GamePrefs.isPaused is also set by TriggerFinished, so a press during a running
                // sequence is ignored as well as by canInteract.
                if (canInteract && !GamePrefs.isPaused && !GM._MapController.EnteringRoom)
                {
                    GM.GetPlayerScript().canMove = false;
                    SoundManager.instance.PlaySound(ButtonClickAudio);
                    canInteract = false;
                    DoAction();
                    
                }
            }

        }
    }

    /// <summary>
    /// Calls the action of the first Trigger inside GameObject
    /// </summary>
    public override void DoAction()
    {
        currentTrigger = 0;
        currentEditor = 0;
        //Start the first Trigger

        totalTriggers[0].DoAction(this);
        if (isCameraType(totalTriggers[0]))
            lastCameraTrigger = (MoveCameraTrigger) totalTriggers[0];
        ButtonAction.SetActive(false);
    }

    void OnDestroy()
    {
        if (GetComponent<DialogTrigger>())
        {
            Transform dialogParent = GetComponent<DialogTrigger>().dialogParent;
            if (dialogParent != null)
            {
                // Every child of the shared dialog parent is destroyed, not only the boxes this
                // object's DialogTrigger created.
                foreach (Transform child in dialogParent)
                {
                    if (child != null)
                    {
                        Destroy(child.gameObject);
                    }
                }
            }
        }
    }

    void CreateButton()
    {
        ButtonAction = Instantiate(ButtonPrefab, transform.position, Quaternion.identity);
        ButtonAction.transform.SetParent(transform);
    }

    private bool isCameraType(Trigger trigger)
    {
        return trigger.GetType() == typeof(MoveCameraTrigger);
    }

    /// <summary>
    /// Callback from every Trigger once it finish its action
    /// </summary>
    /// <param name="returnType">Indicates to the InteractionTrigger the state of the callback</param>
    public override void TriggerFinished(ReturnType returnType)
    {
        GamePrefs.isPaused = true;
        // Editor [CameraIn, Dialog, CameraBack] gives components [camera, dialog]: the camera's
        // arrival moves to 1/1 and starts the dialog, the next callback gives 2/2 and, since a
        // camera is still held, runs the CameraBack branch, and the camera's return gives 2/3 and
        // finishes.
        currentTrigger++;
        currentEditor++;
        // A held camera keeps the chain open even past the last component, so its CameraFinish
        // callback is what ends the sequence.
        if (currentTrigger > totalTriggers.Count - 1 && lastCameraTrigger == null)
        {
            FinishTrigger();
        }
        else if (Editor[currentEditor] == EditorOptions.CameraBack)
        {
            lastCameraTrigger.MoveCameraBack();
            lastCameraTrigger.ChangeOrthoBack();
            // CameraBack owns no component, so currentTrigger is stepped back while currentEditor
            // keeps advancing.
            currentTrigger--;
            lastCameraTrigger = null;
        }
        else
        {
            totalTriggers[currentTrigger].DoAction(this);

            if (isCameraType(totalTriggers[currentTrigger]))
                lastCameraTrigger = (MoveCameraTrigger) totalTriggers[currentTrigger];
        }
    }

    private void FinishTrigger()
    {
        
        GamePrefs.isPaused = false;
        GM.GetPlayerScript().canMove = true;
        if (!OneShot)
        {
            canInteract = true;
            ButtonAction.SetActive(true);
        }
        else
        {
            InteractionsManager IM = InteractionsManager.instance;
            // The flag is written on the entry kept by InteractionsManager, so the trigger stays
            // inactive when Start runs for this room again.
            IM.getTriggers()[IM.getTriggerIndex(currentState)].isActive = false;
        }
    }
}
