/*
 * A developer console singleton. Awake builds one instance of every ConsoleCommand subclass found
 * by reflection, and Update watches for the Ctrl+Shift+Alt+M chord or the Right Shift+Return SOS
 * chord. While the console is open, Update tracks text edits and up/down history browsing, and in
 * SOS mode it keeps the input starting with the SOS prefix. Submitting runs execute, which echoes
 * the line, tries the built-in help and clear handlers, then the first command that accepts the
 * text, and caches the input for history. A coroutine then rescrolls the output, and in SOS mode
 * it closes the console again.
 */
using System; using System.Collections; using System.Collections.Generic; using System.Linq; using System.Reflection; using UnityEngine; using UnityEngine.Events; using UnityEngine.UI; using TMPro;

namespace Rift
{
    public class Console : SceneSingleton<Console>
    {
        /// <summary>
        /// Closed is set by hideConsole. Opened and OpenedSOS are set by the two opening paths, and
        /// only OpenedSOS enforces the prefix and auto-closes after a submit.
        /// </summary>
        private enum eState
        {
            Closed,
            Opened,
            OpenedSOS
        }

        /// <summary>
        /// Forced at the start of the input while in OpenedSOS; its length of 4 is also the lowest
        /// caret position allowed.
        /// </summary>
        private const string SOS_PREFIX = "SOS ";
        
        public TextMeshProUGUI m_oInfoDisplayTMP;
        public TMP_InputField m_oInputField;
        public Scrollbar m_oScrollbar;
        [SerializeField] private GameObject m_oVisualParent = null;

        /// <summary>
        /// Maximum history size; once the history reaches it, cacheInput drops the oldest entry
        /// before adding a new one.
        /// </summary>
        [SerializeField] private uint m_iLastInputsCached = 10;
        /// <summary>
        /// Submitted inputs kept oldest first, stored as typed rather than lowercased.
        /// </summary>
        private List<string> m_asLastInputs = new();
        /// <summary>
        /// Offset back from the newest history entry: -1 means not browsing, 0 means the newest
        /// entry, 1 the one before it.
        /// </summary>
        private int m_iLastCommandIndex = -1;

        private bool m_bIsActive = false;
        private string m_sInputLastFrame;
        private bool m_bHasInputChanged = false;
        /// <summary>
        /// Filled once in Awake. Its order decides which command wins when several accept the same
        /// input.
        /// </summary>
        private ConsoleCommand[] m_aoCommands;
        eState m_eState = eState.Closed;

        [SerializeField] private ImpassStatus m_oStatusPrefab;
        public ImpassStatus StatusPrefab => m_oStatusPrefab;
        
        /// <summary>
        /// Starts hidden and wires submission to execute, so each submit of the input field runs
        /// one command.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            m_oInfoDisplayTMP.text = "Console initialized..";
            m_bIsActive = false;
            m_oVisualParent.SetActive(false);
            m_oInputField.onSubmit.AddListener(execute);

            // Get All Commands
            var l_aoCommands = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsClass && t.IsSubclassOf(typeof(ConsoleCommand))).ToList();
            // Activator.CreateInstance needs a public parameterless constructor on each found
            // type. Each command gets the output label through init, so it can write results
            // there.
            List<ConsoleCommand> l_aoInterfacesFound = new List<ConsoleCommand>();
            foreach (Type l_oITool in l_aoCommands)
            {
                var l_oConsoleCommand = (ConsoleCommand)Activator.CreateInstance(l_oITool);
                l_oConsoleCommand.init(m_oInfoDisplayTMP);
                l_aoInterfacesFound.Add(l_oConsoleCommand);
            }
            m_aoCommands = l_aoInterfacesFound.ToArray();
        }

        /// <summary>
        /// Closes whatever the current mode is and resets the state to Closed.
        /// </summary>
        public void hideConsole()
        {
            m_eState = eState.Closed;
            m_oVisualParent.SetActive(false);
            m_bIsActive = false;
        }

        public bool IsActive => m_bIsActive;

        /// <summary>
        /// Both opening chords are checked only while inactive, so in Update they open the console
        /// but never close it.
        /// </summary>
        void Update()
        {
            // In SOS mode the caret is pushed back past "SOS ", so typing cannot go inside the
            // prefix.
            if (m_eState == eState.OpenedSOS && m_oInputField.caretPosition < SOS_PREFIX.Length)
            {
                m_oInputField.caretPosition = SOS_PREFIX.Length;
            }

            if (!m_bIsActive && checkInputsForConsoleOpen())
                openCloseConsole();

            if (!m_bIsActive && checkInputsForSOSOpen())
                openSOSConsole();

            // Edit tracking and history browsing run only while the console is shown.
            if (!m_bIsActive) return;

            checkIfInputHasChanged();
            handleLastCommandsNavigation();
        }

        bool checkInputsForConsoleOpen()
        {
            var control = Input.GetKey (KeyCode.LeftControl) || Input.GetKey (KeyCode.RightControl);
            var shift = Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift);
            var alt = Input.GetKey (KeyCode.LeftAlt) || Input.GetKey (KeyCode.RightAlt);
            var m = Input.GetKeyDown (KeyCode.M);

            return control && shift && alt && m;
        }
        
        /// <summary>
        /// Only Right Shift counts here, together with Return pressed this frame.
        /// </summary>
        bool checkInputsForSOSOpen()
        {
            var shift = Input.GetKey (KeyCode.RightShift);
            var enter = Input.GetKeyDown (KeyCode.Return);

            return shift && enter;
        }

        /// <summary>
        /// Toggles visibility, although it is only reached while inactive or at the end of an SOS
        /// submit. Opening clears the text, resets history browsing and focuses the field.
        /// </summary>
        void openCloseConsole()
        {
            m_eState = eState.Opened;
            m_bIsActive = !m_bIsActive;
            m_oVisualParent.SetActive(m_bIsActive);
 
            if (m_bIsActive)
            {
                m_iLastCommandIndex = -1;
                m_oInputField.text = "";
                selectInputField();
            }
        }

        /// <summary>
        /// openCloseConsole sets the state to Opened, so the prefix and the OpenedSOS state must be
        /// applied after it.
        /// </summary>
        void openSOSConsole()
        {
            openCloseConsole();
            m_oInputField.text = SOS_PREFIX;
            m_eState = eState.OpenedSOS;
        }

        /// <summary>
        /// A change of text since the last frame restarts history browsing. Storing the text at the
        /// end makes the next frame compare against this one.
        /// </summary>
        void checkIfInputHasChanged()
        {
            if (!m_bHasInputChanged && m_sInputLastFrame != m_oInputField.text)
            {
                m_bHasInputChanged = true;
                m_iLastCommandIndex = -1;
            }
            if (m_eState == eState.OpenedSOS)
                checkIfInputContainsSOSPrefix();

            m_sInputLastFrame = m_oInputField.text;
        }
        
        void checkIfInputContainsSOSPrefix()
        {
            // Text shorter than the prefix is reset to just the prefix, so a backspace that leaves
            // "SOS" becomes "SOS " again.
            if (m_oInputField.text.Length < SOS_PREFIX.Length)
            {
                m_oInputField.text = SOS_PREFIX;
                setCursorAtTheEnd();
                return;
            }

            // Compares the first four characters. For example, "SOShelp" differs at index 3 and
            // becomes "SOS SOShelp".
            bool l_bTextBeginsWithSOSPrefix = true;
            for (int i = 0; i < SOS_PREFIX.Length; i++)
            {
                if (m_oInputField.text[i] != SOS_PREFIX[i])
                {
                    l_bTextBeginsWithSOSPrefix = false;
                    break;
                }
            }

            if (!l_bTextBeginsWithSOSPrefix)
            {
                m_oInputField.text = SOS_PREFIX + m_oInputField.text;
                setCursorAtTheEnd();
            }
        }

        /// <summary>
        /// Up steps back to older entries and Down steps forward, clamped to the range 0 to
        /// Count-1. With history [a,b,c], Up from -1 gives index 0, which shows c (3-1-0=2); Up
        /// again gives b.
        /// </summary>
        void handleLastCommandsNavigation()
        {
            if (!Input.GetKeyDown (KeyCode.UpArrow) && !Input.GetKeyDown (KeyCode.DownArrow)) return;
            if (m_asLastInputs.Count == 0) return;

            if (Input.GetKeyDown (KeyCode.UpArrow) && m_iLastCommandIndex < m_asLastInputs.Count - 1)
            {
                m_iLastCommandIndex++;
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow) && m_iLastCommandIndex > 0)
            {
                m_iLastCommandIndex--;
            }

            // Stays at -1 when Down is pressed before any Up, so the current text is left alone.
            if (m_iLastCommandIndex < 0) return;

            m_oInputField.text = m_asLastInputs[m_asLastInputs.Count -1 - m_iLastCommandIndex];
            m_oInputField.caretPosition = m_oInputField.text.Length;
            selectInputField();
        }

        /// <summary>
        /// The submitted argument is ignored; the field's text is read directly.
        /// </summary>
        void execute(string _sText)
        {
            // Only the echo and tryExecutingCommand use the lowercased text; the help checks
            // compare the raw text.
            string l_sCommandWithoutPrefix = m_oInputField.text.ToLower();

            writeLine(l_sCommandWithoutPrefix);
            // Built-in help and clear run before the registered commands, so those words are never
            // passed to them.
            if (!checkForInternalCommands())
            {
                tryExecutingCommand();
            }

            // History is cached after running, even when no command matched.
            cacheInput(m_oInputField.text);
            m_oInputField.text = "";
            m_iLastCommandIndex = -1;
            selectInputField();
            StartCoroutine(setScrollbarToBottom());
        }

        bool checkForInternalCommands()
        {
            if (checkForHelpCommand()) { return true; }
            if (checkForClearCommand()) { return true; }
            
            return false;
        }

        bool checkForHelpCommand()
        {
            if (checkForGenericHelpCommand())  { return true; } 
            if (checkForSpecificHelpCommand()) { return true; }
            
            return false;
        }

        /// <summary>
        /// Matches exactly two space-separated tokens such as "help spawn", and prints help for
        /// every command whose keywords contain the second token according to Utils.contains.
        /// </summary>
        bool checkForSpecificHelpCommand()
        {
            var aArgs = m_oInputField.text.Split(" ");
            if (aArgs.Length != 2) { return false; }

            if (aArgs[0] != "help") { return false; }

            foreach (ConsoleCommand l_oCommand in m_aoCommands)
            {
                if(Utils.contains(l_oCommand.getKeyWords(), aArgs[1]))
                {
                    printCommandHelpInfo(l_oCommand);
                }
            }
            
            // Returns true even when no keyword matched, so "help unknown" prints nothing and does
            // not report COMMAND NOT FOUND.
            return true;
        }

        bool checkForGenericHelpCommand()
        {
            // Only the exact text "help" lists help for every command.
            if (m_oInputField.text != "help") { return false; }

            foreach (ConsoleCommand l_oCommand in m_aoCommands)
            {
                printCommandHelpInfo(l_oCommand);
            }
            
            return true;
        }

        void printCommandHelpInfo(ConsoleCommand _oCommand)
        {
            string l_sHelpText = _oCommand.getHelp();
            int l_iCharSize = 23; // '<color=#00ff00></color>' is 23 characters long
            int l_iIndexColor = l_sHelpText.IndexOf("[", 0);
            // Wraps each "[" in a green colour tag, then moves past the inserted text. A "[" at
            // index 5 becomes 24 characters, and the next search starts at 5+23+1=29, just after
            // the closing tag.
            while (l_iIndexColor != -1)
            {
                l_sHelpText = l_sHelpText.Substring(0, l_iIndexColor) + "<color=#00ff00>" + l_sHelpText[l_iIndexColor] + "</color>" + l_sHelpText.Substring(l_iIndexColor + 1);
                l_iIndexColor += l_iCharSize;
                l_iIndexColor = l_sHelpText.IndexOf("[", l_iIndexColor + 1);
            }
            // Same wrapping for "]", searched over the already-rewritten text.
            l_iIndexColor = l_sHelpText.IndexOf("]", 0);
            while (l_iIndexColor != -1)
            {
                l_sHelpText = l_sHelpText.Substring(0, l_iIndexColor) + "<color=#00ff00>" + l_sHelpText[l_iIndexColor] + "</color>" + l_sHelpText.Substring(l_iIndexColor + 1);
                l_iIndexColor += l_iCharSize;
                l_iIndexColor = l_sHelpText.IndexOf("]", l_iIndexColor + 1);
            }

            writeLine(l_sHelpText);
        }
        
        bool checkForClearCommand()
        {
            if (m_oInputField.text.ToLower() != "clear") { return false; }
            
            // Also wipes the echo that execute wrote just before this check.
            m_oInfoDisplayTMP.text = "";
            return true;
        }

        void tryExecutingCommand()
        {
            string l_sCommandWithoutPrefix = m_oInputField.text.ToLower();

            bool l_bFound = false;
            // Only the first command whose isInputValid accepts the lowercased text runs.
            foreach (ConsoleCommand l_oCommand in m_aoCommands)
            {
                if (l_oCommand.isInputValid(l_sCommandWithoutPrefix))
                {
                    l_oCommand.execute();
                    l_bFound = true;
                    break;
                }
            }

            if (!l_bFound)
            {
                writeLine("COMMAND NOT FOUND");
            }
        }

        /// <summary>
        /// Each line is prefixed with a newline, so the output always begins with a line break
        /// after the current text.
        /// </summary>
        void writeLine(string _sText)
        {
            m_oInfoDisplayTMP.text += "\n" + _sText;
        }

        /// <summary>
        /// Waits two frames, then refocuses the field and sets the scrollbar value to 0.
        /// </summary>
        IEnumerator setScrollbarToBottom()
        {
            yield return null;
            yield return null;
            m_oInputField.Select();
            m_oScrollbar.value = 0;

            // An SOS submit closes the console, because openCloseConsole toggles it off from the
            // active state.
            if (m_eState == eState.OpenedSOS)
            {
                openCloseConsole();
            }
        }

        void cacheInput(string _sText)
        {
            // Removing index 0 evicts the oldest entry; with the default cap of 10, an 11th input
            // drops the first one.
            if(m_asLastInputs.Count >= m_iLastInputsCached)
            {
                m_asLastInputs.RemoveAt(0);
            }

            m_asLastInputs.Add(_sText);
        }

        /// <summary>
        /// After activation, any selection is collapsed and the caret goes to the end, so typing
        /// appends rather than replacing text.
        /// </summary>
        void selectInputField()
        {
            m_oInputField.Select();
            m_oInputField.ActivateInputField();
            unselectText();
            setCursorAtTheEnd();
        }

        void setCursorAtTheEnd()
        {
            m_oInputField.caretPosition = m_oInputField.text.Length;
        }

        /// <summary>
        /// Setting the anchor and the focus both to the caret leaves an empty selection.
        /// </summary>
        void unselectText()
        {
            m_oInputField.selectionAnchorPosition = m_oInputField.caretPosition;
            m_oInputField.selectionFocusPosition = m_oInputField.caretPosition;
        }
    }
}
