/*
 * Feeds wood into the campfire one piece per timer tick, up to the campfire minimum or the run's
 * stock, whichever is smaller. It updates every campfire light as it goes, then waits
 * m_fTimeToLeave before switching state and finishing.
 */
using UnityEngine;

//--------------------------------------------------------------
public class UpdateCampfireLightFire : Behavior
{
	public State	m_oNextState;                     

	public float	m_fTimeBetweenWoods		= 1.0f;		
	public float	m_fTimeToLeave			= 1.0f;		

	//--------------------------------------------------------------
	private int		m_iConsumedWood		= 0;	
	private Timer	m_oTimer			= null;

	//--------------------------------------------------------------
	protected override void	Start()
	{
		base.Start();
		m_oTimer = new Timer(eType.StopWhenPaused);
	}

	//--------------------------------------------------------------
	public override void	activate()
	{
		base.activate();

		// Example: a minimum of 3 with 2 wood in the run consumes 2; with 0 wood nothing is added
		// and only the leave delay runs.
		if (DataManager.SaveDataRun.m_iWood < SceneSingleton<Campfire>.Instance.m_iMinWood)
				m_iConsumedWood = DataManager.SaveDataRun.m_iWood;
		else    m_iConsumedWood = SceneSingleton<Campfire>.Instance.m_iMinWood;
		

		if (m_iConsumedWood > 0)
		{
			addWood();
		}

		// The first piece is added right away, so the between-woods delay applies only between
		// pieces and the leave delay follows the last one.
		m_oTimer.start(m_iConsumedWood > 0 ? m_fTimeBetweenWoods : m_fTimeToLeave);
	}

	//--------------------------------------------------------------
	public override void	update()
	{
		base.update();

		if (m_oTimer.isFinished())
		{
			if (m_iConsumedWood > 0)
			{
				addWood();
				m_oTimer.start(m_iConsumedWood > 0 ? m_fTimeBetweenWoods : m_fTimeToLeave);
			}
			else
			{
				if (m_oNextState != null)
					m_oNextState.changeToMe();

				m_bFinished = true;
			}
		}
	}

	//--------------------------------------------------------------
	private void	addWood()
	{
		// Each piece adds to the campfire and also removes one wood from the run's materials. Then
		// every CampfireLight in the scene gets the new campfire total.
		SceneSingleton<Campfire>.Instance.addWood(1);
		GameCommon.CurrentRun.consumeMaterials(emItem.Wood, 1);
		
		Utils.toList(FindObjectsByType<CampfireLight>(FindObjectsSortMode.None)).ForEach((CampfireLight oCampfireLight)=>
        {
			oCampfireLight.setWood(SceneSingleton<Campfire>.Instance.getWood());
        });

		m_iConsumedWood--;
	}
}
