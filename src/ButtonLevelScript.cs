using UnityEngine;

/// <summary>
/// Holds the stage number and graphics for one level button.
/// </summary>
public class ButtonLevelScript : MonoBehaviour {
    public string levelNumber;
    public GameObject gfxButton;
    [System.NonSerialized]
    public GameObject boxStage;

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }
}
