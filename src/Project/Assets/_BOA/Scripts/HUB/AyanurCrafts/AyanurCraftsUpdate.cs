/*
 * Per-frame state for the forge screen: a close click transitions away, and the parent
 * ContinuumForgeController handles buy clicks every frame.
 */
using UnityEngine;
using UnityEngine.UI;

//--------------------------------------------------------------
public class AyanurCraftsUpdate : Behavior
{
	[SerializeField] private State m_oTransitionTo	  = null;
	[SerializeField] private CursorTarget m_oCloseButton = null;

	//--------------------------------------------------------------
	private ContinuumForgeController m_oController	= null;
	
	//--------------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();
		m_oController	= GetComponentInParent<ContinuumForgeController>();		
	}

	//--------------------------------------------------------------
	public override void update()
	{
		base.update();

		if (m_oCloseButton.isClickedThisFrame())
		{
			m_oTransitionTo.changeToMe();
		}

		// Runs even on the frame the close button is clicked.
		m_oController.updateItems();
	}
}
