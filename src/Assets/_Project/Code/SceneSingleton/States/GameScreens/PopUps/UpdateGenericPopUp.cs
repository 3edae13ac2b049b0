/*
 * Shows a pop-up while active and moves to a configured state when its accept target is clicked.
 * Unless the flag opts out, activation limits the cursor to that target, keyed by this component's
 * instance id. Deactivation removes the limit with the same id, so the two calls must stay paired.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpdateGenericPopUp : Behavior
{
	[SerializeField]
	private GameObject m_oPopUp;
	[SerializeField]
	private State m_oTransitionTo;
	[SerializeField]
	private CursorTarget m_oAcceptCursor;
	[SerializeField]
	private bool m_bDontAddToOnlyClickable;

	public override void activate()
	{
		// When the owning state is disabled, activation is skipped entirely, including the base
		// call and the cursor limit.
		if(!m_oState.enabled)
		{
			return;
		}

		base.activate();

		GameUtils.setActive(m_oPopUp, true, true, false);

		if(!m_bDontAddToOnlyClickable)
		{
			SceneSingleton<CursorManager>.Instance.addOnlyTargetAvailable(
				GetInstanceID(),
				new List<CursorTarget>{m_oAcceptCursor}
			);
		}
	}

	public override void deactivate()
	{
		base.deactivate();

		GameUtils.setActive(m_oPopUp, false, true, false);

		if(!m_bDontAddToOnlyClickable)
		{
			SceneSingleton<CursorManager>.Instance.removeOnlyTargetAvailable(GetInstanceID());
		}
	}

	public override void update()
	{
		base.update();

		// Checked every frame against the clicked target, so a single accept click triggers the
		// transition.
		if(CursorManager.TargetClicked == m_oAcceptCursor)
		{
			m_oTransitionTo.changeToMe();
		}
	}
}
