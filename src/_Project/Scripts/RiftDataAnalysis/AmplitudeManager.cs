/*
 * Turns a database_entry into text lines and appends them to a file in the persistent data folder.
 * toFragments tags every line with a shared ID and an index, and sendEvent writes them in one
 * append, reporting failure through its return value instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using RiftAnalytics;

// Writes events in Amplitude's event_data form ({id:ID,index:N},data), split in fragments as Amplitude limits property length
public static class AmplitudeManager
{
    public const string ANALYTICS_FILE = "amplitude_events.txt";
    public const int FRAGMENT_LENGTH = 1000;

    public static string getAnalyticsFilePath()
    {
        return Path.Combine(Application.persistentDataPath, ANALYTICS_FILE);
    }

    public static string[] toFragments(database_entry _oEntry)
    {
        string l_sID = Guid.NewGuid().ToString("N") + "_" + _oEntry.GetType().Name.Replace("_", "-") + "_" + AnalyticsUtils.getUnixTime();
        // Escaped quotes are kept as \**" so that Fragment's unescaping and correctFragment give them back
        string l_sData = _oEntry.serialize().Replace("\\\"", "\\**\"").Replace("\r", "").Replace("\n", "");
        // Ceiling division: 2500 characters give 3 fragments of 1000, 1000 and 500, and empty data
        // still gives one empty fragment.
        int l_iCount = Math.Max(1, (l_sData.Length + FRAGMENT_LENGTH - 1) / FRAGMENT_LENGTH);
        string[] l_asLines = new string[l_iCount];
        for (int i = 0; i < l_iCount; i++)
        {
            // The last index is negated to mark the end, so 3 fragments are indexed 0, 1, -2, and
            // a single fragment gets 0, which is both first and last.
            int l_iIndex = i == l_iCount - 1 ? -i : i;
            int l_iStart = i * FRAGMENT_LENGTH;
            l_asLines[i] = "{id:" + l_sID + ",index:" + l_iIndex + "}," + l_sData.Substring(l_iStart, Math.Min(FRAGMENT_LENGTH, l_sData.Length - l_iStart));
        }
        return l_asLines;
    }

    public static bool sendEvent(database_entry _oEntry)
    {
        try
        {
            File.AppendAllLines(getAnalyticsFilePath(), toFragments(_oEntry));
            return true;
        }
        catch (Exception l_oException)
        {
            Console.WriteLine("[Analytics] Event not written: " + l_oException.Message);
            return false;
        }
    }
}
