/*
 * Builds one hidden dialog box per configured option under the shared InteractionDialog screen
 * and, when triggered after DelayDialog seconds, opens that screen over the range of children it
 * added.
 */
using UnityEngine;
using System.Collections;
using Keen.Utils;
using Keen.Screen;


public class DialogTrigger : Trigger
{
    public float DelayDialog;

    public DialogOptions[] Dialog;
    private GameObject modelDialog;
    private int initialDialog;

    [HideInInspector]
    public Transform dialogParent;

    // Use this for initialization
    void Start ()
    {
        modelDialog = Resources.Load("Dialogs/_modelDialog") as GameObject;
        dialogParent = GameObject.Find("CanvasManager/Canvas/Screens/InteractionDialog").transform;
        
        // Children already under the parent come first, so this trigger's boxes start at this
        // index; with 2 existing children and 3 options, StartDialog passes 2 and 5.
        initialDialog = dialogParent.childCount;

        for (int i = 0; i < Dialog.Length; i++)
        {
            GameObject dialogObject = Instantiate(modelDialog);
            dialogObject.transform.SetParent(dialogParent, false);
            // The second argument marks the final box.
            dialogObject.GetComponent<DialogManager>().Create(Dialog[i], (i + 1 == Dialog.Length));
            dialogObject.SetActive(false);
        }
    }

    public override void DoAction(Trigger parent)
    {
        Invoke("StartDialog", DelayDialog);
    }

    void StartDialog()
    {
        Hashtable hash = new Hashtable();
        hash.Add("parentTrigger", GetComponent<InteractionTrigger>());
        hash.Add("firstDialog", initialDialog);
        hash.Add("lastDialog", initialDialog+Dialog.Length);

        // create the dialog box
        Keen.Screen.Director.ShowOverlay("InteractionDialog", hash);
    }
}
