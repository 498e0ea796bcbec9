/*
 * Editor option kinds, plus a serializable FlashOptions set of name, starting color, duration and
 * DOTween ease.
 */
using UnityEngine;

public enum EditorOptions {
    Dialog = 0,
    CameraIn,
    CameraBack
}

[System.Serializable]
public struct FlashOptions
{
    public string Name;
    public Color InitialColor;
    public float FlashTime;
    public DG.Tweening.Ease FlashEase;
}
