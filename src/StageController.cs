using UnityEngine;
using UnityEngine.SceneManagement;
using Keen.Screen;

/// <summary>
/// Survives scene loads and carries the map to play from the world map to the stage. Level 0 is
/// the world map scene; any other level loads the stage scene, which plays map.
/// </summary>
public class StageController : MonoBehaviour {
    public string map;
    public LoadingScreen LoadingScreen;
    public bool drawDebug;

    void Awake() {
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// The loading screen shows while a stage loads; MapController removes it once the stage is up.
    /// </summary>
    public void ChangeLevel(int level) {
        if(level == 0) {
            SceneManager.LoadScene(0);
        } else {
            if(LoadingScreen)
                LoadingScreen.Show();
            SceneManager.LoadScene(1);
        }
    }
}
