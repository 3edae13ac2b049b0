/*
 * Global singleton base. Instance gives the registered or scene instance of T. When there is none,
 * it creates a new GameObject kept across scene loads, adds T and registers it. Awake also
 * registers, and the registry ignores a second, different instance.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance
    {
        get
        {
            if (SingletonRegistry<T>.get() == null)
            {
                GameObject l_oObject = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(l_oObject);
                SingletonRegistry<T>.register(l_oObject.AddComponent<T>());
            }
            return SingletonRegistry<T>.get();
        }
    }

    public static bool isNull()
    {
        return SingletonRegistry<T>.isNull();
    }

    protected virtual void Awake()
    {
        SingletonRegistry<T>.register(this);
    }
}
