/*
 * Shows one skill as a selectable combat button. setAction binds a skill, enables it by the
 * matching point pool, activates the matching rarity child and fills in its icon and shortcut.
 * updateButton then maps the enabled, selected and mouse-over flags onto that rarity's visual
 * calls. Mouse enter and exit are ignored while keyboard skill navigation is on; otherwise they
 * show or hide the info panel and pre-preview. A click records a skill-selection action with the
 * replay manager when valid, and otherwise plays an error sound.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionUI : MonoBehaviour, SelectableTarget, IActionSelectable
{
    public List<RarityUI> m_aoRarities;

    /// <summary>
    /// Tracks whether the current selection or hover visual has been applied; it is reset to false
    /// whenever a new skill is bound.
    /// </summary>
    private bool m_bSelectedTriggered = true;

    [System.NonSerialized]
    public Skill m_oSkill = null;
    protected bool m_bSelected;
    protected bool m_bMouseOver;
    protected bool m_bEnabled = true;
    protected bool m_bOtherSkills;
    protected RarityUI m_oCurrentRarity;


    /// <summary>
    /// Resizes the BoxCollider to the RectTransform's size so the clickable area matches the
    /// button, keeping the collider's depth. This only happens when both the collider and a
    /// CursorTarget are on this object.
    /// </summary>
    private void OnEnable()
    {
        BoxCollider oBC = GetComponent<BoxCollider>();
        CursorTarget oCT = GetComponent<CursorTarget>();
        if (oBC != null && oCT != null)
        {
            RectTransform oRect = GetComponent<RectTransform>();
            oBC.size = new Vector3(oRect.sizeDelta.x, oRect.sizeDelta.y, oBC.size.z);
        }
    }


    public virtual void setAction(Skill _oSkill, int _iAPLeft, int _iSPLeft, int _iShortcut, bool _bOtherSkills)
    {
        m_oSkill = _oSkill;
        m_oCurrentRarity = null;
        m_bSelected = false;
        m_bSelectedTriggered = false;
        m_bMouseOver = false;
        // A skill costing 0 AP or marked swift depends on swift points; any other skill depends on
        // action points. For example, a 2-AP non-swift skill with 1 AP and 0 swift points left is
        // enabled.
        m_bEnabled = m_oSkill.m_iActionPoints == 0 || m_oSkill.isSwift() ? _iSPLeft > 0 : _iAPLeft > 0; 
        m_bOtherSkills = _bOtherSkills;

        eSkillRarity eRarity = _oSkill.getRarity();
        // Shows the rarity child matching the skill and hides the rest. If several match, all stay
        // active and the last one becomes m_oCurrentRarity.
        for (int i = 0; i < m_aoRarities.Count; i++)
        {
            if (m_aoRarities[i].m_eRarity == eRarity)
            {
                m_aoRarities[i].gameObject.SetActive(true);
                m_oCurrentRarity = m_aoRarities[i];
            }
            else
            {
                m_aoRarities[i].gameObject.SetActive(false);
            }
        }
        // Falls back to the first entry when no rarity matches, so m_aoRarities must not be empty.
        if (m_oCurrentRarity == null)
        {
            m_oCurrentRarity = m_aoRarities[0];
            m_aoRarities[0].gameObject.SetActive(true);
        }
        // The skill records the shortcut only when the rarity UI accepts it.
        if (m_oCurrentRarity.addShortcutNumber(_iShortcut))
        {
            m_oSkill.m_iShortcutNumber = _iShortcut;
        }
        if (m_oCurrentRarity)
        {
            m_oCurrentRarity.setInfo("", "", "", _oSkill.m_oIcon);
        }
        updatePoints(_iAPLeft, _iSPLeft);
        updateButton();
    }

    public virtual void calculateAvailability()
    {
        if (m_oSkill)
        {
            m_oSkill.calculateIfAvailable(true);
            updateEnableFromSkill();
        }
    }

    public virtual void updatePoints(int _iAPLeft, int _iSPLeft)
    {
        m_oCurrentRarity.updatePoints(_iAPLeft, _iSPLeft, m_oSkill);
    }

    public void resetNumber(int _iShortcut)
    {
        if (m_oSkill != null)
        {
            m_oSkill.m_iShortcutNumber = _iShortcut;
            m_oCurrentRarity.resetNumber(_iShortcut);
        }
    }

    /// <summary>
    /// Selecting always forces the button enabled. Deselecting clears state only if the button is
    /// enabled, so a disabled button keeps its selected flag. Neither branch refreshes the visual.
    /// </summary>
    public void setSelected(bool _bValue)
    {
        if (_bValue)
        {
            m_bEnabled = true;
            m_bSelected = true;
        }
        else if (m_bEnabled)
        {
            m_bSelected = false;
            m_bSelectedTriggered = false;
        }
    }

    public void setEnabled(bool _bActivate)
    {
        m_bEnabled = _bActivate;
        updateButton();
    }

    public void updateEnableFromSkill()
    {
        setEnabled(m_oSkill.m_bAvailable);
    }

    public bool isEnabled()
    {
        return m_bEnabled;
    }

    /// <summary>
    /// Does nothing while inactive in the hierarchy or without a rarity. Disabled shows
    /// mouseDisabled, and enabled but unselected shows hover or normal. Selected only sets the
    /// trigger flag and calls no visual method.
    /// </summary>
    public void updateButton()
    {
        if (gameObject.activeInHierarchy && m_oCurrentRarity)
        {
            if (m_bEnabled)
            {
                if (m_bSelected)
                {
                    if (!m_bSelectedTriggered)
                    {
                        m_bSelectedTriggered = true;
                    }
                }
                else
                {
                    if (m_bMouseOver)
                    {
                        m_oCurrentRarity.mouseEnter();
                        m_bSelectedTriggered = true;
                    }
                    else
                    {
                        m_oCurrentRarity.mouseExit();
                        m_bSelectedTriggered = false;
                    }
                }
            }
            else
            {
                m_oCurrentRarity.mouseDisabled();
                m_bSelectedTriggered = false;
            }
        }
    }

    void SelectableTarget.mouseClick()
    {
        // Clicks are ignored when there is no current team.
        if (StateMachineSingleton<CombatManager>.Instance.getCurrentTeam() != null)
        {
            RiftAnalytics.SelectSkillAction action = new RiftAnalytics.SelectSkillAction(StateMachineSingleton<CombatManager>.Instance.getCurrentTeam().getSelectedActor(), m_oSkill);
           
            if (action.isValid())
            {
                if (m_oCurrentRarity != null)
                {
                    m_oCurrentRarity.mouseClick();
                }
                RiftAnalytics.CombatReplayManager.Instance.AddAction(action);
            }
            else
            {
                SceneSingleton<SoundManager>.Instance.m_oSkillError.play(1, false, null, true);
            }
        }
    }

    void SelectableTarget.mouseEnter()
    {
        // Skipped while skill actions are driven by keyboard, or when already hovered, so repeated
        // enter events do not re-trigger.
        if (!SceneSingleton<CombatUI>.Instance.m_bUsingSkillActionsWithKeyboard && !m_bMouseOver)
        {
            setAction();
        }
    }

    void SelectableTarget.mouseExit()
    {
        if (!SceneSingleton<CombatUI>.Instance.m_bUsingSkillActionsWithKeyboard)
        {
            resetActionUI();
        }
    }

    /// <summary>
    /// Undoes setAction: hides the pre-preview when that mode is on, clears the info panel, drops
    /// hover and refreshes the visual.
    /// </summary>
    public void resetActionUI()
    {
        if (EntityStatePlanHuman.m_bShowPrePreview)
        {
            m_oSkill.showPrePreviewUI(false);
        }
        SceneSingleton<CombatUI>.Instance.showActionInfo(null);
        m_bMouseOver = false;
        updateButton();
    }

    public void setAction()
    {
        // The second argument is true only for this team's own skills (m_bOtherSkills false) that
        // are currently unavailable.
        SceneSingleton<CombatUI>.Instance.showActionInfo(m_oSkill, !m_bOtherSkills && !m_oSkill.m_bAvailable);
        m_bMouseOver = true;
        updateButton();
        if (EntityStatePlanHuman.m_bShowPrePreview)
        {
            m_oSkill.showPrePreviewUI(true);
        }
    }

    /// <summary>
    /// Searches children as well, while OnEnable looks only at this object.
    /// </summary>
    public CursorTarget getCT()
    {
        return GetComponentInChildren<CursorTarget>();
    }

    public GameObject getGO()
    {
        return gameObject;
    }
}
