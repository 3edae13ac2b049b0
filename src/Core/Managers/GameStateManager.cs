/*
 * State-machine singleton that reports pause from its paused state or from the global pause flag
 * and switches to the playing state on request. It attaches scene root states under the playing
 * state, or under itself when there is none. linkSceneStates remembers each state it attaches, so
 * unlinkSceneStates detaches exactly those, and a repeated link call skips states that are already
 * linked.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameStateManager : StateMachineSingleton<GameStateManager>
{
    public State m_oPlayingState;
    public State m_oPausedState;
    private readonly List<State> m_aoLinkedStates = new List<State>();

    public bool isPaused
    {
        get { return (m_oPausedState != null && m_oPausedState.isActiveAndEnabled) || Utils.ms_bPaused; }
    }

    public bool isPlaying
    {
        get { return !isPaused; }
    }

    public override void activate(bool _bActivateChildren = true)
    {
        base.activate(_bActivateChildren);
        // Initializes MenuManager after the base activation, but only when one exists.
        if (!SceneSingleton<MenuManager>.isNull())
        {
            SceneSingleton<MenuManager>.Instance.initialize();
        }
    }

    public void toPlaying()
    {
        // changeToMe is skipped when the playing state is already active.
        if (m_oPlayingState != null && !m_oPlayingState.isActiveAndEnabled)
        {
            m_oPlayingState.changeToMe();
        }
    }

    public void linkSceneStates()
    {
        State l_oParent = m_oPlayingState != null ? m_oPlayingState : this;
        foreach (State l_oState in FindObjectsOfType<State>(true))
        {
            // Only root, parentless states outside the DontDestroyOnLoad scene qualify, and
            // singleton states are skipped.
            if (l_oState != this && l_oState.transform.parent == null && l_oState.m_oParentState == null && l_oState.gameObject.scene.name != "DontDestroyOnLoad" && !isSingleton(l_oState) && !m_aoLinkedStates.Contains(l_oState))
            {
                l_oParent.addState(l_oState);
                m_aoLinkedStates.Add(l_oState);
            }
        }
    }

    private static bool isSingleton(State _oState)
    {
        // Walks the chain of base types, so any class derived from StateMachineSingleton, with any
        // type argument, counts as a singleton.
        for (System.Type l_oType = _oState.GetType(); l_oType != null; l_oType = l_oType.BaseType)
        {
            if (l_oType.IsGenericType && l_oType.GetGenericTypeDefinition() == typeof(StateMachineSingleton<>))
            {
                return true;
            }
        }
        return false;
    }

    public void unlinkSceneStates()
    {
        State l_oParent = m_oPlayingState != null ? m_oPlayingState : this;
        foreach (State l_oState in m_aoLinkedStates)
        {
            if (l_oState != null)
            {
                l_oParent.removeState(l_oState);
            }
        }
        m_aoLinkedStates.Clear();
    }
}
