/*
 * Plays a one-shot screen flash. Show picks a FlashOptions entry by the "Name" parameter and
 * activates the object, so OnEnable sets the child image to that entry's color and fades it to
 * transparent. When the fade ends, the overlay is hidden and the selection cleared.
 */
using DG.Tweening;
using Keen.Screen;
using UnityEngine;
using UnityEngine.UI;

public class FlashScreen : ScreenBehaviour
{
    public FlashOptions[] FlashProperties;
    private Image ChildImage;
    private FlashOptions? currentFlash;
    private void Awake()
    {
        ChildImage = transform.GetChild(0).GetComponent<Image>();
    }

    public override void Show()
    {
        SetCurrentFlash((string)parms["Name"]);
        gameObject.SetActive(true);
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
    }
    public void OnEnable()
    {
        // With no selection, the first entry is used.
        if (!currentFlash.HasValue)
            currentFlash = FlashProperties[0];

        ChildImage.color = currentFlash.Value.InitialColor;
        ChildImage.DOFade(0f, currentFlash.Value.FlashTime).SetEase(currentFlash.Value.FlashEase).OnComplete(
            CompletedFade)
            .SetId("Flash");
    }

    public void CompleteFade()
    {
        // Killing with completion jumps the tween to its end, so CompletedFade still runs.
        ChildImage.DOKill(true);
    }
    public void OnDisable()
    {
        ChildImage.color = currentFlash.Value.InitialColor;
    }
    public void SetCurrentFlash(string name)
    {
        // The first matching name wins; with no match, the previous selection stays.
        foreach (FlashOptions flash in FlashProperties)
        {
            if (flash.Name == name)
            {
                currentFlash = flash;
                return;
            }
        }
    }
    //===============   PRIVATE  ==============

    private void CompletedFade()
    {
        Director.HideOverlay();
        currentFlash = null;
    }

}
