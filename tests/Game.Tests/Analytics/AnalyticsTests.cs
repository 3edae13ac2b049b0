/*
 * Follows analytics from event to row. Consented events are written to the analytics event file
 * through AnalyticsManager or the SOS console message. MySQLiteManager's static calls then rebuild
 * the global database from that file, and DatabaseUtils or getAllEntries read the counts back. The
 * constructor switches to the save folder, resets the options so consent is off, sets run 1 and
 * adds the managers; Dispose restores both folder and options. import leaves the database open, so
 * each test that calls it closes it in a finally block. The last test skips the event file and
 * writes rows through its own SqliteConnection.
 */
using System;
using System.IO;
using Mono.Data.Sqlite;
using RiftAnalytics;
using UnityEngine;
using Xunit;

// The database path is relative (rift_analytics.db): each test works inside its own save folder
public class AnalyticsTests : GameTest, IDisposable
{
    /// <summary>
    /// Read before the constructor changes folders, so Dispose can return to it.
    /// </summary>
    private readonly string m_sWorkingFolder = Directory.GetCurrentDirectory();
    private AnalyticsManager m_oAnalytics;

    public AnalyticsTests()
    {
        Directory.SetCurrentDirectory(m_sDataPath);
        // A new SaveDataOptions has consent off, which the first test's check that no file is
        // written relies on.
        DataManager.SaveDataOptions = new SaveDataOptions();
        // Events sent before a test changes this belong to run 1.
        DataManager.SaveDataRun.m_iRunID = 1;
        GameObject l_oManagers = new GameObject("managers");
        l_oManagers.AddComponent<DataManager>();
        l_oManagers.AddComponent<GameplayManager>();
        m_oAnalytics = l_oManagers.AddComponent<AnalyticsManager>();
    }

    /// <summary>
    /// SaveDataOptions is static on DataManager, so consent turned on by one test is reset here
    /// instead of carrying over.
    /// </summary>
    public new void Dispose()
    {
        Directory.SetCurrentDirectory(m_sWorkingFolder);
        DataManager.SaveDataOptions = new SaveDataOptions();
        base.Dispose();
    }

    /// <summary>
    /// openDatabase is called after the import so the queries that follow have a connection. The
    /// caller must close it.
    /// </summary>
    private static void import()
    {
        MySQLiteManager.deleteAndCreateDatabase(eDatabaseType.Global);
        MySQLiteManager.handleData(true, eDatabaseType.Global);
        MySQLiteManager.openDatabase(eDatabaseType.Global);
    }

    [Fact]
    public void consentedEventsEndAsRowsThatTheQueriesCount()
    {
        AnalyticsSOSMessage l_oSos = new AnalyticsSOSMessage();
        // The text after "sos" becomes the message with its quotes kept, as the last assertion of
        // this test shows.
        Assert.True(l_oSos.isInputValid("sos stuck at \"the moor\""));
        l_oSos.execute();
        // Without consent, execute records nothing and does not even create the file.
        Assert.False(File.Exists(AmplitudeManager.getAnalyticsFilePath()));

        // From here run 1 gets the consented SOS message and one error, and run 2 gets a second
        // SOS message.
        DataManager.SaveDataOptions.m_bSendAnalyticsData = true;
        l_oSos.execute();
        m_oAnalytics.SendErrors = true;
        Debug.LogError("boss froze");
        DataManager.SaveDataRun.m_iRunID = 2;
        m_oAnalytics.handleRiftEvent(new sos_message("second run"));
        import();
        try
        {
            string l_sVersion = DataManager.Instance.CurrentVersion;
            // Two SOS rows: the consented execute and the run-2 message. Two sessions, one per run
            // ID, for the single player, and 1 error.
            Assert.Equal(2, DatabaseUtils.getTableCount<sos_message>());
            Assert.Equal(2, DatabaseUtils.getTableCount<new_session>());
            Assert.Equal(1, DatabaseUtils.getTotalPlayers(l_sVersion));
            Assert.Equal(2, DatabaseUtils.getTotalRuns(l_sVersion));
            Assert.Equal(1, DatabaseUtils.getTotalErrors(l_sVersion));
            // Row 1 of runs is run 1, whose only SOS message is the one typed at the console.
            run l_oRun = MySQLiteManager.DatabaseConnection.getRun(1);
            Assert.Equal("stuck at \"the moor\"", DatabaseUtils.getSosMessage(l_oRun)[0].Message);
        }
        finally
        {
            MySQLiteManager.closeDatabase();
        }
    }

    /// <summary>
    /// The lines appended after one valid event are each broken in another way: no header, JSON cut
    /// off, an empty value, an unknown event name, and a well-formed message for a session that was
    /// never opened. The import must skip them all and keep only "kept".
    /// </summary>
    [Fact]
    public void malformedLinesOfTheEventFileAreSkippedAndTheRestImported()
    {
        DataManager.SaveDataOptions.m_bSendAnalyticsData = true;
        // Creates the event file with one consented message before the bad lines are added after
        // it.
        m_oAnalytics.handleRiftEvent(new sos_message("kept"));
        File.AppendAllLines(AmplitudeManager.getAnalyticsFilePath(), new[]
        {
            "not an event line",
            "{id:a1_sos-message_1,index:1},{\"db_message\":\"first half only",
            "{id:a2_sos-message_1,index:0},{\"db_message\":",
            "{id:a3_unknown-event_1,index:0},{}",
            "{id:a4_sos-message_1,index:0},{\"m_userGUID\":\"u2\",\"m_run_id\":3,\"m_session_guid\":\"never-opened\",\"db_message\":\"orphan\"}",
        });
        import();
        try
        {
            sos_message[] l_aoMessages = MySQLiteManager.getAllEntries<sos_message>();
            Assert.Equal("kept", Assert.Single(l_aoMessages).Message);
        }
        finally
        {
            MySQLiteManager.closeDatabase();
        }
    }

    [Fact]
    public void runRowRoundTripsThroughTheDatabaseFile()
    {
        // A bare connection to the same database URI, so only the tables made below exist.
        using (SqliteConnection l_oConnection = new SqliteConnection(MySQLiteManager._sDatabaseUri))
        {
            l_oConnection.Open();
            // users first, since a run is stored with its user's ID.
            new user().createTable(l_oConnection);
            new run().createTable(l_oConnection);
            // A name containing a quote character must come back unchanged.
            user l_oUser = new user("guid-a", "O'Brien");
            Assert.True(l_oUser.createEntry(l_oConnection));
            // Tags passed as one string are read back split on '|' into "act1" and "hard".
            Assert.True(new run(5, 11, "act1|hard", l_oUser.ID).createEntry(l_oConnection));
            // A run is looked up by its local ID together with its user: the same local ID 5 under
            // another user ID gives null, as the last assertion checks.
            run l_oRun = run.getEntryWithLocalID(l_oConnection, 5, l_oUser.ID);
            // The new seed 99 is read straight from the table with getScalar.
            l_oRun.alterSeed(l_oConnection, 99);

            run l_oRead = l_oConnection.getRun(l_oRun.ID);
            Assert.Equal(new[] { "act1", "hard" }, l_oRead.Tags);
            Assert.Equal(5, l_oRead.Local_generated_id);
            Assert.Equal(l_oUser.ID, l_oRead.User_id);
            Assert.Equal("O'Brien", user.getEntryWithGUID(l_oConnection, "guid-a").getName());
            Assert.Equal(99, l_oConnection.getScalar("SELECT seed FROM runs"));
            Assert.Null(run.getEntryWithLocalID(l_oConnection, 5, l_oUser.ID + 1));
        }
    }
}
