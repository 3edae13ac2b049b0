// Stand-in for UnityEngine.Input: reads the names the host holds for the current frame (KeyCode names, mouse buttons as Mouse0.., axis/button names).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        static HashSet<string> ms_asHeld = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static HashSet<string> ms_asPrevious = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static HashSet<string> ms_asNext = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, string> ms_dKeyNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "left ctrl", "LeftControl" }, { "right ctrl", "RightControl" }, { "left shift", "LeftShift" }, { "right shift", "RightShift" },
            { "left alt", "LeftAlt" }, { "right alt", "RightAlt" }, { "left cmd", "LeftCommand" }, { "right cmd", "RightCommand" },
            { "enter", "KeypadEnter" }, { "up", "UpArrow" }, { "down", "DownArrow" }, { "left", "LeftArrow" }, { "right", "RightArrow" },
            { "page up", "PageUp" }, { "page down", "PageDown" }, { "caps lock", "CapsLock" }, { "`", "BackQuote" }, { "-", "Minus" }, { "=", "Equals" },
        };

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }

        internal static void holdNext(string[] _asNames)
        {
            foreach (string l_sName in _asNames)
            {
                ms_asNext.Add(l_sName);
            }
        }

        internal static void beginFrame()
        {
            HashSet<string> l_asOld = ms_asPrevious;
            ms_asPrevious = ms_asHeld;
            ms_asHeld = ms_asNext;
            ms_asNext = l_asOld;
            ms_asNext.Clear();
        }

        internal static void reset()
        {
            ms_asHeld.Clear();
            ms_asPrevious.Clear();
            ms_asNext.Clear();
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
        }

        public static bool isHeld(string _sName) => ms_asHeld.Contains(_sName);
        public static bool isDown(string _sName) => ms_asHeld.Contains(_sName) && !ms_asPrevious.Contains(_sName);
        public static bool isUp(string _sName) => !ms_asHeld.Contains(_sName) && ms_asPrevious.Contains(_sName);

        static bool contains(HashSet<string> _asNames, KeyCode _eKey)
        {
            return _asNames.Contains(_eKey.ToString()) || _asNames.Any(n => Enum.TryParse(n, true, out KeyCode l_eKey) && l_eKey == _eKey && !int.TryParse(n, out _));
        }

        public static bool GetKey(KeyCode _eKey) => contains(ms_asHeld, _eKey);
        public static bool GetKeyDown(KeyCode _eKey) => contains(ms_asHeld, _eKey) && !contains(ms_asPrevious, _eKey);
        public static bool GetKeyUp(KeyCode _eKey) => !contains(ms_asHeld, _eKey) && contains(ms_asPrevious, _eKey);
        public static bool GetMouseButton(int _iButton) => isHeld("Mouse" + _iButton);
        public static bool GetMouseButtonDown(int _iButton) => isDown("Mouse" + _iButton);
        public static bool GetMouseButtonUp(int _iButton) => isUp("Mouse" + _iButton);

        public static float GetAxisRaw(string _sName)
        {
            if (_sName == "Mouse ScrollWheel")
            {
                return mouseScrollDelta.y;
            }
            return (isHeld(_sName) || isHeld(_sName + "+") ? 1f : 0f) - (isHeld(_sName + "-") ? 1f : 0f);
        }


        public static bool anyKey => ms_asHeld.Count > 0;
        public static bool anyKeyDown => ms_asHeld.Any(n => !ms_asPrevious.Contains(n));

        public static string inputString
        {
            get
            {
                string l_sText = "";
                foreach (string l_sName in ms_asHeld.Where(n => !ms_asPrevious.Contains(n)))
                {
                    if (l_sName.Length == 1 && char.IsLetter(l_sName[0]))
                    {
                        l_sText += (isHeld("LeftShift") || isHeld("RightShift")) ? char.ToUpperInvariant(l_sName[0]) : char.ToLowerInvariant(l_sName[0]);
                    }
                    else if (l_sName.StartsWith("Alpha") && l_sName.Length == 6)
                    {
                        l_sText += l_sName[5];
                    }
                    else if (l_sName == "Space")
                    {
                        l_sText += " ";
                    }
                    else if (l_sName == "Return" || l_sName == "KeypadEnter")
                    {
                        l_sText += "\n";
                    }
                    else if (l_sName == "Backspace")
                    {
                        l_sText += "\b";
                    }
                }
                return l_sText;
            }
        }
    }
}
