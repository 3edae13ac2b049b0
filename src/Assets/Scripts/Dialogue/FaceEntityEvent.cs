/*
 * Turns the referenced entity's visual to face right or left, as chosen in the inspector, when the
 * timed event plays.
 */
using UnityEngine;

public class FaceEntityEvent : TimedEvent {
	
	public enum eFacePosition {
		Left,
		Right
	}

	//-------------------------------------------------------------------
	[SerializeField]
	private GameEntity m_oEntity;
	[SerializeField]
	private eFacePosition m_eFacePosition;
	

	//-------------------------------------------------------------------
	public override void play() {
		base.play();
		
		m_oEntity.m_oVisual.setFacingRightOrLeft(m_eFacePosition == eFacePosition.Right);
	}
}
