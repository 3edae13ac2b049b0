/*
 * Manages a SQLite analytics store through static methods. It picks one of two database files by
 * type, rebuilds the schema, imports raw event text into tables and offers query helpers. An
 * import runs handleData, then getEventRawData to turn each text line into a Fragment, then
 * combineFragmentedData to regroup pieces by ID into complete events. Each event is deserialized
 * by name, linked to a user, run and session row, and written inside one transaction; events whose
 * session row does not exist yet are retried after the first pass. Most query wrappers use the
 * shared static connection that openDatabase sets, so they need openDatabase to have succeeded
 * first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using UnityEngine;
using Mono.Data.Sqlite;
using RiftAnalytics;

public static class MySQLiteManager
{
	/// <summary>
	/// Folder read when importing non-local data; the two-argument handleData appends a test
	/// subfolder to it.
	/// </summary>
	public const string _sDataPath = "Assets/otherAssets/analytics/AmplitudeData";
	/// <summary>
	/// Connection strings for Mono.Data.Sqlite with relative file names. getDatabaseUri returns
	/// this one for Global and the temporary one below for any other type.
	/// </summary>
	public const string _sDatabaseUri = "URI=file:rift_analytics.db";
	public const string _sTempDatabaseUri = "URI=file:rift_analytics_temporary.db";

	/// <summary>
	/// Set by openDatabase and used by most query wrappers; closeDatabase closes it but leaves the
	/// reference in place.
	/// </summary>
	private static IDbConnection m_oDatabaseConnection = null;

	/// <summary>
	/// Filter values written by the setters below. resetFilters sets three of them to empty strings
	/// and leaves m_sUserID as it is.
	/// </summary>
	public static string m_sErrorAmplitudeID;
	public static string m_sGameVersion;
	public static string m_sUserID;
	public static string m_sUserName;
	/// <summary>
	/// Selects the file used by the parameterless openDatabase and by the query helpers that open
	/// their own connection; starts as Global.
	/// </summary>
	[SerializeField]
	private static eDatabaseType m_eType = eDatabaseType.Global;

    /// <summary>
    /// Opens its own connection to the Global file and reports two counts to the Unity console:
    /// matching games and how many of them count as lost.
    /// </summary>
    static void testing()
    {
		IDbConnection dbConnection = new SqliteConnection(getDatabaseUri(eDatabaseType.Global));
		dbConnection.Open();

		// The inner query joins start_nodes to new_sessions and keeps runs that have exactly one
		// joined row. The outer query keeps rows at node 3 or lower, outside the two tutorial
		// scenes and on one fixed version string, and returns one adventurer stats array per user.
		string sGamesLostCommand = "WITH games AS( " +
			"WITH last_times AS( " +
			"SELECT ns.*, MAX(sc.time), sc.* " +
			"FROM start_nodes AS sc " +
			"JOIN new_sessions AS ns ON sc.session_id = ns.entry_id " +
			"GROUP BY ns.run_id " +
			"HAVING COUNT(*) = 1 " +
			") " +
			"SELECT last_times.array_adventurer_stats " +
			"FROM last_times " +
			"JOIN runs ON runs.entry_id = last_times.run_id " +
			"WHERE last_times.node_number <= 3 " +
			"AND last_times.scene_name NOT IN ('scn_moor_tutorial', 'scn_moor_tutorial_2') " +
			"AND last_times.version = 'ds0.6.19239 (0f76eedead)' " +
			"GROUP BY user_id " +
			") " +
			"SELECT * FROM games;";

		IDbCommand oDatabaseCommand = dbConnection.CreateCommand();
		oDatabaseCommand.CommandText = sGamesLostCommand;
		oDatabaseCommand.ExecuteNonQuery();

		IDataReader dataReader = oDatabaseCommand.ExecuteReader();
		int losses = 0;
		int numberOfEntries = 0;
		while (dataReader.Read())
		{
			numberOfEntries++;
			// Column 0 is the array_adventurer_stats text, which DatabaseUtils.fromStringArray
			// parses into AdventurerStat objects.
			AdventurerStat[] aoAdventurerStats =
				DatabaseUtils.fromStringArray<AdventurerStat>(dataReader.GetString(0));

			bool bHasDruid = false;
			foreach (AdventurerStat oAdventurerStat in aoAdventurerStats)
			{
				// Compares against one fixed class ID string; a match sets bHasDruid and stops the
				// scan.
				if (oAdventurerStat.ClassID == "509505a64760f77478fc5934ff8918b4")
				{
					bHasDruid = true;
					break;
				}
			}

			// A game counts as lost when no adventurer matched or when the party has one member.
			// For example, two adventurers with no match is a loss, one matching adventurer is
			// still a loss because Length is 1, and two adventurers with one match is not a loss.
			if(!bHasDruid || aoAdventurerStats.Length == 1)
				losses++;
		}

		Debug.Log(string.Format("[Database] Number of games total: {0}", numberOfEntries));
		Debug.Log(string.Format("[Database] Number of games lost: {0}", losses));
		dbConnection.Close();
	}

	/// <summary>
	/// Unlike the Type setter, this does not call saveDatabaseType.
	/// </summary>
	public static void setDatabaseType(eDatabaseType _type)
	{
		m_eType = _type;
	}

	/// <summary>
	/// Runs at the SubsystemRegistration stage of runtime start-up. A connection left in the static
	/// field from an earlier run is closed and cleared before anything can reuse it.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	static void onLoad()
	{
		if (m_oDatabaseConnection != null)
		{
			m_oDatabaseConnection.Close();
			m_oDatabaseConnection = null;
		}
	}

	/// <summary>
	/// Any value other than Global maps to the temporary file.
	/// </summary>
	public static string getDatabaseUri(eDatabaseType _eType)
	{
		if(_eType == eDatabaseType.Global)
			return _sDatabaseUri;
		else
			return _sTempDatabaseUri;
	}

	public static void setErrorAmplitudeID(string _sValue)
	{
		m_sErrorAmplitudeID = _sValue;
	}

	public static void setGameVersion(string _sValue)
	{
		m_sGameVersion = _sValue;
	}

	public static void setUserID(string _sValue)
	{
		m_sUserID = _sValue;
	}

	public static void setUserName(string _sValue)
	{
		m_sUserName = _sValue;
	}

	public static void resetFilters()
	{
		m_sErrorAmplitudeID = "";
		m_sGameVersion = "";
		m_sUserName = "";
	}

	/// <summary>
	/// The setter also passes the new value to saveDatabaseType, which setDatabaseType skips.
	/// </summary>
	public static eDatabaseType Type
	{
		get { return m_eType; }
		set
		{
			m_eType = value;
			saveDatabaseType(m_eType);
		}
	}


	#region COMMON_METHODS

	public static bool openDatabase()
	{
		return openDatabase(m_eType);
	}

	/// <summary>
	/// On success this replaces m_oDatabaseConnection without closing the previous connection. On
	/// failure it logs the message, returns false and leaves the old reference in place.
	/// </summary>
	public static bool openDatabase(eDatabaseType _eType)
	{
		string sDatabaseUri = getDatabaseUri(_eType);
		// Open a connection to the database.

		try
		{
			AnalyticsUtils.writeToLogs("Trying to open " + sDatabaseUri);
			SqliteConnection oConnection = new SqliteConnection(sDatabaseUri);
			oConnection.Open();
			m_oDatabaseConnection = oConnection;
			AnalyticsUtils.writeToLogs("Database opened succesfully");
		}
		catch (Exception _oException)
		{
			AnalyticsUtils.writeToLogs("Error: " + _oException.Message);
			return false;
		}
		return true;

	}

	/// <summary>
	/// Throws if openDatabase has never succeeded, because the field is then still null.
	/// </summary>
	public static void closeDatabase()
	{
		AnalyticsUtils.writeToLogs("Closing database");
		m_oDatabaseConnection.Close();
	}

	private static void saveDatabaseType(eDatabaseType _type)
	{
	}

	public static void loadDatabaseType()
	{
	}

	#endregion COMMON_METHODS

	/// <summary>
	/// Uses a private connection of its own, not the shared one, so it does not disturb
	/// m_oDatabaseConnection.
	/// </summary>
	public static void deleteAndCreateDatabase(eDatabaseType _eType)
	{
		DebugLog("Connecting to database");
		using (IDbConnection dbConnection = new SqliteConnection(_eType == eDatabaseType.Global? _sDatabaseUri : _sTempDatabaseUri))
		{
			DebugLog("Openning database");
			dbConnection.Open();

			// Existing tables are dropped before the schema is created again, so any data already
			// in the chosen file is lost.
			deleteTables(dbConnection);
			createTables(dbConnection);

			dbConnection.Close();
		}
	}

	/// <summary>
	/// Each entry type creates its own table through an instance's createTable. database_update,
	/// user and run come first, then the event tables.
	/// </summary>
	private static void createTables(IDbConnection dbConnection)
	{
		DebugLog("Creating tables");

		new database_update().createTable(dbConnection);
		new user().createTable(dbConnection);
		new run().createTable(dbConnection);
		new start_node().createTable(dbConnection);
		new start_combat().createTable(dbConnection);
		new start_campfire().createTable(dbConnection);
		new start_store().createTable(dbConnection);
		new end_node().createTable(dbConnection);
		new end_combat().createTable(dbConnection);
		new end_campfire().createTable(dbConnection);
		new end_store().createTable(dbConnection);
		new generate_map().createTable(dbConnection);
		new start_run().createTable(dbConnection);
		new end_run().createTable(dbConnection);
		new select_dialogue_option().createTable(dbConnection);
		new select_skill().createTable(dbConnection);
		new select_equipment().createTable(dbConnection);
		new select_stat().createTable(dbConnection);
		new upgrade_item().createTable(dbConnection);
		new apply_version_change().createTable(dbConnection);
		new new_session().createTable(dbConnection);
		new error().createTable(dbConnection);
		new save_game().createTable(dbConnection);
		new sos_message().createTable(dbConnection);
		new exit_game().createTable(dbConnection);

		DebugLog("Tables created succesfully");
	}

	/// <summary>
	/// Event tables are dropped first. runs, users and database_update, which the queries in this
	/// file join the other tables to by ID, are dropped last.
	/// </summary>
	private static void deleteTables(IDbConnection dbConnection)
	{
		DebugLog("Deleting tables");

		database_entry.dropTable(dbConnection, "start_nodes");
		database_entry.dropTable(dbConnection, "start_combats");
		database_entry.dropTable(dbConnection, "start_campfires");
		database_entry.dropTable(dbConnection, "start_stores");
		database_entry.dropTable(dbConnection, "end_nodes");
		database_entry.dropTable(dbConnection, "end_combats");
		database_entry.dropTable(dbConnection, "end_campfires");
		database_entry.dropTable(dbConnection, "end_stores");
		database_entry.dropTable(dbConnection, "generate_maps");
		database_entry.dropTable(dbConnection, "start_runs");
		database_entry.dropTable(dbConnection, "end_runs");
		database_entry.dropTable(dbConnection, "select_dialogue_options");
		database_entry.dropTable(dbConnection, "select_skills");
		database_entry.dropTable(dbConnection, "select_equipments");
		database_entry.dropTable(dbConnection, "select_stats");
		database_entry.dropTable(dbConnection, "upgrade_items");
		database_entry.dropTable(dbConnection, "apply_version_changes");
		database_entry.dropTable(dbConnection, "new_sessions");
		database_entry.dropTable(dbConnection, "errors");
		database_entry.dropTable(dbConnection, "save_games");
		database_entry.dropTable(dbConnection, "sos_messages");
		database_entry.dropTable(dbConnection, "exit_games");
		database_entry.dropTable(dbConnection, "runs");
		database_entry.dropTable(dbConnection, "users");
		database_entry.dropTable(dbConnection, "database_update");

		DebugLog("Tables deleted succesfully");
	}

	public static void handleData(bool _bIsLocalData, eDatabaseType _eType)
	{
		// Local data comes from the file path given by AmplitudeManager; otherwise the fixed test
		// folder under _sDataPath is used.
		string sPath = _bIsLocalData ? AmplitudeManager.getAnalyticsFilePath() : _sDataPath + "/send_local_data_test";
		handleData(_bIsLocalData, _eType, sPath);
	}

	/// <summary>
	/// This is the method that will read the event raw data from the text assets in the folder
	/// mentioned by the _sPath.
	/// The raw data is then processed to create a database entry which will be later sent to the
	/// database.
	/// </summary>
	public static void handleData(bool _bIsLocalData, eDatabaseType _eType, string _sPath)
	{
		Fragment[] aoEventRawData = null;
		int createdTables = 0;
		// Holds events whose session row was not found during the first pass, with the session
		// GUID used to look them up again in the second pass.
		List<(rift_event oEntry, string sGUID)> aoDelayedEntries = new List<(rift_event oEntry, string sGUID)>();

		if (_bIsLocalData)
		{
			// The overload that takes a path catches exceptions for each input string, so a bad
			// chunk of local data is skipped instead of stopping the import.
			aoEventRawData = getEventRawData(Utils.readFile(_sPath), _bIsLocalData, _sPath);
		}
		else
		{
			string[] asTextAssets = AnalyticsUtils.GetAllJSONFilesContent(_sPath);

			// With no files found, the method returns before any database connection is opened.
			if (Utils.isNullOrEmpty(asTextAssets))
			{
				DebugLog("No text assets found at " + _sPath + ".");
				return;
			}
			aoEventRawData = getEventRawData(asTextAssets, _bIsLocalData);
		}

		// From here on each fragment is one complete event rebuilt from its pieces.
		aoEventRawData = combineFragmentedData(aoEventRawData);

		createdTables = 0;
		float fPercentage = 0f, fChange = 1f / aoEventRawData.Length;
		System.Diagnostics.Stopwatch oStopWatch = new System.Diagnostics.Stopwatch();

		oStopWatch.Start();
		DebugLog("Connecting to database");
		bool bRollBack = false;
		// All inserts share one connection and one transaction, so a failure in either pass can
		// undo the whole import.
		using (IDbConnection dbConnection = new SqliteConnection(_eType == eDatabaseType.Global ? _sDatabaseUri : _sTempDatabaseUri))
		{
			dbConnection.Open();

			try
			{
				using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
				{
					for (int i = 0; i < aoEventRawData.Length; i++)
					{
						Fragment oFragment = aoEventRawData[i];

						if (Utils.isNullOrEmpty(oFragment.Data) && !_bIsLocalData)
							continue;

						// Skips empty data and data that is only "\r", which is what remains of a
						// blank line after splitting CRLF text on "\n".
						if (oFragment.Data == "\r" || Utils.isNullOrEmpty(oFragment.Data))
							continue;

						// The result is null when the event name has no case in
						// createDatabaseEntry or when the entry is not a rift_event; such events
						// are logged and skipped.
						rift_event oEntry = createDatabaseEntry(oFragment.Data, oFragment.EventName) as rift_event;
						if (oEntry == null)
						{
							Deb.logError("[Analytics] Failed when trying to create a MySQLite entry of type " + oFragment.EventName +
								" from : " + oFragment.Data);
							continue;
						}

						oEntry.AmplitudeDate = oFragment.Date;
						oEntry.AmplitudeID = oFragment.InsertID;

						new_session oNewSession = oEntry as new_session;
						// Finds the user by GUID or creates it. Later events from the same user in
						// this import then find the row created here, because the inserts share
						// the transaction.
						user oUser = user.getEntryWithGUID(dbConnection, oEntry.UserGUID);
						if (oUser == null)
						{
							oUser = new user(oEntry.UserGUID, oEntry.SteamNick);
							oUser.createEntry(dbConnection);
						}

						// escapeSqlText doubles single quotes, so the GUID a'b becomes 'a''b'
						// inside the condition.
						string sCondition = "new_sessions.local_generated_guid = '" + escapeSqlText(oEntry.SessionGUID) + "'";
						// A missing run is created with seed 0 and an empty string. A start_run
						// event then overwrites the seed through alterSeed.
						run oRun = run.getEntryWithLocalID(dbConnection, oEntry.RunID, oUser.ID);
						if (oRun == null)
						{
							oRun = new run(oEntry.RunID, 0, "", oUser.ID);
							oRun.createEntry(dbConnection);
						}

						start_run oStartRun = oEntry as start_run;
						if (oStartRun != null)
							oRun.alterSeed(dbConnection, oStartRun.Seed);

						// Any event other than a session needs an existing new_session row with
						// the same GUID. It takes that row's ID, or it is deferred and counted in
						// createdTables.
						if (oNewSession == null)
						{
							new_session[] aoNewSessions =
								DatabaseUtils.getEntriesConditional<new_session>(dbConnection, sCondition);

							if (aoNewSessions.Length == 0)
							{
								createdTables++;
								aoDelayedEntries.Add((oEntry, oEntry.SessionGUID));
								continue;
							}
							else
							{
								oNewSession = aoNewSessions[0];
								oEntry.SessionGUID = oNewSession.SessionGUID;
								oEntry.Session_id = oNewSession.ID;
							}
						}
						else
						{
							// A session event is bound to the run found above, and its Session_id
							// is set to -1.
							oNewSession.Run_id = oRun.ID;
							oNewSession.Session_id = -1;
						}

						// A single failed insert stops the loop; the rollback below then undoes
						// every insert made so far.
						if (!oEntry.createEntry(dbConnection))
						{
							DebugLog("Error when trying to add an entry to the database. Process aborted.");
							bRollBack = true;
							break;
						}
					}

					// Returning here also skips the database_update record, so a failed import
					// leaves no timestamp.
					if (bRollBack)
					{
						dbTransaction.Rollback();
						dbConnection.Close();
						DebugLog("All commands to database reverted.");
						return;
					}

					// Second pass: sessions inserted during the first pass are visible now.
					// Deferred events that still have no matching session are dropped without
					// logging.
					oStopWatch.Restart();
					fPercentage = 0f; fChange = 1f / aoDelayedEntries.Count;
					for (int i = 0; i < aoDelayedEntries.Count; i++)
					{
						var oEntry = aoDelayedEntries[i].oEntry;
						var sGUID = aoDelayedEntries[i].sGUID;

						string sCondition = "new_sessions.local_generated_guid = '" + escapeSqlText(sGUID) + "'";

						new_session[] aoNewSessions =
								DatabaseUtils.getEntriesConditional<new_session>(dbConnection, sCondition);

						if (aoNewSessions.Length == 0)
						{
							continue;
						}
						else
						{
							oEntry.Session_id = aoNewSessions[0].ID;
						}

						if (!oEntry.createEntry(dbConnection))
						{
							DebugLog("Error when trying to add an entry to the database. Process aborted.");
							bRollBack = true;
							break;
						}

						fPercentage += fChange;
					}

					if (bRollBack)
					{
						dbTransaction.Rollback();
						dbConnection.Close();
						DebugLog("All commands to database reverted.");
						return;
					}

					// Records the import time inside the same transaction just before the commit,
					// so it appears only when the data does.
					database_update oUpdate = new database_update(DateTime.Now);
					oUpdate.createEntry(dbConnection, dbTransaction);

					dbTransaction.Commit();
				}

				DebugLog("Data added to database succesfully");
			}
			catch (Exception _oException)
			{
				// Exceptions are only logged. The transaction's using block has already ended
				// without a commit, so nothing from this import is kept.
				DebugLog("[Database] Error when processing data. Message: " + _oException.Message);
			}
			oStopWatch.Stop();

			dbConnection.Close();
		}
	}

	/// <summary>
	/// Used for converting TextAssets into Fragment objects.
	/// </summary>
	private static Fragment[] getEventRawData(string[] _aoTextAssets, bool _bIsLocalData)
	{
		// Splits each string on "\n" and turns every non-empty line into a Fragment. Fragments
		// whose ID is "error" are dropped.
		List<Fragment> aoData = new List<Fragment>();

		float fPercentage = 0f, fChange = 1f / _aoTextAssets.Length;

		for (int i = 0; i < _aoTextAssets.Length; i++)
		{
			string[] asData = _aoTextAssets[i].Split("\n");

			foreach (string sData in asData)
			{
				if (Utils.isNullOrEmpty(sData))
					continue;

				Fragment oFragment = new Fragment(sData, _bIsLocalData);

				if (oFragment.ID != "error")
				{
					aoData.Add(oFragment);
				}
			}
		}

		return aoData.ToArray();
	}

	/// <summary>
	/// Used for converting TextAssets into Fragment objects.
	/// </summary>
	private static Fragment[] getEventRawData(string[] _asData, bool _bIsLocalData, string _sPath)
	{
		// Same as the overload above, except that an exception while handling one input string
		// drops the rest of that string and moves on to the next one.
		List<Fragment> aoData = new List<Fragment>();

		float fPercentage = 0f, fChange = 1f / _asData.Length;

		for (int i = 0; i < _asData.Length; i++)
		{
			try
			{
				string[] asData = _asData[i].Split("\n");

				foreach (string sData in asData)
				{
					if (Utils.isNullOrEmpty(sData))
						continue;

					Fragment oFragment = new Fragment(sData, _bIsLocalData);

					if (oFragment.ID != "error")
					{
						aoData.Add(oFragment);
					}
				}
			}
			catch
			{
				
			}
		}

		return aoData.ToArray();
	}

	/// <summary>
	/// Copies each fragment with the (true, true) constructor and groups the copies by ID. It keeps
	/// only groups that isDataValid accepts, merges each group into one fragment and calls
	/// correctFragment on every result.
	/// </summary>
	private static Fragment[] combineFragmentedData(Fragment[] _aoEventRawData)
	{
		Dictionary<string, List<Fragment>> doFragmented = new Dictionary<string, List<Fragment>>();
		List<Fragment> aoCorrectData = new List<Fragment>();

		float fPercentage = 0f, fChange = 1f/ _aoEventRawData.Length;
		for (int i = 0; i < _aoEventRawData.Length; i++)
		{
			Fragment oFragment = new Fragment(_aoEventRawData[i], true, true);
			if (doFragmented.ContainsKey(oFragment.ID))
			{
				doFragmented[oFragment.ID].Add(oFragment);
			}
			else
			{
				doFragmented.Add(oFragment.ID, new List<Fragment>() { oFragment });
			}
		}

		fPercentage = 0f; fChange = 1f / doFragmented.Keys.Count;
		foreach (KeyValuePair<string, List<Fragment>> aoFragments in doFragmented)
		{
			List<Fragment> aoFragmentsList = aoFragments.Value;
			if (isDataValid(aoFragmentsList.ToArray()))
				aoCorrectData.Add(getDataFromFragments(aoFragmentsList.ToArray()));
		}

		foreach (var oFragment in aoCorrectData)
		{
			oFragment.correctFragment();
		}

		return aoCorrectData.ToArray();
	}

	/// <summary>
	/// A group is complete when some fragment's Index equals the negated group size minus one; a
	/// negative index marks the last piece. For example, indexes 0, 1 and -2 give -(-2) = 2 = 3 -
	/// 1, so the group is accepted. A single fragment with index 0 also passes, since -0 = 0.
	/// </summary>
	private static bool isDataValid(Fragment[] _aoFragments)
	{
		for (int i = 0; i < _aoFragments.Length; i++)
		{
			if (-_aoFragments[i].Index == _aoFragments.Length - 1)
				return true;
		}

		return false;
	}

	private static Fragment getDataFromFragments(Fragment[] _aoFragments)
	{
		// The result starts as a (false, false) copy of the first fragment, and its data is then
		// filled in by combineData.
		Fragment oFinalFragment = new Fragment(_aoFragments[0], false, false);

		if (_aoFragments.Length == 1)
		{
			oFinalFragment.combineData(_aoFragments[0].Data);
			return oFinalFragment;
		}

		int iCurrentIndex = -1;
		// Appends data in order of absolute index from 0 up, whatever the order in the array.
		// Pieces with indexes 1, -2 and 0 are appended as 0, 1, 2. The last step, at Length,
		// normally matches nothing.
		while (iCurrentIndex < _aoFragments.Length)
		{
			iCurrentIndex++;
			foreach (Fragment oFragment in _aoFragments)
			{
				if (iCurrentIndex == Mathf.Abs(oFragment.Index))
				{
					oFinalFragment.combineData(oFragment.Data);
					break;
				}
			}
		}

		return oFinalFragment;
	}

	public static IDbConnection DatabaseConnection
	{
		get { return m_oDatabaseConnection; }
	}

	/// <summary>
	/// Maps an event name to that type's deserialize method. Names without a case, including
	/// database_update, user and run, return null.
	/// </summary>
	private static database_entry createDatabaseEntry(string _sRawData, string _sEventName)
	{
		switch (_sEventName)
		{
			case "start_combat":
				return start_combat.deserialize(_sRawData);
			case "start_campfire":
				return start_campfire.deserialize(_sRawData);
			case "start_store":
				return start_store.deserialize(_sRawData);
			case "start_node":
				return start_node.deserialize(_sRawData);
			case "end_node":
				return end_node.deserialize(_sRawData);
			case "end_combat":
				return end_combat.deserialize(_sRawData);
			case "end_campfire":
				return end_campfire.deserialize(_sRawData);
			case "end_store":
				return end_store.deserialize(_sRawData);
			case "generate_map":
				return generate_map.deserialize(_sRawData);
			case "start_run":
				return start_run.deserialize(_sRawData);
			case "end_run":
				return end_run.deserialize(_sRawData);
			case "select_dialogue_option":
				return select_dialogue_option.deserialize(_sRawData);
			case "select_skill":
				return select_skill.deserialize(_sRawData);
			case "select_stat":
				return select_stat.deserialize(_sRawData);
			case "select_equipment":
				return select_equipment.deserialize(_sRawData);
			case "upgrade_item":
				return upgrade_item.deserialize(_sRawData);
			case "apply_version_change":
				return apply_version_change.deserialize(_sRawData);
			case "new_session":
				return new_session.deserialize(_sRawData);
			case "error":
				return error.deserialize(_sRawData);
			case "save_game":
				return save_game.deserialize(_sRawData);
			case "sos_message":
				return sos_message.deserialize(_sRawData);
			case "exit_game":
				return exit_game.deserialize(_sRawData);
			default:
				return null;
		}
	}

	/// <summary>
	/// Opens and closes the shared connection itself. It returns the last row in result order among
	/// the run's generate_maps rows whose time is below _sTime, or null when there are none. _sTime
	/// is placed into the SQL as given.
	/// </summary>
	public static generate_map getLastMapGenerated(string _sTime, run _oRun)
	{
		string sCondition = "SELECT * FROM generate_maps " +
			"JOIN new_sessions ON new_sessions.entry_id = generate_maps.session_id " +
			"JOIN runs ON runs.entry_id = new_sessions.run_id " +
			string.Format("WHERE runs.entry_id = {0} ", _oRun.ID) +
			"AND generate_maps.time < " + _sTime;

		MySQLiteManager.openDatabase(m_eType);

		generate_map[] aoNodes = DatabaseUtils.getEntries<generate_map>(sCondition);

		MySQLiteManager.closeDatabase();

		if (aoNodes.Length == 0) return null;

		return aoNodes[aoNodes.Length - 1];
	}

	/// <summary>
	/// Joins errors through sessions and runs to users. The first filter adds WHERE and the second
	/// adds AND, or WHERE if no version was given; both values are quote-escaped.
	/// </summary>
	public static error[] getErrors(string _sVersion, string _sSteamName)
	{
		string sCondition = "SELECT * FROM errors " +
			"INNER JOIN new_sessions ON errors.session_id = new_sessions.entry_id " + 
			"INNER JOIN runs ON new_sessions.run_id = runs.entry_id " +
			"INNER JOIN users ON runs.user_id = users.entry_id";

		if (!Utils.isNullOrEmpty(_sVersion))
			sCondition += " WHERE errors.version = '" + escapeSqlText(_sVersion) + "'";

		if (!Utils.isNullOrEmpty(_sSteamName))
			sCondition += (Utils.isNullOrEmpty(_sVersion) ? " WHERE" : " AND") +
				" users.steam_name = '" + escapeSqlText(_sSteamName) + "'";

		MySQLiteManager.openDatabase(m_eType);

		error[] aoErrors = DatabaseUtils.getEntries<error>(sCondition);

		MySQLiteManager.closeDatabase();

		return aoErrors;
	}

	/// <summary>
	/// Opens and closes the connection itself, unlike the wrappers below, which pass on whatever
	/// m_oDatabaseConnection currently holds.
	/// </summary>
	public static T[] getAllEntries<T>() where T : database_entry, new()
	{
        openDatabase(m_eType);

		var aoEntries = DatabaseUtils.getEntriesConditional<T>(m_oDatabaseConnection, "", "");
		closeDatabase();

		return aoEntries;
	}

    /// <summary>
    /// Needs a prior successful openDatabase, because it uses the shared connection as it is.
    /// </summary>
    public static T[] getEntriesConditional<T>(string _sCondition) where T : database_entry, new()
    {
        return DatabaseUtils.getEntriesConditional<T>(m_oDatabaseConnection, "", _sCondition);
    }

    public static T[] getEntries<T>(string _sFrom, string _sCondition) where T : database_entry, new()
    {
        return DatabaseUtils.getEntriesConditional<T>(m_oDatabaseConnection, _sFrom, _sCondition);
    }

    public static (T, Q)[] getEntriesConditional<T, Q>(string _sFrom, string _sCondition)
        where T : database_entry, new() where Q : database_entry, new()
    {
        return DatabaseUtils.getEntriesConditional<T, Q>(m_oDatabaseConnection, _sFrom, _sCondition);
    }

	public static int getTableCount<T>() where T : database_entry, new()
	{
		return DatabaseUtils.getTableCountConditional<T>("", "");
	}

    public static int getTableCountConditional<T>(string _sFrom, string _sCondition) where T : database_entry, new()
    {
		return DatabaseUtils.getTableCountConditional<T>(_sFrom, _sCondition);
    }

	public static T[] getFromRun<T>(rift_event _oEntry) where T : rift_event, new()
	{
		return DatabaseUtils.getFromRun<T>(_oEntry);
    }

	public static T[] getFromRun<T>(int _iRunID) where T : rift_event, new()
	{
		return DatabaseUtils.getFromRun<T>(m_oDatabaseConnection, _iRunID);
    }

	public static T[] getFromUser<T>(int _iRunID) where T : database_entry, new()
	{
        return DatabaseUtils.getFromUser<T>(m_oDatabaseConnection, _iRunID);
    }

	public static int getTableCountFromRun<T>(int _iRunID) where T : database_entry, new()
	{
		return DatabaseUtils.getTableCountFromRun<T>(_iRunID);
    }

	public static run getRun(rift_event _oEntry)
	{
		return DatabaseUtils.getRun(_oEntry);
    }

	public static user getUser(int _iUserID)
	{
		return DatabaseUtils.getUser(_iUserID);
	}

	/// <summary>
	/// Keeps the shared connection open only while the six counts are built into one multi-line
	/// message.
	/// </summary>
	public static void debugStats(string _sVersion)
	{
		openDatabase(m_eType);

		string sTemp = "";
		sTemp += string.Format("Number of players: {0}\n", DatabaseUtils.getTotalPlayers(_sVersion));
		sTemp += string.Format("Numbers of runs played: {0}\n", DatabaseUtils.getNumberOfRunsPlayed(_sVersion));
		sTemp += string.Format("Numbers of Heroes dead: {0}\n", DatabaseUtils.getNumbersOfHeroesDead(_sVersion));
		sTemp += string.Format("Numbers of Boss attempts: {0}\n", DatabaseUtils.getFirstBossAttempts(_sVersion));
		sTemp += string.Format("Numbers of Druid unlocked: {0}\n", DatabaseUtils.getNumberOfDruidsUnlocked(_sVersion));
		sTemp += string.Format("Numbers of runs completed: {0}", DatabaseUtils.getNumberOfRunsCompleted(_sVersion));

		DebugLog(sTemp);
		closeDatabase();
	}

	public static void debugStatErrors(string _sVersion)
	{
		openDatabase(m_eType);
		DebugLog(string.Format("", _sVersion) +
			string.Format("Number of players: {0}\n", DatabaseUtils.getTotalPlayers(_sVersion)) +
			string.Format("Numbers of runs played: {0}\n", DatabaseUtils.getTotalRuns(_sVersion)) +
			string.Format("Numbers of errors: {0}", DatabaseUtils.getTotalErrors(_sVersion)));
		closeDatabase();
	}

	public static void debugErrors(string _sVersion)
	{
		openDatabase(m_eType);
		DebugLog(DatabaseUtils.getErrors(_sVersion));
		closeDatabase();
	}

	public static void debugErrorsController(string _sVersion)
	{
		openDatabase(m_eType);
		DebugLog(DatabaseUtils.getTestErrors(_sVersion));
		closeDatabase();
	}

	/// <summary>
	/// Doubles every single quote so that a value can sit inside a quoted SQL literal; null is
	/// returned unchanged.
	/// </summary>
	private static string escapeSqlText(string _sValue)
	{
		return _sValue == null ? null : _sValue.Replace("'", "''");
	}

	/// <summary>
	/// Sends each message to both the Unity console and the analytics log file.
	/// </summary>
	private static void DebugLog(string _sText)
	{
		Debug.Log(_sText);
		RiftAnalytics.AnalyticsUtils.writeToLogs(_sText);
	}
}
