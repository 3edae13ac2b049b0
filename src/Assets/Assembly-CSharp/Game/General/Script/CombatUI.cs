/*
 * Holds the scene's inspector references for the combat and campfire interface and drives them
 * through show, hide and update calls made by other systems. The skill bar is built in steps:
 * showActions fills the skill buttons and restarts the combined selectable list,
 * showPassiveActions appends passives and then reorders the container's children, and
 * showActions(bool) finally reveals the bar and refreshes the enabled state. Info popups come from
 * a fixed set cloned in Awake and are reused, not destroyed. Preview shapes come from pools that
 * resetPools returns in one call. AI decision markers are reparented onto entities and pulled back
 * by resetAIMarkers.
 */
using Rewired;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CombatUI : SceneSingleton<CombatUI>
{
	[System.NonSerialized]
	public string m_sTurnsTextName="text";
	
	#region Top bar
	public GameObject 												m_oEndTurn										= null;
	public GameObject 												m_oEndTurnHighLight								= null;
	
	public 	TextMeshProUGUI 										m_oNextTeam										= null;
	public 	GameObject 												m_oNextTeamPopUp								= null;

	[System.Serializable]
	public class KeywordUI
	{
		public string m_sKeyword;
		public Sprite m_oSprite;
		public GameObject m_oNumbersFXs;
		public Color m_oColor							=new Color(0f,0f,0f,1f);
	}
    [System.Serializable]
	public class StatusKeywordUI
	{
		public eStatus m_eKeyword;
		public Sprite m_oSprite;
		public GameObject m_oNumbersFXs;
		public Color m_oColor															=new Color(0f, 0f, 0f, 1f);
	}
	[System.Serializable]
	public class OtherKeywordUI
	{
		public string m_sKeyword;
		public Sprite m_oSprite;
		public GameObject m_oNumbersFXs;
		public Color m_oColor															=new Color(0f, 0f, 0f, 1f);
	}

	/// <summary>
	/// Entry 0 is the template Awake clones, and it is the fallback both popup getters return, so
	/// the inspector list must hold at least one popup.
	/// </summary>
	public List<PopUpCombat> 											m_aoCombatSkillPopup							=new List<PopUpCombat>();

	#endregion

	#region Skills, Actions and Passives
	public Transform													m_oActionsContainer								= null;
	
	public ActionUI														m_oAction										= null;
	public MoveActionUI													m_oMoveActionUI									= null;
	public PassiveActionUI												m_oPassiveAction								= null;
	public GameObject													m_oSkillAndPassivesSeparator					= null;

	public TextMeshProUGUI												m_oExtraSkillInfo								= null;

	[System.NonSerialized]
	public List<ActionUI>												m_aoActionUI									=new List<ActionUI>();

	[System.NonSerialized]
	public List<PassiveActionUI>										m_aoPassiveActionUI								=new List<PassiveActionUI>();

	/// <summary>
	/// Skills first, then passives, in the order showActions and showPassiveActions add them;
	/// showActions clears it, so passives must be added after skills.
	/// </summary>
	[System.NonSerialized]
	public List<IActionSelectable>										m_aoAllActionsUI								=new List<IActionSelectable>();

	public Sprite														m_oSpriteGreen									=null;
	public Sprite														m_oSpriteRed									=null;

	/// <summary>
	/// Searched before the status list by the keyword getters, so a key found here wins over a
	/// status with the same name.
	/// </summary>
	public List<OtherKeywordUI>                                         m_aoOtherKeyWordsUI;
	/// <summary>
	/// Entry 0's sprite is the fallback getKeywordSprite returns for an unknown key, so this list
	/// must not be empty when such a key is asked for.
	/// </summary>
	public List<StatusKeywordUI>                                        m_aoStatusKeyWordsUI							=new List<StatusKeywordUI>();

	public GameObject                                                   m_oGrabbedChain									=null;

	public GameObject													m_oInterruptionWarning							=null;

	public UIVitalLink													m_oVitalLink									= null;

	public UIVitalLink													m_oTauntedLink									= null;

    public UIVitalLink													m_oDemonLink									= null;

	public SpawnFX[]													m_oSleepFX										= null;

	#endregion

	#region Preview
	public Pool															m_aoPreviewAreasPool							= null;
	public Pool															m_aoPreviewConesPool							= null;
	public Pool															m_aoPreviewLinesPool							= null;
	public Pool															m_aoPathfindingLinesPool						= null;
	public Pool															m_aoProjectileLinesPool							= null;
	public Pool															m_aoPreviewCirclesPool							= null;
	public Pool															m_aoPreviewParabolaPool							= null;
	public Pool															m_aoPreviewCapsulesPool							= null;
	public Pool															m_aoPreviewRangesPool							= null;
	public Pool															m_aoPreviewHitPointPool							= null;
	public Pool															m_aoPreviewHitPointRadiusPool					= null;
	public Pool															m_aoPreviewObstaclaWarningPool					= null;
	
	public Pool															m_aoPreviewSnapPointPool						= null;

	public Pool															m_aoPreviewPolygonPool							= null;
	
	public Pool															m_aoTraceAreasPool								= null;
	public Pool															m_aoTraceConesPool								= null;
	public Pool															m_aoTraceLinesPool								= null;
	public Pool															m_aoTracePolygonPool							= null;
	
	public float														m_fStatusSeparationOnYPreview					= 0.2f;
	public float														m_fStatusSeparationOnY							= 0.15f;
	public int															m_iLifebarInPixels								= 10;
	public float														m_fActionPointsScaleInPreview					= 1.5f;

	public float														m_fAIWaitingTime								= 5f;
	public float														m_fTargetMarkerWaitingTime						= 2.5f;

	public GameObject													m_oRangeOnMouseOver								= null;
	public GameObject													m_oAreaOnMouseOver								= null;
	public GameObject													m_oLineOnMouseOver								= null;
	public GameObject													m_oCircleOnMouseOver							= null;

	public float														m_fLineRendererDefaultWidth						= 0.1f;
	public float														m_fLineRendererProjectileWidth					= 0.01f;
	public GameObject													m_oVignetteCampfireObject						= null;
	
	[System.NonSerialized]
	public const int													LINE_RENDERER_SEGMENTS							=64;

	#region AIDecision
	/// <summary>
	/// The self and target markers are reparented onto entities while shown; resetAIMarkers puts
	/// them back under this container.
	/// </summary>
	[SerializeField]
	private Transform AIMarkersContainer;
	[SerializeField]
	private UICircle AIDecisionMarkerSelf;
	[SerializeField]
	private UICircle AIDecisionMarkerTarget;
	[SerializeField]
	private UICircle AIDecisionMarkerFree;
	#endregion
	#endregion

	#region Campfire

	public GameObject m_oPointContainer;
	public GameObject m_oGenericPointContainer;
	/// <summary>
	/// Entry 0 is the template setCampfirePoints clones when more points are needed.
	/// </summary>
	public List<ActionPointUI> m_aoPoints;
	public List<ActionPointUI> m_aoGenericPoints;
	
	public CursorTarget m_oCampfireSleepButton = null;
    public CursorTarget m_oCampfireDarkEventContinueButton = null;
	public GameObject m_oAddWoodButton;
	public TMP_Text m_oCampfireButtonText = null;
	public GameObject m_oCampfireButtonHighLight;

	public GameObject m_oRisk;
	public TMP_Text m_sRisk;
	public Slider m_oRiskSlider;

	public GameObject m_oCampfireEvent;
	public Image m_oCampfireEventSprite;
	public TMP_Text m_oCampfireEventText;

	public GameObject m_oCampfireInfo;
	public TMP_Text m_oCampfireInfoTitle;
	public TMP_Text m_oCampfireInfoMissionTitle;
	public TMP_Text m_oCampfireInfoMissionText;

	public GameObject m_oUnusedAPsCampfirePopup;
	public CursorTarget m_oUnusedAPsCampfirePopupBack;
	public CursorTarget m_oUnusedAPsCampfirePopupSleep;

	public List<CampfireActionsContainer>								m_aoCampfireActionsContainer					= new List<CampfireActionsContainer>();
	public Transform													m_oCampfireActionsContainer						= null;
	public Color 														m_oNotEnoughGoldColor							= Color.red;
	public Color 														m_oPositiveColor								= Color.green;
	public Color 														m_oNegativeColor								= Color.red;
	public float 														m_fXOffsetEntityPopup=0.2f;
	#endregion

	[System.NonSerialized]
	public bool m_bUsingSkillActionsWithKeyboard;

	#region General
	protected override void Awake()
	{
		base.Awake();
		// Adds 20 clones of the first popup under the same parent, so the pool holds 21 popups
		// from the start and never grows later.
		for (int i = 0; i < 20; i++)
		{
			m_aoCombatSkillPopup.Add(Instantiate(m_aoCombatSkillPopup[0].gameObject, m_aoCombatSkillPopup[0].transform.parent).GetComponent<PopUpCombat>()); //Pool kind of
		}
		
		// Popups count as free when their action info object is inactive, so all of them start
		// hidden and getPopupCombat can hand them out.
		foreach (var popup in m_aoCombatSkillPopup)
		{
			popup.m_oActionInfo.gameObject.SetActive(false);
		}
		m_oExtraSkillInfo.gameObject.SetActive(false);
		m_oSkillAndPassivesSeparator.gameObject.SetActive(false);

		foreach (var container in m_aoCampfireActionsContainer)
		{
			container.gameObject.SetActive(false);
		}
		
		m_oVignetteCampfireObject.SetActive(false);
		
		// Hiding the move button makes getMoveActionShortcutNumber return 0, so skill shortcuts
		// start at 1 until the move button is shown.
		showMoveAction(false);
		
	}
	
	#endregion
	#region Popup

	//Returns an inactive popup if it founds one
	//Returns the oldest if not
	public PopUpCombat getPopupCombat()
	{
		// Gives back the first popup whose info is hidden, scanning from index 0; with all 21
		// visible, the caller reuses popup 0 and overwrites its content.
		foreach (var popup in m_aoCombatSkillPopup)
		{
			if (!popup.m_oActionInfo.gameObject.activeSelf)
			{
				return popup;
			}
		}
		
		return m_aoCombatSkillPopup[0];
	}

	public PopUpCombat getLastActivePopupCombat()
	{
		// Scans from the end and skips popups whose info is still active but already fading out,
		// so a popup on its way out is not picked again; falls back to popup 0 when nothing
		// matches.
		for (int i=m_aoCombatSkillPopup.Count-1;i>=0;i--)
		{
			PopUpCombat popup = m_aoCombatSkillPopup[i];
			if (popup.m_oActionInfo.gameObject.activeSelf && !popup.m_oActionInfo.GetComponent<CanvasAnimationComponent>().m_bIsBeingDisabled)
			{
				return popup;
			}
		}
		return m_aoCombatSkillPopup[0];
	}
	
	public void hideLastActivePopUpCombat(bool _bDoFadeAnimation)
	{
		// Hides only one popup, the last active one, so stacked popups close one at a time.
		GameUtils.setActive(getLastActivePopupCombat().m_oActionInfo.gameObject, false, _bDoFadeAnimation);
	}
	public void hideAllPopUpCombat(bool _bDoFadeAnimation = true)
	{
		// Hides every popup even if it is already hidden; the flag picks between a fade and an
		// instant switch.
		for (int i=m_aoCombatSkillPopup.Count-1;i>=0;i--)
		{
			GameUtils.setActive(m_aoCombatSkillPopup[i].m_oActionInfo.gameObject, false, _bDoFadeAnimation);
		}
	}
	#endregion
	#region End Turn

	public void resetBlinkingEndTurn()
	{
		highLightEndTurn(false);
	}
    public void highLightEndTurn(bool _bValue = true)
	{
		m_oEndTurnHighLight.SetActive(_bValue);
	}

    public void highLightEndCampfire(bool _bValue)
    {
        m_oCampfireButtonHighLight.SetActive(_bValue);
    }
    public void showNextTeam()
	{
		string sTeam = StateMachineSingleton<CombatManager>.Instance.getCurrentTeam().m_sTeamName;
		
		// The label is the current team's name followed by " TURN", so a team named X shows "X
		// TURN".
		m_oNextTeam.text = sTeam + " TURN";
		
		m_oNextTeamPopUp.gameObject.SetActive(true);
	}

	public void hideNextTeam()
	{
		m_oNextTeamPopUp.gameObject.SetActive(false);
	}
	#endregion

	#region Skills, Actions and Passives
	public void showActionInfo(ILevelUpReward _oSkill, bool _bUnavailable = false)
    {
        // A null reward means the pointer has left the entry, so the last visible popup is hidden
        // instead of a new one being filled.
        if(_oSkill != null)
        {
            ActionInfoPopUpUI actionInfo = getPopupCombat().m_oActionInfo;
            // The popup is activated before resetInfo, so the fields are cleared and refilled on
            // an object that is already showing.
            GameUtils.setActive(actionInfo.gameObject, true, true);
            actionInfo.resetInfo();
            actionInfo.setTitle(_oSkill.getName());
            actionInfo.setDescription(GameUtils.getTranslatedDescription(_oSkill), true);
            Skill skill = _oSkill as Skill;
            // Active skills get their property line, and the unavailable reason only when the
            // caller asks for it; passives get a translated label; any other reward keeps just its
            // title and description.
            if(skill != null)
            {
                actionInfo.setSubTitle(skill.getSkillProperties());
                if(_bUnavailable)
                    actionInfo.setSkillUnavailable(skill.getUnavailableReason());
            }
			else if(_oSkill is PassiveSkill)
            {
                actionInfo.setSubTitle(Utils.getTranslation("ui_passiveSkill", "UI"));
            }
        }
        else
        {
            hideLastActivePopUpCombat(true);
        }
	}

	public void showMoveInfo(MoveActionUI _oMoveActionUI)
	{
		// Same flow as showActionInfo, but the unavailable reason depends on the move button's own
		// enabled state and not on a caller flag.
		if(_oMoveActionUI != null)
		{
			ActionInfoPopUpUI actionInfo = getPopupCombat().m_oActionInfo;
			GameUtils.setActive(actionInfo.gameObject, true, true);
			actionInfo.resetInfo();
			actionInfo.setTitle(_oMoveActionUI.getTitle());
			actionInfo.setDescription(_oMoveActionUI.getTranslatedDescription(), true);
			if (!_oMoveActionUI.isEnabled()) 
				actionInfo.setSkillUnavailable(_oMoveActionUI.getUnavailableReason());
		}
		else
		{
			hideLastActivePopUpCombat(true);
		}
	}

	public void hideActions(bool _bClear=false)
	{
		// Popups close with no fade here, so they vanish at the same moment as the bar.
		hideAllPopUpCombat(false);
		showActions(false);
		if (_bClear)
		{
			clearActions();
		}
		m_oExtraSkillInfo.gameObject.SetActive(false);
	}

	public void showGrabbingSkills(GameEntity _oE, List<Skill> _aoSkills, List<PassiveSkill> _aoPassiveSkills, int _iAPLeft, int _iSPLeft)
	{
		// Hiding the move button first drops the shortcut offset to 0, so the grabbed skills are
		// numbered from 1.
		showMoveAction(false);
		showActions(_aoSkills,_iAPLeft,_iSPLeft,true);
		showPassiveActions(_oE, _aoPassiveSkills);
		// Forces every skill button on, so grabbed skills stay clickable whatever their usual
		// checks say, and the extra info line is shown with them.
		showActions(true, true);
		m_oExtraSkillInfo.gameObject.SetActive(true);
		updateButtons();
	}

	public void showMoveAction(bool _bActive)
	{
		m_oMoveActionUI.gameObject.SetActive(_bActive);
	}

	public void setEnableMoveAction(bool _bEnabled)
	{
		m_oMoveActionUI.setEnabled(_bEnabled);
	}

	public int getMoveActionShortcutNumber()
	{
		// Offset added to skill shortcut numbers: 1 while the move button is visible, since it
		// takes the first shortcut, otherwise 0.
		if (m_oMoveActionUI.gameObject.activeSelf)
			return 1;
		else
			return 0; 
	}

	public void showActions(List<Skill> _aoSkills, int _iAPLeft, int _iSPLeft, bool _bOtherSkills = false)
	{
		// The separator is hidden here and only shown again by showPassiveActions, so a bar with
		// skills only never shows it.
		m_oSkillAndPassivesSeparator.SetActive(false);
		m_aoAllActionsUI.Clear();
		for (int i = 0; i < _aoSkills.Count; ++i)
		{
			// Button objects are reused by index and new ones are added only when there are more
			// skills than ever before.
			if (m_aoActionUI.Count <= i)
			{
				m_aoActionUI.Add(Instantiate(m_oAction, m_oActionsContainer));
			}
			
			m_aoActionUI[i].gameObject.SetActive(true);
			// Shortcut number is index + 1 + move offset; with the move button visible, the third
			// skill (i = 2) gets 2 + 1 + 1 = 4.
			m_aoActionUI[i].setAction(_aoSkills[i], _iAPLeft, _iSPLeft, i+1+getMoveActionShortcutNumber(), _bOtherSkills);
			m_aoAllActionsUI.Add(m_aoActionUI[i]);
		}
		
		// Buttons left over from a longer earlier list are hidden, not destroyed, so they can be
		// reused later.
		for(int i=_aoSkills.Count;i<m_aoActionUI.Count;++i)
		{
			m_aoActionUI[i].gameObject.SetActive(false);
		}
	}
	
	public void showPassiveActions(GameEntity _oEntity, List<PassiveSkill> _aoSkills)
	{
		// Relies on m_aoAllActionsUI already holding the skills from showActions: the separator
		// appears only when both skills and passives are present.
		m_oSkillAndPassivesSeparator.SetActive(_aoSkills.Count > 0 && m_aoAllActionsUI.Count > 0);
		for (int i = 0; i < _aoSkills.Count; ++i)
		{
			if (m_aoPassiveActionUI.Count <= i)
			{
				m_aoPassiveActionUI.Add(Instantiate(m_oPassiveAction, m_oActionsContainer));
			}
			
			m_aoPassiveActionUI[i].gameObject.SetActive(true);
			m_aoPassiveActionUI[i].setAction(_aoSkills[i]);
			m_aoAllActionsUI.Add(m_aoPassiveActionUI[i]);
		}
		
		for(int i=_aoSkills.Count;i<m_aoPassiveActionUI.Count;++i)
		{
			m_aoPassiveActionUI[i].gameObject.SetActive(false);
		}

		// Reordering runs only when there are passives; a skills-only bar keeps the order the
		// buttons were created in.
		if (_aoSkills.Count > 0)
		{
			organizeActionsHierarchy(_oEntity);
		}
	}
	
	private void organizeActionsHierarchy(GameEntity _oEntity)
	{
		List<Transform> ActionUIs = new List<Transform>();
		// Takes only active children that carry a skill or passive component, so hidden buttons,
		// the separator, the move button and the extra info line are left out of the sort.
		foreach (Transform t in  m_oActionsContainer)
		{
			if (t.gameObject.activeSelf)
			{
				if (t.GetComponent<ActionUI>() != null || t.GetComponent<PassiveActionUI>() != null)
				{
					ActionUIs.Add(t);
                }
			}
		}
		// Order rule: entries counted as initial come first, then among equal ones active skills
		// come before passives; anything else compares equal. List.Sort is not stable, so entries
		// that compare equal have no fixed order.
		ActionUIs.Sort(delegate(Transform a, Transform b)
		{
			ActionUI actionAUI = a.GetComponent<ActionUI>();
			ActionUI actionBUI = b.GetComponent<ActionUI>();
			PassiveActionUI passiveAUI = a.GetComponent<PassiveActionUI>();
			PassiveActionUI passiveBUI = b.GetComponent<PassiveActionUI>();
			
			bool isAInitial = false;
			bool isBInitial = false;
			// A character entity checks initial status by matching IDs against its initial
			// rewards; A and B are tested on every reward so either can be marked on any pass.
			if (_oEntity.m_oCharacter != null)
			{
				List<ILevelUpReward> initialRewards = _oEntity.m_oCharacter.getInitialRewards();
				for (int i = 0; i < initialRewards.Count; i++)
				{
					if (actionAUI != null && initialRewards[i].getID() == actionAUI.m_oSkill.getID())
					{
						isAInitial = true;
					}
					else if (passiveAUI != null && initialRewards[i].getID() == passiveAUI.m_oPassiveSkill.getID())
					{
						isAInitial = true;
					} 
					                
					if (actionBUI != null && initialRewards[i].getID() == actionBUI.m_oSkill.getID())
					{
						isBInitial = true;
					}
					else if (passiveBUI != null && initialRewards[i].getID() == passiveBUI.m_oPassiveSkill.getID())
					{
						isBInitial = true;
					} 
				}
			}
			else //campfire and testing menu
			{
				// With no character, as the existing note says, initial status comes from the
				// entity's own initial skill sets, testing active skills first and passives only
				// when A has no active skill.
				Skill skillA = actionAUI != null ? actionAUI.m_oSkill : null;
				if (skillA != null)
				{
					isAInitial = _oEntity.m_oSkills.m_aoInitialSkills.hasSkill(skillA);
				}
				else if (passiveAUI != null)
				{
					PassiveSkill passiveA = passiveAUI.m_oPassiveSkill;
					if (passiveA != null)
					{
						isAInitial = _oEntity.m_oSkills.m_aoInitialPassiveSkills.hasSkill(passiveA);
					} 
				}
				
				Skill skillB = actionBUI != null ? actionBUI.m_oSkill : null;
				if (skillB != null)
				{
					isBInitial = _oEntity.m_oSkills.m_aoInitialSkills.hasSkill(skillB);
				}
				else if (passiveBUI != null)
				{
					PassiveSkill passiveB = passiveBUI.m_oPassiveSkill;
					if (passiveB != null)
					{
						isBInitial = _oEntity.m_oSkills.m_aoInitialPassiveSkills.hasSkill(passiveB);
					} 
				}
			}
			
			if (isAInitial && !isBInitial) //initials first
			{
				return -1;
			}
			
			if (isBInitial && !isAInitial)
			{
				return 1;
			}
			
			bool isA = actionAUI != null;
			bool isB = actionBUI != null;
			if (isA && !isB)
			{
				return -1;
			}
			if (isB && !isA)
			{
				return 1;
			}
			return 0;
			
		});

		// Puts the separator just before the first passive in sorted order, and extraSorting
		// shifts every later entry one slot down. Example: sorted [S1, S2, P1] gives S1 at 0, S2
		// at 1, separator at 2, P1 at 3; an initial passive sorted first, [P1, S1], gives
		// separator at 0, P1 at 1, S1 at 2.
		int extraSorting=0;
		for(int i=0;i<ActionUIs.Count;++i)
		{
			if (extraSorting == 0 && ActionUIs[i].GetComponent<PassiveActionUI>() != null)
			{
				m_oSkillAndPassivesSeparator.transform.SetSiblingIndex(i+extraSorting);
				extraSorting++;
			}
			ActionUIs[i].SetSiblingIndex(i+extraSorting);
		}
		// Both go to the front after the loop; the move button is moved last, so it ends up first
		// and the extra info line second.
		m_oExtraSkillInfo.transform.SetAsFirstSibling();
		m_oMoveActionUI.transform.SetAsFirstSibling();
	}

	public void showActions(bool _bShow, bool _bForceEnabled=false)
	{
		m_oActionsContainer.gameObject.SetActive(_bShow);
		// Enabled state is refreshed only when the bar is shown; hiding leaves the buttons as they
		// were.
		if (_bShow)
		{
			updateActionsButton(_bForceEnabled);
		}
	}

	public void clearActions()
	{
		// Instances are deactivated and dropped from the list but stay as children of the
		// container; the next showActions makes new copies, and the sort skips the old ones
		// because they are inactive.
		for (int i=0;i<m_aoActionUI.Count;++i)
		{
			m_aoActionUI[i].gameObject.SetActive(false);
		}
		m_aoActionUI.Clear();
	}

	public void removeAction(Skill _oSkill)
	{
		// iShortcutNumber runs one step ahead of each index, starting at the move offset. With
		// offset 1 and index 1 removed, index 2 (shortcut 4) is renumbered with 3, closing the
		// gap.
		bool bRemove = false;
		int iShortcutNumber = getMoveActionShortcutNumber();
		for (int i = 0;i < m_aoActionUI.Count;++i)
		{
			if (bRemove)
			{
				m_aoActionUI[i].resetNumber(iShortcutNumber);
			}
			else if (m_aoActionUI[i].m_oSkill == _oSkill)
			{
				// The removed button stays in m_aoActionUI, only deactivated and dropped from the
				// selectable list, so indexes of later buttons do not change.
				m_aoAllActionsUI.Remove(m_aoActionUI[i]);
				m_aoActionUI[i].gameObject.SetActive(false);
				bRemove = true;
				
			}
			iShortcutNumber++;
		}
	}
	
	public void updateActionsButton(bool _bForceEnabled=false)
	{
		m_oMoveActionUI.updateButton();
		for (int i = 0; i < m_aoActionUI.Count; ++i)
		{
			// Forced mode turns every button on; otherwise each button takes its state from its
			// own skill.
			if (_bForceEnabled)
			{
				m_aoActionUI[i].setEnabled(true);
			}
			else
			{
				m_aoActionUI[i].updateEnableFromSkill();
			}
		}
	}

	public void resetActionsUI()
	{
		// The gamepad-selected skill is a static on another class and may be unset, so the call is
		// skipped when it is null.
		EntityStatePlanHuman.m_oSkillSelectedWithGamepad?.resetActionUI();
	}

	public void updateButtons()
	{
		for (int i = 0; i < m_aoActionUI.Count; ++i)
		{
			m_aoActionUI[i].updateButton();
		}
	}
	#endregion

	#region Campfire

 
	public void setCampfireActions(int containerIndex, GameEntity _oE)
	{
		// The container gets the entity and its first added follower, or null when it has none.
		m_aoCampfireActionsContainer[containerIndex].setEntity(_oE, _oE.m_aoCurrentFollowersAdded.Count>0?_oE.m_aoCurrentFollowersAdded[0]:null);

		m_aoCampfireActionsContainer[containerIndex].gameObject.SetActive(true);
	}
	
	public void hideCampfireAction(int _iContainerIndex)
	{
		m_aoCampfireActionsContainer[_iContainerIndex].gameObject.SetActive(false);
	}

	public void updateLifeBars()
	{
		foreach (CampfireActionsContainer container in m_aoCampfireActionsContainer)
		{
			if (container.gameObject.activeSelf)
			{
				container.updateLifebar();
				container.updateLifebarFollower();
			}
		}
	}
	
	public void updateBlightBars()
	{
		foreach (CampfireActionsContainer container in m_aoCampfireActionsContainer)
		{
			// Crystal entities are skipped, so their blight bar is never refreshed here.
			if (container.gameObject.activeSelf && !container.Entity.isCrystal())
			{
				container.updateBlightBar();
			}
		}
	}
	
	public void updateCampfireActions()
	{
		foreach (CampfireActionsContainer container in m_aoCampfireActionsContainer)
		{
			if (container.gameObject.activeSelf)
			{
				foreach (CampfireActionUI campfireAction in container.m_aoCampfireActions)
				{
					if (campfireAction.gameObject.activeSelf)
					{
						// Each visible action recomputes availability and redraws its point cost
						// from zero, and is hidden when its skill reports a condition it cannot
						// show; hidden actions are skipped, so later calls do not bring them back.
						campfireAction.calculateAvailability();
						campfireAction.updatePoints(0, 0);

						if (campfireAction.m_oSkill.isConditionUnMetAndCannotBeShownInUI())
						{
							campfireAction.gameObject.SetActive(false);
						}
					}
				}
			}
		}
	}

	public void showCampfireActions(bool _bShow, bool _bClear=false)
	{
		m_oCampfireActionsContainer.gameObject.SetActive(_bShow);
	}
	
	public void enableCampfireActions(bool _bShow, CampfireActionUI _oExcept = null)
	{
		foreach (CampfireActionsContainer container in m_aoCampfireActionsContainer)
		{
			if (container.gameObject.activeSelf)
			{
				foreach (CampfireActionUI campfireAction in container.m_aoCampfireActions)
				{
					if (campfireAction.gameObject.activeSelf && _oExcept != campfireAction)
					{
						// Showing recomputes each action's own availability instead of forcing it
						// on, while hiding disables all of them except _oExcept, which keeps its
						// current state.
						if (_bShow)
						{
							campfireAction.calculateAvailability();
							campfireAction.updatePoints(0, 0);
						}
						else
						{
							campfireAction.setEnabled(false);
						}
					}
				}
			}
		}
	}
	
	public void hideCampfireContainers()
	{
		foreach (CampfireActionsContainer container in m_aoCampfireActionsContainer)
		{
			container.gameObject.SetActive(false);
		}
	}
	#endregion

	#region Preview
	public void resetPools()
	{
		// Each pool is null-checked, so a scene may leave pools unassigned and still reset; the
		// getters below do no such check.
		if (m_aoPreviewAreasPool != null)
		{
			m_aoPreviewAreasPool.resetPool();
		}
		if (m_aoPreviewConesPool != null)
		{
			m_aoPreviewConesPool.resetPool();
		}
		if (m_aoPreviewLinesPool != null)
		{
			m_aoPreviewLinesPool.resetPool();
		}
		if (m_aoPathfindingLinesPool != null)
		{
			m_aoPathfindingLinesPool.resetPool();
		}
		if (m_aoProjectileLinesPool != null)
		{
			m_aoProjectileLinesPool.resetPool();
		}
		if (m_aoPreviewCirclesPool != null)
		{
			m_aoPreviewCirclesPool.resetPool();
		}
		if (m_aoPreviewParabolaPool != null)
		{
			m_aoPreviewParabolaPool.resetPool();
		}
		if (m_aoPreviewCapsulesPool != null)
		{
			m_aoPreviewCapsulesPool.resetPool();
		}
		if (m_aoPreviewRangesPool != null)
		{
			m_aoPreviewRangesPool.resetPool();
		}
		if (m_aoPreviewHitPointPool != null)
		{
			m_aoPreviewHitPointPool.resetPool();
		}
		if (m_aoPreviewHitPointRadiusPool != null)
		{
			m_aoPreviewHitPointRadiusPool.resetPool();
		}
		if (m_aoPreviewObstaclaWarningPool != null)
		{
			m_aoPreviewObstaclaWarningPool.resetPool();
		}
		if (m_aoPreviewSnapPointPool != null)
		{
			m_aoPreviewSnapPointPool.resetPool();
		}
		if (m_aoPreviewPolygonPool != null)
		{
			m_aoPreviewPolygonPool.resetPool();
		}
		if (m_aoTraceAreasPool != null)
		{
			m_aoTraceAreasPool.resetPool();
		}
		if (m_aoTraceConesPool != null)
		{
			m_aoTraceConesPool.resetPool();
		}
		if (m_aoTraceLinesPool != null)
		{
			m_aoTraceLinesPool.resetPool();
		}
		if (m_aoTracePolygonPool != null)
		{
			m_aoTracePolygonPool.resetPool();
		}
	}

	public GameObject getAreaFromPool(bool _bTrace)
	{
		// The flag picks the trace pool over the preview pool; the same split holds for cones,
		// lines and polygons.
		return _bTrace ? m_aoTraceAreasPool.getPoolObject() : m_aoPreviewAreasPool.getPoolObject();
	}

	public GameObject getConeFromPool(bool _bTrace)
	{
		return _bTrace ? m_aoTraceConesPool.getPoolObject() : m_aoPreviewConesPool.getPoolObject();
	}

	public GameObject getCircleFromPool()
	{
		return m_aoPreviewCirclesPool.getPoolObject();
	}

	public GameObject getParabolaFromPool()
	{
		return m_aoPreviewParabolaPool.getPoolObject();
	}
	
	public GameObject getCapsuleFromPool()
	{
		return m_aoPreviewCapsulesPool.getPoolObject();
	}
	
	public GameObject getLineFromPool(bool _bTrace)
	{
		return _bTrace ? m_aoTraceLinesPool.getPoolObject() : m_aoPreviewLinesPool.getPoolObject();
	}

	public GameObject getPolygonLineFromPool(bool _bTrace = false)
	{
		return _bTrace ? m_aoTracePolygonPool.getPoolObject() : m_aoPreviewPolygonPool.getPoolObject();
	}

	public GameObject getPathfindingLineFromPool()
	{
		return m_aoPathfindingLinesPool.getPoolObject();
	}
	
	public GameObject getProjectileLineFromPool()
	{
		return m_aoProjectileLinesPool.getPoolObject();
	}
	public GameObject getRangeFromPool()
	{
		return m_aoPreviewRangesPool.getPoolObject();
	}

	public GameObject getSnapPointFromPool()
	{
		return m_aoPreviewSnapPointPool.getPoolObject();
	}
	
	public GameObject getHitPointFromPool(Vector2 _vHitPoint, Vector2 _vTargetPos,bool _bRadiusTarget)
	{
		UIHitPoint oHitPoint;
		// Radius targets take the marker from a separate pool, so the two kinds never share
		// instances.
		if (_bRadiusTarget)
		{
			oHitPoint = m_aoPreviewHitPointRadiusPool.getPoolObject().GetComponent<UIHitPoint>();
		}
		else
		{
			oHitPoint = m_aoPreviewHitPointPool.getPoolObject().GetComponent<UIHitPoint>();
		}
		
		oHitPoint.transform.position = _vHitPoint.toVector3xz();
		// The inner marker faces along hit point minus target position, so with the target at
		// (0,0) and the hit at (1,0) it points toward +x, away from the target.
		oHitPoint.m_oHitPoint.transform.LookAt(oHitPoint.transform.position+(_vHitPoint-_vTargetPos).toVector3xz().normalized,Vector3.up);
		oHitPoint.gameObject.SetActive(true);
		return oHitPoint.gameObject;
	}

	public GameObject getObstacleWarningFromPool(Vector3 _vPosition, int _iHitChance)
	{
		UIHitPoint oHitPoint = m_aoPreviewObstaclaWarningPool.getPoolObject().GetComponent<UIHitPoint>();
		oHitPoint.transform.setPositionXY(_vPosition);
		oHitPoint.gameObject.SetActive(true);
		// A negative chance blanks the label; 75 shows as "75%".
		if (_iHitChance < 0)
		{
			oHitPoint.m_oText.text = "";
		}
		else
		{
			oHitPoint.m_oText.text = _iHitChance.ToString() + "%";
		}
		return oHitPoint.gameObject;
	}
	#endregion

	#region AI
	public void setSelfAIMarkers(GameEntity _oTarget)
	{
		// Hides the entity's own selection markers first so they do not overlap the AI circle.
		_oTarget.m_oSelectable?.showMarkers(false);
		GameUtils.setCircle(AIDecisionMarkerSelf, _oTarget.getPosition(false), _oTarget.getRadius(false), false);
		// Parenting to the entity makes the circle follow it until resetAIMarkers takes it back.
		AIDecisionMarkerSelf.transform.SetParent(_oTarget.transform);
		AIDecisionMarkerSelf.gameObject.SetActive(true);
	}

	public void setAIMarkers(Skill _oSkill, Vector2 _vPos)
	{
		if (_oSkill != null)
		{
			// Only the first step carrying a StepTarget is marked; a skill with no such step shows
			// no marker and never falls back to the free marker.
			for (int i = 0; i < _oSkill.m_aoCurrentSteps.Count; i++)
			{
				if (_oSkill.m_aoCurrentSteps[i].GetComponent<StepTarget>() != null)
				{
					setTargetAIMarkers(_oSkill.m_aoCurrentSteps[i].GetComponent<StepTarget>().m_oTarget);
					return;
				}
			}
			return;
		}
		
		// With no skill the decision is a plain position, shown with the free marker.
		AIDecisionMarkerFree.transform.position = _vPos.toVector3xz();
		AIDecisionMarkerFree.gameObject.SetActive(true);
	}

	private void setTargetAIMarkers(Target _oTarget)
	{
		// A free target marks a ground position; otherwise the first entity in the target list
		// gets the circle, reparented so it follows that entity.
		if (_oTarget.m_bFree)
		{
			AIDecisionMarkerFree.transform.position = _oTarget.getPosition().toVector3xz();
			AIDecisionMarkerFree.gameObject.SetActive(true);
		}
		else
		{
			_oTarget.getFirstTargetFromList().m_oSelectable?.showMarkers(false);
			GameUtils.setCircle(AIDecisionMarkerTarget, _oTarget.getFirstTargetFromList().getPosition(false), _oTarget.getFirstTargetFromList().getRadius(false), false);
			AIDecisionMarkerTarget.transform.SetParent(_oTarget.getFirstTargetFromList().transform);
			AIDecisionMarkerTarget.gameObject.SetActive(true);
		}
	}

	public void resetAIMarkers()
	{
		// The free marker is never reparented, so only the self and target markers need to be
		// moved back to the container.
		AIDecisionMarkerSelf.gameObject.SetActive(false);
		AIDecisionMarkerTarget.gameObject.SetActive(false);
		AIDecisionMarkerFree.gameObject.SetActive(false);
		AIDecisionMarkerTarget.transform.SetParent(this.AIMarkersContainer);
		AIDecisionMarkerSelf.transform.SetParent(this.AIMarkersContainer);
	}
	#endregion

	#region InterruptionAttack

	public GameObject getInterruptionAttackWarning()
	{
		// Each call makes a new instance, and the caller owns and must remove it; the three link
		// getters below work the same way.
		return Instantiate(m_oInterruptionWarning);
	}

	#endregion

	public UIVitalLink getVitalLinkUI()
	{
		return Instantiate(m_oVitalLink.gameObject).GetComponent<UIVitalLink>();
	}
	
	public UIVitalLink getTauntedLinkUI()
	{
		return Instantiate(m_oTauntedLink.gameObject).GetComponent<UIVitalLink>();
	}

    public UIVitalLink getDemonLinkUI()
    {
        return Instantiate(m_oDemonLink.gameObject).GetComponent<UIVitalLink>();
    }

    public Color getKeywordColor(string _sKey)
	{
		// Other keywords are searched before statuses, and statuses match by their enum name, so
		// the key must equal that name exactly.
		for (int i = 0; i < m_aoOtherKeyWordsUI.Count; ++i)
		{
			if (_sKey == m_aoOtherKeyWordsUI[i].m_sKeyword)
			{
				return m_aoOtherKeyWordsUI[i].m_oColor;
			}
		}
		
		for (int i = 0; i < m_aoStatusKeyWordsUI.Count; ++i)
		{
			if (_sKey == m_aoStatusKeyWordsUI[i].m_eKeyword.ToString())
			{
				return m_aoStatusKeyWordsUI[i].m_oColor;
			}
		}
		// An unknown key is logged and gives black rather than failing.
		Deb.log(_sKey + " has no color in CombatUI", eLogFlags.NONE);
		return Color.black;
	}

	public Sprite getKeywordSprite(string _sKey)
	{
		for (int i = 0; i < m_aoOtherKeyWordsUI.Count; ++i)
		{
			if (_sKey == m_aoOtherKeyWordsUI[i].m_sKeyword)
			{
				return m_aoOtherKeyWordsUI[i].m_oSprite;
			}
		}
		
		for (int i = 0; i < m_aoStatusKeyWordsUI.Count; ++i)
		{
			if (_sKey == m_aoStatusKeyWordsUI[i].m_eKeyword.ToString())
			{
				return m_aoStatusKeyWordsUI[i].m_oSprite;
			}
		}
		
		Deb.log(_sKey + " has no sprite in CombatUI", eLogFlags.NONE);
		// An unknown key falls back to the first status entry's sprite.
		return m_aoStatusKeyWordsUI[0].m_oSprite;
	}

	public GameObject getKeywordFXs(string _sKey)
	{
		for (int i = 0; i < m_aoOtherKeyWordsUI.Count; ++i)
		{
			if (_sKey == m_aoOtherKeyWordsUI[i].m_sKeyword)
			{
				return m_aoOtherKeyWordsUI[i].m_oNumbersFXs;
			}
		}
		
		for (int i = 0; i < m_aoStatusKeyWordsUI.Count; ++i)
		{
			if (_sKey == m_aoStatusKeyWordsUI[i].m_eKeyword.ToString())
			{
				return m_aoStatusKeyWordsUI[i].m_oNumbersFXs;
			}
		}
		
		Deb.log(_sKey + " has no FXs number in CombatUI", eLogFlags.NONE);
		// An unknown key gives null, so callers must handle a missing effect.
		return null;
	}

	#region Campfire Methods
	public void showCampfire()
	{
		showCampfireButton(true);
		showAddWoodButton(true);
	}

	public void showCampfirePoints()
	{
		m_oPointContainer.SetActive(true);
		m_oGenericPointContainer.SetActive(true);
	}
	public void hideCampfire()
	{
		// The unused points popup fades out, while the point rows, risk and info panels switch off
		// at once.
		GameUtils.setActive(m_oUnusedAPsCampfirePopup, false, true);
		m_oPointContainer.SetActive(false);
		m_oGenericPointContainer.SetActive(false);
		showCampfireButton(false);
		showAddWoodButton(false);
		hideCampfireInfo();
		hideRisk();
	}

	public void showCampfireButton(bool _bValue)
	{
	}

	public void showAddWoodButton(bool _bValue)
	{
		if (_bValue)
		{
			// Showing and hiding go through the button's CursorTarget instead of activating the
			// object, so the button stays in the scene.
			m_oAddWoodButton.GetComponent<CursorTarget>().enable(false);
		}
		else
		{
			m_oAddWoodButton.GetComponent<CursorTarget>().disable();
		}
	}
	
	public void setCampfirePoints(int _iRemainingPoints, int _iRemainingGenericPoints, bool _bDisableUnusedPoints=false)
	{
		// Grows the slot list by cloning slot 0 until there are at least _iRemainingPoints slots;
		// the list never shrinks.
		for (int i = 0; i < _iRemainingPoints; i++)
		{
			if (m_aoPoints.Count <= i)
			{
				m_aoPoints.Add(Instantiate(m_aoPoints[0],m_aoPoints[0].transform.parent));
			}
		}
		
		// Slots below the count are shown and full; the rest are hidden when the flag is set,
		// otherwise emptied if visible. With 5 slots, 3 points and no flag: slots 0 to 2 full, 3
		// and 4 emptied if showing.
		for (int i = 0; i < m_aoPoints.Count; i++)
		{
			if (i < _iRemainingPoints)
			{
				m_aoPoints[i].gameObject.SetActive(true);
				m_aoPoints[i].setFull();
			}
			else if (_bDisableUnusedPoints)
			{
				m_aoPoints[i].gameObject.SetActive(false);
			}
			else if(m_aoPoints[i].gameObject.activeSelf)
			{
				m_aoPoints[i].setEmpty();
			}
		}
		
		// Generic slots are never added or hidden; only the first _iRemainingGenericPoints are
		// full, and a count above the list size just fills them all.
		for (int i = 0; i < m_aoGenericPoints.Count; i++)
		{
			if (i < _iRemainingGenericPoints)
			{
				m_aoGenericPoints[i].setFull();
			}
			else
			{
				m_aoGenericPoints[i].setEmpty();
			}
		}
	}

	public void showRisk(int _iRisk)
	{
		m_oRisk.SetActive(true);
		// The percentage maps to a 0 to 1 fraction: 35 gives a slider value of 0.35 and the label
		// "35%".
		m_oRiskSlider.value = _iRisk*0.01f;
		m_sRisk.text = _iRisk.ToString() + "%";
		
	}

	public void hideRisk()
	{
		m_oRisk.SetActive(false);
	}
	
	public void showCampfireEvent(string _sText, Sprite _oSprite)
	{
		// Text is set before the panel is faded in, so the event does not appear with stale text.
		setCampfireEventText(_sText);
		showCampfireEventSprite(_oSprite);
	}
	
	private void setCampfireEventText(string _sText)
	{
		m_oCampfireEventText.text = _sText;
	}
	
	private void showCampfireEventSprite(Sprite _oSprite)
	{
		m_oCampfireEventSprite.sprite = _oSprite;

		GameUtils.setActive(m_oCampfireEvent, true, true);
	}

	public void hideCampfireEvent()
	{
		GameUtils.setActive(m_oCampfireEvent, false, true);
	}
	#endregion


	public void showCampfireInfo(string _sTitle, string _sTitleMission, string _sMissionText)
	{
		m_oCampfireInfo.SetActive(true);
		m_oCampfireInfoTitle.text = _sTitle;
		m_oCampfireInfoMissionTitle.text = _sTitleMission;
		m_oCampfireInfoMissionText.text = _sMissionText;
	}

	public void hideCampfireInfo()
	{
		m_oCampfireInfo.SetActive(false);
	}

	#region Helper
	private void OnDrawGizmos()
	{
	}
	#endregion
}
