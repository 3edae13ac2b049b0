/*
 * Per-frame input handler for the map screen. On activation it points the management UI buttons at
 * the menu manager, prepares the current map, and decides whether camping is offered. Each update
 * checks the campfire button first, then map nodes, then the team button, and a detected press
 * moves to the matching state. The two button properties read the live buttons from the management
 * UI rather than keeping their own references.
 */
using UnityEngine;
using Rewired;

public class UpdateMapState : Behavior
{
    [SerializeField] private State m_oToCampfireState;
    [SerializeField] private State m_oToNodeState;
    [SerializeField] private State m_oToTeamScreenState;

    private bool m_bIsCampfireActive;

    public override void activate()
    {
        base.activate();

        SceneSingleton<ManagementUI>.Instance.setButtonsToMenuManager();
        
        StateMachineSingleton<MapManager>.Instance.prepareCurrentMap();
        
        checkIfShowCampfireButton();
        SceneSingleton<ManagementUI>.Instance.m_oTeamButton.enable(false);
    }

    private void checkIfShowCampfireButton()
    {
        // The party counts as at the start only on the first node of the first map part, and
        // camping is never offered there.
        bool isFirstNode = StateMachineSingleton<MapManager>.Instance.CurrentNode == StateMachineSingleton<MapManager>.Instance.MapNodes[0];
        bool isFirstMap  = StateMachineSingleton<MapManager>.Instance.isFirstPart;
        bool CurrentNodeIsStart = isFirstNode && isFirstMap;

        m_bIsCampfireActive = SceneSingleton<GameplayManager>.Instance.isCampingTime() && !CurrentNodeIsStart;
        SceneSingleton<ManagementUI>.Instance.showCampButton(m_bIsCampfireActive);
    }

    public override void update()
    {
        base.update();

        // The campfire check runs only when the button was shown, and a handled press ends this
        // frame's input processing.
        if (m_bIsCampfireActive && updateCampfireButtonPressed())
        {
            return;
        }
        if (updateMapNodeClicked())
        {
            return;
        }
         // The team button is checked only when neither the campfire nor a node consumed the
         // frame.
         updateTeamScreenButtonPressed();
    }

    private bool updateCampfireButtonPressed()
    {
        bool isCampButtonPressed = false;

        // On a gamepad, the camp button is triggered by clicking the current node's cursor target.
        // The click is then forwarded to the button. With a mouse, the button itself must be
        // clicked.
        if (RewiredManager.USING_GAMEPAD)
        {
            if (m_oCampButton.enabled && m_oCampButton.gameObject.activeInHierarchy)
            {
                CursorTarget oTarget = StateMachineSingleton<MapManager>.Instance.CurrentNode.Target;
                if (SceneSingleton<CursorManager>.Instance.isClicked(oTarget))
                {
                    m_oCampButton.onMouseClick();
                    CursorManager.TargetClicked = m_oCampButton;    // need to do last thing
                    isCampButtonPressed = true;
                }
            }
        }
        else
        {
            if (SceneSingleton<CursorManager>.Instance.isClicked(SceneSingleton<ManagementUI>.Instance.m_oCampButton))
            {
                isCampButtonPressed = true;
            }
        }

        if (isCampButtonPressed)
        {
            m_oToCampfireState.changeToMe(false);            
        }

		return isCampButtonPressed;
    }
    private bool updateTeamScreenButtonPressed()
    {
        bool isTeamButtonPressed = false;

        if (RewiredManager.USING_GAMEPAD)
        {
            if (m_oTeamButton.enabled && m_oTeamButton.gameObject.activeInHierarchy)
            {
                // On a gamepad, the team screen opens through the "UIRandom" action from any
                // player, not through a cursor click.
                bool pressed = SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIRandom");
                if (pressed)
                {
                    m_oTeamButton.onMouseClick();
                    CursorManager.TargetClicked = m_oTeamButton;    // need to do last thing
                    isTeamButtonPressed = true;
                }
            }
        }
        else
        {
            if (SceneSingleton<CursorManager>.Instance.isClicked(SceneSingleton<ManagementUI>.Instance.m_oTeamButton))
            {
                isTeamButtonPressed = true;
            }
        }

        if (isTeamButtonPressed)
        {
            m_oToTeamScreenState.changeToMe(false);
        }

        return isTeamButtonPressed;
    }

    private bool updateMapNodeClicked()
    { 
        bool isNodeClicked = false;

		  // The first clicked node that MapManager allows is handed to nodeClicked, and the loop
		  // stops there. A clicked node that fails checkNodeClickability is ignored.
		  for (int i = 0; i < StateMachineSingleton<MapManager>.Instance.MapNodes.Count; i++)
		  {
			    MapNode oNode = StateMachineSingleton<MapManager>.Instance.MapNodes[i];
            if (SceneSingleton<CursorManager>.Instance.isClicked(oNode.Target))
            {
                if (StateMachineSingleton<MapManager>.Instance.checkNodeClickability(oNode))
                {
                    isNodeClicked = true;
                    StateMachineSingleton<MapManager>.Instance.nodeClicked(oNode);
                    break;
                }
            }
        }

        // The state change happens after nodeClicked, so MapManager already holds the chosen node
        // when the to-node state activates.
        if(isNodeClicked)
        {
            m_oToNodeState.changeToMe(false);
        }

		  return false;
    }
    private CursorTarget m_oCampButton
    {
        get { return SceneSingleton<ManagementUI>.Instance.m_oCampButton;}
    }

    private CursorTarget m_oTeamButton
    {
        get { return SceneSingleton<ManagementUI>.Instance.m_oTeamButton; }
    }
}
