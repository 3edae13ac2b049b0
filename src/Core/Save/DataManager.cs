/*
 * Owns three save blocks (options, progression and the current run) as static fields, and reads
 * and writes each as JSON in the persistent data folder. Each write goes to a temporary file that
 * then replaces the target, and a read falls back to fresh data when the file is missing or
 * unreadable. Update adds up total play time, and run time while a run is started. Saving can be
 * forbidden, and lifting the ban triggers a full save.
 */
using System;
using System.IO;
using RiftAnalytics;
using UnityEngine;

public class DataManager : SceneSingleton<DataManager>
{
    /// <summary>
    /// Static initializers mean the data exists before any load; load and loadRun replace these
    /// instances.
    /// </summary>
    public static SaveDataRun SaveDataRun = createEmptyRun();
    public static SaveDataProgression SaveDataProgression = new SaveDataProgression();
    public static SaveDataOptions SaveDataOptions = new SaveDataOptions();

    public const string RUN_FILE = "save_run.json";
    public const string PROGRESSION_FILE = "save_progression.json";
    public const string OPTIONS_FILE = "save_options.json";

    private bool m_bForbidden;
    [SerializeField] private string m_sCurrentVersion = "1.0.0";

    private bool m_bLoadDone;

    // Lifting the ban writes the game at once, so a save asked while it was forbidden is not lost
    public bool m_bSaveForbidden
    {
        get { return m_bForbidden; }
        set
        {
            m_bForbidden = value;
            if (!value)
            {
                saveGame();
            }
        }
    }

    public string CurrentVersion { get { return m_sCurrentVersion; } }

    public bool IsLoadDone()
    {
        return m_bLoadDone;
    }

    private void Update()
    {
        // Unscaled delta keeps play time counting while timeScale slows or stops the game.
        SaveDataProgression.m_fTotalTimePlayed += Time.unscaledDeltaTime;
        if (SaveDataRun.m_bRunStarted)
        {
            SaveDataRun.m_fTimePlayedThisRun += Time.unscaledDeltaTime;
        }
    }

    public void saveGame(bool _bOptions = true, bool _bProgression = true, bool _bRun = true)
    {
        // A forbidden save is dropped entirely, including its analytics event.
        if (m_bForbidden)
        {
            return;
        }
        if (_bOptions)
        {
            write(OPTIONS_FILE, SaveDataOptions);
        }
        if (_bProgression)
        {
            write(PROGRESSION_FILE, SaveDataProgression);
        }
        if (_bRun)
        {
            // The run is prepared right before it is written, and only when the run file is
            // requested.
            SaveDataRun.prepareSave();
            write(RUN_FILE, SaveDataRun);
        }
        SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new save_game(true));
    }

    public void load()
    {
        m_bLoadDone = false;
        // Resetting first means a missing or unreadable file leaves its block at fresh defaults
        // rather than at older in-memory data.
        createEmptySaveData(false);
        SaveDataOptions = read<SaveDataOptions>(OPTIONS_FILE) ?? SaveDataOptions;
        SaveDataProgression = read<SaveDataProgression>(PROGRESSION_FILE) ?? SaveDataProgression;
        SaveDataRun = read<SaveDataRun>(RUN_FILE) ?? SaveDataRun;
        if (SceneSingleton<GameCommon>.Instance != null)
        {
            // Progression systems are initialised only after all three blocks are in place.
            SceneSingleton<GameCommon>.Instance.initProgressionSystems();
        }
        m_bLoadDone = true;
    }

    public void loadRun()
    {
        m_bLoadDone = false;
        // Only the run is reloaded; options and progression stay as they are in memory.
        SaveDataRun = read<SaveDataRun>(RUN_FILE) ?? createEmptyRun();
        // A version mismatch is only reported to analytics, with the saved and current versions;
        // the data loads unchanged.
        if (SaveDataRun.Version != null && SaveDataRun.Version != CurrentVersion)
        {
            SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new apply_version_change(new GameVersion(SaveDataRun.Version), new GameVersion(CurrentVersion), new GameVersion(CurrentVersion)));
        }
        // The inventory is cleared and the act is set from progression before SaveDataRun.load
        // runs last.
        SceneSingleton<GameCommon>.Instance.clearInventory();
        SceneSingleton<ActManager>.Instance.setCurrentAct(SaveDataProgression.m_eCurrentAct);
        SaveDataRun.load();
        m_bLoadDone = true;
    }

    public void createEmptySaveData(bool _bSave = false)
    {
        SaveDataRun = createEmptyRun();
        SaveDataProgression = new SaveDataProgression();
        SaveDataOptions = new SaveDataOptions();
        if (_bSave)
        {
            write(OPTIONS_FILE, SaveDataOptions);
            write(PROGRESSION_FILE, SaveDataProgression);
            write(RUN_FILE, SaveDataRun);
        }
    }

    private static SaveDataRun createEmptyRun()
    {
        SaveDataRun l_oRun = new SaveDataRun();
        l_oRun.initialize();
        return l_oRun;
    }

    public static string getSavePath(string _sFile)
    {
        return Path.Combine(Application.persistentDataPath, _sFile);
    }

    private void write(string _sFile, AutoSerializableData _oData)
    {
        ((ISave)_oData).Version = CurrentVersion;
        string l_sPath = getSavePath(_sFile);
        Directory.CreateDirectory(Path.GetDirectoryName(l_sPath));
        PlatformManager.Current.beginSave();
        try
        {
            // Writing to a .tmp file and moving it over the target means an interrupted write
            // leaves the previous file in place.
            File.WriteAllText(l_sPath + ".tmp", JsonUtility.ToJson(_oData, true));
            File.Move(l_sPath + ".tmp", l_sPath, true);
        }
        finally
        {
            // endSave runs even when the write throws, so beginSave is always paired with it.
            PlatformManager.Current.endSave();
        }
    }

    private static T read<T>(string _sFile) where T : AutoSerializableData
    {
        string l_sPath = getSavePath(_sFile);
        try
        {
            if (!File.Exists(l_sPath))
            {
                return null;
            }
            // Malformed JSON throws into the catch and returns null with a warning; a missing file
            // returns null silently.
            return JsonUtility.FromJson<T>(File.ReadAllText(l_sPath));
        }
        catch (Exception l_oException)
        {
            Debug.LogWarning("Save file " + l_sPath + " could not be read, starting from empty data: " + l_oException.Message);
            return null;
        }
    }
}
