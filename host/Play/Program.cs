// The engine's part: boots the game, runs the frame loop and turns typed lines into input.
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Reads commands from standard input until the input ends, a 'quit' line arrives or the
    /// application is quitting, advancing the engine by frames for each command. It always returns
    /// 0.
    /// </summary>
    public static int Main()
    {
        boot();
        string l_sLine;
        while (!Application.isQuitting && (l_sLine = Console.ReadLine()) != null)
        {
            // Splitting with RemoveEmptyEntries drops repeated spaces. An empty or blank line
            // yields no words, so its command is empty and it falls to the typed-text branch.
            string[] l_asWords = l_sLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string l_sCommand = l_asWords.Length > 0 ? l_asWords[0] : "";
            if (l_sCommand == "quit")
            {
                break;
            }
            if (l_sCommand == "press")
            {
                // Everything after 'press' goes to hold, possibly as an empty array, and a single
                // frame then runs so the held input is seen.
                EngineLoop.hold(l_asWords[1..]);
                EngineLoop.runFrame();
            }
            else if (l_sCommand == "frames" && l_asWords.Length == 2 && int.TryParse(l_asWords[1], out int l_iFrames))
            {
                EngineLoop.runFrames(l_iFrames);
            }
            else
            {
                // Any other line is typed text, including 'frames' without exactly one integer
                // argument, such as 'frames x'. One frame runs, the line is queued for Keyboard,
                // and the next frame's Update delivers it to the focused field.
                EngineLoop.runFrame();
                Keyboard.ms_sLine = l_sLine;
                EngineLoop.runFrame();
            }
            // After every command, newly appended console text is echoed to standard output.
            showConsoleText();
        }
        // Quit is requested only when the loop ended by end of input or 'quit', not when the
        // application was already quitting.
        if (!Application.isQuitting)
        {
            Application.Quit();
        }
        return 0;
    }

    /// <summary>
    /// The current scene's console text component, replaced each time createSceneObjects runs.
    /// </summary>
    static TMP_Text ms_oConsoleText;
    /// <summary>
    /// The parsed console text already echoed, which showConsoleText uses to print only the new
    /// tail.
    /// </summary>
    static string ms_sShownText = "";

    // Every scene holds the bootstrap (SystemManager: managers and save) and the debug console with its text, input field, scrollbar and visual parent.
    static void boot()
    {
        GameObject l_oEventSystem = new GameObject("EventSystem");
        l_oEventSystem.AddComponent<Keyboard>();
        // Surviving scene loads keeps one Keyboard for the whole run, while the scene objects are
        // rebuilt for each scene.
        UnityEngine.Object.DontDestroyOnLoad(l_oEventSystem);
        // This is subscribed before the first scene's objects are built, so every later
        // single-mode load rebuilds them too.
        SceneManager.sceneLoaded += onSceneLoaded;
        createSceneObjects();
        // One frame runs so the new components start, then whatever the console printed is echoed.
        EngineLoop.runFrame();
        showConsoleText();
    }

    // Scenes have no content here: a newly loaded scene gets the same bootstrap and console.
    static void onSceneLoaded(Scene _oScene, LoadSceneMode _eMode)
    {
        if (_eMode == LoadSceneMode.Single)
        {
            // Echoes any pending console text before createSceneObjects resets the echo state.
            showConsoleText();
            Debug.Log("(scene " + _oScene.name + " loaded)");
            createSceneObjects();
        }
    }

    public static void createSceneObjects()
    {
        new GameObject("SystemManager").AddComponent<SystemManager>();
        new GameObject("GameStateManager").AddComponent<GameStateManager>();
        GameObject l_oManagers = new GameObject("Managers");
        l_oManagers.AddComponent<RiftAnalytics.AnalyticsManager>();
        l_oManagers.AddComponent<GameplayManager>();
        l_oManagers.AddComponent<LoadingManager>();
        l_oManagers.AddComponent<CombatManager>();
        l_oManagers.AddComponent<RewiredManager>();
        l_oManagers.AddComponent<TimerManager>();
        l_oManagers.AddComponent<FadeManager>();
        l_oManagers.AddComponent<AudioManager>();
        l_oManagers.AddComponent<SoundManager>();
        l_oManagers.AddComponent<GameOptionsManager>();
        GameObject l_oConsole = new GameObject("Console");
        // AddComponent on an inactive object defers Awake and OnEnable, so every console field is
        // wired before SetActive(true) below.
        l_oConsole.SetActive(false);
        GameObject l_oVisual = child(l_oConsole, "Visual");
        Rift.Console l_oComponent = l_oConsole.AddComponent<Rift.Console>();
        l_oComponent.m_oInfoDisplayTMP = child(l_oVisual, "Text").AddComponent<TextMeshProUGUI>();
        l_oComponent.m_oInputField = child(l_oVisual, "InputField").AddComponent<TMP_InputField>();
        l_oComponent.m_oScrollbar = child(l_oVisual, "Scrollbar").AddComponent<Scrollbar>();
        // The visual parent and the status prefab are private fields, so they are set through
        // serialize.
        serialize(l_oComponent, "m_oVisualParent", l_oVisual);
        serialize(l_oComponent, "m_oStatusPrefab", new ImpassStatus());
        l_oConsole.SetActive(true);
        ms_oConsoleText = l_oComponent.m_oInfoDisplayTMP;
        // Resets the echo state so the new console's text is printed from its beginning.
        ms_sShownText = "";
        showConsoleText();
    }

    static GameObject child(GameObject _oParent, string _sName)
    {
        GameObject l_oChild = new GameObject(_sName);
        // Passing false keeps the child's local position, rotation and scale instead of preserving
        // its world placement.
        l_oChild.transform.SetParent(_oParent.transform, false);
        return l_oChild;
    }

    /// <summary>
    /// Sets a non-public instance field by name via reflection. The field must exist on the
    /// target's runtime type; otherwise GetField returns null and SetValue throws.
    /// </summary>
    static void serialize(object _oTarget, string _sField, object _oValue)
    {
        _oTarget.GetType().GetField(_sField, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_oTarget, _oValue);
    }

    // The event system's keyboard: a typed line reaches the focused input field during the frame's Update,
    // replacing its selection (or going in at the caret), and is submitted.
    class Keyboard : MonoBehaviour
    {
        public static string ms_sLine;

        void Update()
        {
            TMP_InputField l_oField = TMP_InputField.focused;
            // The queued line is taken and cleared together, so each line is delivered at most
            // once, and it is dropped if no field has the focus.
            string l_sLine = ms_sLine;
            ms_sLine = null;
            if (l_sLine != null && l_oField != null)
            {
                // The selection can run either way, so min and max give its bounds; with no
                // selection both equal the caret, and the line is inserted there. Example: text
                // 'abcd' with anchor 3 and focus 1 becomes 'a' + line + 'd'.
                int l_iStart = Math.Min(l_oField.selectionAnchorPosition, l_oField.selectionFocusPosition);
                int l_iEnd = Math.Max(l_oField.selectionAnchorPosition, l_oField.selectionFocusPosition);
                TMP_InputField.typeLine(l_oField.text.Substring(0, l_iStart) + l_sLine + l_oField.text.Substring(l_iEnd));
            }
            else if (l_sLine != null)
            {
                Console.WriteLine("(no input field has the focus: line ignored)");
            }
        }
    }

    // Prints what the console shows beyond what was printed last (all of it after a clear).
    static void showConsoleText()
    {
        // With no console text component yet, the text counts as empty.
        string l_sText = ReferenceEquals(ms_oConsoleText, null) ? "" : ms_oConsoleText.GetParsedText();
        if (l_sText == ms_sShownText)
        {
            return;
        }
        // Example: if 'ab' was shown and the text is now 'ab\ncd', the tail '\ncd' is printed as
        // 'cd' after the trim below. If the text no longer starts with what was shown, all of it
        // is printed.
        string l_sNew = l_sText.StartsWith(ms_sShownText) ? l_sText.Substring(ms_sShownText.Length) : l_sText;
        ms_sShownText = l_sText;
        Console.WriteLine(l_sNew.TrimStart('\n'));
    }
}
