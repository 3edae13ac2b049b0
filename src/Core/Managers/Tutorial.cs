/*
 * Runs one tutorial. Activating it registers the tutorial with TutorialManager and starts its
 * State, and the owner's calls to update advance it each frame. Popups hand it a TutorialChecker
 * listing the cursor targets that count. Each frame, updateChecker chooses the target to highlight
 * and marks the checker activated when a listed target is clicked, its number shortcut is pressed
 * or the accept key is used. The tutorial finishes with saving once its State disables itself, or
 * without saving through forceQuit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Tutorial : MonoBehaviour
{
    [Serializable]
    public class TutorialPositioner
    {
        public Transform m_oTarget;
        public GameEntity m_oEntityPrefab;
        public Vector3 m_vPosition;
        public Vector3 m_vPositionOffset;

        /// <summary>
        /// Resolution order is an explicit target transform, then a live combat entity sharing the
        /// prefab's ID (converted to a camera position), then the fixed position. m_vPositionOffset
        /// is not applied here.
        /// </summary>
        public Vector3 getPopupPosition()
        {
            if (m_oTarget != null)
            {
                return m_oTarget.position;
            }
            if (m_oEntityPrefab != null && StateMachineSingleton<CombatManager>.Instance != null)
            {
                foreach (GameEntity l_oEntity in StateMachineSingleton<CombatManager>.Instance.getAllEntities())
                {
                    if (l_oEntity != null && l_oEntity.ID == m_oEntityPrefab.ID)
                    {
                        return GameUtils.getPositionInCamera(l_oEntity.transform.position, true);
                    }
                }
            }
            return m_vPosition;
        }
    }

    [Serializable]
    public class TutorialChecker
    {
        public List<CursorTarget> m_aoTutorialCursorTarget = new List<CursorTarget>();
        public bool m_bEnableAcceptKey;
        public bool m_bHideCursorTarget;
        public bool m_bPositionClick;
        public bool m_bSkillCustomPath;
        public bool m_bDisableCursorManagerWhenClick;
        /// <summary>
        /// The default of -1, and any value of zero or less, disables the shortcut; a positive n
        /// listens for the action "UINum" followed by n.
        /// </summary>
        public int m_iShortcut = -1;
        /// <summary>
        /// Once set, updateChecker neither highlights nor registers clicks for this checker, so a
        /// checker is satisfied only once.
        /// </summary>
        public bool m_bActivated;

        public bool contains(CursorTarget _oTarget)
        {
            return _oTarget != null && m_aoTutorialCursorTarget.Contains(_oTarget);
        }
    }

    public string m_sTutorialPrefix;
    public State m_oTutorialState;
    [NonSerialized] public bool m_bActivateMouse;

    private TutorialChecker m_oChecker;
    private CursorTarget m_oTargetCurrent;
    private bool m_bClicking;
    private bool m_bRunning;

    public CursorTarget TargetCurrent
    {
        get { return m_oTargetCurrent; }
    }

    public bool IsClicking
    {
        get { return m_bClicking; }
    }

    private State TutorialState
    {
        get
        {
            // Falls back to a State on the same GameObject and caches it in the serialized field.
            if (m_oTutorialState == null)
            {
                m_oTutorialState = GetComponent<State>();
            }
            return m_oTutorialState;
        }
    }

    public void activateTutorial()
    {
        // The tutorial registers first, then every per-run field is reset, so a tutorial
        // reactivated after finishing starts clean.
        SceneSingleton<TutorialManager>.Instance.setInTutorial(true, false, this);
        m_oChecker = null;
        m_oTargetCurrent = null;
        m_bClicking = false;
        m_bActivateMouse = false;
        m_bRunning = true;
        if (TutorialState != null)
        {
            TutorialState.activate(true);
        }
    }

    public void setPopUp(TutorialChecker _oChecker)
    {
        m_oChecker = _oChecker;
        // A new popup drops the previous highlight and click state; the checker's own m_bActivated
        // flag is left as it is.
        m_oTargetCurrent = null;
        m_bClicking = false;
    }

    public void update()
    {
        if (!m_bRunning)
        {
            return;
        }
        updateChecker();
        State l_oState = TutorialState;
        if (l_oState == null)
        {
            return;
        }
        // A root StateMachine is not stepped by this call; only plain states or nested machines
        // are updated here.
        if (!(l_oState is StateMachine) || l_oState.m_oParentState != null)
        {
            if (l_oState.enabled)
            {
                l_oState.update();
            }
        }
        // The State disabling itself marks the tutorial as complete, and it finishes with saving.
        if (!l_oState.enabled)
        {
            finish(true);
        }
    }

    private void updateChecker()
    {
        // The click flag lasts for one frame only.
        m_bClicking = false;
        if (m_oChecker == null || m_oChecker.m_bActivated)
        {
            m_oTargetCurrent = null;
            return;
        }
        CursorTarget l_oHovered = CursorManager.Instance == null ? null : CursorManager.TargetCurrent;
        if (m_oChecker.contains(l_oHovered))
        {
            m_oTargetCurrent = l_oHovered;
        }
        else if (!m_bActivateMouse && m_oChecker.m_aoTutorialCursorTarget.Count > 0)
        {
            m_oTargetCurrent = m_oChecker.m_aoTutorialCursorTarget[0];
        }
        else
        {
            m_oTargetCurrent = null;
        }
        CursorTarget l_oClicked = CursorManager.Instance == null ? null : CursorManager.TargetClicked;
        // Only positive shortcut values listen, building action names such as "UINum1".
        bool l_bShortcut = m_oChecker.m_iShortcut > 0 && SceneSingleton<RewiredManager>.Instance != null && SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UINum" + m_oChecker.m_iShortcut, true);
        bool l_bAccept = m_oChecker.m_bEnableAcceptKey && GameUtils.acceptButton(false, true, true);
        if (m_oChecker.contains(l_oClicked) || l_bShortcut || l_bAccept)
        {
            // A shortcut or accept press leaves the highlight where it was; only a real click on a
            // listed target moves it.
            if (l_oClicked != null && m_oChecker.contains(l_oClicked))
            {
                m_oTargetCurrent = l_oClicked;
            }
            m_bClicking = true;
            m_oChecker.m_bActivated = true;
            if (m_oChecker.m_bHideCursorTarget)
            {
                foreach (CursorTarget l_oTarget in m_oChecker.m_aoTutorialCursorTarget)
                {
                    if (l_oTarget != null)
                    {
                        l_oTarget.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    private void finish(bool _bSave)
    {
        m_bRunning = false;
        m_oChecker = null;
        m_oTargetCurrent = null;
        // TutorialManager leaves tutorial mode only if this tutorial is still the ongoing one, so
        // finishing an older tutorial does not end a newer one.
        if (SceneSingleton<TutorialManager>.Instance.m_oOnGoingTutorial == this)
        {
            SceneSingleton<TutorialManager>.Instance.setInTutorial(false, _bSave);
        }
    }

    public void forceQuit()
    {
        State l_oState = TutorialState;
        if (l_oState != null && l_oState.enabled)
        {
            // The State is deactivated first so it stops running, then finish(false) closes the
            // tutorial without saving.
            l_oState.deactivate();
        }
        finish(false);
    }
}
