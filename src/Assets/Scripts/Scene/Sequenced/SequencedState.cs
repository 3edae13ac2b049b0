/*
 * Runs the Behavior and TimedEvent components on its game object one after another, then hands
 * control to child sequenced states. Each TimedEvent waits until its delay has passed since it
 * became current and then plays once. Each Behavior is activated and then updated every frame
 * until it sets its finished flag. When the components run out, the first unfinished child
 * sequence is either activated or, if already running, left to update. Once no such child remains,
 * the state deactivates and tells its parent sequence to move on.
 */
using System.Collections.Generic;

using UnityEngine;
using Sirenix.OdinInspector;

public class SequencedState : State {
	//-------------------------------------------------------------------
	public bool m_bProcessAllChildren = false;

	public TimedEvent m_oCurrentEvent;
	public Behavior m_oCurrentBehavior;

	private int m_iNextComponent = 0;
	[HideInInspector]
	public List<Component> m_aoComponents;

	private float m_fCurrentTimer = 0;

	private bool m_bObjectSequenceFinished = false;
	private bool m_bEntireSequenceFinished = false;
	//-------------------------------------------------------------------
	public override void activate(bool _bActivateChildren = true)
	{	
		initialize();

		enabled = true;

		m_bObjectSequenceFinished = false;
		m_bEntireSequenceFinished = false;
		m_iNextComponent = 0;

		m_fTimer = 0f;
		m_fFixedTimer = 0f;
		m_fCurrentTimer = 0f;
		m_oCurrentEvent = null;
		m_oCurrentBehavior = null;

		GetComponents(m_aoComponents);
		// Remove state and transition
		m_aoComponents.RemoveAt(0);
		m_aoComponents.RemoveAt(0);

		GameUtils.checkListWithLambda(m_aoComponents, delegate(Component s) {
			return s is Behavior || s is TimedEvent;
		});

		// Starts the first component at once, so a Behavior at the front is activated within this
		// call.
		setNextComponent(0);
	}

	//------------------------------------------------------
	// Used to be able to send "jump" event to any of the sequenced children in the stack state
	//-------------------------------------------------------------------
	public void resetChildren(){
		
		SequencedState[] aoStates = GetComponentsInChildren<SequencedState>();
		for(int i = 0; i < aoStates.Length; ++i) {	
			aoStates[i].resetState();
		}
	}
	//-------------------------------------------------------------------
	private void resetState(){
		m_bObjectSequenceFinished = false;
		m_bEntireSequenceFinished = false;		
	}
	//------------------------------------------------------
	// Used on acquisition update to set it back on (Then if need to we can reset it with m_bNeedsReset)
	//-------------------------------------------------------------------
	public virtual void resetSelf() {
		m_abActiveStatesInUpdate.Clear();
		m_oCurrentBehavior = null;
		m_oCurrentEvent = null;
		m_fCurrentTimer = 0f;
	}
	//-------------------------------------------------------------------
	private bool startComponent(Behavior _oBehavior)
	{
		// Activates the behavior and, unless it is already done, updates it once in the same
		// frame; false means it finished at once and the caller moves straight on.
		m_oCurrentBehavior.activate();
		
		//NOTE: Run and don't open in the same frame. This is useful for "ShowDialogueOnce", for example
		if(!m_oCurrentBehavior.m_bFinished){
			m_oCurrentBehavior.update();
		}
		if(m_oCurrentBehavior.m_bFinished)
		{
			return false;
		}
		return true;
	}
	//-------------------------------------------------------------------
	private bool setNextComponent(int _i)
	{
		// Stored before any branch, so a disabled or instantly finished component lets the
		// recursion continue from the following index.
		m_iNextComponent = _i + 1;
		if(_i < m_aoComponents.Count){

			if(m_aoComponents[_i] is TimedEvent){
				if((m_aoComponents[_i] as TimedEvent).enabled) {
					m_oCurrentEvent = m_aoComponents[_i] as TimedEvent;
					return true;
				} else {
					return setNextComponent(m_iNextComponent);
				}

			}else if(m_aoComponents[_i] is Behavior){
				if((m_aoComponents[_i] as Behavior).enabled) {
					m_oCurrentBehavior = m_aoComponents[_i] as Behavior;
					return startComponent(m_oCurrentBehavior)|| setNextComponent(m_iNextComponent);
				}else{
					return setNextComponent(m_iNextComponent);
				}
			}
		}
		else
		{
			// All components are used up, so look for a child sequence that has not run to its
			// end.
			for(int i = 0; i < m_aoStates.Count; ++i)
			{
				SequencedState oState = m_aoStates[i] as SequencedState;
				if(oState != null && !oState.m_bObjectSequenceFinished)
				{
					// With m_bProcessAllChildren the child is started here; otherwise this state
					// only waits while an already active child runs.
					if(m_bProcessAllChildren) {
						m_bObjectSequenceFinished = true;
						oState.activate();
						m_bEntireSequenceFinished = false;
						return true;
					}else{
						if(oState.isActiveAndEnabled) {
							m_bObjectSequenceFinished = true;
							return true;
						}
					}
				}
			}
			deactivate();
			m_bEntireSequenceFinished = true;
			m_bObjectSequenceFinished = true;

			SequencedState oParentState = m_oParentState as SequencedState;
			if(oParentState != null)
			{
				// Used as an index past the parent's components, so the parent goes straight to
				// its children, where this one now counts as finished.
				oParentState.setNextComponent(999);
			}
		}
		return false;
	}
	//-------------------------------------------------------------------
	public override void deactivate() {
		base.deactivate();

		// Important or the sequence will continue on click!
		for(int i = 0; i < m_aoStates.Count; ++i) {
			SequencedState oState = m_aoStates[i] as SequencedState;
			if(oState != null){
				oState.m_bObjectSequenceFinished = true;
			}
		}
	}
	//-------------------------------------------------------------------
	public override void updateComponents()
	{
		if(m_bObjectSequenceFinished){
			updateActiveChildren();
			return;
		}

		m_fCurrentTimer += Time.deltaTime;
		if(m_oCurrentEvent != null)
		{
			// The delay counts from when the event became current: with m_fTime 1.5 it plays on
			// the first frame after 1.5 s have built up.
			if(m_fCurrentTimer > m_oCurrentEvent.m_fTime ){
				m_oCurrentEvent.play();
				m_oCurrentEvent = null;
			}

		}else if(m_oCurrentBehavior != null)
		{
			m_oCurrentBehavior.update(); 
			if(m_oCurrentBehavior.m_bFinished){
				// Returning here starts the next component on the following frame, whereas a
				// played event lets the next one start in this same frame.
				m_oCurrentBehavior = null;
				return;
			}

		}
		if(m_oCurrentEvent == null && m_oCurrentBehavior == null)
		{
			m_fCurrentTimer = 0;
			// False means nothing else could start, so the object's own sequence is marked done
			// and later updates only drive children.
			if(!setNextComponent(m_iNextComponent)){
				m_bObjectSequenceFinished = true;
			}
		}
	}
	//-------------------------------------------------------------------
	public bool hasFinishedSequence()
	{
		return m_bEntireSequenceFinished;
	}
}
