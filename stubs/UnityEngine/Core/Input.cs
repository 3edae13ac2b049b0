// Stand-in for UnityEngine.Input: reads the names the host holds for the current frame (KeyCode names, mouse buttons as Mouse0.., axis/button names).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// State comes only from names the host queues with holdNext and beginFrame makes current, not
    /// from input devices as in Unity.
    /// </summary>
    public static class Input
    {
        static HashSet<string> ms_asHeld = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static HashSet<string> ms_asPrevious = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static HashSet<string> ms_asNext = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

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

        /// <summary>
        /// An axis name that is not set up gives 0 here, unlike Unity, which throws an
        /// ArgumentException.
        /// </summary>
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
    }
}
