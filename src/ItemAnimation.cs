/*
 * Bobs the object up and down without end: MoveUp tweens it yVariation above where it is, and when
 * that finishes MoveDown tweens it back down, each one starting the other.
 */
using UnityEngine;
using DG.Tweening;

public class ItemAnimation : MonoBehaviour {

    /// <summary>
    /// The transform is cached in Awake so every tween in the loop reuses it.
    /// </summary>
    private Transform _Transform;

    public float yVariation = 0.5f;
    public float MoveTime = 1f;
    public Ease MoveEase;

    private void Awake()
    {
        _Transform = transform;
    }

    private void Start()
    {
        MoveUp();
    }

    private void MoveUp()
    {
        Vector3 endPos = _Transform.position;
        endPos.y += yVariation;
        _Transform.DOMove(endPos, MoveTime).OnComplete(MoveDown).SetEase(MoveEase);
    }

    private void MoveDown()
    {
        Vector3 endPos = _Transform.position;
        endPos.y -= yVariation;
        _Transform.DOMove(endPos, MoveTime).OnComplete(MoveUp).SetEase(MoveEase);
    }
}
