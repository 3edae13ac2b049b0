/*
 * Waits for the duration stored on the current first-type bark's info, counting down by frame
 * delta time, then switches to the configured state. A zero or negative duration transitions on
 * the first update.
 */
using UnityEngine;

public class WaitMapInfoAnim : Behavior
{
	[SerializeField]
	private State			m_oTransitionTo			= null;
	[SerializeField]
	private Transform		m_oMapInfoTitleParent	= null;
	private UpdateMapInfo	m_oController			= null;
	private float			m_fTime;

	protected override void Awake()
	{
		base.Awake();
		m_oController = GetComponentInParent<UpdateMapInfo>();
	}
	public override void activate()
	{
		base.activate();
		MapInfoBark oBark = m_oController.getMapInfoBark(MapInfoBarpType.First);
		m_fTime = oBark.getMapInfoData().m_fDuration;
	}
	public override void update()
	{
		base.update();		
		m_fTime -= Time.deltaTime;
		if(m_fTime <= 0.0f)
		{
			m_oTransitionTo.changeToMe(false);
		}
	}
}
