using UnityEngine;

public class StateMachineSingleton<T> : StateMachine where T : State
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

    public override void Awake()
    {
        if (ms_oInstance == null || ms_oInstance == this)
        {
            ms_oInstance = this as T;
        }
        base.Awake();
    }
}
