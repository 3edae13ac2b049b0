/*
 * Sets up the dialogue manager by hand and builds a node state machine with two dialogues: a toll
 * that takes gold and picks a branch by weighted chance, and a gate that picks a branch by the
 * party's size. The branch helper adds a sequenced child that shows a text, and the text also
 * serves as the child's name. The test checks the gold taken, which branches ran, and the order of
 * the texts shown in the popups.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static NodeScene;

public class DialogueEventTests : GameTest
{
    private static SequencedState branch(Component _oDialogue, string _sText)
    {
        SequencedState l_oBranch = child<SequencedState>(_oDialogue, _sText);
        set(l_oBranch.gameObject.AddComponent<DialogueShowText>(), "m_sText", _sText);
        return l_oBranch;
    }

    [Fact]
    public void dialogueEventsTakeTheGoldTheySayAndBranchByChanceAndByCondition()
    {
        managers();
        fill(inactive<SoundManager>()).m_oLootWindowAppearSound = ScriptableObject.CreateInstance<SoundUnit>();
        DialogueManager l_oDialogues = fill(SceneSingleton<DialogueManager>.Instance);
        set(l_oDialogues, "m_oDialogueCanvas", l_oDialogues.gameObject.AddComponent<Canvas>());
        l_oDialogues.m_oDialoguePopupsContainer = new GameObject("DialoguePopups").transform;
        l_oDialogues.m_oMainText = inactive<TextMeshProUGUI>().gameObject;
        // The run starts with 12 gold, so the toll of 5 should leave 7.
        GameCommon.CurrentRun.addMaterials(emItem.Gold, 12);
        GameEntity l_oFighter = hero("hero_fighter");
        // The same hero is added twice, which makes the party size 2.
        DataManager.SaveDataRun.addCharacter(PartyCharacterData.createCharacter(l_oFighter, true, true));
        DataManager.SaveDataRun.addCharacter(PartyCharacterData.createCharacter(l_oFighter, true, true));

        // A toll paid, then one of two answers by chance (the second is certain), then one by the party's size
        StateMachine l_oNode = inactive<StateMachine>();
        Dialogue l_oToll = child<Dialogue>(l_oNode, "Toll");
        // The toll processes all its children, so the payment and the random choice both run.
        l_oToll.m_bProcessAllChildren = true;
        DialogueEvent l_oPay = l_oToll.gameObject.AddComponent<DialogueEvent>();
        l_oPay.m_eEventType = DialogueEvent.eEventType.GiveResource;
        l_oPay.m_eItem = emItem.Gold;
        l_oPay.m_iResourceAmount = 5;
        DialogueEventRandom l_oChance = l_oToll.gameObject.AddComponent<DialogueEventRandom>();
        SequencedState l_oCurse = branch(l_oToll, "The troll curses.");
        SequencedState l_oBow = branch(l_oToll, "The troll bows.");
        // The curse has a weight of 0 and the bow a weight of 1, so only the bow can be picked.
        l_oChance.m_aoRandoms.Add(new ProbabilityPair<GameObject>(l_oCurse.gameObject, 0f));
        l_oChance.m_aoRandoms.Add(new ProbabilityPair<GameObject>(l_oBow.gameObject, 1f));
        Dialogue l_oGate = child<Dialogue>(l_oNode, "Gate");
        DialogueChooseEventCondition l_oBySize = l_oGate.gameObject.AddComponent<DialogueChooseEventCondition>();
        // The size condition is true only for a party of at most 1, so this party of 2 takes the
        // false branch.
        l_oBySize.m_oCondition = new PartySizeCondition { m_bMaxSize = true, m_iMaxSize = 1 };
        l_oBySize.m_oTrue = branch(l_oGate, "One may pass.");
        l_oBySize.m_oFalse = branch(l_oGate, "You are too many.");
        // The node is activated last, after every child is set up, and the toll then runs without
        // being entered explicitly.
        l_oNode.gameObject.SetActive(true);
        EngineLoop.runFrames(5);
        Assert.Equal(7, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.False(l_oCurse.gameObject.activeSelf);
        Assert.True(l_oToll.hasFinishedSequence());

        // The gate has to be entered explicitly.
        l_oGate.changeToMe();
        EngineLoop.runFrames(5);
        // Only the chosen branches show text, in order: the toll's bow and then the gate's
        // refusal.
        Assert.Equal(new[] { "The troll bows.", "You are too many." }, l_oDialogues.m_oDialoguePopupsContainer.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray());
        Assert.True(l_oGate.hasFinishedSequence());
        Assert.Empty(EngineLoop.exceptions);
    }
}
