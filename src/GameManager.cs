/*
 * A scene singleton that holds inspector-tuned values for dialogs, transitions, SFX, the minimap,
 * cameras and shakes, which other scripts read through GameManager.instance. It finds the map
 * controller and HUD once in Awake, and finds the stage controller and player by tag on first use,
 * caching them. It also manages save files in Application.persistentDataPath: a full wipe that
 * restarts at level 0, a wipe that keeps the four progress files, and removal of checkpoint data.
 * Holding Ctrl or Alt and pressing R triggers the full wipe.
 */
using UnityEngine;
using System.IO;
using Keen.SaveLoad;
using Keen.Map;
using Keen.Player;
using Keen.Utils;
using Keen.Utils.Audio;

public class GameManager : MonoBehaviour
{
    public string Map;
    public bool LoadAllRooms;

    [Header("Dialog")]
    public DG.Tweening.Ease EaseDialogFade;
    public float TimeDialogFade;
    public float TimeDialogMove;

    [Header("Transition")]
    public DG.Tweening.Ease EaseTransition;
    public DG.Tweening.Ease EaseFade;
    public float TimeDelay;
    public float TimeTransition;

    [Header("Teleport")]
    public int TeleportBlinks;
    public float TeleportTimeDelay;

    [Header("SFX")]
    public float TimeFadeOutDoor;

    public SoundClips AshpileSFX;
    public SoundClips[] ShowDialogSFX;
    public SoundClips SkipDialogSFX;
    public SoundClips CloseDialogSFX;
    public SoundClips DialogTypeSFX;
    public SoundClips UnlockDoorSFX;
    public SoundClips CheckpointActivationSFX;
    public SoundClips CheckpointPassingSFX;
    public SoundClips WrongWaySFX;
    public SoundClips StarSFX;
    public SoundClips SecretSFX;
    public SoundClips VictoryScreenSFX;

    [Header("UI SFX")]
    public SoundClips VictoryBtnGoSFX;
    public SoundClips PauseShowSFX;
    public SoundClips PauseHideSFX;
    public SoundClips PauseBtnPressSFX;
    public SoundClips PauseBtnMoveSFX;
    public SoundClips PauseBtnSlideSFX;
    public SoundClips QuitBtnPressSFX;
    public SoundClips QuitBtnMoveSFX;

    [Header("Minimap")]
    public GameObject BlockPF;
    public GameObject DoorPF;
    public GameObject SwitchPF;
    public GameObject PlayerPF;
    public GameObject ElementPF;
    public GameObject ObstaclePF;
    public GameObject HealthPF;
    public GameObject CheckpointPF;


    [Header("Victory")]
    public float StarsTime;
    public float StarsShakeGameStrength;
    public float StarsShakeScreenStrength;
    public float StarsShakeTime;


    [Header("Cameras")]
    public Camera MainCamera;
    public Camera BackgroundCamera;
    public Camera GlowCamera;
    public Camera UICamera;

    [Header("Secret Feedback")]
    public float SecretTimeDelayFade;
    public float SecretTimeFade;

    public DG.Tweening.Ease SecretEaseFade;

    [Header("Slow-Mo")]
    public float HitIndicatorSlowTime = .01f;

    [Header("Config")]
    public int MinimapTip;
    public KeyCode ResetKey;

    [Header("Shake")]
    public int ShakeVibration = 100;
    public float ShakeSwitchStrength = .1f;
    public float ShakeWrongWayStrength = .01f;

    [HideInInspector]
    private StageController _StageController = null;
    [HideInInspector]
    public MapController _MapController = null;
    private PlayerController Player = null;
    private GameObject HUD = null;

    public static GameManager instance = null;

    /// <summary>
    /// Both lookups go by exact name and path. If MapController is missing, the GetComponent call
    /// throws.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        _MapController = GameObject.Find("MapController").GetComponent<MapController>();
        HUD = GameObject.Find("CanvasManager/Canvas/Screens/HUD");
    }

    public void Clear()
    {
    }

    public void HideHUD()
    {
        HUD.SetActive(false);
    }

    public void ShowHUD()
    {
        HUD.SetActive(true);
    }

    /// <summary>
    /// Removes temporary save files but keeps the visited-room, saved-game, collectible and
    /// checkpoint files.
    /// </summary>
    public void Reset()
    {
        DeleteFiles();
    }

    /// <summary>
    /// Wipes all progress: it deletes every file in the top level of the persistent data folder,
    /// drops the loaded save, resets the prefs flags, and loads level 0.
    /// </summary>
    public void ResetGame()
    {
        DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
        FileInfo[] info = dir.GetFiles();
        foreach (FileInfo f in info)
        {
            f.Delete();
        }

        GameSave.currentGame = null;

        GamePrefs.returnToMap = false;
        GamePrefs.MapCompleted = false;
        GamePrefs.ElementCollected = 0;
        GamePrefs.starsCollected = 0;
        GamePrefs.Quit = false;
        // -1 marks that no map has been played yet.
        GamePrefs.lastMap = -1;

        getStageController().ChangeLevel(0);
    }

    /// <summary>
    /// Holding any Ctrl or Alt key while R goes down resets the game. GetKeyDown makes it fire once
    /// per press.
    /// </summary>
    void Update()
    {
        if (UnityEngine.Input.GetKey(KeyCode.LeftControl) ||
            UnityEngine.Input.GetKey(KeyCode.RightControl) ||
            UnityEngine.Input.GetKey(KeyCode.LeftAlt) ||
            UnityEngine.Input.GetKey(KeyCode.RightAlt))
            if (UnityEngine.Input.GetKeyDown(KeyCode.R))
                ResetGame();
    }


    /// <summary>
    /// Looks the controller up by tag only while the cache is empty. It returns null if no object
    /// carries the tag.
    /// </summary>
    public StageController getStageController()
    {
        if (_StageController == null)
        {
            GameObject temp = GameObject.FindWithTag("StageController");
            if (temp)
                _StageController = temp.GetComponent<StageController>();
        }
        return _StageController;
    }

    /// <summary>
    /// The Unity null check also catches a destroyed player, so a new player object is found after
    /// a reload.
    /// </summary>
    public PlayerController GetPlayerScript()
    {
        if (Player == null)
        {
            GameObject temp = GameObject.FindWithTag("Player");
            if (temp)
                Player = temp.GetComponent<PlayerController>();
        }
        return Player;
    }

    /// <summary>
    /// Returns the player's target position (newPosition), not its transform position, and returns
    /// Vector3.zero when there is no player.
    /// </summary>
    public Vector3 GetPlayerPosition()
    {
        if (GetPlayerScript() != null)
            return GetPlayerScript().newPosition;
        return Vector3.zero;
    }

    /// <summary>
    /// Clears the checkpoints held in memory, resets the last checkpoint's state, and deletes only
    /// checkpoints.lune from disk.
    /// </summary>
    public void DeleteCheckpoints()
    {
        if (_MapController._Checkpoints._Checkpoints != null)
        {
            _MapController._Checkpoints._Checkpoints.Clear();
        }

        _MapController.lastCheckpoint.State = CheckpointState.None;

        DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
        FileInfo[] info = dir.GetFiles();
        foreach (FileInfo f in info)
        {
            if (f.Name == "checkpoints.lune")
            {
                f.Delete();
                break;
            }
        }
    }

    /// <summary>
    /// Deletes every top-level file in the persistent data folder except these four names.
    /// </summary>
    public void DeleteFiles()
    {

        DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
        FileInfo[] info = dir.GetFiles();
        foreach (FileInfo f in info)
        {
            if (f.Name != "visitedRooms.lune" && f.Name != "savedGames.lune" &&
                f.Name != "collectibleData.lune" && f.Name != "checkpoints.lune")
                f.Delete();
        }
    }
}
