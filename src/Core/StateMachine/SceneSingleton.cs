using UnityEngine;

public class SceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T ms_oInstance;

    public static T Instance
    {
        get
        {
            if (ms_oInstance == null)
            {
                ms_oInstance = FindObjectOfType<T>(true);
            }
            return ms_oInstance;
        }
    }

    public static bool isNull()
    {
        return ms_oInstance == null;
    }

    protected virtual void Awake()
    {
        if (ms_oInstance == null || ms_oInstance == this)
        {
            ms_oInstance = this as T;
        }
    }

    public virtual void update()
    {
    }
}
