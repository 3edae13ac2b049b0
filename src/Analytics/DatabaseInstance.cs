using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using RiftAnalytics;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine;
using UObject = UnityEngine.Object;
using Array = System.Array;
using System.Data.Common;
using Sirenix.OdinInspector;



/// <summary>
/// A class containing the methods used to operate with a SQLite database
/// </summary>
public static class DatabaseUtils
{
    /// <summary>
    /// Converst a boolean represented as and integer to a string
    /// </summary>
    /// <param name="_bValue">The boolean</param>
    /// <returns>A string with the value 1 or 0</returns>
    public static string toString(this bool _bValue)
    {
        // Produces "1" or "0", the same encoding as toInt and fromInt.
        int n = _bValue ? 1 : 0;
        return n.ToString();
    }

    /// <summary>
    /// Converts an integer into a boolean
    /// </summary>
    /// <param name="_iValue">The number</param>
    /// <returns>True if the value is 1</returns>
    public static bool fromInt(this int _iValue)
    {
        // Only 1 maps to true, so 2 or -1 give false.
        return _iValue == 1;
    }

    /// <summary>
    /// Converst ab boolean represented as an integer 
    /// </summary>
    /// <param name="_iValue">The boolean</param>
    /// <returns>An integer with the value 1 or 0</returns>
    public static int toInt(this bool _iValue)
    {
        if (_iValue)
            return 1;
        return 0;
    }

    /// <summary>
    /// Converts a double value to a string replacing the comma for a dot
    /// </summary>
    /// <param name="_oValue">The double</param>
    /// <returns>A string</returns>
    public static string toString(this double _oValue)
    {
        // ToString follows the current culture. Where the decimal mark is a comma, 1.5 prints as
        // "1,5" and is turned into "1.5".
        return _oValue.ToString().Replace(',', '.');
    }

    /// <summary>
    /// Converts a string into a double replacing the dot character for a comma
    /// </summary>
    /// <param name="_oValue">The string</param>
    /// <returns>A double</returns>
    public static double toDouble(this string _oValue)
    {
        // Both marks are accepted, so "1,5" and "1.5" both parse to 1.5 under the invariant
        // culture.
        return Double.Parse(_oValue.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Converts an array of T objects into a serialized string
    /// </summary>
    /// <typeparam name="T">The generic type of the objects within the array</typeparam>
    /// <param name="_aoArray">The array of objects</param>
    /// <returns>The serialized string</returns>
    public static string toStringArray<T>(this T[] _aoArray)
    {
        // Null and empty arrays both give "" with no type header, and fromStringArray turns ""
        // back into an empty array.
        if (_aoArray == null || _aoArray.Length == 0)
            return "";

        string sContent = "";
        Type oType = typeof(T);
        //Check if the type is one of the base types that don't need to be serialized to JSON format
        bool bIsDirectSerializationType =
            oType == typeof(string)
        || oType == typeof(int)
            || oType == typeof(bool)
            || oType == typeof(float)
            || oType == typeof(double);

        //Serialize it in a format that it is easier to deserialize to the original type
        //Writes the type in the first position
        if (bIsDirectSerializationType)
            sContent += oType.ToString() + "|";

        for (int i = 0; i < _aoArray.Length; i++)
        {
            if (i > 0)
                sContent += "|";
            T tValue = _aoArray[i];
            string sValue = "";
            // Direct values use their default ToString. Bools become "True" or "False", which
            // bool.Parse accepts, and floats and doubles follow the current culture.
            if (bIsDirectSerializationType)
                sValue += _aoArray[i];
            else
                sValue += JSONSerializationManager.serialize(tValue, false) ?? "";

            //Swaps the character ' so it can be parsed better by the database
            sValue = sValue.Replace('"', '\'');

            sContent += sValue;
        }

        return sContent;
    }

    /// <summary>
    /// Converts the serialized string into a array of objects of the T type
    /// </summary>
    /// <typeparam name="T">The generic type of the data within the string to deserialize</typeparam>
    /// <param name="_sSerializedValue">The serialized string</param>
    /// <returns>The deserialized array, if something is wrong it returns an empty array</returns>
    public static T[] fromStringArray<T>(this string _sSerializedValue)
    {
        if (_sSerializedValue == null || _sSerializedValue.Length == 0)
            return new T[0];

        //Break the serialized string into a string[] that represents the types of each element
        string[] aValueLocation = _sSerializedValue.Split('|');

        //See what type the first value of the array is
        Type _oLocalType = null;

        if ((aValueLocation[0] == typeof(string).ToString()))
        {
            _oLocalType = typeof(string);
        }
        else if ((aValueLocation[0] == typeof(int).ToString()))
        {
            _oLocalType = typeof(int);
        }
        else if ((aValueLocation[0] == typeof(bool).ToString()))
        {
            _oLocalType = typeof(bool);
        }
        else if ((aValueLocation[0] == typeof(float).ToString()))
        {
            _oLocalType = typeof(float);
        }
        else if ((aValueLocation[0] == typeof(double).ToString()))
        {
            _oLocalType = typeof(double);
        }

        //If is it on of the preset types deserialize it 
        if (_oLocalType != null)
        {
            //Remove the first element of the array because it is not part of the data, it is just the declaration of the data
            Array.Copy(aValueLocation, 1, aValueLocation, 0, aValueLocation.Length - 1);
            // Together with the copy above, this shifts every piece one slot left and drops the
            // last slot, removing the header. Example: {"System.Int32","3","5"} becomes {"3","5"}.
            Array.Resize(ref aValueLocation, aValueLocation.Length - 1);
            // The header chooses the parser, not T. If the two differ, the as cast yields null
            // instead of an array.
            if (_oLocalType == typeof(string))
            {
                return aValueLocation as T[];
            }
            else if (_oLocalType == typeof(int))
            {

                return fromStringArrayToInt(aValueLocation) as T[];
            }
            else if (_oLocalType == typeof(bool))
            {
                return fromStringArrayToBool(aValueLocation) as T[];
            }
            else if (_oLocalType == typeof(float))
            {
                return fromStringArrayToFloat(aValueLocation) as T[];
            }
            else if (_oLocalType == typeof(double))
            {
                return fromStringArrayToDouble(aValueLocation) as T[];
            }
            return new T[0];
        }
        else //If is a more custom object use the JSON deserialize to convert it to an object of the original type
        {
            // With no recognized header, every piece, including the first, is the JSON of one
            // element.
            T[] aObjects = new T[aValueLocation.Length];

            //Convert the symbol back into " so the object can be deserialized correctly
            for (int i = 0; i < aValueLocation.Length; i++)
                aObjects[i] = JSONSerializationManager.deserialize<T>(aValueLocation[i].Replace('\'', '"'));

            return aObjects;
        }
    }

    /// <summary>
    /// Converts a string array into an int array
    /// </summary>
    /// <param name="_values">The string array</param>
    /// <returns>The int array</returns>
    private static int[] fromStringArrayToInt(this string[] _values)
    {
        int[] aiValues = new int[_values.Length];
        for (int i = 0; i < _values.Length; i++)
            aiValues[i] = Int32.Parse(_values[i]);
        return aiValues;
    }

    /// <summary>
    ///  Converts a string array into a float array
    /// </summary>
    /// <param name="_values">The array to convert</param>
    /// <returns>The float array</returns>
    private static float[] fromStringArrayToFloat(this string[] _values)
    {
        float[] afValues = new float[_values.Length];
        for (int i = 0; i < _values.Length; i++)
            afValues[i] = float.Parse(_values[i]);
        return afValues;
    }

    /// <summary>
    /// Converts a string array into a double array
    /// </summary>
    /// <param name="_values">The array to convert</param>
    /// <returns>The double array</returns>
    private static double[] fromStringArrayToDouble(this string[] _values)
    {
        double[] afValues = new double[_values.Length];
        for (int i = 0; i < _values.Length; i++)
            afValues[i] = double.Parse(_values[i]);
        return afValues;
    }

    /// <summary>
    /// Converts a string array into a boolean array
    /// </summary>
    /// <param name="_values">The array to convert</param>
    /// <returns>The boolean array</returns>
    private static bool[] fromStringArrayToBool(this string[] _values)
    {
        bool[] abValues = new bool[_values.Length];
        for (int i = 0; i < _values.Length; i++)
            abValues[i] = bool.Parse(_values[i]);
        return abValues;
    }

    /// <summary>
    /// Serializes an object of the input type into a string
    /// </summary>
    /// <typeparam name="T">The generic type of the object to deserialize</typeparam>
    /// <param name="_oObject">The object to serialize</param>
    /// <returns>The serialized object in a string format</returns>
    public static string toString<T>(this T _oObject)
    {
        // For a bool or double argument the non-generic toString overloads are preferred, so this
        // JSON path only runs for other types.
        return JSONSerializationManager.serialize(_oObject, false);
    }

    /// <summary>
    /// Converts an array of actions into its serialized format
    /// </summary>
    /// <param name="_aoActions">The array of actions</param>
    /// <returns>A string containing the serialized data from all the actions</returns>
    public static string toStringArray(this RiftAnalytics.Action[] _aoActions)
    {
        if (Utils.isNullOrEmpty(_aoActions))
            return "";

        string sContent = "";
        for (int i = 0; i < _aoActions.Length; i++)
        {
            RiftAnalytics.Action oAction = _aoActions[i];
            if (i > 0)
                sContent += "|";
            // Each action adds two pieces, its full type name and its JSON, so n actions give 2n
            // pieces.
            sContent += $"{oAction.GetType()}|{JSONSerializationManager.serialize(oAction, false)}";
        }

        //Swaps the character ' c# doesn't like the " char
        sContent = sContent.Replace('"', '\'');

        return sContent;
    }

    /// <summary>
    /// Converts a serialized string into a array of Actions
    /// </summary>
    /// <param name="_sSerializedValue">The string to deserialize</param>
    /// <returns>An array of actions, if the input is invalid an empty array will be returned</returns>
    public static RiftAnalytics.Action[] fromStringArray(this string _sSerializedValue)
    {
        if (_sSerializedValue == null || _sSerializedValue.Length == 0)
            return new RiftAnalytics.Action[0];

        string[] aValueLocation = _sSerializedValue.Split('|');
        // Pieces are read in pairs, so an odd leftover piece is ignored. Example: three pieces
        // give one action.
        RiftAnalytics.Action[] aoActions = new RiftAnalytics.Action[aValueLocation.Length / 2];

        int iCurrentValue = 0;
        for (int i = 0; i < aoActions.Length; i++)
        {
            string sType = aValueLocation[iCurrentValue];
            string sSerializedData = aValueLocation[iCurrentValue + 1];
            // Split('.')[1] keeps the text between the first and second dot of the type name. That
            // text must equal one of the case labels in deserializeAction.
            aoActions[i] = deserializeAction(sType.Split('.')[1], sSerializedData.Replace('\'', '"'));
            iCurrentValue += 2;
        }

        return aoActions;
    }

    /// <summary>
    /// Deserializes a RiftAnalytics.Action
    /// </summary>
    /// <param name="_sType">The name of the Action's class</param>
    /// <param name="_sSerializedData">The serialized string</param>
    /// <returns>An Action or null if something wenet wront or the names dont match</returns>
    private static RiftAnalytics.Action deserializeAction(string _sType, string _sSerializedData)
    {
        switch (_sType)
        {
            case "AddIntermediatePointAction":
                return JSONSerializationManager.deserialize<AddIntermediatePointAction>(_sSerializedData);
            case "CancelMovementAction":
                return JSONSerializationManager.deserialize<CancelMovementAction>(_sSerializedData);
            case "CancelSkillAction":
                return JSONSerializationManager.deserialize<CancelSkillAction>(_sSerializedData);
            case "ConfirmSkillTargetAction":
                return JSONSerializationManager.deserialize<ConfirmSkillTargetAction>(_sSerializedData);
            case "EndTurnAction":
                return JSONSerializationManager.deserialize<EndTurnAction>(_sSerializedData);
            case "PerformMovementToLocationAction":
                return JSONSerializationManager.deserialize<PerformMovementToLocationAction>(_sSerializedData);
            case "SelectCustomAttackPosition":
                return JSONSerializationManager.deserialize<SelectCustomAttackPosition>(_sSerializedData);
            case "SelectEntity":
                return JSONSerializationManager.deserialize<SelectEntity>(_sSerializedData);
            case "SelectGameEntityTargetAction":
                return JSONSerializationManager.deserialize<SelectGameEntityTargetAction>(_sSerializedData);
            case "SelectSegmentAction":
                return JSONSerializationManager.deserialize<SelectSegmentAction>(_sSerializedData);
            case "SelectSkillAction":
                return JSONSerializationManager.deserialize<SelectSkillAction>(_sSerializedData);
        }
        // An unknown name gives null, and that null stays in the array returned by
        // fromStringArray.
        return null;
    }


    public static (start_combat, end_combat)[] getCombatNodePairEntriesEndCombat(this run _oRunEntry)
    {
        string sFrom = "start_combats,end_combats,runs,new_sessions";
        string sWhere =
            $"start_combats.session_id = end_combats.session_id AND " +
            $"start_combats.node_number = end_combats.node_number AND " +
            $"new_sessions.entry_id = start_combats.session_id AND " +
            $"new_sessions.run_id = {_oRunEntry.ID} AND " +
            $"runs.entry_id = {_oRunEntry.ID}";
        // runs is filtered to one row by entry_id, so listing it in FROM does not multiply the
        // pairs. Several end_combats for one start_combat give several pairs.
        var endCombatTuple = MySQLiteManager.getEntriesConditional<start_combat, end_combat>(sFrom, sWhere);

        return endCombatTuple;
    }

    public static (start_combat, end_node)[] getCombatNodePairEntriesEndNode(this run _oRunEntry)
    {
        string sFrom = "start_combats,end_nodes,runs,new_sessions";
        string sWhere =
            $"start_combats.session_id = end_nodes.session_id AND " +
            $"start_combats.node_number = end_nodes.node_number AND " +
            $"new_sessions.entry_id = start_combats.session_id AND " +
            $"new_sessions.run_id = {_oRunEntry.ID} AND " +
            $"runs.entry_id = {_oRunEntry.ID}";
        // Same pairing as getCombatNodePairEntriesEndCombat, against end_nodes.
        var endCombatTuple = MySQLiteManager.getEntriesConditional<start_combat, end_node>(sFrom, sWhere);

        return endCombatTuple;
    }

    public static (start_campfire, end_campfire)[] getCampfireNodePairEntries(this run _oRunEntry)
    {
        string sFrom = "start_campfires,end_campfires,runs,new_sessions";
        string sWhere =
            "start_campfires.session_id = end_campfires.session_id AND " +
            $"new_sessions.entry_id = start_campfires.session_id AND " +
            $"new_sessions.run_id = {_oRunEntry.ID} AND " +
            $"runs.entry_id = {_oRunEntry.ID} AND " +
            "start_campfires.node_number = end_campfires.node_number";
        // Campfires are paired on session and node number, the same way as combats.
        var endCampfireTuple = MySQLiteManager.getEntriesConditional<start_campfire, end_campfire>(sFrom, sWhere);

        return endCampfireTuple;
    }

    /// <summary>
    /// Returns an array of rift events sorted by time
    /// </summary>
    /// <param name="_iRunID">The ID of the run entry</param>
    /// <returns>An array of rift events ordered by time</returns>
    public static rift_event[] getAllEvents(int _iRunID)
    {
        List<rift_event> lAllEvents = new List<rift_event>();
        //Get all the rift_events types
        lAllEvents.AddRange(MySQLiteManager.getFromRun<start_node>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<start_combat>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<start_campfire>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<start_store>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<end_node>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<end_combat>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<end_campfire>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<end_store>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<generate_map>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<start_run>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<end_run>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<select_dialogue_option>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<upgrade_item>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<apply_version_change>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<error>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<save_game>(_iRunID));
        lAllEvents.AddRange(MySQLiteManager.getFromRun<sos_message>(_iRunID));

        // Entries are grouped by type in the order added here, not by time. getAllEventsCorrected
        // sorts them itself.
        return lAllEvents.ToArray();
    }

    /// <summary>
    /// Gets an ordered list of the last events that happened before the given one
    /// </summary>
    /// <typeparam name="T">The type of the base type to obtain</typeparam>
    /// <param name="_oEvent">The event from where to query</param>
    /// <returns>An ordered list by time of the last events</returns>
    public static T[] getAllEventsCorrected<T>(rift_event _oEvent) where T : rift_event
    {
        run _oRunEntry = MySQLiteManager.getRun(_oEvent);
        rift_event[] aoAllEntriesOrdered =
            getAllEvents(_oRunEntry.ID).OrderBy(oEvent => oEvent.Time).ToArray();

        List<T> _oTsEvents = new List<T>();
        save_game[] _aoGameSaveEvents = MySQLiteManager.getFromUser<save_game>(_oRunEntry.ID);
        new_session _oLastSession = MySQLiteManager.getFromUser<new_session>(_oRunEntry.ID)[0];
        save_game _oLastSaveGameEntry = getLastSaveGameEventForSession(_aoGameSaveEvents, _oLastSession.ID);
        bool bFirstEntry = true;


        // Walks from the newest event back to the oldest, so session starts are crossed in reverse
        // order.
        for (int i = aoAllEntriesOrdered.Length - 1; i >= 0; i--)
        {
            rift_event oCurrentEntry = aoAllEntriesOrdered[i];

            // When T is rift_event every type is kept. Otherwise only entries whose exact runtime
            // type is T pass, not subclasses.
            if (typeof(T) != typeof(rift_event) && typeof(T) != oCurrentEntry.GetType())
                continue;

            bool bNotSaveGame = !_aoGameSaveEvents.Contains(oCurrentEntry);
            bool bPastEvent = oCurrentEntry.Time > _oEvent.Time;

            // Save game entries are always left out, as are entries later than _oEvent. An entry
            // with the same Time as _oEvent is kept.
            if (!bNotSaveGame || bPastEvent)
                continue;

            // Passing the start time of the current session switches to the session this entry
            // belongs to and to that session's last save.
            if ((oCurrentEntry.Time < _oLastSession.Time))
            {
                _oLastSession = MySQLiteManager.getEntriesConditional<new_session>($"new_sessions.entry_id = {oCurrentEntry.SessionGUID}")[0];
                _oLastSaveGameEntry = getLastSaveGameEventForSession(_aoGameSaveEvents, _oLastSession.ID);
                bFirstEntry = false;
            }

            //If is the first entry no need to check the last save game time
            if ((bFirstEntry || _oLastSaveGameEntry == null || !(oCurrentEntry.Time > _oLastSaveGameEntry.Time)))
            {
                _oTsEvents.Add(oCurrentEntry as T);
                // start_run ends the walk, so nothing older is collected. This only happens when T
                // lets start_run through.
                if (oCurrentEntry is start_run)
                    break;
            }
        }

        //Order the list by time
        List<T> lEventsOrdered = _oTsEvents.OrderBy(oEvent => oEvent.Time).ToList();
        return lEventsOrdered.ToArray();
    }

    /// <summary>
    /// Gets the last save game event for the specified session
    /// </summary>
    /// <param name="_aoEvents">The array of all events</param>
    /// <param name="_iSessionID">The ID of the session from which we want to obtain the event</param>
    /// <returns>A save game entry</returns>
    public static save_game getLastSaveGameEventForSession(save_game[] _aoEvents, int _iSessionID)
    {
        save_game _oSaveGameEvent = null;
        float fLargestTime = 0;
        foreach (save_game oEvent in _aoEvents)
        {
            if (oEvent.Session_id != _iSessionID)
                continue;
            // Only strictly smaller times are skipped, so on equal times the later entry in the
            // array wins. Because fLargestTime starts at 0, an entry with a negative Time is never
            // chosen.
            if (oEvent.Time < fLargestTime)
                continue;

            _oSaveGameEvent = oEvent;
            fLargestTime = _oSaveGameEvent.Time;
        }

        // Null when no save_game belongs to the session.
        return _oSaveGameEvent;
    }

    /// <summary>
    /// Gets the skills that the character has unlocked at the given point, currently always empty
    /// </summary>
    /// <param name="_oData">The run entry</param>
    /// <param name="_oStat">The character stat from which to acquire the skills</param>
    /// <param name="_oFinishEvent">The event up to which the skills are gathered</param>
    /// <returns>An array of skill Ids</returns>
    public static string[] getSkillsGained(run _oData, AdventurerStat _oStat, rift_event _oFinishEvent)
    {
        List<string> _l = new List<string>();

        return _l.ToArray();
    }

    /// <summary>
    /// Gets the run data from the row specified by the entry
    /// </summary>
    /// <param name="_oEntry">The entry where the run resides</param>
    /// <returns>An instance of the run class</returns>
    public static run getRun(rift_event _oEntry)
    {
        IDbCommand oCommand = MySQLiteManager.DatabaseConnection.CreateCommand();
        string sQuery = $"SELECT runs.* FROM {_oEntry.TableName} " +
            $"INNER JOIN new_sessions ON new_sessions.entry_id = {_oEntry.TableName}.session_id " +
            $"INNER JOIN runs ON runs.entry_id = new_sessions.run_id " +
            $"WHERE {_oEntry.TableName}.entry_id = {_oEntry.ID}";
        oCommand.CommandText = sQuery;
        try
        {
            // Only the first row is used. No row, or any exception, gives a new empty run rather
            // than null.
            oCommand.ExecuteNonQuery();
            var oReader = oCommand.ExecuteReader();
            while (oReader.Read())
            {
                run _oData = new run();
                // Offset 0 because only the runs columns are selected.
                _oData.init(oReader, 0);
                return _oData;
            }

            return new run();
        }
        catch
        {
            return new run();
        }
    }

    /// <summary>
    /// Gets a run data from the entry with the given ID
    /// </summary>
    public static run getRun(this IDbConnection _oDatabaseConnection, int _iEntryID)
    {
        IDbCommand oCommand = _oDatabaseConnection.CreateCommand();
        string sQuery = $"SELECT runs.* FROM runs " +
            $"WHERE runs.entry_id = {_iEntryID}";
        oCommand.CommandText = sQuery;
        try
        {
            // Same first-row and empty-run fallback as getRun(rift_event).
            oCommand.ExecuteNonQuery();
            var oReader = oCommand.ExecuteReader();
            while (oReader.Read())
            {
                run _oData = new run();
                _oData.init(oReader, 0);
                return _oData;
            }

            return new run();
        }
        catch
        {
            return new run();
        }
    }

    /// <summary>
    /// Gets an user from the id given
    /// </summary>
    /// <param name="_iUserID">The id of the user</param>
    /// <returns>The user</returns>
    public static user getUser(int _iUserID)
    {
        IDbCommand oCommand = MySQLiteManager.DatabaseConnection.CreateCommand();
        string sQuery = $"SELECT users.* FROM users " +
            $"WHERE users.entry_id = {_iUserID}";
        oCommand.CommandText = sQuery;
        try
        {
            oCommand.ExecuteNonQuery();
            var oReader = oCommand.ExecuteReader();
            while (oReader.Read())
            {
                user oData = new user();
                oData.init(oReader, 0);
                return oData;
            }

            return new user();
        }
        catch
        {
            return new user();
        }
    }

    /// <summary>
    /// Gets the user associated to the error input
    /// </summary>
    /// <param name="_oError">The error to to get the user from</param>
    /// <returns>An instance of the user from the error</returns>
    public static user getUser(this IDbConnection _oDatabaseConnection, error _oError)
    {
        IDbCommand oCommand = _oDatabaseConnection.CreateCommand();
        string sQuery = $"SELECT users.* FROM users " +
            $"INNER JOIN runs ON runs.user_id = users.entry_id " +
            $"INNER JOIN new_sessions ON new_sessions.run_id = runs.entry_id " +
            $"INNER JOIN errors ON errors.session_id = new_sessions.entry_id " +
            $"WHERE errors.entry_id = {_oError.ID}";
        oCommand.CommandText = sQuery;
        try
        {
            // The user is reached through runs, new_sessions and errors. No match or any failure
            // gives a new empty user.
            oCommand.ExecuteNonQuery();
            var oReader = oCommand.ExecuteReader();
            while (oReader.Read())
            {
                user _oData = new user();
                _oData.init(oReader, 0);
                return _oData;
            }

            return new user();
        }
        catch
        {
            return new user();
        }
    }

    /// <summary>
    /// Returns the rift_events from the same run in the database
    /// </summary>
    /// <typeparam name="T">The type class of the events</typeparam>
    /// <param name="_oEntry">The entry we want to get the run from</param>
    /// <returns>An array of rift_events for the same type</returns>
    public static T[] getFromRun<T>(rift_event _oEntry) where T : rift_event, new()
    {
        // getRun never returns null, so a failed lookup still runs the event query, using the ID
        // of an empty run.
        run oRunEntry = getRun(_oEntry);
        T oEvent = new T();
        IDbCommand oCommand = MySQLiteManager.DatabaseConnection.CreateCommand();
        string sQuery = $"SELECT {oEvent.TableName}.* FROM {oEvent.TableName} " +
            $"INNER JOIN new_sessions ON new_sessions.entry_id = {oEvent.TableName}.session_id " +
            $"INNER JOIN runs ON runs.entry_id = new_sessions.run_id " +
            $"WHERE runs.entry_id = {oRunEntry.ID}";
        List<T> oEventList = new List<T>();
        oCommand.CommandText = sQuery;
        try
        {
            oCommand.ExecuteNonQuery();
            var oReader = oCommand.ExecuteReader();
            while (oReader.Read())
            {
                oEvent = new T();
                oEvent.init(oReader, 0);
                oEventList.Add(oEvent);
            }

            return oEventList.ToArray();
        }
        catch
        {
            // The query text is logged and an empty array returned, so callers cannot tell a
            // failure from a run with no rows.
            Debug.Log(oCommand.CommandText);
            return new T[0];
        }
    }

    /// <summary>
    /// Returns the rift_events from the same run in the database
    /// </summary>
    /// <typeparam name="T">The type class of the events</typeparam>
    /// <param name="_iRunID">The run id associated to all the entries we want to get</param>
    /// <returns>An array of rift_events for the same type</returns>
    public static T[] getFromRun<T>(this IDbConnection _oDatabaseConnection, int _iRunID) where T : rift_event, new()
    {
        T oEvent = new T();
        IDbCommand oCommand = _oDatabaseConnection.CreateCommand();
        string sQuery = $"SELECT {oEvent.TableName}.* FROM {oEvent.TableName} " +
            $"INNER JOIN new_sessions ON new_sessions.entry_id = {oEvent.TableName}.session_id " +
            $"INNER JOIN runs ON runs.entry_id = new_sessions.run_id " +
            $"WHERE runs.entry_id = {_iRunID}";
        List<T> oEventList = new List<T>();
        oCommand.CommandText = sQuery;
        try
        {
            oCommand.ExecuteNonQuery();
            var oReader = oCommand.ExecuteReader();
            while (oReader.Read())
            {
                oEvent = new T();
                oEvent.init(oReader, 0);
                oEventList.Add(oEvent);
            }

            return oEventList.ToArray();
        }
        catch
        {
            // Same logging and empty-array fallback as the overload above.
            Debug.Log(oCommand.CommandText);
            return new T[0];
        }
    }

    /// <summary>
    /// Gets the entries of the type T from the user that created the run
    /// </summary>
    /// <typeparam name="T">The type of the events to get from the user</typeparam>
    /// <param name="_iRunID">The id of the run entry in the database</param>
    /// <returns>An array of rift_event of the type T from the user from the run entry</returns>
    public static T[] getFromUser<T>(this IDbConnection _oDatabaseConnection, int _iRunID) where T : database_entry, new()
    {
        T oEvent = new T();
        string sQuery = $"SELECT {oEvent.TableName}.* FROM {oEvent.TableName}";

        if (typeof(T) != typeof(new_session) && typeof(T) != typeof(run))
            sQuery += $" INNER JOIN new_sessions ON new_sessions.entry_id = {oEvent.TableName}.session_id";
        if (typeof(T) != typeof(run))
            sQuery += $" INNER JOIN runs ON runs.entry_id = new_sessions.run_id";
        sQuery += $" INNER JOIN users ON users.entry_id = runs.user_id";
        // Rows are limited to the one run given, not to every run of its user. The users join only
        // drops rows whose run has no matching user.
        sQuery += $" WHERE runs.entry_id = {_iRunID};";

        IDbCommand oCommand = _oDatabaseConnection.CreateCommand();
        oCommand.CommandText = sQuery;
        try
        {
            List<T> oRetEvents = new List<T>();
            oCommand.ExecuteNonQuery();
            var oReader = oCommand.ExecuteReader();
            while (oReader.Read())
            {
                oEvent = new T();
                oEvent.init(oReader, 0);
                oRetEvents.Add(oEvent);
            }

            return oRetEvents.ToArray();
        }
        catch
        {
            // Same logging and empty-array fallback as getFromRun.
            Debug.Log(oCommand.CommandText);
            return new T[0];
        }
    }

    /// <summary>
    /// Returns the list of rift_events from the database
    /// </summary>
    /// <typeparam name="T">The type of the entry</typeparam>
    /// <param name="_sQuery">The query to perform</param>
    /// <returns>An array of the single table entries</returns>
    public static T[] getEntries<T>(string _sQuery) where T : database_entry, new()
    {
        List<T> aoEvents = new List<T>();
        T oEvent = new T();
        IDbCommand oCommand = MySQLiteManager.DatabaseConnection.CreateCommand();
        oCommand.CommandText = _sQuery;
        try
        {
            oCommand.ExecuteNonQuery();
            var oReader = oCommand.ExecuteReader();
            while (oReader.Read())
            {
                oEvent = new T();
                oEvent.init(oReader, 0);
                aoEvents.Add(oEvent);
            }
            return aoEvents.ToArray();
        }
        catch
        {
            // The query text is logged and an empty array returned.
            Debug.Log("Error when trying Query: " + oCommand.CommandText);
            return new T[0];
        }
    }

    public static int getNumberOfEntries(string _sQuery)
    {
        int iNum = 0;
        IDbCommand oCommand = MySQLiteManager.DatabaseConnection.CreateCommand();
        oCommand.CommandText = _sQuery;
        try
        {
            oCommand.ExecuteNonQuery();
            var oReader = oCommand.ExecuteReader();
            while (oReader.Read())
            {
                // Rows are counted one by one on the client, so the query may select any columns.
                // The result is the number of rows it returns.
                iNum++;
            }
            return iNum;
        }
        catch
        {
            Debug.Log(oCommand.CommandText);
            return 0;
        }
    }
    
    /// <summary>
    /// Executes a query and returns back an int as result
    /// </summary>
    /// <param name="_sQuery">The query to perform</param>
    /// <returns>The value resulting from the query</returns>
    public static int getScalar(this IDbConnection _oDatabaseConnection, string _sQuery)
    {
        IDbCommand _oCommand = _oDatabaseConnection.CreateCommand();
        _oCommand.CommandText = _sQuery;
        try
        {
            // SQLite hands back integer results as a boxed long, so the value is unboxed as long
            // before narrowing to int. A null result or any other type throws and yields 0.
            return (int) (long) _oCommand.ExecuteScalar();
        }
        catch (Exception _oException)
        {
            Debug.Log("[Database] Exception: " + _oException.Message + " | Query: " + _oCommand.CommandText);
            return 0;
        }
    }

    /// <summary>
    /// Gets all the entries from the database that meet the condition specified on the query
    /// </summary>
    /// <typeparam name="T">The type of database entry to return</typeparam>
    /// <param name="_sFrom">The FROM section of the query</param>
    /// <param name="_sCondition">The WHERE section of the query</param>
    /// <returns>An array of the entries found</returns>
    public static T[] getEntriesConditional<T>(this IDbConnection _oDatabaseConnection, string _sFrom, string _sCondition) where T : database_entry, new()
    {
        List<T> aoEvents = new List<T>();
        T oEvent = new T();
        IDbCommand oCommand = _oDatabaseConnection.CreateCommand();
        // An empty condition means no WHERE clause, and an empty FROM means T's own table.
        string sCondition = _sCondition.Length == 0 ? "" : $" WHERE {_sCondition}";
        string sFrom = _sFrom.Length == 0 ? oEvent.TableName : _sFrom;
        // SELECT * over several tables returns every table's columns in FROM order. init reads
        // from column 0, so the first table named in _sFrom must be T's table.
        oCommand.CommandText = $"SELECT * FROM {sFrom}{sCondition};";
        try
        {
            oCommand.ExecuteNonQuery();
            var oReader = oCommand.ExecuteReader();
            while (oReader.Read())
            {
                oEvent = new T();
                oEvent.init(oReader, 0);
                aoEvents.Add(oEvent);
            }
            return aoEvents.ToArray();
        }
        catch (Exception _e)
        {
            // Failures are logged through Deb.log under the ANALYTICS flag and give an empty
            // array.
            Deb.log($"[Analytics] Exception: {_e.GetType()} Message: {_e.Message} from Query: {oCommand.CommandText}", eLogFlags.ANALYTICS);
            return new T[0];
        }
    }

    public static T[] getAllEntries<T>(this IDbConnection _oDatabaseConnection, string _sVersion) where T : database_entry, new()
    {
        return getEntriesConditional<T>(_oDatabaseConnection, "", "");
    }

    /// <summary>
    /// Gets all the entries from the database that meet the condition specified on the query
    /// </summary>
    /// <typeparam name="T">The type of database entry to return</typeparam>
    /// <param name="_sCondition">The WHERE section of the query</param>
    /// <returns>An array of the entries found</returns>
    public static T[] getEntriesConditional<T>(this IDbConnection _oDatabaseConnection, string _sCondition) where T : database_entry, new()
    {
        return getEntriesConditional<T>(_oDatabaseConnection, "", _sCondition);
    }

    /// <summary>
    /// Resturns an array of tuples of T db entries
    /// </summary>
    /// <typeparam name="T">The type of the first db entry of the tuple</typeparam>
    /// <typeparam name="Q">The type of the second db entry of the tuple</typeparam>
    /// <param name="_sFrom">The FROM section of the query</param>
    /// <param name="_sCondition">The WHERE section of the query</param>
    /// <returns>An array of the entries found</returns>
    public static (T, Q)[] getEntriesConditional<T, Q>(this IDbConnection _oDatabaseConnection, string _sFrom, string _sCondition)
        where T : database_entry, new() where Q : database_entry, new()
    {
        List<(T, Q)> aoEvents = new List<(T, Q)>();
        (T, Q) poTuple = (new T(), new Q());
        IDbCommand oCommand = _oDatabaseConnection.CreateCommand();
        string sFrom = _sFrom.Length == 0 ? poTuple.Item1.TableName + "," + poTuple.Item2.TableName : _sFrom;
        // Same empty-string rules as the single-type overload, with both tables named when _sFrom
        // is empty.
        string sCondition = _sCondition.Length == 0 ? "" : $"WHERE {_sCondition}";
        // T's columns are selected before Q's so each row can be split by position. Item1 reads
        // from column 0 and Item2 starts at Item1.NumberOfEntries, so that value must equal the
        // column count of T's table.
        oCommand.CommandText = $"SELECT {poTuple.Item1.TableName}.*,{poTuple.Item2.TableName}.* FROM {sFrom} {sCondition};";
        try
        {
            oCommand.ExecuteNonQuery();
            var oReader = oCommand.ExecuteReader();
            while (oReader.Read())
            {
                poTuple.Item1 = new T();
                poTuple.Item1.init(oReader, 0);
                poTuple.Item2 = new Q();
                poTuple.Item2.init(oReader, poTuple.Item1.NumberOfEntries);
                // ValueTuple is a struct, so Add stores a copy. Reusing poTuple for the next row
                // leaves the earlier entries untouched.
                aoEvents.Add(poTuple);
            }
            return aoEvents.ToArray();
        }
        catch
        {
            Debug.Log(oCommand.CommandText);
            return new (T, Q)[0];
        }
    }
    
    /// <summary>
    /// Returns the list of rift_events from the database
    /// </summary>
    /// <typeparam name="T">The type of the first element in the db tuple</typeparam>
    /// <typeparam name="Q">The type of the second element in the db tuple</typeparam>
    /// <param name="_sQuery">The query to perform</param>
    /// <returns>An array of the tuples</returns>
    public static (T, Q)[] getEntries<T, Q>(string _sQuery) where T : database_entry, new() where Q : database_entry, new()
    {
        List<(T, Q)> aoEvents = new List<(T, Q)>();
        (T, Q) poTuple = (new T(), new Q());
        IDbCommand oCommand = MySQLiteManager.DatabaseConnection.CreateCommand();
        oCommand.CommandText = _sQuery;
        try
        {
            oCommand.ExecuteNonQuery();
            var oReader = oCommand.ExecuteReader();
            while (oReader.Read())
            {
                poTuple.Item1 = new T();
                poTuple.Item1.init(oReader, 0);
                poTuple.Item2 = new Q();
                // The caller's query must list T's columns first and Q's right after. Extra
                // trailing columns, such as combat_pair_index, are never read.
                poTuple.Item2.init(oReader, poTuple.Item1.NumberOfEntries);
                aoEvents.Add(poTuple);
            }
            return aoEvents.ToArray();
        }
        catch
        {
            Debug.Log(oCommand.CommandText);
            return new (T, Q)[0];
        }
    }

    /// <summary>
    /// Returns the number of entries of the given database entry
    /// </summary>
    /// <typeparam name="T">The entry class type</typeparam>
    /// <returns>The number of entries for the class type</returns>
    public static int getTableCount<T>() where T : database_entry, new()
    {
        return getTableCountConditional<T>("", "");
    }

    /// <summary>
    /// Returns the number of entries of the given database entry
    /// </summary>
    /// <typeparam name="T">The entry class type</typeparam>
    /// <param name="_sFrom">The FROM section of the query</param>
    /// <param name="_sCondition">The WHERE section of the query</param>
    /// <returns>The number of entries for the class type</returns>
    public static int getTableCountConditional<T>(string _sFrom, string _sCondition) where T : database_entry, new()
    {
        IDbCommand oCommand = MySQLiteManager.DatabaseConnection.CreateCommand();
        string sTable = new T().TableName;
        string sCondition = _sCondition.Length == 0 ? "" : $"WHERE {_sCondition}";
        string sFrom = _sFrom.Length == 0 ? sTable : _sFrom;
        oCommand.CommandText = $"SELECT COUNT(*) FROM {sFrom} {sCondition};";
        try
        {
            // Convert.ToInt32 accepts the boxed long. A failure gives -1 here, unlike getScalar's
            // 0, so -1 marks a failed count.
            return Convert.ToInt32(oCommand.ExecuteScalar());
        }
        catch
        {
            Debug.Log("Query ERROR: " + oCommand.CommandText);
            return -1;
        }
    }

    /// <summary>
    /// Returns the number of entries of the given database entry
    /// </summary>
    /// <typeparam name="T">The entry class type</typeparam>
    /// <param name="_iRunID">The ID of the run the entries have to be from</param>
    /// <returns>The number of entries for the class type</returns>
    public static int getTableCountFromRun<T>(int _iRunID) where T : database_entry, new()
    {
        IDbCommand oCommand = MySQLiteManager.DatabaseConnection.CreateCommand();
        T oEvent = new T();
        string sQuery = $"SELECT COUNT(*) FROM {oEvent.TableName} " +
            $"INNER JOIN new_sessions ON new_sessions.entry_id = {oEvent.TableName}.session_id " +
            $"INNER JOIN runs ON runs.entry_id = new_sessions.run_id " +
            $"WHERE runs.entry_id = {_iRunID}";
        oCommand.CommandText = sQuery;
        try
        {
            return Convert.ToInt32(oCommand.ExecuteScalar());
        }
        catch
        {
            Debug.Log("Query ERROR: " + oCommand.CommandText);
            return -1;
        }
    }

    /// <summary>
    /// Returns the skills that a character has learned
    /// </summary>
    /// <param name="_oEvent">Event to get the skills from</param>
    /// <param name="_oStat">The character stats</param>
    public static string[] getSkillsGained(rift_event _oEvent, AdventurerStat _oStat)
    {
        int iRunID = MySQLiteManager.getRun(_oEvent).ID;
        List<string> aoSkillsSelected = new List<string>();
        select_skill[] aoAllSkillsSelected = getEntries<select_skill>($"SELECT * FROM select_skills " +
            $"INNER JOIN new_sessions ON select_skills.session_id = new_sessions.entry_id " +
            $"INNER JOIN runs ON runs.entry_id = new_sessions.run_id " +
            $"WHERE runs.entry_id = {iRunID} " +
            $"AND select_skills.character_instance_id = '{escapeSqlString(_oStat.InstanceID)}'");

        for (int i = 0; i < aoAllSkillsSelected.Length; i++)
            if (aoAllSkillsSelected[i].Time <= _oEvent.Time)
                aoSkillsSelected.Add(aoAllSkillsSelected[i].Skill_id);

        return aoSkillsSelected.ToArray();
    }

    /// <summary>
    /// Returns the total number of users in the database
    /// </summary>
    /// <param name="_sVersion">The version to search on the entries</param>
    /// <returns>The number of users</returns>
    public static int getTotalPlayers(string _sVersion)
    {
        // Runs whose local_generated_id is '-1' are left out of the count.
        string sQuery = $"SELECT COUNT(DISTINCT runs.user_id) FROM runs JOIN new_sessions ON new_sessions.run_id = runs.entry_id WHERE new_sessions.version = '{escapeSqlString(_sVersion)}' AND runs.local_generated_id != '-1';";
        return MySQLiteManager.DatabaseConnection.getScalar(sQuery);
    }

    /// <summary>
    /// Returns the total number of runs in the database
    /// </summary>
    /// <param name="_sVersion">The version to search on the entries</param>
    /// <returns>The number of runs</returns>
    public static int getTotalRuns(string _sVersion)
    {
        string sQuery = $"SELECT COUNT(DISTINCT runs.entry_id) FROM runs JOIN new_sessions ON new_sessions.run_id = runs.entry_id WHERE new_sessions.version = '{escapeSqlString(_sVersion)}' AND runs.local_generated_id != '-1';";
        return MySQLiteManager.DatabaseConnection.getScalar(sQuery);
    }

    /// <summary>
    /// Gets all the runs entries that have errores associated with them
    /// </summary>
    /// <param name="_sAmplitudeID">The amplitude ID of the errors to filter by</param>
    /// <returns>An array of run entries</returns>
    public static run[] getRunsWithErrors(string _sAmplitudeID)
    {
        return getEntries<run>($"SELECT runs.* FROM runs " +
            $"INNER JOIN new_sessions ON new_sessions.run_id = runs.entry_id " +
            $"INNER JOIN errors ON errors.session_id = new_sessions.entry_id " +
            $"WHERE errors.amplitude_id = '{escapeSqlString(_sAmplitudeID)}'");
    }

    /// <summary>
    /// Gets the entries from the runs table
    /// </summary>
    /// <param name="_sVersion">The version of the runs to obtain</param>
    /// <returns>An array of runs</returns>
    public static run[] getRuns(string _sVersion)
    {
        // The version test starts with AND because it extends the JOIN's ON clause, not a WHERE.
        // Without a version the join is unfiltered.
        string sVersionCondition = Utils.isNullOrEmpty(_sVersion) ? "" : $"AND new_sessions.version = '{escapeSqlString(_sVersion)}' ";
        return getEntries<run>($"SELECT DISTINCT runs.* FROM runs " +
                $"JOIN new_sessions ON new_sessions.run_id = runs.entry_id {sVersionCondition}");
    }

    /// <summary>
    /// Get run entries for the run the user has played 
    /// </summary>
    /// <param name="_sValue">The locally generated GUID of the user</param>
    /// <returns>An array of runs the user has played</returns>
    public static run[] getRunsByUserID(string _sValue)
    {
        return getEntries<run>($"SELECT * FROM runs JOIN users ON runs.user_id = users.entry_id WHERE users.local_generated_guid = '{escapeSqlString(_sValue)}'");
    }

    /// <summary>
    /// Get run entries for the run the user has played 
    /// </summary>
    /// <param name="_sValue">The name of the user in the steam callback</param>
    /// <returns>An array of runs the user has played</returns>
    public static run[] getRunsByUserName(string _sValue)
    {
        return getEntries<run>($"SELECT * FROM runs JOIN users ON runs.user_id = users.entry_id WHERE users.steam_name = '{escapeSqlString(_sValue)}'");
    }

    /// <summary>
    /// Gets the runs of the given version, loading all the entries related to each one
    /// </summary>
    public static run[] getRunsEndedInTutorial(string _sVersion)
    {
        List<run> aoRunsEnded = new List<run>();
        
        // Initialize all the entries related to this run:
        using (IDbTransaction oTransaction = MySQLiteManager.DatabaseConnection.BeginTransaction())
        {
            aoRunsEnded.AddRange(getRuns(_sVersion));
            
            // Every per-run query runs inside one transaction that is committed once at the end.
            // The runs are returned in the order getRuns gave them.
            for (int i = 0; i < aoRunsEnded.Count; i++) 
                getAllEntriesFromRun(aoRunsEnded[i]);
            
            oTransaction.Commit();
        }

        return aoRunsEnded.ToArray();
    }

    /// <summary>
    /// Returns the runs version for the given run
    /// </summary>
    /// <param name="_oRun">The run to get the version from</param>
    /// <returns>A string containing the version ID</returns>
    public static string getRunVersion(run _oRun)
    {
        new_session[] aoSessionEntries = getEntries<new_session>($"SELECT DISTINCT new_sessions.* FROM new_sessions " +
            $"JOIN runs ON runs.entry_id = new_sessions.run_id " +
            $"WHERE new_sessions.run_id = {_oRun.ID}");

        // Takes the version of the first session row returned. "no_version_assigned" is returned
        // when the run has no sessions.
        if (!Utils.isNullOrEmpty(aoSessionEntries))
            return aoSessionEntries[0].Version;

        return "no_version_assigned";
    }

    /// <summary>
    /// Gets the strings of all the errors reported
    /// </summary>
    /// <param name="_sVersion">The version of the build</param>
    /// <returns>A string with all the errors reported</returns>
    public static string getErrors(string _sVersion)
    {
        string sVersionCondition = Utils.isNullOrEmpty(_sVersion) ? "" : $"AND new_sessions.version = '{escapeSqlString(_sVersion)}' ";
        // Same ON-clause version test as in getRuns.
        error[] aoErrors = getEntries<error>($"SELECT DISTINCT errors.* FROM errors " +
                $"JOIN new_sessions ON new_sessions.entry_id = errors.session_id {sVersionCondition}");
        string sAllErrors = "";
        List<string> lErrorMessages = new List<string>();
        for (int i = 0; i < aoErrors.Length; i++)
        {
            error oError = aoErrors[i];
            // Only the first error with each message is listed, but the number printed is the row
            // index plus one. With messages X, X, Y the text holds "Error 1" and "Error 3".
            if (lErrorMessages.Contains(oError.Message))
                continue;

            //Get the other error
            lErrorMessages.Add(oError.Message);
            sAllErrors += $"Error {i + 1}\n";
            sAllErrors += $"Exception: {oError.Exception} \n";
            sAllErrors += $"Message: {oError.Message} \n\n";
            sAllErrors += "--------------------------------------------------------------------------";
            sAllErrors += "\n\n";
        }
        return sAllErrors;
    }

    /// <summary>
    /// Gets an error entry with a given amplitude ID, if no entry is found it returns an empty result
    /// </summary>
    /// <param name="_sAmplitudeID">The amplitude ID of the error</param>
    /// <returns>An error entry or an empty one</returns>
    public static error getError(string _sAmplitudeID)
    {
        error[] aoErrors = getEntries<error>($"SELECT DISTINCT errors.* FROM errors WHERE errors.amplitude_id = '{escapeSqlString(_sAmplitudeID)}'");
        if (Utils.isNullOrEmpty(aoErrors))
            return new error();

        return aoErrors[0];
    }

    public static string getTestErrors(string _sVersion)
    {
        string sVersionCondition = Utils.isNullOrEmpty(_sVersion) ? "" : $"AND new_sessions.version = '{escapeSqlString(_sVersion)}' ";
        (error, new_session)[] aoErrors = getEntries<error, new_session>($"SELECT errors.*,new_sessions.* FROM errors " +
            $"JOIN new_sessions ON new_sessions.entry_id = errors.session_id {sVersionCondition}");
        string sAllErrors = "";
        List<string> lErrorMessages = new List<string>();
        for (int i = 0; i < aoErrors.Length; i++)
        {
            error oError = aoErrors[i].Item1;
            if (lErrorMessages.Contains(oError.Message))
                continue;



            // The match ignores case. Only matching messages are added to lErrorMessages, so only
            // those are deduplicated.
            if (oError.Message.ToLower().Contains("gamepad") || oError.Message.ToLower().Contains("smart"))
            {
                //Get the other error
                lErrorMessages.Add(oError.Message);
                sAllErrors += $"Error {i + 1}\n";
                sAllErrors += $"Version: {oError.Version} \n";
                sAllErrors += "--------------------------------------------------------------------------";
                sAllErrors += "\n\n";
            }


        }
        return sAllErrors;
    }

    /// <summary>
    /// Returns the number of runs played in the given version
    /// </summary>
    /// <param name="_sVersion">The version of the results to get</param>
    /// <returns>The number of runs played</returns>
    public static int getNumberOfRunsPlayed(string _sVersion)
    {
        // EXISTS keeps one row per run even when several of its sessions match the version.
        return getNumberOfEntries($"SELECT * FROM runs WHERE runs.local_generated_id != -1 " +
            $"AND EXISTS ( SELECT 1 FROM new_sessions WHERE new_sessions.run_id = runs.entry_id AND new_sessions.version = '{escapeSqlString(_sVersion)}')");
    }

    /// <summary>
    /// Get the number of users with at least one error
    /// </summary>
    /// <param name="_sVersion">The version of the results to get</param>
    /// <returns>The number of entries with errors</returns>
    public static int getTotalErrors(string _sVersion)
    {
        // The trailing space in sVersionCondition keeps it apart from the JOIN that follows.
        string sVersionCondition = Utils.isNullOrEmpty(_sVersion) ? "" : $"AND new_sessions.version = '{escapeSqlString(_sVersion)}' ";
        return getNumberOfEntries($"SELECT DISTINCT users.entry_id FROM users " +
            $"JOIN runs ON runs.user_id = users.entry_id " +
            $"JOIN new_sessions ON new_sessions.run_id = runs.entry_id {sVersionCondition}" +
            $"JOIN errors ON errors.session_id = new_sessions.entry_id");
    }

    /// <summary>
    /// Gets the total number of times users have tried to beat the first boss
    /// </summary>
    /// <param name="_sVersion">The version of the results to get</param>
    /// <returns>Number of attemtps to beat the first boss</returns>
    public static int getFirstBossAttempts(string _sVersion)
    {
        string sQuery;
        // Without a version no join is needed. Each end_combats row at that scene counts as one
        // attempt, with no pairing or deduplication.
        if (Utils.isNullOrEmpty(_sVersion))
            sQuery = $"SELECT * FROM end_combats WHERE end_combats.scene = 'scn_blighted_demonKarantos'";
        else
            sQuery = $"SELECT * FROM end_combats JOIN new_sessions ON end_combats.session_id = new_sessions.entry_id WHERE end_combats.scene = 'scn_blighted_demonKarantos' " +
            $"AND new_sessions.version = '{escapeSqlString(_sVersion)}'";

        return getNumberOfEntries(sQuery);
    }

    /// <summary>
    /// Gets the number of players that have unlocked the druid
    /// </summary>
    /// <param name="_sVersion">The version of the results to get</param>
    /// <returns>The number of players that have unlocked it</returns>
    public static int getNumberOfDruidsUnlocked(string _sVersion)
    {

        // Unlike its neighbours, this query always applies the version filter.
        return getNumberOfEntries($"SELECT DISTINCT users.entry_id FROM users " +
            $"JOIN runs ON runs.user_id = users.entry_id " +
            $"JOIN new_sessions ON new_sessions.run_id = runs.entry_id " +
            $"JOIN end_combats ON end_combats.session_id = new_sessions.entry_id " +
            $"WHERE end_combats.scene = 'scn_blighted_demonKarantos' AND new_sessions.version = '{escapeSqlString(_sVersion)}'");
    }

    /// <summary>
    /// Gets the number of heroes that have died on each run
    /// </summary>
    /// <param name="_sVersion">The version of the results to get</param>
    /// <returns>The number of heroes that have died</returns>
    public static int getNumbersOfHeroesDead(string _sVersion)
    {
        (start_combat, end_combat)[] aoAllEndCombats = getEntries<start_combat, end_combat>(
            $"WITH combat_pairs AS ( " +
            $"SELECT    *, " +
            $"row_number() OVER( " +
            $"PARTITION by start_combats.session_id, start_combats.node_number " +
            $"ORDER BY length(end_combats.array_actions) DESC " +
            $") AS combat_pair_index " +
            $"FROM start_combats " +
            $"JOIN end_combats ON " +
            $"start_combats.session_id = end_combats.session_id AND " +
            $"start_combats.node_number = end_combats.node_number " +
            $") " +
            $"SELECT * FROM combat_pairs WHERE combat_pair_index = 1");

        // The query above keeps one end_combat per (session_id, node_number). row_number ranks the
        // matches by the length of array_actions, longest first, and only rank 1 survives. The
        // version is checked afterwards, row by row.
        float fNumberOfHeroesDead = 0;
        for (int i = 0; i < aoAllEndCombats.Length; i++)
        {
            (start_combat, end_combat) poEndCombat = aoAllEndCombats[i];
            // Each row checked here costs two more queries, getRun and then getRunVersion. An
            // empty version counts every row.
            if (Utils.isNullOrEmpty(_sVersion) || getRunVersion(getRun(poEndCombat.Item1)) == _sVersion)
            {
                //Start combat casting the end of the combat from the same session and node number 
                List<string> loHeroesIDs = new List<string>();
                //Skip monsters and the first character
                for (int j = 1; j < poEndCombat.Item1.Array_adventurer_stats.Length; j++)
                {
                    AdventurerStat oStat = poEndCombat.Item1.Array_adventurer_stats[j];
                    if (oStat.isFollower())
                        continue;

                    loHeroesIDs.Add(oStat.InstanceID);
                }

                //Check that the heroes are still in the combats
                for (int j = 0; j < loHeroesIDs.Count; j++)
                {
                    string sInstanceID = loHeroesIDs[j];
                    // A hero counts as dead when its instance ID is missing from the end stats or
                    // is present only with Health 0 or less. Example: start heroes A and B, end
                    // stats hold A at 10 health and B at 0, so 1 is added.
                    if (!isHeroeInstanceIDInAdventurerStatList(poEndCombat.Item2.Array_adventurer_stats, sInstanceID))
                        fNumberOfHeroesDead++;
                }
            }
        }

        return (int)fNumberOfHeroesDead;
    }

    /// <summary>
    /// Gets the number of runs that have reached the end of the game
    /// </summary>
    /// <param name="_sVersion">The version of the results to get</param>
    /// <returns>the number of completed runs</returns>
    public static int getNumberOfRunsCompleted(string _sVersion)
    {
        float fNumberOfRuns = 0;
        (start_combat, end_combat)[] aoAllEndCombats = getEntries<start_combat, end_combat>(
            $"WITH combat_pairs AS ( " +
            $"SELECT    *, " +
            $"row_number() OVER( " +
            $"PARTITION by start_combats.session_id, start_combats.node_number " +
            $"ORDER BY length(end_combats.array_actions) DESC " +
            $") AS combat_pair_index " +
            $"FROM start_combats " +
            $"JOIN end_combats ON " +
            $"start_combats.session_id = end_combats.session_id AND " +
            $"start_combats.node_number = end_combats.node_number " +
            $"WHERE end_combats.scene = 'scn_blighted_demonKarantos') " +
            $"SELECT * FROM combat_pairs WHERE combat_pair_index = 1");
        // Same one-end-per-start pairing as in getNumbersOfHeroesDead, but the CTE already
        // restricts it to the scene 'scn_blighted_demonKarantos'.
        for (int i = 0; i < aoAllEndCombats.Length; i++)
        {
            (start_combat, end_combat) poEndCombat = aoAllEndCombats[i];
            if (Utils.isNullOrEmpty(_sVersion) || getRunVersion(getRun(poEndCombat.Item1)) == _sVersion)
            {
                string sHumanCrystalClassID = "509505a64760f77478fc5934ff8918b4";
                bool bHumanAlive = false;
                bool bDruidAlive = false;
                //Check that the class selected is the druid
                for (int j = 0; j < poEndCombat.Item2.Array_adventurer_stats.Length; j++)
                {
                    AdventurerStat oStat = poEndCombat.Item2.Array_adventurer_stats[j];
                    // Dead and follower stats are ignored. Every other living stat sets
                    // bHumanAlive when its ClassID equals sHumanCrystalClassID and sets
                    // bDruidAlive for any other class.
                    if (oStat.Health <= 0 || oStat.isFollower())
                        continue;
                    if (oStat.ClassID == sHumanCrystalClassID)
                        bHumanAlive = true;
                    else
                        bDruidAlive = true;
                }

                // A run counts only when at least one stat of each kind is alive at the end of
                // that combat.
                if (bHumanAlive && bDruidAlive)
                    fNumberOfRuns++;
            }
        }

        return (int)fNumberOfRuns;
    }
    #region Private

    /// <summary>
    /// Returns if the hero with the given instance ID is in the list of adventurer stats
    /// </summary>
    /// <param name="_aoAdventurerStats">The list of adventurer stats data</param>
    /// <param name="_sInstanceID">The instance ID of the hero</param>
    /// <returns>If it is present</returns>
    private static bool isHeroeInstanceIDInAdventurerStatList(AdventurerStat[] _aoAdventurerStats, string _sInstanceID)
    {
        for (int i = 0; i < _aoAdventurerStats.Length; i++)
        {
            AdventurerStat oStat = _aoAdventurerStats[i];
            // A stat with this instance ID but Health 0 or below counts as absent.
            if (oStat.InstanceID == _sInstanceID && oStat.Health > 0)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Escapes a value so it can be placed inside a quoted SQLite string literal
    /// </summary>
    /// <param name="_sValue">The value to escape</param>
    /// <returns>The escaped value</returns>
    private static string escapeSqlString(string _sValue)
    {
        // Doubles single quotes so the value cannot close the surrounding literal, for example
        // "it's" becomes "it''s". A null value passes through and interpolates as empty text.
        return _sValue?.Replace("'", "''");
    }

    public static user getUser(sos_message _oSOSMessage)
    {
        // getEntries returns an empty array when nothing matches or the query fails, so [0] then
        // throws IndexOutOfRangeException. The same holds for the single-entry getters below.
        return getEntries<user>($"SELECT DISTINCT * FROM users " +
            $"JOIN runs ON runs.user_id = users.entry_id " +
            $"JOIN new_sessions ON new_sessions.run_id = runs.entry_id " +
            $"JOIN sos_messages ON sos_messages.session_id = new_sessions.entry_id " +
            $"WHERE sos_messages.entry_id = {_oSOSMessage.ID}")[0];
    }

    public static new_session getNewSession(run _oRun)
    {
        return getEntries<new_session>($"SELECT new_sessions.* FROM runs " +
            $"JOIN new_sessions ON new_sessions.run_id = runs.entry_id " +
            $"WHERE runs.entry_id = {_oRun.ID}")[0];
    }

    public static new_session getNewSession(rift_event _oEntry)
    {
        return getEntries<new_session>($"SELECT * FROM new_sessions " +
            $"WHERE new_sessions.entry_id = {_oEntry.Session_id}")[0];
    }

    public static error[] getErrors(run _oRun)
    {
        return getEntries<error>($"SELECT * FROM errors JOIN new_sessions " +
                        $"ON new_sessions.entry_id = errors.session_id " +
                        $"JOIN runs ON new_sessions.run_id = runs.entry_id " +
                $"WHERE runs.entry_id = {_oRun.ID}");
    }

    public static error[] getErrors()
    {
        return getEntries<error>($"SELECT * FROM errors");
    }

    public static sos_message[] getSosMessage(run _oRun)
    {
        return getEntries<sos_message>($"SELECT * FROM sos_messages JOIN new_sessions " +
                        $"ON new_sessions.entry_id = sos_messages.session_id " +
                        $"JOIN runs ON new_sessions.run_id = runs.entry_id " +
                        $"WHERE runs.entry_id = {_oRun.ID}");
    }

    public static run getRun(new_session _oNewSession)
    {
        return getEntries<run>($"SELECT * FROM runs " +
            $"WHERE runs.entry_id = {_oNewSession.Run_id}")[0];
    }
    public static start_combat getStartCombatByAmplitudeID(string _sAmplitudeID)
    {
        return getEntries<start_combat>($"SELECT * FROM start_combats WHERE start_combats.amplitude_id = '{escapeSqlString(_sAmplitudeID)}'")[0];
    }

    public static start_combat getStartCombatByID(string _sID)
    {
        return getEntries<start_combat>($"SELECT * FROM start_combats WHERE start_combats.entry_id = '{escapeSqlString(_sID)}'")[0];
    }
    public static end_combat getEndCombatByAmplitudeID(string _sAmplitudeID)
    {
        return getEntries<end_combat>($"SELECT * FROM end_combats WHERE end_combats.amplitude_id = '{escapeSqlString(_sAmplitudeID)}'")[0];
    }
    public static end_combat getEndCombatByID(string _sID)
    {
        return getEntries<end_combat>($"SELECT * FROM end_combats WHERE end_combats.entry_id = '{escapeSqlString(_sID)}'")[0];
    }

    public static rift_event[] getAllEntriesFromRun(run _oRun)
    {
        List<rift_event> lAllEntries = new List<rift_event>();
        lAllEntries.AddRange(MySQLiteManager.getFromRun<end_campfire>(_oRun.ID));
        lAllEntries.AddRange(MySQLiteManager.getFromRun<end_combat>(_oRun.ID));
        lAllEntries.AddRange(MySQLiteManager.getFromRun<end_node>(_oRun.ID));
        lAllEntries.AddRange(MySQLiteManager.getFromRun<end_run>(_oRun.ID));
        lAllEntries.AddRange(MySQLiteManager.getFromRun<end_store>(_oRun.ID));
        lAllEntries.AddRange(MySQLiteManager.getFromRun<error>(_oRun.ID));
        lAllEntries.AddRange(MySQLiteManager.getFromRun<generate_map>(_oRun.ID));
        lAllEntries.AddRange(MySQLiteManager.getFromRun<save_game>(_oRun.ID));
        lAllEntries.AddRange(MySQLiteManager.getFromRun<select_dialogue_option>(_oRun.ID));
        lAllEntries.AddRange(MySQLiteManager.getFromRun<start_campfire>(_oRun.ID));
        lAllEntries.AddRange(MySQLiteManager.getFromRun<start_combat>(_oRun.ID));
        lAllEntries.AddRange(MySQLiteManager.getFromRun<start_node>(_oRun.ID));
        lAllEntries.AddRange(MySQLiteManager.getFromRun<start_run>(_oRun.ID));
        lAllEntries.AddRange(MySQLiteManager.getFromRun<start_store>(_oRun.ID));
        lAllEntries.AddRange(MySQLiteManager.getFromRun<upgrade_item>(_oRun.ID));
        // Unlike getAllEvents, this result is sorted oldest first.
        return lAllEntries.OrderBy(entry => entry.Time).ToArray();
    }
    #endregion
}
