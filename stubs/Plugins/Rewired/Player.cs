// Stand-in for Rewired.Player (Rewired): an action is held while the host holds a name equal to it; axis "X" is +1 for "X"/"X+" held, -1 for "X-" held.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        private static readonly HashSet<string> ms_asActions = new HashSet<string>();

        private static bool known(string _sAction)
        {
            if (string.IsNullOrEmpty(_sAction))
                return false;
            ms_asActions.Add(_sAction);
            return true;
        }

        private static bool any(Func<string, bool> _oTest)
        {
            foreach (string l_sAction in ms_asActions)
                if (_oTest(l_sAction))
                    return true;
            return false;
        }

        public bool GetButtonDown(string _sAction) { return known(_sAction) && Input.isDown(_sAction); }
        public bool GetAnyButton() { return any(Input.isHeld); }
        public bool GetAnyButtonDown() { return any(Input.isDown); }
        public float GetAxis(string _sAction) { return known(_sAction) ? Input.GetAxisRaw(_sAction) : 0f; }
        public Vector2 GetAxis2D(string _sX, string _sY) { return new Vector2(GetAxis(_sX), GetAxis(_sY)); }
    }
}
