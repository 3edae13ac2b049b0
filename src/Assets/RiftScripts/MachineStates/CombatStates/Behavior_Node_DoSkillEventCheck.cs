/*
 * Runs every on-event skill of the chosen event type, one actor/skill pair at a time, and then
 * hands control to the next state. activate gathers the actors, builds the m_aoActorEvents queue
 * and handles its first entry at once; update takes the remaining entries from the front of the
 * queue each time the gate for the current mode opens. With m_UpdateSkill the node activates each
 * skill and calls its update itself; otherwise it calls executeSkill and waits for combat to
 * settle. The timer that spaces entries is created in Start, so Start must run before activate.
 */
using System.Collections.Generic;
using UnityEngine;

public class CheckSkillEvents : Behavior
{
	public State m_oNextState;
	public Team m_oTeam;
	public bool m_UpdateSkill;
	public eOnEventSkillType m_oOnSkillEvent;
	/// <summary>
	/// Least time in seconds between two queued entries; the timer restarts with this value each
	/// time an entry leaves the queue.
	/// </summary>
	public float m_fTimeBetweenApply = 0.5f;
	public class ActorEvent
	{
		public GameEntity m_oActor;
		public ImpassOnEventSkill m_oEventSkill;
		public ActorEvent(GameEntity _oActor, ImpassOnEventSkill _oEvent)
		{
			m_oActor=_oActor;
			m_oEventSkill=_oEvent;
		}
	}
	/// <summary>
	/// Pending pairs, filled only in activate and always taken from index 0, so they run in the
	/// order the actors were gathered.
	/// </summary>
	private List<ActorEvent> m_aoActorEvents=new List<ActorEvent>();
	private Timer m_oTimer;
	private Skill m_oCurrentSkill;
	protected override void Start()
	{
		base.Start();
		m_oTimer=new Timer(eType.StopWhenPaused);
	}
	public override void activate()
	{
		base.activate();
		m_aoActorEvents.Clear();
		bool checkEvents=true;
		// OnEndStore events run only while the store is open; otherwise the queue stays empty and
		// activate finishes at once.
		if(m_oOnSkillEvent==eOnEventSkillType.OnEndStore&&!SceneSingleton<GameplayManager>.Instance.isInStore())
			checkEvents=false;
		if(checkEvents)
		{
			List<GameEntity> listEntityActorsOnEvent=new List<GameEntity>();
			// For OnStartRun no actors are gathered, so no pairs are queued.
			if(m_oOnSkillEvent!=eOnEventSkillType.OnStartRun)
			{
				if(m_oTeam!=null)
				{
					listEntityActorsOnEvent.AddRange(m_oTeam.getMembers());
					// For a non-human team, object-type targets are added as well, skipping any
					// that are already in the list.
					if(!m_oTeam.m_bHumanTeam)
					{
						List<GameEntity> listEntityObstacles=StateMachineSingleton<CombatManager>.Instance.getAllTypeTargets(eEntityType.OBJECT,true);
						for(int i=0;i<listEntityObstacles.Count;i++)
						{
							if(!listEntityActorsOnEvent.Contains(listEntityObstacles[i]))
								listEntityActorsOnEvent.Add(listEntityObstacles[i]);
						}
					}
				}
				else
				{
					listEntityActorsOnEvent.AddRange(StateMachineSingleton<CombatManager>.Instance.getAllAliveTargets());
				}
			}
			List<ImpassOnEventSkill> listEventSkill=new List<ImpassOnEventSkill>();
			for(int i=0;i<listEntityActorsOnEvent.Count;i++)
			{
				GameEntity actor=listEntityActorsOnEvent[i];
				listEventSkill.Clear();
				if(actor.hasSkills())
					actor.m_oSkills.getAllOnEventSkillOf(m_oOnSkillEvent,ref listEventSkill);
				for(int j=0;j<listEventSkill.Count;j++)
				{
					m_aoActorEvents.Add(new ActorEvent(actor,listEventSkill[j]));
				}
			}
		}
		// With nothing queued, control passes to m_oNextState at once and update does nothing
		// more.
		if(m_aoActorEvents.Count==0)
		{
			if(m_oNextState!=null)
				m_oNextState.changeToMe();
			m_bFinished=true;
			return;
		}
		m_oTimer.start(m_fTimeBetweenApply);
		if(m_UpdateSkill)
		{
			setCurrentSkill(m_aoActorEvents[0].m_oEventSkill.getSkill());
		}
		else
		{
			m_aoActorEvents[0].m_oEventSkill.executeSkill(m_aoActorEvents[0].m_oActor);
		}
		m_aoActorEvents.RemoveAt(0);
	}
	public override void update()
	{
		base.update();
		if(!m_bFinished)
		{
			if(m_UpdateSkill)
			{
				// Driven mode: the current skill is updated here until it finishes its sequence or
				// is disabled; only then, with the timer done, are its steps cleaned and the next
				// skill activated.
				if(m_oCurrentSkill==null||m_oCurrentSkill.hasFinishedSequence()||!m_oCurrentSkill.isActiveAndEnabled)
				{
					if(!m_oTimer.isActive()||m_oTimer.isFinished())
					{
						if(m_oCurrentSkill!=null)
							m_oCurrentSkill.cleanAllSteps();
						if(m_aoActorEvents.Count>0)
						{
							m_oTimer.start(m_fTimeBetweenApply);
							setCurrentSkill(m_aoActorEvents[0].m_oEventSkill.getSkill());
							m_aoActorEvents.RemoveAt(0);
						}
						else
						{
							if(m_oNextState!=null)
								m_oNextState.changeToMe();
							m_bFinished=true;
						}
					}
				}
				else
				{
					m_oCurrentSkill.update();
				}
			}
			else
			{
				if(!m_oTimer.isActive()||m_oTimer.isFinished())
				{
					// Execute mode also waits until no entity is calculating paths and the combat
					// manager reports acting finished before the next executeSkill.
					if(!SceneSingleton<PathfindingManager>.Instance.isAnyEntityCalculatingPaths()&&StateMachineSingleton<CombatManager>.Instance.isActingFinished())
					{
						if(m_aoActorEvents.Count>0)
						{
							m_oTimer.start(m_fTimeBetweenApply);
							m_aoActorEvents[0].m_oEventSkill.executeSkill(m_aoActorEvents[0].m_oActor);
							m_aoActorEvents.RemoveAt(0);
						}
						else
						{
							if(m_oNextState!=null)
								m_oNextState.changeToMe();
							m_bFinished=true;
						}
					}
				}
			}
		}
	}
	private void setCurrentSkill(Skill _oSkill)
	{
		m_oCurrentSkill=_oSkill;
		if(m_oCurrentSkill!=null)
		{
			m_oCurrentSkill.activate();
		}
	}
}
