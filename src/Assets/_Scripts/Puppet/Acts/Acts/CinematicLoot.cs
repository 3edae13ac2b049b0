/*
 * Runs a timed loot sequence as a Behavior whose update dispatches on three states. First the
 * guaranteed loot is rolled and handed to DialogueManager one item at a time, each on its own
 * timer. Then there is either an optional clickable choice among items from a second set of
 * spawners, or a wait for the accept button. After a choice is made, a short exit countdown runs.
 * The guaranteed-display state and the Finishing state share m_fTime as their countdown.
 * Completion is signalled by onFinish setting m_bFinished and hiding the dialogue.
 */
using Rewired.UI.ControlMapper;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class CinematicLoot : Behavior
{
    /// <summary>
    /// Normal flow is DisplayingGuaranteedLoot, then AwaitingPlayerChoice if a choice follows, then
    /// Finishing once an item is picked; paths without a choice end straight from the first state.
    /// </summary>
    private enum eState
    {
        DisplayingGuaranteedLoot,
        AwaitingPlayerChoice,
        Finishing,
    }

    [FormerlySerializedAs("m_aoItemSpawners")]
    public List<ItemSpawner> m_aoGuaranteedItemSpawners = new();

    [FormerlySerializedAs("m_eLootPack")]
    public eLootPack m_eGuaranteedLootPack;
    
    [Tooltip("If true, a player choice screen will be shown after the guaranteed loot is displayed.")]
    public bool m_bFollowUpWithPlayerChoice = false;

    [Tooltip("The items that the player can choose from.")]
    public List<ItemSpawner> m_aoChoiceItemSpawners = new();
    /// <summary>
    /// activateGuaranteedLoot sets this again, so a reused behavior always starts from the display
    /// state.
    /// </summary>
    private CinematicLoot.eState m_eCurrentState = CinematicLoot.eState.DisplayingGuaranteedLoot;

    /// <summary>
    /// Guaranteed items still to be displayed; the display loops keep asking DialogueManager for
    /// the next item while its Count is above zero.
    /// </summary>
    private List<(Item, int)> m_aoGuaranteedItems = new();

    /// <summary>
    /// Seconds left on the current loot item's display, later reused as the exit delay in
    /// Finishing; a zero returned by showVisualLoot means that item took no time.
    /// </summary>
    private float m_fTime = 0f;

    private LootVisual[] m_aoChoiceVisuals;
    private CursorTarget[] m_aoChoiceCursorTargets;

    /// <summary>
    /// Optional scene entity whose last visual save data is copied to a matching ally and party
    /// character when the loot includes a recruit; null skips that step.
    /// </summary>
    public GameEntity m_oRecruitedEntitySceneReference = null;

    public override void activate()
    {
        base.activate();

        SceneSingleton<ManagementUI>.Instance.checkStrandsOfTimeVisibility();

        activateGuaranteedLoot();
    }

    public override void update()
    {
        base.update();

        switch (m_eCurrentState)
        {
            case CinematicLoot.eState.DisplayingGuaranteedLoot:
                updateGuaranteedLoot();
                break;
            case CinematicLoot.eState.AwaitingPlayerChoice:
                updatePlayerChoice();
                break;
            case CinematicLoot.eState.Finishing:
                updateFinishing();
                break;
        }   
    }

    public override void deactivate()
    {
        base.deactivate();

        // Hides the dialogue here too, so it closes even if the behavior is deactivated before
        // onFinish runs.
        SceneSingleton<DialogueManager>.Instance.showDialogue(false, eLayerDepth.Default);
    }

    private void onFinish()
    {
        m_bFinished = true;

        SceneSingleton<DialogueManager>.Instance.showDialogue(false, eLayerDepth.Default);
    }

    private void updateFinishing()
    {
        m_fTime -= Time.deltaTime;
        if (m_fTime <= 0f)
        {
            onFinish();
        }
    }

    private void activateGuaranteedLoot()
    {
        m_eCurrentState = CinematicLoot.eState.DisplayingGuaranteedLoot;

        // Calculate loot
        var loot = SceneSingleton<LootManager>.Instance.getLoot(
            m_aoGuaranteedItemSpawners,
            m_eGuaranteedLootPack
        );
        
        m_aoGuaranteedItems = loot.getItems();
        // With nothing guaranteed, the dialogue is never shown: go straight to the choice or
        // finish.
        if (m_aoGuaranteedItems.Count == 0)
        {
            if (m_bFollowUpWithPlayerChoice)
            {
                activatePlayerChoice();
            }
            else
            {
                onFinish();
            }

            return;
        }

        SceneSingleton<DialogueManager>.Instance.loot(loot);

        // Syncs the recruit's appearance with the scene reference, so the ally in combat and the
        // saved party data both take its last visual data.
        if(loot.hasRecruit() && m_oRecruitedEntitySceneReference != null)
        {
            GameEntity oDialogEntity = null;
            PartyCharacterData oCharacterData = null;


            // Searches from the end, so the last party character whose prefab class key is
            // contained in the reference's key is the one chosen.
            for (int i = DataManager.SaveDataRun.m_aoCharacters.Count - 1; i >= 0; i--)
            
            {
                PartyCharacterData oPartyCharacterData = DataManager.SaveDataRun.m_aoCharacters[i];
                if (m_oRecruitedEntitySceneReference.m_sClassKey.Contains(oPartyCharacterData.EntityPrefab.m_sClassKey))
                {
                    oCharacterData = oPartyCharacterData;
                    break;
                }
            }

            var allAdventurers = StateMachineSingleton<CombatManager>.Instance.getAllAllies();
            // Same backward search over the combat allies, using each ally's own class key.
            for (int i = allAdventurers.Count - 1; i >= 0; i--)
            {
                GameEntity adventurer = allAdventurers[i];
                if (m_oRecruitedEntitySceneReference.m_sClassKey.Contains(adventurer.m_sClassKey))
                {
                    oDialogEntity = adventurer;
                    break;
                }
            }

            oDialogEntity.m_oVisual.m_oVisualEntity.setData(m_oRecruitedEntitySceneReference.m_oVisual.m_oVisualEntity.m_oLastVisualSaveData);

            // Stored on the character data as well, so the avatar look lasts beyond this scene's
            // entity.
            oCharacterData.m_oAvatarSaveData = m_oRecruitedEntitySceneReference.m_oVisual.m_oVisualEntity.m_oLastVisualSaveData;

        }

        // Set title and enable dialogue
        SceneSingleton<DialogueManager>.Instance.setTitle("ui_dialogue_loot_title");
        SceneSingleton<DialogueManager>.Instance.showDialogue(true, eLayerDepth.Default);

        // Show the first item
        m_fTime = SceneSingleton<DialogueManager>.Instance.showVisualLoot(m_aoGuaranteedItems, true);
        // A zero-length item is skipped in the same frame by asking for the next one, until an
        // item has a duration or none remain; only the first call passes true.
        while (m_fTime == 0f && m_aoGuaranteedItems.Count > 0)
        {            
            m_fTime = SceneSingleton<DialogueManager>.Instance.showVisualLoot(m_aoGuaranteedItems, false);
        }    

        // If every item took zero time, go to the choice now; without a follow-up,
        // updateGuaranteedLoot then waits for accept.
        if (m_fTime == 0f && m_bFollowUpWithPlayerChoice)
        {
            activatePlayerChoice();
        }
    }

    private void updateGuaranteedLoot()
    {
        // Finishing needs all items shown, the timer run out and an accept press, and only applies
        // when no choice follows.
        if (!m_bFollowUpWithPlayerChoice && m_aoGuaranteedItems.Count == 0 && m_fTime <= 0f && GameUtils.acceptButton())
        {
            onFinish();
        }
        else if (m_fTime > 0f)
        {
            // For example, a 1.5 s item at 60 fps lasts about 90 frames before the next is
            // requested.
            m_fTime -= Time.deltaTime;
            if (m_fTime <= 0f)
            {
                if (m_aoGuaranteedItems.Count > 0)
                {
                    m_fTime = SceneSingleton<DialogueManager>.Instance.showVisualLoot(m_aoGuaranteedItems, true);
                    while (m_fTime == 0f && m_aoGuaranteedItems.Count > 0)
                    {
                        m_fTime = SceneSingleton<DialogueManager>.Instance.showVisualLoot(m_aoGuaranteedItems, false);
                    }
                }
                // Still at or below zero means no remaining item had a duration, so the display
                // stage is over.
                if (m_fTime <= 0f)
                {
                    if (m_bFollowUpWithPlayerChoice)
                    {
                        activatePlayerChoice();
                    }
                    else
                    {
                        // Shows the continue button; the accept check at the top of this method
                        // then ends the behavior.
                        SceneSingleton<DialogueManager>.Instance.setContinueButtonTo(true);
                    }
                }
            }
        }
    }

    private void activatePlayerChoice()
    {
        m_eCurrentState = CinematicLoot.eState.AwaitingPlayerChoice;

        // Choice loot comes only from the choice spawners, with no loot pack argument.
        var loot = SceneSingleton<LootManager>.Instance.getLoot(
            m_aoChoiceItemSpawners
        );

        // If no items, no choice can be made, so don't bother showing
        if (loot.getItems().Count == 0)
        {
            onFinish();
            return;
        }
        
        SceneSingleton<DialogueManager>.Instance.setTitle("ui_dialogue_loot_title");
        SceneSingleton<DialogueManager>.Instance.showDialogue(true, eLayerDepth.Default);

        // Visuals and cursor targets are parallel arrays, so index i in one matches index i in the
        // other.
        m_aoChoiceVisuals = SceneSingleton<DialogueManager>.Instance.instantiateCinematicPick(loot);
        m_aoChoiceCursorTargets = new CursorTarget[m_aoChoiceVisuals.Length];
        for (int i = 0; i < m_aoChoiceVisuals.Length; i++)
        {
            // Left null when a visual has no CursorTarget child; checkIfAnyLootIsPicked skips
            // those entries.
            m_aoChoiceCursorTargets[i] = m_aoChoiceVisuals[i].GetComponentInChildren<CursorTarget>();           
        }
    }

    private void updatePlayerChoice()
    {
        LootVisual oSelectedVisual = checkIfAnyLootIsPicked();
        if (oSelectedVisual != null)
        {
            onSelectVisual(oSelectedVisual);
        }
    }

    private LootVisual checkIfAnyLootIsPicked()
    {
        // Returns the first clicked target in array order, so at most one item is taken per frame.
        for (int i = 0; i < m_aoChoiceCursorTargets.Length; i++)
        {
            if (m_aoChoiceCursorTargets[i] != null && SceneSingleton<CursorManager>.Instance.isClicked(m_aoChoiceCursorTargets[i]))
            {
                return m_aoChoiceVisuals[i];
            }
        }

        return null;
    }
    
    private void onSelectVisual(LootVisual _oVisual)
    {
        // Grants the chosen item to the run, then spawns a pop effect at the visual's position
        // with the same sprite and quantity.
        GameCommon.CurrentRun.addItem(_oVisual.m_oItem, _oVisual.Quantity);
        LootPopVisual oPop = Instantiate(
            SceneSingleton<DialogueManager>.Instance.CinematicLootPopPrefab
        ).GetComponent<LootPopVisual>();
        
        oPop.transform.position = _oVisual.transform.position;
        oPop.init(_oVisual.m_oItem.m_oSprite, _oVisual.Quantity);

        SceneSingleton<DialogueManager>.Instance.showDialogue(false, eLayerDepth.Default);

        // Switches to Finishing so updateFinishing counts this exit time down before calling
        // onFinish.
        m_eCurrentState = CinematicLoot.eState.Finishing;
        m_fTime = SceneSingleton<DialogueManager>.Instance.CinematicPickExitTime;
    }
}
