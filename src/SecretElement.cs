/*
 * Marks a secret as found only once. ShowSecret plays the secret sound, shows the secret tip and
 * sets isActive. It then copies the flag to the entry in the interactions manager's secret list
 * that Equals this one.
 */
using UnityEngine;
using Keen.Map;

public class SecretElement : MonoBehaviour
{
    InteractionsManager IM;

    public bool isActive;
    public int roomNumber;
    public float xPos;
    public float yPos;

    void Awake()
    {
        IM = InteractionsManager.instance;
    }

    public void ShowSecret()
    {
        if (!isActive)
        {
            Keen.Sound.SoundManager.instance.PlaySound(GameManager.instance.SecretSFX, false);
            IM._HUDController._tipsController.ShowSecretTip();
            isActive = true;
            for (int i = 0; i < IM.getSecrets().Count; i++)
            {
                // Equals treats two secrets as the same when the room numbers match and the x and
                // y positions are approximately equal, so the list entry may be a different
                // instance.
                if (IM.getSecrets()[i].Equals(this))
                {
                    IM.getSecrets()[i].isActive = isActive;
                    break;
                }
            }
        }
    }

    public override bool Equals(object obj)
    {
        var otherSecret = (SecretElement)obj;
        return otherSecret.roomNumber == this.roomNumber && Mathf.Approximately(otherSecret.xPos, this.xPos) && Mathf.Approximately(otherSecret.yPos, this.yPos);
    }
}
