/*
 * Drives the analytics manager through scripted runs of three players, then imports the recorded
 * events into a fresh global database and checks the text reports and the rows read back. The
 * constructor boots a SystemManager, turns analytics sending on, adds the managers the event
 * handlers touch and seeds the content with the crystal and two adventurers. playRun and logError
 * feed events, and import plays one fixed scenario and then runs the import. Log output is
 * captured through Application.logMessageReceived, so each test clears the log after import before
 * comparing it. Dispose detaches that handler and restores the working folder the constructor
 * changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RiftAnalytics;
using UnityEngine;
using Xunit;

// Players' runs as the game writes them (start_run, a combat, end_run, logged errors), imported and
// read back through the MySQLiteManager_Mono component of the analysis scene
public class AnalyticsReportTests : GameTest, IDisposable
{
    /// <summary>
    /// Runs on this scene are the boss attempts. Player A's two runs here give the current
    /// version's count of 2; player B's moor run does not count.
    /// </summary>
    private const string BOSS_SCENE = "scn_blighted_demonKarantos";
    /// <summary>
    /// Used both as the content's crystal entity and as the first party member's ID, so the written
    /// end_run carries HUMAN_CRYSTAL + "_1" as an instance ID.
    /// </summary>
    private const string HUMAN_CRYSTAL = "509505a64760f77478fc5934ff8918b4";

    private readonly string m_sWorkingFolder = Directory.GetCurrentDirectory();
    private readonly List<string> m_asLog = new List<string>();
    private AnalyticsManager m_oAnalytics;
    private string m_sVersion;
    private end_run m_oEndRun;

    public AnalyticsReportTests()
    {
        // The working directory moves to the game data path for the test's lifetime; Dispose puts
        // the saved folder back.
        Directory.SetCurrentDirectory(m_sDataPath);
        new GameObject("SystemManager").AddComponent<SystemManager>();
        EngineLoop.runFrames(1);
        DataManager.SaveDataOptions.m_bSendAnalyticsData = true;
        // Read before import switches the version to "0.9", so the tests can still name the
        // version the first three runs were written under.
        m_sVersion = DataManager.Instance.CurrentVersion;
        GameObject l_oManagers = new GameObject("managers");
        l_oManagers.AddComponent<GameplayManager>();
        m_oAnalytics = l_oManagers.AddComponent<AnalyticsManager>();
        inactive<MapManager>();
        inactive<CombatReplayManager>();
        ManagementUI l_oUI = inactive<ManagementUI>();
        l_oUI.m_oPositive = new GameObject("positive");
        l_oUI.m_oNegative = new GameObject("negative");
        ContentManager l_oContent = SceneSingleton<ContentManager>.Instance;
        l_oContent.m_oCrystal = entity(HUMAN_CRYSTAL);
        l_oContent.m_aoAllAdventurers.Add(entity("druid"));
        l_oContent.m_aoAllAdventurers.Add(entity("knight"));
        // Subscribed last, so messages logged while the fixture is set up are not captured.
        Application.logMessageReceived += onLog;
    }

    public new void Dispose()
    {
        Application.logMessageReceived -= onLog;
        Directory.SetCurrentDirectory(m_sWorkingFolder);
        base.Dispose();
    }

    private void onLog(string _sCondition, string _sStackTrace, LogType _eType)
    {
        m_asLog.Add(_sCondition);
    }

    /// <summary>
    /// Unity gives components added to an inactive GameObject no Awake or OnEnable until it is
    /// activated. The managers and entities here therefore act only as field holders.
    /// </summary>
    private static T inactive<T>() where T : Component
    {
        GameObject l_oObject = new GameObject(typeof(T).Name);
        l_oObject.SetActive(false);
        return l_oObject.AddComponent<T>();
    }

    private static GameEntity entity(string _sID)
    {
        GameEntity l_oEntity = inactive<GameEntity>();
        l_oEntity.ID = _sID;
        return l_oEntity;
    }

    private static PartyCharacterData character(string _sID)
    {
        // A full-life party member whose instance ID is its ID followed by "_1".
        return new PartyCharacterData { m_sID = _sID, m_sInstanceID = _sID + "_1", m_fPercentageLife = 1f };
    }

    // One run of a player: the party fights in _sScene, where the heroes named fall and leave the party
    private end_run playRun(string _sUserGUID, int _iRunID, string _sScene, params string[] _asFallen)
    {
        // The GUID identifies the player, and the reports count runs under one GUID as one player.
        m_oAnalytics.setGUID(_sUserGUID);
        DataManager.SaveDataRun.m_iRunID = _iRunID;
        // The party is rebuilt for every run, so heroes who fell in an earlier run are back.
        DataManager.SaveDataRun.m_aoCharacters = new List<PartyCharacterData> { character(HUMAN_CRYSTAL), character("druid"), character("knight") };
        m_oAnalytics.handleRiftEvent(new start_run(true));
        SceneSingleton<GameplayManager>.Instance.loadNode(_sScene);
        EngineLoop.runFrames(1);
        m_oAnalytics.handleRiftEvent(new start_combat(new GameEntity[0]));
        foreach (string l_sFallen in _asFallen)
        {
            // Each fallen ID is looked up in the saved party and removed from the current run's
            // party between the start and end of combat. For player A that makes 1 + 2 = 3 dead
            // heroes, as debugStats expects.
            GameCommon.CurrentRun.m_oParty.removeCharacter(DataManager.SaveDataRun.m_aoCharacters.Find(c => c.m_sID == l_sFallen));
        }
        m_oAnalytics.handleRiftEvent(new end_combat(true));
        end_run l_oEnd = new end_run(_asFallen.Length == 0);
        m_oAnalytics.handleRiftEvent(l_oEnd);
        return l_oEnd;
    }

    private void logError(string _sMessage)
    {
        // Error sending is on only while this one message is logged.
        m_oAnalytics.SendErrors = true;
        Debug.LogError(_sMessage);
        m_oAnalytics.SendErrors = false;
    }

    // Player A fights the boss twice (the knight falls, then the druid and the knight) and logs errors, player B
    // fights once on the moor; player C plays an older version, which the reports of this version leave out
    private MySQLiteManager_Mono import()
    {
        playRun("player-a", 1, BOSS_SCENE, "knight");
        logError("gamepad disconnected");
        m_oEndRun = playRun("player-a", 2, BOSS_SCENE, "druid", "knight");
        logError("gamepad disconnected");
        logError("boss froze");
        playRun("player-b", 1, "scn_moor");
        // The private version field is set by reflection, so the following run and error are
        // written under "0.9" and drop out of the reports for m_sVersion.
        typeof(DataManager).GetField("m_sCurrentVersion", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(DataManager.Instance, "0.9");
        playRun("player-c", 1, BOSS_SCENE, "knight");
        logError("gamepad lost");
        MySQLiteManager_Mono l_oManager = new GameObject("analysis").AddComponent<MySQLiteManager_Mono>();
        // The global database is recreated empty before handleData imports, so a test reads only
        // this scenario's data.
        l_oManager.deleteAndCreateDatabase(eDatabaseType.Global);
        l_oManager.handleData(true, eDatabaseType.Global);
        // Clears what the scenario and the import logged, leaving only report output for the
        // assertions.
        m_asLog.Clear();
        return l_oManager;
    }

    [Fact]
    public void debugStatsCountsPlayersRunsDeadHeroesBossAttemptsDruidsAndCompletedRuns()
    {
        MySQLiteManager_Mono l_oManager = import();
        // For the current version the expected figures are players A and B, 3 runs, 3 dead heroes
        // and 2 boss attempts. For "0.9" they describe player C's single boss run with the knight
        // fallen.
        l_oManager.debugStats(m_sVersion);
        l_oManager.debugStats("0.9");
        Assert.Equal(new[]
        {
            "Number of players: 2\nNumbers of runs played: 3\nNumbers of Heroes dead: 3\nNumbers of Boss attempts: 2\n" +
                "Numbers of Druid unlocked: 1\nNumbers of runs completed: 1",
            "Number of players: 1\nNumbers of runs played: 1\nNumbers of Heroes dead: 1\nNumbers of Boss attempts: 1\n" +
                "Numbers of Druid unlocked: 1\nNumbers of runs completed: 1"
        }, m_asLog);
    }

    [Fact]
    public void debugStatErrorsCountsThePlayersWithErrorsAndARepeatedImportCountsNothingTwice()
    {
        MySQLiteManager_Mono l_oManager = import();
        // The same recorded data is imported a second time, and the counts must still equal a
        // single import's.
        l_oManager.deleteAndCreateDatabase(eDatabaseType.Global);
        l_oManager.handleData(true, eDatabaseType.Global);
        m_asLog.Clear();
        l_oManager.debugStatErrors(m_sVersion);
        // Player A logged three errors, but only one player has errors in this version, and the
        // report shows 1.
        Assert.Equal("Number of players: 2\nNumbers of runs played: 3\nNumbers of errors: 1", Assert.Single(m_asLog));
    }

    [Fact]
    public void debugErrorsListsEachMessageOnceAndTheControllerReportOnlyGamepadErrors()
    {
        MySQLiteManager_Mono l_oManager = import();
        l_oManager.debugErrors(m_sVersion);
        l_oManager.debugErrorsController(m_sVersion);
        Assert.Equal(2, m_asLog.Count);
        // "gamepad disconnected" was logged twice but appears once, as Error 1. "boss froze"
        // follows it as Error 3.
        Assert.StartsWith("Error 1\nException: [Type, Error][GameLocation, Node] \nMessage: gamepad disconnected\n", m_asLog[0]);
        Assert.Contains("\n\nError 3\nException: [Type, Error][GameLocation, Node] \nMessage: boss froze\n", m_asLog[0]);
        // Exactly one "gamepad" in the listing: the repeat is merged and the "0.9" message
        // "gamepad lost" is left out.
        Assert.Single(m_asLog[0].Split("gamepad").Skip(1));
        // The controller report has a single entry for the current version, closed by a line of 74
        // dashes.
        Assert.Equal("Error 1\nVersion: " + m_sVersion + " \n" + new string('-', 74) + "\n\n", m_asLog[1]);
    }

    [Fact]
    public void aRunReadsBackItsSessionAndItsEndOfRunStats()
    {
        import();
        // Index 1 is player A's second run, whose end_run event was kept in m_oEndRun.
        run l_oRun = DatabaseUtils.getRunsByUserID("player-a")[1];
        new_session l_oSession = DatabaseUtils.getNewSession(l_oRun);
        Assert.Equal(m_oEndRun.SessionGUID, l_oSession.Session_GUID);
        Assert.Equal(m_sVersion, l_oSession.Version);
        Assert.Equal(l_oRun.ID, l_oSession.Run_id);
        string l_sWritten = m_oEndRun.serialize();
        string l_sRead = MySQLiteManager.getFromRun<end_run>(l_oRun.ID)[0].serialize();
        Assert.Contains(HUMAN_CRYSTAL + "_1", l_sRead);
        // The formation position is stored as a string with single-quoted keys inside the JSON.
        Assert.Contains("\"db_array_formation_position\":\"{'x':0,'y':0}\"", l_sRead);
        // Everything from the "db_scene" key onward must round-trip unchanged; the part before it
        // may differ between the written and the read event.
        Assert.Equal(l_sWritten.Substring(l_sWritten.IndexOf("\"db_scene\"")), l_sRead.Substring(l_sRead.IndexOf("\"db_scene\"")));
    }
}
