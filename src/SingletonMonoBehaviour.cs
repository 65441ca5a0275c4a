using UnityEngine;

/// <summary>
/// Instance is the live component of type T: set in Awake, or found in the scene when it is asked
/// for before that Awake ran.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    static T s_Instance;

    public static T Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType<T>();
            }
            return s_Instance;
        }
    }

    public virtual void Awake()
    {
        s_Instance = this as T;
    }
}
