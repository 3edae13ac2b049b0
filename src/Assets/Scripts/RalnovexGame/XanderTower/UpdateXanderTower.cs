/*
 * Drives the hub tower's character info pop-ups from mouse hover time or gamepad input. Each
 * update refreshes the hub first, then handles the back-to-main-menu target, then runs either the
 * gamepad branch or the mouse branch. The gamepad branch toggles a pop-up for the entity the idle
 * state selected. The mouse branch times how long a valid entity stays under the cursor. One
 * timer, m_fTimeHovered, serves both opening (against m_fHoveredTimeToActivate) and closing
 * (against m_fHoveredTimeToDeactivate), so each switch of entity or phase zeroes it. Pop-ups come
 * from a per-type pool that grows only when no pooled one of the needed type can be opened.
 */
using UnityEngine;

using System.Collections.Generic;
using Rewired;
using System;


public class UpdateXanderTower : Behavior
{
    private HubScreenState m_oXanderTower;

    [SerializeField]
    private FormationComponent m_oFormation;

    [SerializeField]
    private float m_fHoveredTimeToActivate;

    [SerializeField]
    private float m_fHoveredTimeToDeactivate;

    private float m_fTimeHovered;

    /// <summary>
    /// Public so UpdateXanderTowerIdle can write the gamepad selection into it; with the mouse it
    /// is rewritten from the hovered entity each frame.
    /// </summary>
    public GameEntity m_oEntityBeingTracked;

    /// <summary>
    /// Entity whose pop-up is shown, or null; the gamepad toggle reads it, and the close check
    /// never tracks it, so hovering it again cannot reopen its own pop-up.
    /// </summary>
    private GameEntity m_oEntityPopUpOpened;


    [SerializeField]
    private Transform m_oPopUpsParent;

    [SerializeField]
    private XanderTowerCharacterInfoPopUp m_oHeroPopUp;

    [SerializeField]
    private XanderTowerCharacterInfoPopUp m_oCrystalPopUp;

    [SerializeField]
    private XanderTowerCharacterInfoPopUp m_oFollowerPopUp;

    [SerializeField]
    private XanderTowerCharacterInfoPopUp m_oNPCPopUp;

    /// <summary>
    /// Last pop-up handed out; null until the first one opens, which the Utils.isNull checks in
    /// update allow for.
    /// </summary>
    private XanderTowerCharacterInfoPopUp m_oPopUp;
    /// <summary>
    /// Every pop-up instantiated so far, of all types; entries are reused, not destroyed.
    /// </summary>
    private List<XanderTowerCharacterInfoPopUp> m_aoPopUps = new List<XanderTowerCharacterInfoPopUp>();


    [SerializeField]
    private CursorTarget m_oBackToMainMenuCursotTarget;

    public override void activate()
    {
        base.activate();
        // Searched including inactive parents, because update and backToMainMenu call into it.
        m_oXanderTower = GetComponentInParent<HubScreenState>(true);
    }

    public override void deactivate()
    {
        base.deactivate();

        if (m_oEntityBeingTracked != null)
        {
            m_oEntityBeingTracked.m_oSelectable.resetMarkersUI();
        }

        if (m_oPopUp is object)
        {
            GameUtils.setActive(m_oPopUp.gameObject, false, true, false);
        }
        // Drag may have been switched off when a drag ended in UpdateXanderTowerDrag; leaving this
        // state turns it back on.
        SceneSingleton<CursorManager>.Instance.DragEnabled = true;
    }

    public override void update()
    {
        base.update();

        m_oXanderTower.updateHub();

        // Returning skips all pop-up handling in the frame the hub is left.
        if (SceneSingleton<CursorManager>.Instance.isClicked(m_oBackToMainMenuCursotTarget))
        {
            backToMainMenu();
            return;
        }


        if (RewiredManager.USING_GAMEPAD)
        {
            // Gamepad input is read only while the menu system has a current button.
            if (MenuManager.Instance.getCurrentButton() != null)
            {
                if (GameUtils.cancelButton())
                {
                    closePopup();
                }

                // The same action closes an open pop-up, or otherwise opens one for the tracked
                // entity if the current pop-up can be opened.
                if (RewiredManager.Instance.GetActionDownAnyPlayer("UIRandom", true))
                {
                    if (m_oEntityPopUpOpened != null)
                    {
                        closePopup();
                    }
                    else if (m_oEntityBeingTracked != null && (Utils.isNull(m_oPopUp) || m_oPopUp.canBeOpened()))
                    {
                        setUpPopUp();
                    }
                }
            }
        }
        else
        {
            // While no pop-up is showing and nothing is dragged, only the open timing runs; once a
            // pop-up can be closed, the close check runs instead.
            if (Utils.isNull(m_oPopUp) || m_oPopUp.canBeOpened())
            {
                if (!CursorManager.Instance.IsDragging)
                {
                    checkIfOpenPopUp();
                    return;
                }
            }


            if (!Utils.isNull(m_oPopUp) && m_oPopUp.canBeClosed())
            {
                checkIfClosePopUp();
            }
        }
    }

    private void backToMainMenu()
    {
        if (m_oEntityBeingTracked != null)
        {
            m_oEntityBeingTracked.m_oSelectable.resetMarkersUI();
        }

        m_oEntityBeingTracked = null;

        closePopup();
        m_oXanderTower.backToMainMenu();
    }

    private void checkIfOpenPopUp()
    {
        checkIfADifferentEntityIsBeingHovered();
        checkHoveredTimeCompleted();
    }

    private void checkIfADifferentEntityIsBeingHovered()
    {
        GameEntity oHoveredEntity = CursorManager.getCurrentHoveredGameEntity();

        if (m_oEntityBeingTracked != oHoveredEntity)
        {
            m_fTimeHovered = 0;

            if (!isValidEntity(oHoveredEntity))
            {
                m_oEntityBeingTracked = null;
                return;
            }

            m_oEntityBeingTracked = oHoveredEntity;
        }
    }

    /// <summary>
    /// Example: with m_fHoveredTimeToActivate at 0.5 and frames of about 0.0167 seconds, the pop-up
    /// opens on roughly the thirtieth frame over the same entity.
    /// </summary>
    private void checkHoveredTimeCompleted()
    {
        if (m_oEntityBeingTracked != null)
        {
            m_fTimeHovered += Time.deltaTime;

            if (m_fTimeHovered >= m_fHoveredTimeToActivate)
            {
                m_fTimeHovered = 0;
                setUpPopUp();
                return;
            }
        }
    }

    private void checkIfClosePopUp()
    {
        // Starting a drag drops all hover state and hides the pop-up at once, with no deactivate
        // delay.
        if (SceneSingleton<CursorManager>.Instance.IsDragging)
        {
            m_fTimeHovered = 0;

            m_oEntityBeingTracked = null;
            m_oEntityPopUpOpened = null;
            if (m_oPopUp is object)
            {
                GameUtils.setActive(m_oPopUp.gameObject, false, true, false);
            }
            return;
        }



        GameEntity oHoveredEntity = CursorManager.getCurrentHoveredGameEntity();
        GameEntity oPreviousEntityBeingTracked = m_oEntityBeingTracked;
        m_oEntityBeingTracked = isValidEntity(oHoveredEntity) && oHoveredEntity != m_oEntityPopUpOpened ? oHoveredEntity : null;

        // Moving onto a different valid entity restarts the timer before any time is added.
        if (isValidEntity(oHoveredEntity) && m_oEntityBeingTracked != oPreviousEntityBeingTracked)
        {
            m_fTimeHovered = 0;
            return;
        }

        if (m_oEntityBeingTracked != null)
        {
            m_fTimeHovered += Time.deltaTime;

            // Reaching the activate time on another entity swaps pop-ups directly, since
            // setUpPopUp hides the one showing.
            if (m_fTimeHovered > m_fHoveredTimeToActivate)
            {
                setUpPopUp();
                return;
            }
        }
        else
        {
            // With nothing tracked, the pop-up hides only after the cursor stays outside its
            // collider for longer than m_fHoveredTimeToDeactivate; re-entering the collider zeroes
            // the timer.
            if (!m_oPopUp.isMouseInsideCollider())
            {
                m_fTimeHovered += Time.deltaTime;

                if (m_fTimeHovered > m_fHoveredTimeToDeactivate)
                {
                    GameUtils.setActive(m_oPopUp.gameObject, false, true, false);
                    m_fTimeHovered = 0;
                }
            }
            else
            {
                m_fTimeHovered = 0;
            }
        }
    }

    private bool isValidEntity(GameEntity _oEntity)
    {
        // An entity needs a non-empty ID and fully visible renderers, so partly hidden characters
        // never get a pop-up.
        return _oEntity != null && !Utils.isNullOrEmpty(_oEntity.ID) &&_oEntity.m_oVisual.areRenderersFullyVisible();
    }

    public void closePopup()
    {
        // The open entity is cleared even if the pop-up cannot close, so the gamepad toggle then
        // treats it as closed.
        m_oEntityPopUpOpened = null;

        if (m_oPopUp != null && m_oPopUp.canBeClosed())
        {
            GameUtils.setActive(m_oPopUp.gameObject, false, true, false);
        }
    }

    /// <summary>
    /// Needs m_oEntityBeingTracked to be non-null, because the type choice and the setup read it;
    /// only the first active pooled pop-up is hidden first.
    /// </summary>
    public void setUpPopUp()
    {
        XanderTowerCharacterInfoPopUp oActivePopUp = getActivePopUp();

        if (oActivePopUp != null)
        {
            m_fTimeHovered = 0;
            GameUtils.setActive(oActivePopUp.gameObject, false, true, false);
        }

        m_oEntityPopUpOpened = m_oEntityBeingTracked;
        m_oPopUp = getAnAvailablePopUp();
        m_oPopUp.setUpPopUp(m_oEntityBeingTracked);
    }

    /// <summary>
    /// Precedence is hero, follower, crystal, then NPC; the prefab choice below uses the same
    /// order, so a new instance matches the searched type.
    /// </summary>
    public XanderTowerCharacterInfoPopUp getAnAvailablePopUp()
    {
        XanderTowerCharacterInfoPopUp.eType eType;
        if (m_oEntityBeingTracked.m_oHero != null)
        {
            eType = XanderTowerCharacterInfoPopUp.eType.Hero;
        }
        else if (m_oEntityBeingTracked.isFollower())
        {
            eType = XanderTowerCharacterInfoPopUp.eType.Follower;
        }
        else if (m_oEntityBeingTracked.isCrystal())
        {
            eType = XanderTowerCharacterInfoPopUp.eType.Crystal;
        }
        else
        {
            eType = XanderTowerCharacterInfoPopUp.eType.NPC;
        }

        for (int i = 0; i < m_aoPopUps.Count; i++)
        {
            XanderTowerCharacterInfoPopUp oPopUp = m_aoPopUps[i];
            if (oPopUp.Type == eType && oPopUp.canBeOpened())
            {
                return oPopUp;
            }
        }


        XanderTowerCharacterInfoPopUp oPopUpSample;
        if (m_oEntityBeingTracked.m_oHero != null)
        {
            oPopUpSample = m_oHeroPopUp;
        }
        else if (m_oEntityBeingTracked.isFollower())
        {
            oPopUpSample = m_oFollowerPopUp;
        }
        else if (m_oEntityBeingTracked.isCrystal())
        {
            oPopUpSample = m_oCrystalPopUp;
        }
        else
        {
            oPopUpSample = m_oNPCPopUp;
        }


        // Reached only when every pooled pop-up of this type is in use; the new instance joins the
        // pool.
        XanderTowerCharacterInfoPopUp oNewPopUp = Instantiate(oPopUpSample, m_oPopUpsParent);
        m_aoPopUps.Add(oNewPopUp);

        return oNewPopUp;
    }

    /// <summary>
    /// Returns the first pooled pop-up whose canBeClosed is true, or null when none is.
    /// </summary>
    public XanderTowerCharacterInfoPopUp getActivePopUp()
    {
        for (int i = 0; i < m_aoPopUps.Count; i++)
        {
            if (m_aoPopUps[i].canBeClosed())
            {
                return m_aoPopUps[i];
            }
        }

        return null;
    }
}
