/*
 * One node of a hierarchical state machine. Child states come from active child GameObjects or
 * from addState, and link resolves parent, machine, children and attached components once.
 * activate starts transitions and behaviors, then activates the default children (or the first
 * child when none are listed) and stops the rest. changeToMe also activates disabled parents and
 * stops siblings. Each update advances the timers, plays due timed events, updates running
 * behaviors and active children, then checks transitions. The component's enabled flag is the
 * active marker, and most update loops stop once a step disables the state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class State : MonoBehaviour
{
    [NonSerialized] public StateMachine m_oStateMachine;
    [NonSerialized] public State m_oParentState;
    [NonSerialized] public List<State> m_aoStates = new List<State>();
    /// <summary>
    /// Children to activate with this state. When empty, activate falls back to the first child.
    /// </summary>
    public List<State> m_aoDefaultActive = new List<State>();
    /// <summary>
    /// Snapshot of which children were active at the start of updateActiveChildren.
    /// </summary>
    [NonSerialized] public List<bool> m_abActiveStatesInUpdate = new List<bool>();
    [NonSerialized] public TimedEvent[] m_aoTimedEvents = new TimedEvent[0];
    [NonSerialized] public int m_iTimedEventsLeft;
    /// <summary>
    /// Scaled time since activation. m_fFixedTimer counts unscaled time.
    /// </summary>
    [NonSerialized] public float m_fTimer;
    [NonSerialized] public float m_fFixedTimer;

    protected Behavior[] m_aoBehaviors = new Behavior[0];
    protected StateTransition[] m_aoTransitions = new StateTransition[0];
    private bool[] m_abTimedEventsPlayed = new bool[0];
    private List<State> m_aoStatesInUpdate = new List<State>();
    private bool m_bLinked;
    protected bool m_bActivated;

    /// <summary>
    /// A child state starts disabled until something activates it, while a root state stays
    /// enabled.
    /// </summary>
    public virtual void Awake()
    {
        if (m_oParentState == null && transform.parent != null)
        {
            m_oParentState = transform.parent.GetComponent<State>();
        }
        if (m_oParentState != null && !m_bActivated)
        {
            enabled = false;
        }
    }

    private void link()
    {
        // Linking happens once. Later child changes go through recalculateStates, addState or
        // removeState.
        if (m_bLinked)
        {
            return;
        }
        m_bLinked = true;
        if (m_oParentState == null && transform.parent != null)
        {
            m_oParentState = transform.parent.GetComponent<State>();
        }
        m_oStateMachine = findStateMachine();
        recalculateStates();
        collectComponents();
    }

    private void collectComponents()
    {
        setAllTimedEvents();
        m_aoBehaviors = GetComponents<Behavior>();
        m_aoTransitions = GetComponents<StateTransition>();
    }

    private StateMachine findStateMachine()
    {
        // Walks up the parents to the nearest StateMachine and stops if the chain loops back to
        // this state. Without one, a StateMachine uses itself and other states get null.
        for (State l_oState = m_oParentState; l_oState != null && l_oState != this; l_oState = l_oState.m_oParentState)
        {
            if (l_oState is StateMachine l_oMachine)
            {
                return l_oMachine;
            }
        }
        return this as StateMachine;
    }

    public void recalculateStates()
    {
        m_aoStates.Clear();
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform l_oChild = transform.GetChild(i);
            // Child GameObjects that are inactive are skipped. Each found child takes this state
            // as parent, and this state or its machine as machine.
            State l_oState = l_oChild.gameObject.activeSelf ? l_oChild.GetComponent<State>() : null;
            if (l_oState != null)
            {
                l_oState.m_oParentState = this;
                l_oState.m_oStateMachine = this is StateMachine l_oMachine ? l_oMachine : m_oStateMachine;
                m_aoStates.Add(l_oState);
            }
        }
        m_abActiveStatesInUpdate.Clear();
    }

    public void setAllTimedEvents()
    {
        m_aoTimedEvents = GetComponents<TimedEvent>();
        // The played flags are rebuilt here, so each activation, which re-collects components,
        // lets every timed event fire again.
        m_abTimedEventsPlayed = new bool[m_aoTimedEvents.Length];
    }

    public void addState(State _oState)
    {
        // An already listed state is ignored. The added state is not linked or initialized here.
        link();
        if (_oState != null && !m_aoStates.Contains(_oState))
        {
            m_aoStates.Add(_oState);
            _oState.m_oParentState = this;
            _oState.m_oStateMachine = this is StateMachine l_oMachine ? l_oMachine : m_oStateMachine;
            m_abActiveStatesInUpdate.Clear();
        }
    }

    public void removeState(State _oState)
    {
        link();
        if (m_aoStates.Remove(_oState))
        {
            // The parent link is cleared only if it still points to this state.
            if (_oState.m_oParentState == this)
            {
                _oState.m_oParentState = null;
            }
            m_abActiveStatesInUpdate.Clear();
        }
    }

    /// <summary>
    /// Marks this state activated without enabling it. Listed default children are activated, and
    /// the others only get their components initialized. Unlike activate, there is no first-child
    /// fallback.
    /// </summary>
    public virtual void initialize(bool _bActivateChildren = true)
    {
        m_bActivated = true;
        link();
        initializeComponents();
        for (int i = 0; i < m_aoStates.Count; ++i)
        {
            State l_oChild = m_aoStates[i];
            if (l_oChild == null || l_oChild == this)
            {
                continue;
            }
            if (_bActivateChildren && m_aoDefaultActive.Contains(l_oChild))
            {
                l_oChild.activate(true);
            }
            else
            {
                l_oChild.initializeTree();
            }
        }
    }

    /// <summary>
    /// Initializes components down the subtree without enabling or activating any state.
    /// </summary>
    private void initializeTree()
    {
        link();
        initializeComponents();
        for (int i = 0; i < m_aoStates.Count; ++i)
        {
            if (m_aoStates[i] != null && m_aoStates[i] != this)
            {
                m_aoStates[i].initializeTree();
            }
        }
    }

    private void initializeComponents()
    {
        // Components are collected again on each call, so ones added after linking are picked up
        // and get their state reference.
        collectComponents();
        for (int i = 0; i < m_aoBehaviors.Length; ++i)
        {
            m_aoBehaviors[i].m_oState = this;
            m_aoBehaviors[i].initialize();
        }
        for (int i = 0; i < m_aoTimedEvents.Length; ++i)
        {
            m_aoTimedEvents[i].m_oState = this;
            m_aoTimedEvents[i].initialize();
        }
        for (int i = 0; i < m_aoTransitions.Length; ++i)
        {
            m_aoTransitions[i].m_oState = this;
        }
    }

    public virtual void activate(bool _bActivateChildren = true)
    {
        link();
        initializeComponents();
        m_bActivated = true;
        enabled = true;
        m_fTimer = 0f;
        m_fFixedTimer = 0f;
        // Resets the countdown. The played flags were already reset by collectComponents above.
        m_iTimedEventsLeft = m_aoTimedEvents.Length;
        m_abActiveStatesInUpdate.Clear();

        // Enabled transitions are activated before any behavior starts.
        for (int i = 0; i < m_aoTransitions.Length; ++i)
        {
            if (m_aoTransitions[i].enabled)
            {
                m_aoTransitions[i].activate();
            }
        }
        // Stops starting behaviors as soon as one disables this state, for example by switching to
        // a sibling. The return below then skips the children.
        for (int i = 0; i < m_aoBehaviors.Length && enabled; ++i)
        {
            if (m_aoBehaviors[i].enabled)
            {
                m_aoBehaviors[i].startBehavior();
            }
        }
        if (!enabled)
        {
            return;
        }

        // Example: children A and B with no listed defaults activate A and stop B. With defaults
        // listed, only those are activated.
        State l_oDefault = m_aoDefaultActive.Count == 0 && m_aoStates.Count > 0 ? m_aoStates[0] : null;
        // Children to activate are gathered first, so all the others are stopped before any
        // activation runs.
        List<State> l_aoToActivate = new List<State>();
        for (int i = 0; i < m_aoStates.Count; ++i)
        {
            State l_oChild = m_aoStates[i];
            if (l_oChild != null && _bActivateChildren && (l_oChild == l_oDefault || m_aoDefaultActive.Contains(l_oChild)))
            {
                l_aoToActivate.Add(l_oChild);
            }
            else if (l_oChild != null)
            {
                l_oChild.stop();
            }
        }
        for (int i = 0; i < l_aoToActivate.Count && enabled; ++i)
        {
            l_aoToActivate[i].activate(true);
        }
    }

    public virtual void deactivate()
    {
        enabled = false;
        m_bActivated = false;
        // Children are stopped before this state's behaviors.
        for (int i = 0; i < m_aoStates.Count; ++i)
        {
            if (m_aoStates[i] != null)
            {
                m_aoStates[i].stop();
            }
        }
        for (int i = 0; i < m_aoBehaviors.Length; ++i)
        {
            m_aoBehaviors[i].stopBehavior();
        }
    }

    private void stop()
    {
        // Activated states get a full deactivate, while others are only disabled.
        if (m_bActivated)
        {
            deactivate();
        }
        else
        {
            enabled = false;
        }
    }

    public void changeToMe(bool _bActivateChildren = true)
    {
        link();
        if (m_oParentState != null)
        {
            // A disabled parent is switched to first without its default children, and this
            // repeats up the chain.
            if (!m_oParentState.enabled)
            {
                m_oParentState.changeToMe(false);
            }
            List<State> l_aoSiblings = m_oParentState.m_aoStates;
            for (int i = 0; i < l_aoSiblings.Count; ++i)
            {
                if (l_aoSiblings[i] != null && l_aoSiblings[i] != this && l_aoSiblings[i].enabled)
                {
                    l_aoSiblings[i].stop();
                }
            }
        }
        // An already active state is deactivated and activated again, restarting its timers,
        // events and behaviors.
        if (m_bActivated && enabled)
        {
            deactivate();
        }
        activate(_bActivateChildren);
    }

    /// <summary>
    /// Stops the whole subtree below this state but leaves this state's own enabled flag unchanged.
    /// </summary>
    public void disableStates()
    {
        link();
        for (int i = 0; i < m_aoStates.Count; ++i)
        {
            if (m_aoStates[i] != null)
            {
                m_aoStates[i].stop();
                m_aoStates[i].disableStates();
            }
        }
        m_abActiveStatesInUpdate.Clear();
    }

    public void resetStates()
    {
        disableStates();
        m_fTimer = 0f;
        m_fFixedTimer = 0f;
        // Also clears the played flags, so timed events can fire again under the current
        // activation.
        Array.Clear(m_abTimedEventsPlayed, 0, m_abTimedEventsPlayed.Length);
        m_iTimedEventsLeft = m_aoTimedEvents.Length;
    }

    public virtual void update()
    {
        if (!m_bLinked)
        {
            // A state updated before it was ever linked activates itself first.
            activate();
        }
        m_fTimer += Time.deltaTime;
        m_fFixedTimer += Time.unscaledDeltaTime;
        updateComponents();
        // Transitions are skipped when a component update disabled this state.
        if (enabled)
        {
            updateTransitions();
        }
    }

    public virtual void updateComponents()
    {
        updateTimedEvents();
        updateBehaviors();
        updateActiveChildren();
    }

    protected void updateTimedEvents()
    {
        for (int i = 0; i < m_aoTimedEvents.Length && enabled; ++i)
        {
            TimedEvent l_oEvent = m_aoTimedEvents[i];
            // Each event plays once per activation, on the first update where the timer has
            // reached its time. An event at 0.5 s plays on the first frame with m_fTimer ≥ 0.5.
            if (!m_abTimedEventsPlayed[i] && l_oEvent != null && l_oEvent.enabled && m_fTimer >= l_oEvent.m_fTime)
            {
                m_abTimedEventsPlayed[i] = true;
                m_iTimedEventsLeft--;
                l_oEvent.play();
            }
        }
    }

    protected void updateBehaviors()
    {
        for (int i = 0; i < m_aoBehaviors.Length && enabled; ++i)
        {
            Behavior l_oBehavior = m_aoBehaviors[i];
            // Finished or stopped behaviors are skipped.
            if (l_oBehavior != null && l_oBehavior.enabled && l_oBehavior.m_bRunning && !l_oBehavior.m_bFinished)
            {
                l_oBehavior.update();
            }
        }
    }

    public void updateActiveChildren()
    {
        // Works on a copy of the children and their active flags taken before any child updates.
        // Children added or activated during the pass wait until the next frame.
        m_abActiveStatesInUpdate.Clear();
        m_aoStatesInUpdate.Clear();
        m_aoStatesInUpdate.AddRange(m_aoStates);
        for (int i = 0; i < m_aoStatesInUpdate.Count; ++i)
        {
            m_abActiveStatesInUpdate.Add(m_aoStatesInUpdate[i] != null && m_aoStatesInUpdate[i].isActiveAndEnabled);
        }
        for (int i = 0; i < m_aoStatesInUpdate.Count && enabled; ++i)
        {
            State l_oState = m_aoStatesInUpdate[i];
            // Rechecked because an earlier child's update may have stopped this one.
            if (i < m_abActiveStatesInUpdate.Count && m_abActiveStatesInUpdate[i] && l_oState != null && l_oState.isActiveAndEnabled)
            {
                l_oState.update();
            }
        }
    }

    protected void updateTransitions()
    {
        for (int i = 0; i < m_aoTransitions.Length && enabled; ++i)
        {
            StateTransition l_oTransition = m_aoTransitions[i];
            // The first transition whose update returns true fires, and the rest are not checked
            // this frame.
            if (l_oTransition != null && l_oTransition.enabled && l_oTransition.update())
            {
                l_oTransition.fire();
                return;
            }
        }
    }
}
