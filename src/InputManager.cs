/*
 * Holds the shared InputsPlayer actions and shows the cursor while the mouse moves, hiding it once
 * the mouse has been still for 1.5 s while the game is not paused.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
    public InputsPlayer playerActions;

    bool hidingMouse;

    public static InputManager instance = null;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        playerActions = new InputsPlayer();
    }

    void Update()
    {
        if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
        {
            Cursor.visible = true;

            if (hidingMouse)
            {
                CancelInvoke("VerifyMouse");
                hidingMouse = false;
            }
        }
        else
        {
            // A hide is scheduled on every still frame. Moving the mouse cancels all of these
            // pending calls at once through CancelInvoke.
            if (Time.timeScale > 0)
                Invoke("VerifyMouse", 1.5f);

            hidingMouse = true;
        }
    }

    int VerifyMouse()
    {
        Cursor.visible = false;
        return 0;
    }
}
