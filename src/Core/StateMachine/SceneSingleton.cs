using UnityEngine;

public class SceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance => SingletonRegistry<T>.get();

    public static bool isNull()
    {
        return SingletonRegistry<T>.isNull();
    }

    protected virtual void Awake()
    {
        SingletonRegistry<T>.register(this);
    }

    public virtual void update()
    {
    }
}
