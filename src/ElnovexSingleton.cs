/*
 * Gives each MonoBehaviour type T one shared static instance, set in Awake or found lazily in the
 * scene.
 */
using UnityEngine;

public class ElnovexSingleton<T> : MonoBehaviour where T : MonoBehaviour {
    private static T _instance;

    public static T instance {
        get {
            // If nothing is found, it logs an error and returns null, and the search runs again on
            // every later access.
            if (_instance == null) {
                _instance = FindObjectOfType<T>();
                if (_instance == null) {
                    Debug.LogError("No active " + typeof(T).Name + " object found in this scene!");
                }
            }
            return _instance;
        }
    }

    protected virtual void Awake() {
        // A duplicate only logs an error and is not destroyed; the first instance stays
        // registered.
        if (_instance != null && _instance != (this as T)) {
            Debug.LogError("Multiple " + typeof(T).Name + " objects found in this scene!");
        } else {
            _instance = this as T;
        }
    }
}
