/*
 * Base class for console commands: a subclass checks raw input in isInputValid, runs in execute,
 * and reports its help text and the keywords that call it. The shared helpers match strings to
 * enum members and parse numbers and booleans. Any parse error is written as a new line on the
 * TextMeshPro display given by the constructor or by init.
 */
using TMPro;
using UnityEngine;

public abstract class ConsoleCommand 
{
    /// <summary>
    /// Null until a constructor or init supplies it, and while it is null writeLine drops its text
    /// without any error.
    /// </summary>
    protected TextMeshProUGUI m_oInfoDisplayTMP;
    protected string[] m_asInput;

    public ConsoleCommand() { }
    public ConsoleCommand(TextMeshProUGUI _oInfoDisplayTMP)
    {
        m_oInfoDisplayTMP = _oInfoDisplayTMP;
    }

    public void init(TextMeshProUGUI _oInfoDisplayTMP)
    {
        m_oInfoDisplayTMP = _oInfoDisplayTMP;
    }

    public abstract bool isInputValid(string _sInput);

    public abstract void execute();

    public abstract string getHelp();

    public abstract string[] getKeyWords();

    /// <summary>
    /// T must be an enum type, or Enum.GetValues throws. Names are compared ignoring case, so
    /// "fire" matches a member named Fire.
    /// </summary>
    protected bool isFrom<T>(string _sValue)
    {
        foreach (T e in System.Enum.GetValues(typeof(T)))
        {
            if (string.Equals(e.ToString(), _sValue, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns default(T), the enum's zero value, when nothing matches, and that can't be told
    /// apart from a real match on that value, so check with isFrom first.
    /// </summary>
    protected T getMatch<T>(string _sValue) 
    {
        foreach (T e in System.Enum.GetValues(typeof(T)))
        {
            if (string.Equals(e.ToString(), _sValue, System.StringComparison.OrdinalIgnoreCase))
            { 
                return e; 
            }
        }

        return default;
    }

    /// <summary>
    /// Returns -1 on a format error, which is also what the text "-1" parses to. Only
    /// FormatException is caught, so overflowing or null input throws.
    /// </summary>
    protected int parseInt(string _sInput)
    {
        try
        {
            return int.Parse(_sInput);
        }
        catch (System.FormatException)
        {
            writeLine("Error: " + _sInput + " is not a valid integer.");
            return -1;
        }
    }

    protected float parseFloat(string _sInput)
    {
        try
        {
            // Parsed with the current culture, so which decimal separator is accepted depends on
            // system settings.
            return float.Parse(_sInput);
        }
        catch (System.FormatException)
        {
            writeLine("Error: " + _sInput + " is not a valid float.");
            return -1;
        }
    }

    protected bool isStringParsedAsInt(string _sInput)
    {
        try
        {
            int.Parse(_sInput);
            return true;
        }
        catch (System.FormatException)
        {
            writeLine("Error: " + _sInput + " is not a valid integer.");
            return false;
        }
    }

    protected bool isStringParsedAsFloat(string _sInput)
    {
        try
        {
            float.Parse(_sInput);
            return true;
        }
        catch (System.FormatException)
        {
            writeLine("Error: " + _sInput + " is not a valid float.");
            return false;
        }
    }

    protected bool isStringParsedAsBoolean(string _sInput)
    {
        // Ignores case, so "TRUE" and "False" both pass, and null input throws at ToLower.
        return _sInput.ToLower() == "true" || _sInput.ToLower() == "false";
    }

    protected bool parseStringAsBoolean(string _sInput)
    {
        // Any text other than "true" in some casing gives false.
        return _sInput.ToLower() == "true";
    }

    protected void writeLine(string _sText)
    {
        if (m_oInfoDisplayTMP == null)
            return;

        // Each line is prefixed with a newline, so new output starts on a fresh line after earlier
        // text.
        m_oInfoDisplayTMP.text += "\n" + _sText;
    }

}
