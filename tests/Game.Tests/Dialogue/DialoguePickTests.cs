using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static NodeScene;

public class DialoguePickTests : GameTest
{
    private static ItemSpawner spawner(string _sID)
    {
        Item l_oItem = inactive<Item>();
        l_oItem.ID = _sID;
        l_oItem.m_iType = emItem.HeroElixir;
        ItemSpawner l_oSpawner = new ItemSpawner();
        l_oSpawner.m_aoItemLists.Add(new ProbabilityPair<ItemInterfaceClass>(new ItemInterfaceClass { m_oItemInterface = l_oItem }, 1f));
        return l_oSpawner;
    }

    // A card of the pick pop-up: the item visual with its pick button
    private static ItemVisual card(Component _oPopUp, int _iIndex)
    {
        GameObject l_oCard = child(_oPopUp, "Card" + _iIndex);
        l_oCard.SetActive(false);
        l_oCard.AddComponent<RectTransform>();
        ItemVisual l_oVisual = fill(l_oCard.AddComponent<ItemVisual>());
        l_oCard.AddComponent<PickDialogueItem>();
        l_oVisual.m_oCursorTarget = l_oCard.AddComponent<CursorTarget>();
        l_oVisual.m_oCursorTarget.m_goSelectableTarget = l_oCard;
        l_oCard.SetActive(true);
        return l_oVisual;
    }

    [Fact]
    public void aDialoguePickOffersItsItemsARerollOffersAgainAndTheClickedOneIsTaken()
    {
        managers();
        ManagementUI l_oUI = hud();
        fill(inactive<SoundManager>()).m_oLootWindowAppearSound = ScriptableObject.CreateInstance<SoundUnit>();
        DialogueManager l_oDialogue = fill(SceneSingleton<DialogueManager>.Instance);
        set(l_oDialogue, "m_oDialogueCanvas", l_oDialogue.gameObject.AddComponent<Canvas>());
        l_oDialogue.m_oDialoguePopupsContainer = new GameObject("DialoguePopups").transform;
        LootButton l_oLootButton = fill(inactive<LootButton>());
        set(l_oDialogue, "m_oLootButton", l_oLootButton.gameObject);
        RectTransform l_oRow = inactive<RectTransform>();
        set(l_oDialogue, "m_oSpecialRowTemplate", l_oRow.gameObject);
        LootVisual l_oLootCard = fill(inactive<LootVisual>());
        set(l_oDialogue, "m_oElixirAndAStonesItemTemplate", l_oLootCard.gameObject);
        PickPopup l_oPickPopUp = new GameObject("PickPopup").AddComponent<PickPopup>();
        l_oPickPopUp.m_aoPick3Items = new RectTransform[3];
        ItemVisual[] l_aoCards = new ItemVisual[3];
        for (int i = 0; i < 3; i++)
        {
            l_aoCards[i] = card(l_oPickPopUp, i);
            l_oPickPopUp.m_aoPick3Items[i] = l_aoCards[i].GetComponent<RectTransform>();
        }
        l_oPickPopUp.m_oRerollCursor = button(l_oPickPopUp, "Reroll");
        l_oPickPopUp.gameObject.SetActive(false);
        l_oUI.m_oPickPopup = l_oPickPopUp;

        StateMachine l_oNode = inactive<StateMachine>();
        Dialogue l_oTalk = child<Dialogue>(l_oNode, "Gift");
        DialoguePick l_oPick = l_oTalk.gameObject.AddComponent<DialoguePick>();
        l_oPick.m_aoItemSpawners.AddRange(new[] { spawner("elixir_a"), spawner("elixir_b"), spawner("elixir_c") });
        l_oNode.gameObject.SetActive(true);
        EngineLoop.runFrames(2);
        Assert.True(l_oPickPopUp.gameObject.activeSelf);
        Assert.Equal(new[] { "elixir_a", "elixir_b", "elixir_c" }, System.Array.ConvertAll(l_aoCards, c => c.m_oItem.ID));

        int l_iRerolls = GameCommon.CurrentRun.m_iRerollsUsed;
        click(l_oPickPopUp.m_oRerollCursor);
        Assert.Equal(l_iRerolls + 1, GameCommon.CurrentRun.m_iRerollsUsed);
        Assert.Empty(DataManager.SaveDataRun.m_asInventory);

        click(l_aoCards[1].m_oCursorTarget, 3);
        Assert.Equal("elixir_b", Assert.Single(DataManager.SaveDataRun.m_asInventory).ID);
        Assert.True(l_oPick.m_bFinished);
        Assert.Empty(EngineLoop.exceptions);
    }
}
