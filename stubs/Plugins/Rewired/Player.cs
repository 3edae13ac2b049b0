// Stand-in for Rewired.Player (Rewired): an action is held while the host holds a name equal to it; axis "X" is +1 for "X"/"X+" held, -1 for "X-" held.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        public int id { get; private set; }
        public string name { get; private set; }
        public string descriptiveName { get; private set; }
        public bool isPlaying { get; set; } = true;
        public ControllerHelper controllers { get; private set; }

        public Player(int _iId, string _sName, string _sDescriptiveName)
        {
            id = _iId;
            name = _sName;
            descriptiveName = _sDescriptiveName;
            controllers = new ControllerHelper();
        }

        private static string actionName(int _iActionId)
        {
            InputAction l_oAction = ReInput.mapping.GetAction(_iActionId);
            return l_oAction == null ? null : l_oAction.name;
        }

        private static string known(string _sAction)
        {
            ReInput.mapping.GetAction(_sAction);
            return _sAction;
        }

        private bool enabledFor(string _sAction)
        {
            return isPlaying && !string.IsNullOrEmpty(_sAction) && controllers.maps.isEnabled(ReInput.mapping.GetAction(_sAction));
        }

        public bool GetButton(string _sAction) { return enabledFor(_sAction) && Input.isHeld(known(_sAction)); }
        public bool GetButtonDown(string _sAction) { return enabledFor(_sAction) && Input.isDown(known(_sAction)); }
        public bool GetButtonUp(string _sAction) { return enabledFor(_sAction) && Input.isUp(known(_sAction)); }
        public bool GetNegativeButton(string _sAction) { return enabledFor(_sAction) && Input.isHeld(known(_sAction) + "-"); }
        public bool GetNegativeButtonDown(string _sAction) { return enabledFor(_sAction) && Input.isDown(known(_sAction) + "-"); }
        public bool GetButtonDown(int _iActionId) { return GetButtonDown(actionName(_iActionId)); }
        public bool GetButton(int _iActionId) { return GetButton(actionName(_iActionId)); }
        public bool GetButtonUp(int _iActionId) { return GetButtonUp(actionName(_iActionId)); }

        public float GetAxis(string _sAction)
        {
            if (!enabledFor(_sAction))
                return 0f;
            known(_sAction);
            float l_fValue = 0f;
            if (Input.isHeld(_sAction) || Input.isHeld(_sAction + "+"))
                l_fValue += 1f;
            if (Input.isHeld(_sAction + "-"))
                l_fValue -= 1f;
            return l_fValue;
        }

        public float GetAxis(int _iActionId) { return GetAxis(actionName(_iActionId)); }
        public float GetAxisRaw(string _sAction) { return GetAxis(_sAction); }
        public float GetAxisRaw(int _iActionId) { return GetAxis(_iActionId); }
        public Vector2 GetAxis2D(string _sX, string _sY) { return new Vector2(GetAxis(_sX), GetAxis(_sY)); }
        public Vector2 GetAxis2D(int _iX, int _iY) { return new Vector2(GetAxis(_iX), GetAxis(_iY)); }

        public bool GetAnyButton()
        {
            foreach (InputAction l_oAction in ReInput.mapping.Actions)
                if (GetButton(l_oAction.name))
                    return true;
            return false;
        }

        public bool GetAnyButtonDown()
        {
            foreach (InputAction l_oAction in ReInput.mapping.Actions)
                if (GetButtonDown(l_oAction.name))
                    return true;
            return false;
        }

        public bool GetAnyButtonUp()
        {
            foreach (InputAction l_oAction in ReInput.mapping.Actions)
                if (GetButtonUp(l_oAction.name))
                    return true;
            return false;
        }

        public class ControllerHelper
        {
            public MapHelper maps { get; } = new MapHelper();
            public bool hasKeyboard { get { return true; } }
            public bool hasMouse { get { return true; } }
            public Keyboard Keyboard { get { return ReInput.controllers.Keyboard; } }
            public Mouse Mouse { get { return ReInput.controllers.Mouse; } }
            public IList<Joystick> Joysticks { get { return ReInput.controllers.Joysticks; } }
            public int joystickCount { get { return ReInput.controllers.joystickCount; } }
            public Controller GetLastActiveController() { return ReInput.controllers.GetLastActiveController(); }
            public Controller GetLastActiveController(ControllerType _eType)
            {
                Controller l_oLast = ReInput.controllers.GetLastActiveController();
                return l_oLast != null && l_oLast.type == _eType ? l_oLast : null;
            }
        }

        public class MapHelper
        {
            private bool m_bAllEnabled = true;
            private readonly HashSet<string> m_asDisabledCategories = new HashSet<string>();

            public void SetAllMapsEnabled(bool _bState)
            {
                m_bAllEnabled = _bState;
                m_asDisabledCategories.Clear();
            }

            public void SetMapsEnabled(bool _bState, string _sCategoryName)
            {
                if (_bState)
                    m_asDisabledCategories.Remove(_sCategoryName);
                else
                    m_asDisabledCategories.Add(_sCategoryName);
            }

            public void SetMapsEnabled(bool _bState, string _sCategoryName, string _sLayoutName)
            {
                SetMapsEnabled(_bState, _sCategoryName);
            }

            public bool isEnabled(InputAction _oAction)
            {
                return m_bAllEnabled && (_oAction == null || !m_asDisabledCategories.Contains(_oAction.categoryName));
            }
        }
    }
}
