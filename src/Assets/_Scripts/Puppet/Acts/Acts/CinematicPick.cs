/*
 * Shows loot visuals for the spawners' loot, waits for the player to click one, adds that item to
 * the current run with a pop effect, then flags the behavior finished after an exit delay.
 * activate builds the visuals and a matching array of cursor targets. update checks for clicks
 * every frame and, once a pick has happened, counts m_fTime down to zero before onFinish runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class CinematicPick : Behavior
{
    public List<ItemSpawner> m_aoItemSpawners = new List<ItemSpawner>();

    private LootVisual[] m_aoVisuals;

    private CursorTarget[] m_aoCursorTargets;

    private float m_fTime = 0;

    private bool m_bIsFinishing = false;



    public override void activate()
    {
        base.activate();

        Loot loot = SceneSingleton<LootManager>.Instance.getLoot(m_aoItemSpawners);
        m_aoVisuals = SceneSingleton<DialogueManager>.Instance.instantiateCinematicPick(loot);
        // Kept index-aligned with m_aoVisuals, so a clicked target at index i maps back to visual
        // i in checkIfAnyLootIsPicked.
        m_aoCursorTargets = new CursorTarget[m_aoVisuals.Length];
        for (int i = 0; i < m_aoVisuals.Length; i++)
        {
            m_aoCursorTargets[i] = m_aoVisuals[i].GetComponentInChildren<CursorTarget>();           
        }

        m_bIsFinishing = false;
    }

    public override void update()
    {
        base.update();

        // The first target in array order that reports a click is the one picked.
        LootVisual oSelectedVisual = checkIfAnyLootIsPicked();
        if (oSelectedVisual)
        {
            onSelectVisual(oSelectedVisual);
        }

        if (m_bIsFinishing)
        {
            // Example: with an exit time of 0.5 and frames of about 0.0167 s, onFinish runs after
            // about 30 frames.
            m_fTime -= Time.deltaTime;
            if (m_fTime <= 0f)
            {
                onFinish();
            }
        }
    }

    private LootVisual checkIfAnyLootIsPicked()
    {
        for (int i = 0; i < m_aoCursorTargets.Length; i++)
        {
            if (SceneSingleton<CursorManager>.Instance.isClicked(m_aoCursorTargets[i]))
            {
                return m_aoVisuals[i];
            }
        }

        return null;
    }

    private void onSelectVisual(LootVisual _oVisual)
    {
        collectLoot(_oVisual);
        instantiateLootPop(_oVisual);

        SceneSingleton<DialogueManager>.Instance.showDialogue(false, eLayerDepth.Default);

        m_bIsFinishing = true;
        // Starts the countdown from the dialogue manager's configured exit time. update decrements
        // it.
        m_fTime = SceneSingleton<DialogueManager>.Instance.CinematicPickExitTime;
    }

    private void onFinish()
    {
        m_bFinished = true;
    }

    private void collectLoot(LootVisual _oVisual)
    {
        GameCommon.CurrentRun.addItem(_oVisual.m_oItem, _oVisual.Quantity);
    }

    private void instantiateLootPop(LootVisual _oVisual)
    {
        LootPopVisual oPop = GameObject.Instantiate(SceneSingleton<DialogueManager>.Instance.CinematicLootPopPrefab).GetComponent<LootPopVisual>();
        // The pop spawns at the picked visual's position and shows its item sprite and quantity.
        oPop.transform.position = _oVisual.transform.position;

        Sprite oItemSprite = _oVisual.m_oItem.m_oSprite;
        int iQuantity = _oVisual.Quantity;
        oPop.init(oItemSprite, iQuantity);
    }
}
