/*
 * Behavior state that plays the end-run stats animation. Activation starts the map module with the
 * tutorial or normal duration and, when one is assigned, the enemies module with the map's first
 * segment duration. Each update either skips or advances the modules, then changes to the next
 * state once they finish.
 */
using UnityEngine;


public class EndRunShowStats : Behavior {
	[SerializeField]
	private State m_oNextState;

	//Modules
	[SerializeField]
	private EndRunEnemiesModule m_oEnemiesModule;
	[SerializeField]
	private EndRunMapModule m_oMapModule;

	[SerializeField]
	private float m_fDuration;
	[SerializeField]
	private float m_fTutorialDuration;

	private bool m_bIsUpdating;

	public override void activate() {
		base.activate();
		activateInternal();
	}

	public override void update() {
		base.update();
		updateInternal();
	}

	private void activateInternal() {
		float fDuration = SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData() ? m_fTutorialDuration : m_fDuration;
		m_oMapModule.init(fDuration);
		
		if(m_oEnemiesModule != null) {
			m_oEnemiesModule.init(m_oMapModule.getCurrentMapModuleDuration());
		}
	}

	private void updateInternal() {
		// Accept paints whatever the modules have not yet shown and leaves the state at once.
		if(checkSkip()) {
			m_bFinished = true;
			m_oNextState.changeToMe();
		} else {
			updateModules();
		}
	}

	public bool checkSkip() {
		if(GameUtils.acceptButton()) {
			m_oMapModule.paintRemaining();
			if(m_oEnemiesModule != null) {
				m_oEnemiesModule.paintRemaining();
			}
			return true;
		}
		return false;
	}

	public void updateModules() {
		if(m_oEnemiesModule != null) {
			// Both modules pause at segment ends and resume only together, the enemies module
			// taking the map's new segment duration so the two stay in step.
			if(m_oMapModule.isWaitingNextModule() && m_oEnemiesModule.isWaitingNextModule()) {
				m_oMapModule.setNextModule();
				m_oEnemiesModule.setNextModule(m_oMapModule.getCurrentMapModuleDuration());
			} else {
				if(!m_oMapModule.isWaitingNextModule()) {
					m_oMapModule.update();
				}
				if(!m_oEnemiesModule.isWaitingNextModule()) {
					m_oEnemiesModule.update();
					
				}
				if(m_oMapModule.isFinished() && m_oEnemiesModule.isFinished()) {
					m_bIsUpdating = false;
					m_bFinished = true;
					m_oNextState.changeToMe();
				}
			}
		} else {
			if(m_oMapModule.isWaitingNextModule()) {
				m_oMapModule.setNextModule();
			} else {
				m_oMapModule.update();
				if(m_oMapModule.isFinished()) {
					m_bIsUpdating = false;
					m_bFinished = true;
					m_oNextState.changeToMe();
				}
			}
		}
	}

	#region Debug
	private void debugSimulateBehavior() {
		activateInternal();
		m_bIsUpdating = true;
	}

	/// <summary>
	/// Unity's per-frame Update runs the same logic while m_bIsUpdating is set, which only the
	/// debug simulation does.
	/// </summary>
	private void Update() {
		if(m_bIsUpdating) {
			updateInternal();
		}
	}
	#endregion
}
