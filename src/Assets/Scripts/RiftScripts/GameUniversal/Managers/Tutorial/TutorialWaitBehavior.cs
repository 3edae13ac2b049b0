/*
 * Holds the tutorial until a chosen condition is met. The conditions are an entity's death, combat
 * acting finished with no path calculation, a given State active, skill buttons shown, or an
 * entity calculating its planning move. While active it copies m_bActivateMouse to the ongoing
 * tutorial, and it clears that flag on deactivate.
 */
using System.Linq;
using UnityEngine;

public class TutorialWaitBehavior : Behavior
{
    public eTutorialWaitFor m_eTutorialWaitFor;
    public State m_oStateActive;
    public GameEntity m_oEntityPrefab;
    public bool m_bActivateMouse;


    public override void activate()
    {
        base.activate();

        TutorialManager.Instance.m_oOnGoingTutorial.m_bActivateMouse = m_bActivateMouse;
    }

    public override void update()
    {
        base.update();

        if (eventHasFinished())
        {
            m_bFinished = true;
        }
    }

    private bool eventHasFinished()
    {
        // A missing entity falls through to the final return true, so the wait ends at once. For
        // example, EntityDeath for an entity not in combat finishes immediately.
        if (m_eTutorialWaitFor == eTutorialWaitFor.EntityDeath)
        {
            GameEntity oEntityTarget = StateMachineSingleton<CombatManager>.Instance.getAllEntities().Where(target => target.ID == m_oEntityPrefab.ID).FirstOrDefault();
            if (oEntityTarget != null)
            {
                return oEntityTarget.m_oCombat.isDead(false);
            }
        }
        else if(m_eTutorialWaitFor == eTutorialWaitFor.NotActingNorCalculatingPathfinding)
        {
            return StateMachineSingleton<CombatManager>.Instance.isActingFinished(true) && !SceneSingleton<PathfindingManager>.Instance.isAnyEntityCalculatingPaths();
        }
        else if(m_eTutorialWaitFor == eTutorialWaitFor.StateActive)
        {
            return m_oStateActive.isActiveAndEnabled;
        }
        else if(m_eTutorialWaitFor == eTutorialWaitFor.SkillsCalculated)
        {
            // Skills count as calculated once the first action button is active in the hierarchy.
            return SceneSingleton<CombatUI>.Instance.m_aoActionUI.Count > 0 && SceneSingleton<CombatUI>.Instance.m_aoActionUI[0].gameObject.activeInHierarchy;
        }
        else if(m_eTutorialWaitFor == eTutorialWaitFor.Pathfinding)
        {
            GameEntity oEntityTarget = StateMachineSingleton<CombatManager>.Instance.getAllEntities().Where(target => target.ID == m_oEntityPrefab.ID).FirstOrDefault();
            if (oEntityTarget != null)
            {
                // Finishes while the entity is calculating its planning move, not after it ends.
                return oEntityTarget.m_oPathfinding.isCalculatingMoveInPlanning();
            }
        }
        // Also reached for any wait type not handled above.
        return true;
    }

    public override void deactivate()
    {
        base.deactivate();

        TutorialManager.Instance.m_oOnGoingTutorial.m_bActivateMouse = false;
    }
}
