/*
 * Boots the scene objects and the console as the host does, types lines into the console's input
 * field and checks their effect on the run's gold. A line typed while the console is closed
 * changes nothing. Once the key chord opens the console, commands are matched regardless of case
 * and add to both the save data and the current run, and an unknown command is echoed and reported
 * as not found.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class ConsoleTests : GameTest
{
    // As host/Play boots a scene: the bootstrap, the managers and the console
    private static Rift.Console boot()
    {
        Program.createSceneObjects();
        EngineLoop.runFrame();
        return Object.FindObjectOfType<Rift.Console>();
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
        // The console is still closed, so the typed line is ignored and gold stays at 0.
        Assert.False(l_oConsole.IsActive);
        Assert.Equal(0, DataManager.SaveDataRun.m_iGold);

        // Control, Shift, Alt and M held together open the console, with an empty input field.
        EngineLoop.hold("LeftControl", "LeftShift", "LeftAlt", "M");
        EngineLoop.runFrame();
        Assert.True(l_oConsole.IsActive);
        Assert.Equal("", l_oConsole.m_oInputField.text);
        type("add resource gold 25");
        // The command matches regardless of case: 25 plus 5 gives 30.
        type("Add Resource Gold 5");
        Assert.Equal(30, DataManager.SaveDataRun.m_iGold);
        Assert.Equal(30, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));

        type("add resource mithril 5");
        // The unknown resource is echoed and then reported as not found, and gold is unchanged.
        Assert.EndsWith("\nadd resource mithril 5\nCOMMAND NOT FOUND", l_oConsole.m_oInfoDisplayTMP.text);
        Assert.Equal(30, DataManager.SaveDataRun.m_iGold);
        Assert.Empty(EngineLoop.exceptions);
    }
}
