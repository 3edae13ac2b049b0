using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ConsoleTests : GameTest
{
    // As host/Play boots a scene: the bootstrap, and the console with its text, input field, scrollbar and visual parent
    private static Rift.Console boot()
    {
        new GameObject("SystemManager").AddComponent<SystemManager>();
        GameObject l_oConsole = new GameObject("Console");
        l_oConsole.SetActive(false);
        GameObject l_oVisual = child(l_oConsole, "Visual");
        Rift.Console l_oComponent = l_oConsole.AddComponent<Rift.Console>();
        l_oComponent.m_oInfoDisplayTMP = child(l_oVisual, "Text").AddComponent<TextMeshProUGUI>();
        l_oComponent.m_oInputField = child(l_oVisual, "InputField").AddComponent<TMP_InputField>();
        l_oComponent.m_oScrollbar = child(l_oVisual, "Scrollbar").AddComponent<Scrollbar>();
        typeof(Rift.Console).GetField("m_oVisualParent", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(l_oComponent, l_oVisual);
        l_oConsole.SetActive(true);
        EngineLoop.runFrame();
        return l_oComponent;
    }

    private static GameObject child(GameObject _oParent, string _sName)
    {
        GameObject l_oChild = new GameObject(_sName);
        l_oChild.transform.SetParent(_oParent.transform, false);
        return l_oChild;
    }

    private static void type(string _sLine)
    {
        TMP_InputField.typeLine(_sLine);
        EngineLoop.runFrame();
    }

    [Fact]
    public void typedCommandChangesTheSaveDataAndAnUnknownOneIsNotFound()
    {
        Rift.Console l_oConsole = boot();
        type("add resource gold 25");
        Assert.False(l_oConsole.IsActive);
        Assert.Equal(0, DataManager.SaveDataRun.m_iGold);

        EngineLoop.hold("LeftControl", "LeftShift", "LeftAlt", "M");
        EngineLoop.runFrame();
        Assert.True(l_oConsole.IsActive);
        Assert.Equal("", l_oConsole.m_oInputField.text);
        type("add resource gold 25");
        type("Add Resource Gold 5");
        Assert.Equal(30, DataManager.SaveDataRun.m_iGold);
        Assert.Equal(30, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));

        type("add resource mithril 5");
        Assert.EndsWith("\nadd resource mithril 5\nCOMMAND NOT FOUND", l_oConsole.m_oInfoDisplayTMP.text);
        Assert.Equal(30, DataManager.SaveDataRun.m_iGold);
        Assert.Empty(EngineLoop.exceptions);
    }
}
