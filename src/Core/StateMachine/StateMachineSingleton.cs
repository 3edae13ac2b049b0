/*
 * A state machine reachable through a static Instance, which reads the registry that Awake fills
 * with this object before the base Awake runs.
 */
using UnityEngine;

public class StateMachineSingleton<T> : StateMachine where T : State
{
    public static T Instance => SingletonRegistry<T>.get();

    public static bool isNull()
    {
        return SingletonRegistry<T>.isNull();
    }

    public override void Awake()
    {
        SingletonRegistry<T>.register(this);
        base.Awake();
    }
}
