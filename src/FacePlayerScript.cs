/*
 * Turns this object each frame to face the player's x position, writing a rotation only when it
 * passes to the other side of the player.
 */
using UnityEngine;

public class FacePlayerScript : MonoBehaviour {
    private GameManager GM;
    private Transform _Transform;

    /// <summary>
    /// Records which rotation was last written, so it is set once per side change rather than every
    /// frame.
    /// </summary>
    private bool isLeft = false;

    // Use this for initialization
    void Start () {
        _Transform = transform;
    }
	
	// Update is called once per frame
	void Update () {
        if (GM == null)
        {
            GM = GameManager.instance;
        }

        Vector3 PlayerPos = GM.GetPlayerPosition();

        // Equal x positions match neither branch and keep the current rotation.
        if (_Transform.position.x > PlayerPos.x && !isLeft)
        {
            _Transform.rotation = new Quaternion(0, 0, 0, 1);
            isLeft = true;
        }

        else if (_Transform.position.x < PlayerPos.x && isLeft)
        {
            _Transform.rotation = new Quaternion(0, 180, 0, 0);
            isLeft = false;
        }
	}

}
