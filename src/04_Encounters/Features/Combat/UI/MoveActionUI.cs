/*
 * Drives the combat button for the move action. It shows its enabled and hover state on a child
 * RarityUI, and when clicked it sends the entity whose "plan" state is active into pathfinding.
 * Hover events are ignored while CombatUI reports keyboard-driven skill selection; otherwise they
 * show or clear the move info panel and redraw. The RarityUI is looked up once in Awake, so if no
 * child has one, updateButton changes nothing.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Linq;

/// <summary>
/// Control de actionUI correspondiente al caminar (move action type)
/// </summary>
public class MoveActionUI : MonoBehaviour, SelectableTarget {
    /// <summary>
    /// Both flags are read by updateButton, where disabled takes priority over hover.
    /// </summary>
    protected bool m_bEnabled = true;
    protected bool m_bMouseOver = false;
    /// <summary>
    /// Found among the children in Awake; may be null, in which case visuals never change.
    /// </summary>
    protected RarityUI m_oRarity;

    private void Awake() {
        m_oRarity = GetComponentInChildren<RarityUI>();
    }

    //-------------------------------------------------------------
    // Special Methods
    //-------------------------------------------------------------
    public void updateButton() {
        // While inactive in the hierarchy nothing is drawn, so state set then only shows on a
        // later call. Otherwise: disabled shows mouseDisabled, hovered shows mouseEnter, and
        // anything else shows mouseExit.
        if (gameObject.activeInHierarchy) {
            if (m_oRarity) {
                if (m_bEnabled) {
                    if (m_bMouseOver) {
                        m_oRarity.mouseEnter();
                    }
                    else {
                        m_oRarity.mouseExit();
                    }
                }
                else {
                    m_oRarity.mouseDisabled();
                }
            }
        }
    }

    //-------------------------------------------------------------
    // Interface Methods
    //-------------------------------------------------------------
    public bool isEnabled() {
        return m_bEnabled;
    }

    public void setEnabled(bool _bActivate) {
        // The flag is stored and redrawn right away.
        m_bEnabled = _bActivate;
        this.updateButton();
    }

    public string getTitle() {
        return Utils.getTranslation("moveActionTitle", "combat");
    }

    public string getTranslatedDescription() {
        return Utils.getTranslation("moveActionDescription", "combat");
    }

    public string getUnavailableReason() {
        // The acting unit is the first entity whose state machine has "plan" active; if no entity
        // is planning, the immobilized text is returned instead.
        GameEntity oEntity = StateMachineSingleton<CombatManager>.Instance.getAllEntities().FirstOrDefault(e => e.m_oMachine != null && e.m_oMachine.isActive("plan"));

        if (oEntity != null) {
            return oEntity.getUnavailablePathfindingMoveReason();
        }

        return Utils.getTranslation("target_immobilized", "combat");
    }

    void SelectableTarget.mouseClick() {
        if (m_bEnabled) {
            // Clicks while disabled are ignored; otherwise the same planning-entity lookup as
            // getUnavailableReason picks who starts pathfinding.
            GameEntity entity = StateMachineSingleton<CombatManager>.Instance.getAllEntities().FirstOrDefault(e => e.m_oMachine != null && e.m_oMachine.isActive("plan"));

            if (entity != null) {
                // Pathfinding is started through the EntityStatePlanHuman component on the plan
                // state's object.
                EntityStatePlanHuman entityPlan = entity.m_oMachine.getState("plan").GetComponent<EntityStatePlanHuman>();
                entityPlan.enterPathfinding();
            }
        }
    }

    void SelectableTarget.mouseEnter() {
        // The !m_bMouseOver guard stops repeated enter events from sending the info panel again.
        if (!SceneSingleton<CombatUI>.Instance.m_bUsingSkillActionsWithKeyboard && !m_bMouseOver) {
            m_bMouseOver = true;
            SceneSingleton<CombatUI>.Instance.showMoveInfo(this);
            this.updateButton();
        }
    }

    void SelectableTarget.mouseExit() {
        // Exit clears the panel and the hover flag even if no enter was recorded.
        if (!SceneSingleton<CombatUI>.Instance.m_bUsingSkillActionsWithKeyboard) {
            SceneSingleton<CombatUI>.Instance.showMoveInfo(null);
            m_bMouseOver = false;
            this.updateButton();
        }
    }
}
