/*
 * Campfire skill phase state. It refreshes the campfire actions, lets the team button open the
 * team screen, and jumps to the character-removal state when "adventurer_to_remove_start" fires.
 * When the campfire reports that the skill phase is done, it moves to the next state.
 */
using UnityEngine;

//--------------------------------------------------------------
public class UpdateCampfireSkills : Behavior
{
	[SerializeField] private State m_oNextState			= null;
	[SerializeField] private State m_oTeamscreenState	    = null;
	[SerializeField] private State m_oRemoveCharactersState = null;

	//--------------------------------------------------------------
	private bool m_bSkillsUpdated = false;

	//--------------------------------------------------------------
	public override void	activate()
	{
		base.activate();
		// The listener exists only while the state is active; deactivate removes it, so the event
		// has no effect outside this phase.
		Singleton<EventManager>.Instance.StartListening("adventurer_to_remove_start", toRemoveCharacters);
	}

	public override void	deactivate()
	{
		base.deactivate();
		Singleton<EventManager>.Instance.StopListening("adventurer_to_remove_start", toRemoveCharacters);
	}

	private void	toRemoveCharacters()
	{
		m_oRemoveCharactersState.changeToMe();
	}

	//--------------------------------------------------------------
	public override void	update()
	{
		base.update();

		if (!m_bSkillsUpdated)
		{
			// Never cleared in this class, so the actions refresh only on the first update of this
			// component's lifetime.
			m_bSkillsUpdated = true;
			SceneSingleton<CombatUI>.Instance.updateCampfireActions();
		}

		if (SceneSingleton<CursorManager>.Instance.isClicked(SceneSingleton<ManagementUI>.Instance.m_oTeamButton))
		{
			m_oTeamscreenState.changeToMe();
			return;
		}

		if (SceneSingleton<Campfire>.Instance.updateCampfireSkillPhase())
		{
			if (m_oNextState != null)
				m_oNextState.changeToMe();
			m_bFinished = true;
		}
	}
}
