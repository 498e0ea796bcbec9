using UnityEngine;

/// <summary>
/// Base of the managers that live once for the whole game. instance stays null until the first one
/// wakes; that one is kept across scene loads and any later copy destroys itself.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
    public static T instance;

    protected virtual void Awake() {
        if(instance == null) {
            instance = this as T;
            DontDestroyOnLoad(gameObject);
        } else if(instance != this) {
            Destroy(gameObject);
        }
    }
}
