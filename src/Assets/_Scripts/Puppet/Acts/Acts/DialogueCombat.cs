/*
 * Runs a combat from within a dialogue sequence and queues a dialogue for the outcome. activate
 * starts the combat at once. While the combat manager stays active, update forwards its update
 * call each frame. Once the manager goes inactive, update reads the result, fires an arc-selection
 * event, adds the matching win or defeat dialogue and flags the behavior finished. The branch that
 * waits for the one-option button runs only while m_bCombatStarted is false.
 */
using UnityEngine;

public class DialogueCombat : Behavior
{
    public Dialogue m_oWinDialogue;
    public Dialogue m_oDefeatCrystalDialogue;
    public Dialogue m_oDefeatAdventurersDialogue;

    /// <summary>
    /// The default objective list has a single KILL_ALL_ENEMIES entry.
    /// </summary>
    public CombatObjective[] m_aoCombatObjectives = new CombatObjective[] { new CombatObjective(eCombatObjective.KILL_ALL_ENEMIES) };

    private CombatManager m_oCombatManager;

    private bool m_bCombatStarted = false;

    [SerializeField]
    private bool m_bDontCleanStatusAfterCombat;

    public override void activate()
    {
        base.activate();
        m_bCombatStarted = false;
        m_oCombatManager = StateMachineSingleton<CombatManager>.Instance;
        startCombat();
    }

    public override void update()
    {
        base.update();
        if (m_bCombatStarted)
        {
            // Wait for the combat to finish
            if (m_oCombatManager.isActiveAndEnabled)
            {
                m_oCombatManager.update();
            }
            else
            {
                if (!m_bDontCleanStatusAfterCombat) StateMachineSingleton<CombatManager>.Instance.cleanStatusAfterCombat();

                // A defeat where the crystal or the adventurers died gets onDefeatCrystal and the
                // crystal dialogue. Any other defeat gets onDefeatAdventurers and the adventurers
                // dialogue. Anything that is not a defeat counts as a win.
                if (m_oCombatManager.isCombatEndDefeat())
                {
                    if (m_oCombatManager.isCrystalOrAdventurersDead())
                    {
                        EventManager.TriggerEventsWithArgs<ArcSelectionEvent>(new ArcSelectionEvent(eArcTriggerEvent.onDefeatCrystal));
                        StateMachineSingleton<UpdateDialogue>.Instance.addDialogue(m_oDefeatCrystalDialogue);
                    }
                    else
                    {
                        EventManager.TriggerEventsWithArgs<ArcSelectionEvent>(new ArcSelectionEvent(eArcTriggerEvent.onDefeatAdventurers));
                        StateMachineSingleton<UpdateDialogue>.Instance.addDialogue(m_oDefeatAdventurersDialogue);
                    }
                }
                else
                {
                    EventManager.TriggerEventsWithArgs<ArcSelectionEvent>(new ArcSelectionEvent(eArcTriggerEvent.onWin));
                    StateMachineSingleton<UpdateDialogue>.Instance.addDialogue(m_oWinDialogue);
                }

                m_bFinished = true;
            }
        }
        else
        {
            // Wait for the users to press the Only Option button
            if (SceneSingleton<DialogueManager>.Instance.updateOneOption())
            {
                startCombat();
            }
        }
    }

    private void startCombat()
    {
        checkTutorial();

        // Hide the dialogue
        SceneSingleton<DialogueManager>.Instance.showDialogue(false, eLayerDepth.Default);

        // Start the combat
        m_oCombatManager.activateCombat(m_aoCombatObjectives);

        // This is set after activateCombat, so the next update polls the combat manager instead of
        // the one-option button.
        m_bCombatStarted = true;
    }

    private void checkTutorial()
    {
        if (SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData())
        {
            // Activate any tutorials that exist in the scene
            System.Collections.Generic.List <GameObject> oRootObjectsList = new System.Collections.Generic.List<GameObject>();
            // Only the last scene (index sceneCount - 1) is searched, and only its root objects. A
            // Tutorial component on a child object is not found.
            UnityEngine.SceneManagement.SceneManager.GetSceneAt(UnityEngine.SceneManagement.SceneManager.sceneCount - 1).GetRootGameObjects(oRootObjectsList);
            foreach (var item in oRootObjectsList)
            {
                if (item.GetComponent<Tutorial>() != null)
                {
                    item.GetComponent<Tutorial>().activateTutorial();
                }
            }
        }
    }
}
