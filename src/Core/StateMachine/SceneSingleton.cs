using UnityEngine;

// Runs after the states: a singleton that a state has already updated this frame (UpdateCombat, UpdateIntroCinematic) is not updated again.
[DefaultExecutionOrder(1000)]
public class SceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private int m_iUpdatedFrame = -1;

    public static T Instance => SingletonRegistry<T>.get();

    public static bool isNull()
    {
        return SingletonRegistry<T>.isNull();
    }

    protected virtual void Awake()
    {
        SingletonRegistry<T>.register(this);
    }

    private void Update()
    {
        if (m_iUpdatedFrame != Time.frameCount)
        {
            update();
        }
    }

    public virtual void update()
    {
        m_iUpdatedFrame = Time.frameCount;
    }
}
