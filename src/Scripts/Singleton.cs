/*
 * Gives each MonoBehaviour subclass T one static instance, which the first Awake sets or a scene
 * search finds lazily. The setter ignores assignments once an instance exists.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;
    public static T instance
    {
        get
        {
            // Unity's overloaded == treats a destroyed object as null, so a destroyed instance
            // starts a new search.
            if(_instance == null)
            {
                //Find the object
                _instance = FindObjectOfType<T>();
            }
            return _instance;
        }
        set
        {
            if(_instance == null)
            {
                _instance = value;
            }
        }
    }

    public void Awake()
    {
        if (!_instance)
            _instance = this as T;
    }
}
