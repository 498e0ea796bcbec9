using UnityEngine;
using DG.Tweening;

/// <summary>
/// On the glow camera: Pulse widens its view by PulseSize and eases it back over PulseTime, on
/// unscaled time so it also runs while the game is paused.
/// </summary>
public class GlowPulse : MonoBehaviour {
    public float PulseSize = 0.5f;
    public float PulseTime = 0.3f;

    private Camera _camera;
    private float _originalSize;

    void Awake() {
        _camera = GetComponent<Camera>();
        _originalSize = _camera.orthographicSize;
    }

    public void Pulse() {
        DOTween.Kill("GlowPulse");
        _camera.orthographicSize = _originalSize + PulseSize;
        _camera.DOOrthoSize(_originalSize, PulseTime).SetUpdate(true).SetId("GlowPulse");
    }
}
