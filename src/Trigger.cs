/*
 * Base for the interaction steps: Awake hides every direct child and caches the GameManager, and
 * the three virtual methods do nothing until overridden.
 */
using UnityEngine;

public class Trigger : MonoBehaviour
{
    protected GameManager GM;
    protected Trigger Parent;
	// Use this for initialization
	void Awake ()
	{
		foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
	    GM = GameManager.instance;
     
	}

    void Start()
    {
    }

    public virtual void DoAction()
    {}

    public virtual void DoAction(Trigger TriggerParent)
    {}

    public virtual void TriggerFinished(ReturnType returnType)
    {}
}
