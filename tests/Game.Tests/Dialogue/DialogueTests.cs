using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

public class DialogueTests : GameTest
{
    private static T child<T>(Component _oParent, string _sName) where T : Component
    {
        GameObject l_oObject = new GameObject(_sName);
        l_oObject.transform.SetParent(_oParent.transform);
        return l_oObject.AddComponent<T>();
    }

    private static DialogueOption option(Dialogue _oDialogue, string _sKey, string _sReply)
    {
        DialogueOption l_oOption = child<DialogueOption>(_oDialogue, _sKey);
        l_oOption.m_bCustomKey = true;
        l_oOption.m_sCustomCategory = "dlg";
        l_oOption.m_sKeyText = _sKey;
        set(l_oOption.gameObject.AddComponent<DialogueShowText>(), "m_sText", _sReply);
        return l_oOption;
    }

    private static string[] shownTexts(DialogueManager _oManager)
    {
        return _oManager.m_oDialoguePopupsContainer.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.transform.parent == _oManager.m_oDialoguePopupsContainer).Select(t => t.text).ToArray();
    }

    [Fact]
    public void dialogueShowsItsTextThenItsOptionsAndTheClickedOptionRunsNext()
    {
        GameObject l_oManagers = new GameObject("Managers");
        l_oManagers.AddComponent<SoundManager>().m_oLootWindowAppearSound = ScriptableObject.CreateInstance<SoundUnit>();
        l_oManagers.AddComponent<MenuManager>();
        l_oManagers.AddComponent<RiftAnalytics.AnalyticsManager>();
        l_oManagers.AddComponent<RewiredManager>();
        l_oManagers.AddComponent<DataManager>();
        l_oManagers.AddComponent<GameplayManager>();
        NodeScene.cursor();
        NodeScene.inactive<CombatManager>();
        DialogueManager l_oManager = l_oManagers.AddComponent<DialogueManager>();
        set(l_oManager, "m_oDialogueCanvas", l_oManagers.AddComponent<Canvas>());
        set(l_oManager, "m_oVisual", new GameObject("Visual"));
        l_oManager.m_oDialogueTitle = child<TextMeshProUGUI>(l_oManager, "Title");
        l_oManager.m_oDialoguePopupsContainer = new GameObject("Popups").transform;
        l_oManager.m_oMainText = new GameObject("MainText").AddComponent<TextMeshProUGUI>().gameObject;
        l_oManager.m_oOptionText = new GameObject("OptionText").AddComponent<TextMeshProUGUI>().gameObject;
        l_oManager.m_oOptionText.AddComponent<CursorTarget>();
        l_oManager.m_oOptionText.AddComponent<DialogueOptionPopUp>().m_oNumberOption = child<TextMeshProUGUI>(l_oManager.m_oOptionText.transform, "Number");

        StateMachine l_oMachine = new GameObject("Machine").AddComponent<StateMachine>();
        Dialogue l_oDialogue = child<Dialogue>(l_oMachine, "Talk");
        l_oDialogue.m_bProcessAllChildren = true;
        set(l_oDialogue.gameObject.AddComponent<DialogueShowText>(), "m_sText", "A stranger blocks the road.");
        l_oDialogue.gameObject.AddComponent<DialogueShowOptions>();
        DialogueOption l_oFight = option(l_oDialogue, "fight", "You draw your sword.");
        DialogueOption l_oFlee = option(l_oDialogue, "flee", "You run away.");

        EngineLoop.runFrames(5);
        Assert.Same(l_oDialogue, l_oManager.Dialogue);
        Assert.True(l_oManager.isShowingDialogue());
        Assert.Equal(new[] { "A stranger blocks the road.", "dlg/fight", "dlg/flee" }, shownTexts(l_oManager));
        Assert.False(l_oFight.enabled || l_oFlee.enabled || l_oDialogue.hasFinishedSequence());

        NodeScene.click(l_oManager.m_oDialoguePopupsContainer.GetChild(2));
        EngineLoop.runFrames(3);
        Assert.False(l_oFight.gameObject.activeSelf);
        Assert.Equal(new[] { "A stranger blocks the road.", "dlg/fight", "dlg/flee", "You run away." }, shownTexts(l_oManager));
        Assert.True(l_oDialogue.hasFinishedSequence());
        Assert.Empty(EngineLoop.exceptions);
    }
}
