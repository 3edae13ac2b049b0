/*
 * Runs one scripted change when a dialogue sequence plays it. The change applies either to game
 * entities or to plain scene objects that are shown and hidden. Entities come from combat allies,
 * combat enemies, the children of a reference transform or a hand-set list. play first rebuilds
 * the target list with setEntityTargets and may narrow it to one random entity. It then applies
 * the chosen effect to each target, resets pathfinding and spawns the event's FX per target. For
 * Show, Hide, Appear and Disappear, the nested EntitiesInCombat settings can also add each target
 * to a combat team or take it out of combat.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;

public class DialogueSceneEvent : TimedEvent {
	/// <summary>
	/// Inspector settings for moving a shown or hidden entity into or out of combat; set is only
	/// called when m_bSetInCombat is on.
	/// </summary>
	[System.Serializable]
	public class EntitiesInCombat {
		public bool m_bAddOrRemove;
		public eTeam m_eTeamType = eTeam.PLAYER;

		//-------------------------------------------------------------------
		public void set(GameEntity _oE) {
			// True adds the entity to the team picked by m_eTeamType, where PLAYER is team slot 0,
			// OPPONENT is slot 1 and any other value passes a null team; false takes it out of the
			// combat manager's lists.
			if(m_bAddOrRemove){
				Team oTeam = null;
				switch(m_eTeamType){
				case eTeam.PLAYER: 	 oTeam = StateMachineSingleton<CombatManager>.Instance.m_aoTeams[0]; break;
				case eTeam.OPPONENT: oTeam = StateMachineSingleton<CombatManager>.Instance.m_aoTeams[1]; break;	
				}
				
				StateMachineSingleton<CombatManager>.Instance.addActor(_oE, oTeam, null, false, true);

				// Hide the elementUI, since is not in combat
				if(_oE.m_oElementUI != null)
				_oE.m_oElementUI.gameObject.SetActive(false);

				// An entity added this way also has cursor targeting turned off.
				if(_oE.m_oSelectable != null){
					_oE.m_oSelectable.enableCursorTarget(false);
				}
			}else{
				StateMachineSingleton<CombatManager>.Instance.removeActorFromLists(_oE);
			}
		}
	}
	
	public enum eObjectType {
		Entity,
		Mesh,
	}
	public enum eEntityEventType {
		Damage,
		Kill,
		Statue,
		UnStatue,
		Disappear,
		Show,
		Hide,
		Appear,
		Sleep,
		Wake_Up,
		Face,
		BossDieEvent,
	}
	public enum eMeshEventType {
		Show_Hide,
	}
	public enum eTargets {
		Ally,
		Enemy,
		Referenced,
		Other,
	}
	public enum eTargetPick {
		Random,
		All,
	}
	//-------------------------------------------------------------------
	// Members
	//-------------------------------------------------------------------
	public eObjectType m_eObjectType = eObjectType.Entity;
	public eEntityEventType m_eTargetType = eEntityEventType.Damage;
	public bool m_bSetInCombat = false;
	public EntitiesInCombat m_oChooseInCombat;
	
	public List<GameObject> m_aoToShow = new List<GameObject>();
	public List<GameObject> m_aoToHide = new List<GameObject>();

	public eTargets m_eTargets = eTargets.Ally;
	public eTargetPick m_eTargetPick = eTargetPick.Random;
	public float m_fDamage = 0f;
	public bool m_bFaceRightOrLeft = false;
	/// <summary>
	/// Rebuilt at the start of each play.
	/// </summary>
	private List<GameEntity> m_aoTargets = new List<GameEntity>();
	public List<GameEntity> m_aoEntities = new List<GameEntity>();
	public Transform m_oReferenceTransform;
	/// <summary>
	/// Static, so FX spawned by Sleep on any instance collect here and are destroyed by the next
	/// Wake_Up on any instance.
	/// </summary>
	private static List<GameObject> m_aoSleep = new List<GameObject>();
	public SpawnFX[] m_aoCustomFX;

	public eMeshEventType m_eMeshEventType = eMeshEventType.Show_Hide;

	//-------------------------------------------------------------------
	public override void play()
	{
		base.play();

		if(m_eObjectType == eObjectType.Entity){
			setEntityTargets();

			switch(m_eTargetType){

			case eEntityEventType.Damage:
				for(int i = 0; i < m_aoTargets.Count; ++i){
					// Damage is capped at current life minus one so the target keeps at least 1
					// life: with m_fDamage 50 and 30 life the attack deals 29, and at 1 life it
					// deals 0.
					Attack oExtraDamageAttack = new Attack(null, m_aoTargets[i], new Damage(Mathf.Min(m_fDamage, m_aoTargets[i].m_oCombat.m_fCurrentLife - 1), eDamageType.NORMAL));
					SceneSingleton<DamageManager>.Instance.attack(oExtraDamageAttack, m_aoTargets[i].getDefaultAttackDirection(), false, false, true);
				}
				StateMachineSingleton<CombatManager>.Instance.saveCurrentCharacters();
			break;

			case eEntityEventType.BossDieEvent:
				for(int i = 0; i < m_aoTargets.Count; ++i){
					if(m_aoTargets[i].m_oBossDieGameObject != null)
						HOCUtils.playHOCEvents(m_aoTargets[i].m_oBossDieGameObject);
				}
				break;

			case eEntityEventType.Disappear:
				for(int i = 0; i < m_aoTargets.Count; ++i){
					// Combat membership is changed while the object is still active; Appear and
					// Show instead activate first and then call set.
					if(m_bSetInCombat) {
						m_oChooseInCombat.set(m_aoTargets[i]);
					}
					m_aoTargets[i].gameObject.SetActive(false);
				}
			break;
			case eEntityEventType.Appear: 
				for(int i = 0; i < m_aoTargets.Count; ++i){
					m_aoTargets[i].gameObject.SetActive(true);
					if(m_bSetInCombat) {
						m_oChooseInCombat.set(m_aoTargets[i]);
					}
				}
				break;
			case eEntityEventType.Kill:
				for(int i = 0; i < m_aoTargets.Count; ++i){
					m_aoTargets[i].die(true);
					m_aoTargets[i].update();
				}
				break;
			case eEntityEventType.UnStatue:
				for(int i = 0; i < m_aoTargets.Count; ++i){	
					if(m_aoTargets[i].m_oVisual != null){
						m_aoTargets[i].m_oVisual.enableAnimator(true);
						if(m_aoTargets[i].m_oVisual.m_oAvatar != null && m_aoTargets[i].m_oVisual.m_oAvatar.m_oFXsWithMovementRoot != null){
							m_aoTargets[i].m_oVisual.m_oAvatar.m_oFXsWithMovementRoot.gameObject.SetActive(true);
						}
					}				
					if(m_aoTargets[i].m_oFXsWithoutMovementRoot != null){
						m_aoTargets[i].m_oFXsWithoutMovementRoot.gameObject.SetActive(true);
					}
				}
				break;
			case eEntityEventType.Statue:
				for(int i = 0; i < m_aoTargets.Count; ++i){
					if(m_aoTargets[i].m_oVisual != null){
						m_aoTargets[i].m_oVisual.enableAnimator(false);
						if(m_aoTargets[i].m_oVisual.m_oAvatar != null && m_aoTargets[i].m_oVisual.m_oAvatar.m_oFXsWithMovementRoot != null){
							m_aoTargets[i].m_oVisual.m_oAvatar.m_oFXsWithMovementRoot.gameObject.SetActive(false);
						}
					}				
					if(m_aoTargets[i].m_oFXsWithoutMovementRoot != null){
						m_aoTargets[i].m_oFXsWithoutMovementRoot.gameObject.SetActive(false);
					}
				}
				break;

			case eEntityEventType.Show:
				for(int i = 0; i < m_aoTargets.Count; ++i){			
					m_aoTargets[i].gameObject.SetActive(true);
					if(m_bSetInCombat) {
						m_oChooseInCombat.set(m_aoTargets[i]);
					}
				}
				break;

			case eEntityEventType.Hide:
				for(int i = 0; i < m_aoTargets.Count; ++i){
					if(m_bSetInCombat) {
						m_oChooseInCombat.set(m_aoTargets[i]);
					}
					m_aoTargets[i].gameObject.SetActive(false);
				}
				break;
			case eEntityEventType.Sleep:
				for(int i = 0; i < m_aoTargets.Count; ++i){
					m_aoTargets[i].m_oVisual.enableAnimator(false);
					// The FX objects returned for each sleeper are kept so a later Wake_Up can
					// destroy them.
					m_aoSleep.AddRange(GameUtils.setFXOnEntity(m_aoTargets[i], SceneSingleton<CombatUI>.Instance.m_oSleepFX, eHitDirection.Zero, Vector2.zero));
				}
				break;
			//-------------------------------------------------------------------
			case eEntityEventType.Wake_Up:
				for(int i = 0; i < m_aoTargets.Count; ++i){
					m_aoTargets[i].m_oVisual.enableAnimator(true);
				}
				// Every stored sleep FX is destroyed, not only those on this event's targets,
				// because the list is shared.
				for(int i = 0; i < m_aoSleep.Count; ++i){
					Utils.destroy(m_aoSleep[i]);
				}
				m_aoSleep.Clear();
				break;
			//-------------------------------------------------------------------
			case eEntityEventType.Face:
				for(int i = 0; i < m_aoTargets.Count; ++i){
					GameUtils.setFacing(m_aoTargets[i], m_bFaceRightOrLeft, true);
				}
				break;
			}

			// Recalc entities in movement FIDGET
			SceneSingleton<PathfindingManager>.Instance.resetPaths();

			// Runs for every entity event type after its effect is applied, passing the event type
			// and m_aoCustomFX for each target.
			for(int i = 0; i < m_aoTargets.Count; ++i){
				StateMachineSingleton<CombatManager>.Instance.spawnEntityEventFX(m_eTargetType, m_aoTargets[i], m_aoCustomFX);
			}
			
		}
		else if(m_eObjectType.Equals(eObjectType.Mesh)){

			switch(m_eMeshEventType){
				//-------------------------------------------------------------------
			case eMeshEventType.Show_Hide:				
				// Showing runs before hiding, so an object listed in both ends up hidden.
				for(int i = 0; i < m_aoToShow.Count; ++i){			
					m_aoToShow[i].gameObject.SetActive(true);
				}
				for(int i = 0; i < m_aoToHide.Count; ++i){
					m_aoToHide[i].gameObject.SetActive(false);
				}
				break;
			}
		}
	}
	//-------------------------------------------------------------------
	private void setEntityTargets() {
		// Cleared first so targets never carry over from an earlier play.
		m_aoTargets.Clear();

		switch(m_eTargets){
		case eTargets.Ally:
			m_aoTargets.AddRange(StateMachineSingleton<CombatManager>.Instance.getAllAllies());
			break;
		case eTargets.Enemy: 
			m_aoTargets.AddRange(StateMachineSingleton<CombatManager>.Instance.getAllEnemies());
			break;
		case eTargets.Referenced:
			// Passing true includes inactive children, so entities hidden under the reference can
			// still be targeted, for example by Appear.
			m_aoTargets.AddRange(m_oReferenceTransform.GetComponentsInChildren<GameEntity>(true));
			break;
		case eTargets.Other:
			m_aoTargets.AddRange(m_aoEntities);
			break;
		}
		switch(m_eTargetPick){
		case eTargetPick.Random:
			// Random keeps one randomly chosen entity and drops the rest; All leaves the whole
			// list.
			Utils.removeAllExcept(m_aoTargets, m_aoTargets.getRandomElement("NODE", "[DialogueSceneEvent] Select target"));
			break;
		}
	}
	//-------------------------------------------------------------------
	private bool inCombatShow(){
		// True only for the four entity event types whose cases may call EntitiesInCombat.set.
		return m_eObjectType == eObjectType.Entity
			&& (m_eTargetType == eEntityEventType.Disappear
				|| m_eTargetType == eEntityEventType.Hide
				|| m_eTargetType == eEntityEventType.Show
				|| m_eTargetType == eEntityEventType.Appear
			);
	}
}
