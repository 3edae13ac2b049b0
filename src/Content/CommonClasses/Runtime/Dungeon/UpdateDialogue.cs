/*
 * Plays a queue of Dialogue components one at a time and switches to m_oFinishEndNodeState once
 * the queue is empty. Activation queues and starts the scene's "onenterdialogue" dialogue. Each
 * update runs only the head of the queue, drops it when it becomes inactive, and activates the
 * next one. checkGameOver, outside combat, flags the run as abandoned and routes to the defeat
 * dialogue when no ally is still standing.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class UpdateDialogue : StateMachineSingleton<UpdateDialogue>
{
	[SerializeField] State m_oFinishEndNodeState;

	List<Dialogue> m_aoDialogues = new List<Dialogue>();
		
	public Dialogue m_oDefeatAdventurersDialogue;

	public override void Awake()
	{
		base.Awake();
		// The defeat dialogue is found by object name; if the object is absent, an exception is
		// logged and the field stays unset.
		GameObject oDefeatAdventurersDialogueGO = GameObject.Find("onDefeatAdventurersOutOfCombat");
		if(oDefeatAdventurersDialogueGO != null)
		{
			m_oDefeatAdventurersDialogue = oDefeatAdventurersDialogueGO.GetComponent<Dialogue>();
		}
		else
		{
			Debug.LogException(new Exception("The onDefeatAdventurersOutOfCombat object that has the proper cinematic has been either deleted or changed its name. Scene "+SceneManager.GetActiveScene().name));
		}
	}

	public override void activate(bool _bActivateChildren=true)
	{
		base.activate(_bActivateChildren);
		m_aoDialogues.Add(SceneSingleton<GameplayManager>.Instance.getGameobject("onenterdialogue").GetComponent<Dialogue>());
		m_aoDialogues[m_aoDialogues.Count - 1].activate();
	}

	public override void deactivate()
	{
		base.deactivate();

		foreach(Dialogue oDialogue in m_aoDialogues)
		{
			oDialogue.deactivate();
		}

		SceneSingleton<DialogueManager>.Instance.showDialogue(false, eLayerDepth.Default);
	}

	public override void update()
	{
		base.update();
		if(!Utils.isNullOrEmpty(m_aoDialogues))
		{
			if(m_aoDialogues[0].isActiveAndEnabled)
			{
				m_aoDialogues[0].update();
			}

			// This is checked again after the update, so a dialogue that finishes during this
			// frame is dropped and its successor started in the same frame.
			if(!m_aoDialogues[0].isActiveAndEnabled)
			{
				m_aoDialogues.RemoveAt(0);
				if(!Utils.isNullOrEmpty(m_aoDialogues))
				{
					m_aoDialogues[0].activate();
				}
			}
		}

		// This also fires when the queue was already empty on entry.
		if(Utils.isNullOrEmpty(m_aoDialogues))
		{
			m_oFinishEndNodeState.changeToMe();
		}
	}

	public void addDialogue(Dialogue _oDialogue)
	{
		m_aoDialogues.Add(_oDialogue);
	}

	public void resetToDialogue(Dialogue _oDialogue)
	{
		// The hidden head is removed on the next update, and the next queued entry is then
		// activated.
		m_aoDialogues[0].gameObject.SetActive(false);
		m_aoDialogues.Add(_oDialogue);
	}

	public void checkGameOver()
	{
		if(!StateMachineSingleton<CombatManager>.Instance.isInCombat())
		{
			bool bAnyAdventurerStanding = false;
			foreach(GameEntity oAlly in StateMachineSingleton<CombatManager>.Instance.getAllAllies())
			{
				// An ally counts as standing only with a hero, life above 0 and blight below 100;
				// life 10 with blight 100 counts as down.
				if(oAlly.m_oHero != null && oAlly.m_oCombat.m_fCurrentLife > 0 && oAlly.m_oHero.m_fBlight < 100)
				{
					bAnyAdventurerStanding = true;
					break;
				}
			}
			if(!bAnyAdventurerStanding)
			{
				SceneSingleton<GameplayManager>.Instance.m_bAbandonRun = true;
				resetToDialogue(m_oDefeatAdventurersDialogue);
			}
		}
	}
}
