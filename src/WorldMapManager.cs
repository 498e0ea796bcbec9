using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Keen.Utils;
using Keen.SaveLoad;

/// <summary>
/// Stage select of the world map. A stage is unlocked when the one before it is completed.
/// Left/Right move the focus over the unlocked stage buttons; the event system submits the focused
/// button, which calls OnClick_Select to open that stage's briefing. In the briefing,
/// backButtons[0] starts the stage (StartGame) and Esc or the other back buttons close it
/// (OnClick_Back). Back from a stage, the elements just collected there appear one by one, and
/// after its first finish DrawLine draws the line to the next stage and unlocks it.
/// </summary>
public class WorldMapManager : MonoBehaviour
{
    /// <summary>
    /// In map order: buttons[i] plays map i + 1 (DrawLine focuses GamePrefs.lastMap).
    /// </summary>
    public ButtonLevelScript[] buttons;
    /// <summary>
    /// Shown with the briefing: [0] starts the stage, the others close the briefing.
    /// </summary>
    public Button[] backButtons;
    public GameObject boxPF;
    public GameObject missionPF;
    public GameObject buttonUnlockedPF;
    public GameObject buttonsInterface;
    public DrawLine drawLine;
    public Material lineMaterial;
    public float lineWidth;
    public float TimeShowElement = 0.5f;

    public Sprite Star;
    public Sprite emptyStar;
    public GameObject smallStar;
    public GameObject smallEmptyStar;

    [HideInInspector]
    public bool inputEnabled = true, canMove = true, canInteract = true, canScrollMap = true;
    [HideInInspector]
    public bool startingGame, showingBriefering;
    [HideInInspector]
    public int currentIndex;

    private int unlocked = 1;
    private BoxDescriptionScript currentBox;

    void Start()
    {
        SaveLoadManager.LoadGame();

        while (unlocked < buttons.Length && Completed(buttons[unlocked - 1]))
        {
            unlocked++;
        }

        // Back from the first finish of a stage, the next one is unlocked by the line.
        int last = GamePrefs.lastMap - 1;
        bool unlockNext = GamePrefs.returnToMap && !GamePrefs.Quit && !GamePrefs.MapCompleted && last >= 0 && last + 1 < unlocked;

        for (int i = 0; i < unlocked; i++)
        {
            if (!unlockNext || i != last + 1)
            {
                buttons[i].GetComponent<Image>().sprite = buttonUnlockedPF.GetComponent<Image>().sprite;
                Box(i);
            }
        }

        EnableButtons(true);
        EnableBackButtons(false);
        SetFocus(GamePrefs.returnToMap ? last : 0);

        if (unlockNext)
        {
            canInteract = false;
            canScrollMap = false;
            buttonsInterface.SetActive(false);
        }
        if (GamePrefs.returnToMap && last >= 0 && last < unlocked)
        {
            StartCoroutine(ShowProgress(last, unlockNext));
        }
    }

    void Update()
    {
        if (!inputEnabled || !canMove || !canInteract)
            return;

        InputsPlayer actions = InputManager.instance.playerActions;
        if (showingBriefering)
        {
            if (actions.Cancel.WasPressed)
                OnClick_Back();
        }
        else if (canScrollMap && actions.Left.WasPressed)
        {
            SetFocus(currentIndex, -1);
        }
        else if (canScrollMap && actions.Right.WasPressed)
        {
            SetFocus(currentIndex, 1);
        }
    }

    /// <summary>
    /// Reveals the elements collected in the last run on its box, then draws the unlock line;
    /// DrawLine hands control back through SelectBlip.
    /// </summary>
    IEnumerator ShowProgress(int last, bool unlockNext)
    {
        BoxDescriptionScript box = Box(last);
        if (GamePrefs.ElementCollected > 0)
        {
            for (int i = 0; i < box.ElementsBox.Count; i++)
            {
                yield return new WaitForSeconds(TimeShowElement);
                box.ShowElement(i);
            }
            if (box.elementInstanceCheckmark)
                box.ShowCheckmark();
            GamePrefs.ElementCollected = 0;
        }

        if (unlockNext)
        {
            GamePrefs.MapCompleted = true;
            Transform from = buttons[last].transform, to = buttons[last + 1].transform;
            drawLine.DrawLineOverTime(from.position, to.position, from.parent, lineMaterial, to, this);
        }
    }

    /// <summary>
    /// Moves the focus x buttons from index, within the unlocked buttons.
    /// </summary>
    public void SetFocus(int index, int x = 0)
    {
        currentIndex = Mathf.Clamp(index + x, 0, unlocked - 1);
        EventSystem.current.SetSelectedGameObject(buttons[currentIndex].gameObject);
    }

    /// <summary>
    /// Opens the briefing of a stage button (its onClick, and DrawLine once a stage is unlocked).
    /// </summary>
    public void OnClick_Select(GameObject blip)
    {
        if (!canInteract || !inputEnabled || showingBriefering)
            return;

        currentIndex = System.Array.FindIndex(buttons, button => button.gameObject == blip);
        currentBox = Box(currentIndex);
        currentBox.ShowBriefing();
    }

    /// <summary>
    /// Selects the button that starts the stage, once the briefing is open.
    /// </summary>
    public void SelectButton()
    {
        EventSystem.current.SetSelectedGameObject(backButtons[0].gameObject);
    }

    public void StartGame()
    {
        if (startingGame || !showingBriefering || !inputEnabled)
            return;

        startingGame = true;
        StageController stage = GameObject.FindWithTag("StageController").GetComponent<StageController>();
        stage.map = buttons[currentIndex].levelNumber;
        stage.ChangeLevel(1);
    }

    public void OnClick_Back()
    {
        currentBox.CloseBriefing();
    }

    /// <summary>
    /// Called by the briefing as it closes: no briefing is open any more.
    /// </summary>
    public void BackToStage()
    {
        currentBox = null;
    }

    /// <summary>
    /// Only unlocked stage buttons can be pressed.
    /// </summary>
    public void EnableButtons(bool enable)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].GetComponent<Button>().interactable = enable && i < unlocked;
        }
    }

    public void EnableBackButtons(bool enable)
    {
        foreach (Button button in backButtons)
        {
            button.gameObject.SetActive(enable);
        }
    }

    private bool Completed(ButtonLevelScript button)
    {
        MissionStats stats = GameSave.CurrentGame.GetMission(int.Parse(button.levelNumber));
        return stats != null && (stats.completedMissions & (int)Missions.COMPLETED) != 0;
    }

    /// <summary>
    /// The briefing box of a stage, made next to its button the first time it is needed.
    /// </summary>
    private BoxDescriptionScript Box(int index)
    {
        ButtonLevelScript button = buttons[index];
        if (button.boxStage == null)
        {
            button.boxStage = Instantiate(boxPF, button.transform.position, Quaternion.identity) as GameObject;
            button.boxStage.transform.SetParent(button.transform.parent, true);
            BoxDescriptionScript box = button.boxStage.GetComponent<BoxDescriptionScript>();
            box._worldMap = this;
            box.UpdateBox(button.levelNumber, missionPF);
        }
        return button.boxStage.GetComponent<BoxDescriptionScript>();
    }
}
