using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Floating damage number: rises by Distance and fades out over Duration, then destroys itself.
/// </summary>
public class DamageText : MonoBehaviour {
    public float Duration = 1f;
    public float Distance = 50f;

    private Text _text;
    private RectTransform _rect;
    private Vector2 _startPosition;
    private Color _color;
    private float _elapsed;
    private bool _shown;

    /// <summary>
    /// color null keeps the prefab's colour.
    /// </summary>
    public void SetText(string text, Color? color = null) {
        _text = GetComponent<Text>();
        _rect = GetComponent<RectTransform>();
        _text.text = text;
        if(color.HasValue)
            _text.color = color.Value;
        _color = _text.color;
        _startPosition = _rect.anchoredPosition;
        _elapsed = 0;
        _shown = true;
    }

    void Update() {
        if(!_shown)
            return;

        _elapsed += Time.deltaTime;
        float t = Mathf.Clamp01(_elapsed / Duration);
        _rect.anchoredPosition = _startPosition + new Vector2(0, Distance * t);
        _text.color = new Color(_color.r, _color.g, _color.b, _color.a * (1 - t));

        if(t >= 1)
            Destroy(gameObject);
    }
}
