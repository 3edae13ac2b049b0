/*
 * Shows DialogueManager's pick popup with one item per spawner, and draws a new set each time the
 * reroll cursor target is clicked, using up one of the run's rerolls. The behavior finishes once
 * something else clears DialogueManager's m_bInDialoguePick flag. deactivate sets the flag back to
 * true and hides the popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class DialoguePick : Behavior
{
    [SerializeField]
    [TextArea]
    private string m_sPickText = "Pick";

    public List<ItemSpawner> m_aoItemSpawners = new List<ItemSpawner>();

    [System.NonSerialized]
    public CursorTarget m_oRerollCursor = null;

    public override void deactivate()
    {
        base.deactivate();

        m_oRerollCursor = null;

        // Left true for later picks, because update treats false as the signal to finish.
        SceneSingleton<DialogueManager>.Instance.m_bInDialoguePick = true;

        GameUtils.setActive(SceneSingleton<DialogueManager>.Instance.m_oPick3PopUp.gameObject, false);
    }

    public override void activate()
    {
        SceneSingleton<DialogueManager>.Instance.setPick3(calculateItems(), m_sPickText);
        m_oRerollCursor = SceneSingleton<DialogueManager>.Instance.getPick3Cursor();
        base.activate();
    }

    private List<Item> calculateItems()
    {
        List<Item> aoItemsList = new List<Item>();

        // Called before every draw, both on activation and on each reroll.
        ItemSpawner.cleanUsedItems();

        for (int i = 0; i < m_aoItemSpawners.Count; ++i)
        {
            // One item per spawner, in spawner order; no spawners gives an empty list.
            aoItemsList.Add(m_aoItemSpawners[i].getItem());
        }

        return aoItemsList;
    }

    public override void update()
    {
        base.update();

        if (!SceneSingleton<DialogueManager>.Instance.m_bInDialoguePick)
        {
            m_oRerollCursor = null;
            m_bFinished = true;
        }

        // Because the cursor is cleared above when the pick ends, no reroll can fire in the frame
        // that finishes.
        if (m_oRerollCursor != null && CursorManager.TargetClicked == m_oRerollCursor)
        {
            SceneSingleton<DialogueManager>.Instance.reRoll(calculateItems());
            GameCommon.CurrentRun.consumeReroll();
        }
    }
}
