/*
 * Shows one passive skill in the combat action bar. setAction(PassiveSkill) binds the skill, shows
 * the rarity frame that matches it and passes that frame the skill icon. updateButton maps the
 * enabled, selected and hover flags onto the shown frame. Unless CombatUI reports keyboard-driven
 * skill selection, hovering shows the skill in the action info panel and turns the skill's preview
 * on or off. Clicking while a current team exists plays the frame's click visual and pops up a
 * message. The skill must be bound before hover events arrive, because the hover handlers call
 * into it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PassiveActionUI : MonoBehaviour, SelectableTarget, IActionSelectable  {
    //-------------------------------------------------------------
    // Variables
    //-------------------------------------------------------------    
    [System.NonSerialized] public PassiveSkill m_oPassiveSkill = null;

    [Header("Rarity")]
    public List<RarityUI> m_aoRarities;

    protected bool m_bSelected = false;
    protected bool m_bMouseOver = false;
    protected bool m_bEnabled = true;
    /// <summary>
    /// The frame currently shown; every visual change in updateButton goes to it.
    /// </summary>
    protected RarityUI m_oCurrent = null;
    
    void OnEnable() {
        BoxCollider oCollider = this.GetComponent<BoxCollider>();
        CursorTarget oTarget = this.GetComponent<CursorTarget>();

        // Only when a CursorTarget is present, the collider is resized to the RectTransform's
        // sizeDelta each time the object is enabled, so the clickable area matches the rect; the
        // collider's depth is kept.
        if(oCollider != null && oTarget != null) {
            RectTransform oTransf = this.GetComponent<RectTransform>();
            oCollider.size = new Vector3(oTransf.sizeDelta.x, oTransf.sizeDelta.y, oCollider.size.z);
        }
    }
    
    //-------------------------------------------------------------
    // Methods
    //------------------------------------------------------------- 
    /// <summary>
    /// Funcion para fijar la carta que va a utilizar el action UI
    /// </summary>
    /// <param name="_oSkill"></param>
    public virtual void setAction(PassiveSkill _oSkill)
    {
        // Binding resets every interaction flag, so state from a previously shown skill doesn't
        // carry over.
        m_oPassiveSkill = _oSkill;

        m_oCurrent = null;
        m_bSelected = false;
        m_bMouseOver = false;
        m_bEnabled = true;

        //--------------
        eSkillRarity eRarity = _oSkill.getRarity();

        // Each frame is switched on or off by rarity; if several share the skill's rarity, the
        // last match becomes current.
        for (int i = 0; i < m_aoRarities.Count; i++) {
            if (m_aoRarities[i].m_eRarity == eRarity) {
                m_aoRarities[i].SetActive(true);
                m_oCurrent = m_aoRarities[i];
            }
            else {
                m_aoRarities[i].gameObject.SetActive(false);
            }
        }
        //--------------

        // Si no tenemos la rareza, el primero es el que es
        if (m_oCurrent == null) {
            // If no frame matches, the first one is shown.
            m_oCurrent = m_aoRarities[0];
            m_aoRarities[0].gameObject.SetActive(true);
        }

        // Aqui llamamos al current para que tenga el sprite y demas

        if (m_oCurrent) {
            // Only the icon is passed; the three text arguments are empty strings.
            m_oCurrent.setInfo("", "", "", _oSkill.getIcon());
        }            

        this.updateButton();
    }

    public void setSelected(bool _bValue)
    {
        // Selecting also forces enabled. Deselecting is ignored while disabled, so a disabled
        // button keeps its selected flag. Neither branch redraws, so updateButton must be called
        // afterwards.
        if (_bValue) {
            m_bEnabled = true;
            m_bSelected = true;
        }
        else {
            if (m_bEnabled) {
                m_bSelected = false;
            }
        }            
    }       
    
    public void setEnabled(bool _bActivate) {
        m_bEnabled = _bActivate;
        this.updateButton();
    }

    public bool isEnabled() {
        return m_bEnabled;
    }

    public void updateButton() {
        if (gameObject.activeInHierarchy) {
            if (m_oCurrent) {
                // Priority is disabled, then selected (click visual), then hover, then normal.
                if (m_bEnabled) {
                    if (m_bSelected) {
                        m_oCurrent.mouseClick();
                    }                        
                    else if (m_bMouseOver) {
                        m_oCurrent.mouseEnter();
                    }
                    else {
                        m_oCurrent.mouseExit();
                    }
                }
                else {
                    m_oCurrent.mouseDisabled();
                }
            }
        }
    }
    
    //-------------------------------------------------------------
    // Interface: Functionality of actions
    //-------------------------------------------------------------     
    void SelectableTarget.mouseClick() {
        // Acts only when CombatManager has a current team; no skill is run here.
        if(StateMachineSingleton<CombatManager>.Instance.getCurrentTeam() != null) {
            if (m_oCurrent != null) {
                m_oCurrent.mouseClick();
            }
            PopUpManager.instantiatePopUpMessage(Utils.getTranslation("passiveSkill", "UI"));
        }
    }

    void SelectableTarget.mouseEnter() {
        // Same guards as the move button: keyboard selection suppresses hover, and an existing
        // hover is not re-applied.
        if (!SceneSingleton<CombatUI>.Instance.m_bUsingSkillActionsWithKeyboard && !m_bMouseOver) {
            this.setAction();
        }
    }

    void SelectableTarget.mouseExit() {
        if (!SceneSingleton<CombatUI>.Instance.m_bUsingSkillActionsWithKeyboard) {
            this.resetActionUI();
        }
    }

    public void resetActionUI() {
        // Turns off the preview, clears the info panel and the hover flag, then redraws; public,
        // so it can also be called outside hover events.
        m_oPassiveSkill.previewOnMouseEnter(false);
        SceneSingleton<CombatUI>.Instance.showActionInfo(null);
        m_bMouseOver = false;
        this.updateButton();
    }

    public void setAction() {
        // Mirror of resetActionUI: shows the skill info, sets hover, redraws, then starts the
        // preview.
        SceneSingleton<CombatUI>.Instance.showActionInfo(m_oPassiveSkill);
        m_bMouseOver = true;
        this.updateButton();                

        m_oPassiveSkill.previewOnMouseEnter(true);
    }

    public CursorTarget getCT() {
        // Looked up on each call; Unity returns null if the component isn't attached.
        return GetComponent<CursorTarget>();
    }

    public GameObject getGO() {
        return gameObject;
    }
}
