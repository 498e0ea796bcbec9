/// <summary>
/// One dialog line: intro lines play on entering the room, the others on leaving the stage.
/// titleCode and imageCode name prefabs under Resources/Dialogs; orientation "left" puts the
/// portrait on the left, anything else on the right.
/// </summary>
[System.Serializable]
public class DialogOptions {
    public bool intro;
    public string text_field;
    public string titleCode;
    public string imageCode;
    public string orientation;
}
