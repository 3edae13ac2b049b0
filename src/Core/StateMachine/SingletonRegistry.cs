using UnityEngine;

// The one instance of T that the singleton bases hand out: registered in Awake, else found in the scene.
public static class SingletonRegistry<T> where T : MonoBehaviour
{
    private static T ms_oInstance;

    public static T get()
    {
        if (ms_oInstance == null)
        {
            ms_oInstance = Object.FindObjectOfType<T>(true);
        }
        return ms_oInstance;
    }

    public static bool isNull()
    {
        return ms_oInstance == null;
    }

    public static void register(MonoBehaviour _oInstance)
    {
        if (ms_oInstance == null || ms_oInstance == _oInstance)
        {
            ms_oInstance = _oInstance as T;
        }
    }
}
