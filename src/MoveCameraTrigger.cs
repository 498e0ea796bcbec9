/*
 * Moves the main and background cameras by an offset, optionally zooms, and later returns them.
 * Without a Parent the move returns by itself. When run from a parent trigger, arrival is reported
 * with CameraStart and the parent calls MoveCameraBack and ChangeOrthoBack, after which Completed
 * reports CameraFinish.
 */
using UnityEngine;
using DG.Tweening;

public class MoveCameraTrigger : Trigger
{
    public bool OpenDoor;
    public bool HideHUD;
    public bool LockInput;

    /// <summary>
    /// An offset added to the current camera position, not a destination.
    /// </summary>
    public Vector3 MovePosition;
    public float TimeMoveIn = 1f;
    public float TimeMoveBack = 1f;
    public float TimeDelay = 1f;
    public Ease EaseIn = Ease.Linear;
    public Ease EaseOut = Ease.Linear;

    public bool ChangeSize;
    [HideInInspector]
    public float OrthoSize;

    Vector3 originalPosition;
    float originalSize;

    public override void DoAction()
    {
        MoveCamera(MovePosition);
    }

    public override void DoAction(Trigger TriggerParent)
    {
        Parent = TriggerParent;
        MoveCamera(MovePosition);
    }

    public void MoveCamera(Vector3 MovePosition)
    {
        //Impede o player de se mover
        if (LockInput)
            GM.GetPlayerScript().canMove = false;

        if (HideHUD)
            GM.HideHUD();

        //Save current position
        originalPosition = Camera.main.transform.position;
        // Both values are saved on every call, so a call made while a tween is still running
        // records that mid-tween state as the place to return to.
        originalSize = Camera.main.orthographicSize;

        if (Parent == null)
        {
            Camera.main.transform.DOBlendableMoveBy(MovePosition, TimeMoveIn).SetEase(EaseIn).OnComplete(MoveCameraBack);
            GM.BackgroundCamera.transform.DOBlendableMoveBy(MovePosition, TimeMoveIn).SetEase(EaseIn);

            if (ChangeSize)
                Camera.main.DOOrthoSize(OrthoSize, TimeMoveIn).SetEase(EaseIn).OnComplete(ChangeOrthoBack);
                   
        }               
        else
        {
            Camera.main.transform.DOBlendableMoveBy(MovePosition, TimeMoveIn).SetEase(EaseIn)
                .OnComplete(FinishedInitialTransition);
            GM.BackgroundCamera.transform.DOBlendableMoveBy(MovePosition, TimeMoveIn).SetEase(EaseIn);
            if (ChangeSize)
                Camera.main.DOOrthoSize(OrthoSize, TimeMoveIn).SetEase(EaseIn);
        }
    }

    private void FinishedInitialTransition()
    {
        Parent.TriggerFinished(ReturnType.CameraStart);
    }
    
    public void MoveCameraBack()
    {
        Camera.main.transform.DOMove(originalPosition, TimeMoveBack).SetDelay(TimeDelay).SetEase(EaseOut).OnComplete(Completed);
        // The background camera returns to the main camera's saved position, not to its own start.
        GM.BackgroundCamera.transform.DOMove(originalPosition, TimeMoveBack).SetDelay(TimeDelay).SetEase(EaseOut);
    }

    public void ChangeOrthoBack()
    {
        Camera.main.DOOrthoSize(originalSize, TimeMoveBack).SetDelay(TimeDelay).SetEase(EaseOut);
    }

    private void Completed()
    {
        // Movement and HUD are restored here whatever LockInput and HideHUD were set to.
        GM.GetPlayerScript().canMove = true;
        GM.ShowHUD();
        if (Parent != null)
        {
            Parent.TriggerFinished(ReturnType.CameraFinish);
        }
    }
}
