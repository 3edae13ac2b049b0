/*
 * Checks that run, progression and option data written by the data manager come back after the
 * engine is reset and the game boots again. It also checks that a corrupt run or progression file
 * falls back to empty data without stopping the other files from loading, and that the save
 * console command writes a save held back while saving was forbidden. Each test boots through
 * boot, changes GameCommon.CurrentRun and the static DataManager save objects, saves, and then
 * calls restart, so the assertions only see what the second boot loads.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SaveTests : GameTest
{
    // The game starts as its first scene does: the bootstrap object, then frames
    private static DataManager boot()
    {
        new GameObject("SystemManager").AddComponent<SystemManager>();
        new GameObject("Managers").AddComponent<RiftAnalytics.AnalyticsManager>().gameObject.AddComponent<GameplayManager>();
        // Two frames let the new objects initialise and the load finish; the asserts fail the test
        // if any frame threw or the load is not done.
        EngineLoop.runFrames(2);
        Assert.Empty(EngineLoop.exceptions);
        Assert.True(SceneSingleton<DataManager>.Instance.IsLoadDone());
        return SceneSingleton<DataManager>.Instance;
    }

    private static void restart()
    {
        // The assertions after a restart depend on this reset dropping the first boot's objects,
        // so that the values come from the files the second boot reads.
        EngineLoop.reset();
        boot();
    }

    // The content the scene would reference: prefabs, inactive so not awakened
    private static Item addContent()
    {
        ContentManager l_oContent = SceneSingleton<ContentManager>.Instance;
        foreach (string l_sID in new[] { "knight", "hound" })
        {
            GameObject l_oPrefab = new GameObject(l_sID);
            l_oPrefab.SetActive(false);
            l_oPrefab.AddComponent<GameEntity>().ID = l_sID;
            // Each prefab is registered under the same ID the saved characters carry in m_sID.
            l_oContent.m_aoAllGameEntities.Add(l_oPrefab.GetComponent<GameEntity>());
        }
        Item l_oSword = new GameObject("Sword").AddComponent<Item>();
        l_oSword.ID = "sword";
        l_oSword.m_iType = emItem.Weapon;
        l_oContent.m_aoAllItems.Add(l_oSword);
        return l_oSword;
    }

    private static PartyCharacterData character(string _sID, float _fX)
    {
        PartyCharacterData l_oCharacter = new PartyCharacterData();
        l_oCharacter.m_sID = _sID;
        // The instance ID is the character ID plus "-1", so knight becomes knight-1, which the
        // leader lookup and the special loot list are expected to hold.
        l_oCharacter.m_sInstanceID = _sID + "-1";
        l_oCharacter.m_vFormationPosition = new Vector2(_fX, 1f);
        return l_oCharacter;
    }

    [Fact]
    public void runResourcesPartyAndItemsSurviveSaveGameThenARestart()
    {
        DataManager l_oData = boot();
        Item l_oSword = addContent();
        // Gold is 40 added and 15 consumed, so 25 is held while the accumulated gold stays at 40;
        // the false flag on the food call leaves accumulated food at 0, as asserted after the
        // restart.
        GameCommon.CurrentRun.addMaterials(emItem.Gold, 40);
        GameCommon.CurrentRun.consumeMaterials(emItem.Gold, 15);
        GameCommon.CurrentRun.addMaterials(emItem.Food, 3, false);
        GameCommon.CurrentRun.addItem(l_oSword);
        PartyCharacterData l_oLeader = character("knight", 2f);
        // The follower sits at x 3 behind the leader at x 2, giving the two formation positions
        // checked later in that order.
        l_oLeader.m_aoSavedFollowers.Add(character("hound", 3f));
        DataManager.SaveDataRun.addCharacter(l_oLeader);
        DataManager.SaveDataProgression.m_iCrystalExp = 12;
        l_oData.saveGame();

        restart();
        // Content is registered again because the restart discards the first content objects, and
        // the sword, knight and hound IDs must resolve when the loaded data is used.
        addContent();

        SaveDataRun l_oRun = DataManager.SaveDataRun;
        Assert.Equal(25, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.Equal(40f, l_oRun.m_fAccumulatedGold);
        Assert.True(GameCommon.CurrentRun.hasEnoughMaterials(emItem.Food, 3));
        Assert.Equal(0f, l_oRun.m_fAccumulatedFood);
        Assert.Equal("sword", Assert.Single(l_oRun.m_asInventory).ID);
        Assert.Equal(12, DataManager.SaveDataProgression.m_iCrystalExp);
        Party l_oParty = GameCommon.CurrentRun.m_oParty;
        Assert.Equal(new[] { new Vector2(2f, 1f), new Vector2(3f, 1f) }, l_oParty.getTeamFormationPositions());
        // The hound follower reports the knight's instance ID as its leader, so the leader and
        // follower link survives the save.
        Assert.Equal("knight-1", l_oParty.getLeaderPartyData("hound").InstanceID);
        Assert.Equal(new[] { "knight-1" }, l_oRun.m_asSpecialLootCharactersToGetFromHeroSkill);
    }

    [Fact]
    public void anUnreadableSaveFileStartsFromEmptyDataAndTheOthersStillLoad()
    {
        DataManager l_oData = boot();
        GameCommon.CurrentRun.addMaterials(emItem.Gold, 40);
        DataManager.SaveDataProgression.m_iRunsPlayed = 4;
        DataManager.SaveDataOptions.m_fMusicVolume = 0.25f;
        l_oData.saveGame();
        // The run file is cut off inside its character array and the progression file is
        // overwritten with arbitrary bytes, while the options file stays as it was saved.
        File.WriteAllText(DataManager.getSavePath(DataManager.RUN_FILE), "{\"m_iGold\": 40, \"m_aoCharacters\": [");
        File.WriteAllBytes(DataManager.getSavePath(DataManager.PROGRESSION_FILE), new byte[] { 0xFF, 0x00, 0x7B });

        restart();

        Assert.Equal(0, DataManager.SaveDataRun.m_iGold);
        Assert.Empty(DataManager.SaveDataRun.m_aoCharacters);
        // Even after falling back to empty data, the run has its controlled random dictionary
        // created rather than left null.
        Assert.NotNull(DataManager.SaveDataRun.m_dControlledRandomAmount);
        Assert.Equal(0, DataManager.SaveDataProgression.m_iRunsPlayed);
        // The options file was untouched, so its music volume still loads despite the two broken
        // files.
        Assert.Equal(0.25f, DataManager.SaveDataOptions.m_fMusicVolume);
    }

    // "save : Saves game state", also when saving was forbidden and a save was held back
    [Fact]
    public void saveCommandWritesTheStateHeldBackWhileSavingIsForbidden()
    {
        DataManager l_oData = boot();
        l_oData.m_bSaveForbidden = true;
        GameCommon.CurrentRun.addMaterials(emItem.Wood, 7);
        l_oData.saveGame();
        EngineLoop.runFrame();
        // With saving forbidden, saveGame writes no run file, even after a frame has run.
        Assert.False(File.Exists(DataManager.getSavePath(DataManager.RUN_FILE)));

        SaveConsoleCommand l_oSave = new SaveConsoleCommand();
        Assert.True(l_oSave.isInputValid("save"));
        // Only the bare command word is accepted; any extra argument makes the input invalid.
        Assert.False(l_oSave.isInputValid("save now"));
        l_oSave.execute();
        // Wood added after execute never reaches disk, so the restart reads 7, which shows that
        // execute wrote the state as it stood at that moment.
        GameCommon.CurrentRun.addMaterials(emItem.Wood, 100);
        restart();

        Assert.Equal(7, DataManager.SaveDataRun.m_iWood);
    }
}
