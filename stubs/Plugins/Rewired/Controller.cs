// Stand-in for Rewired controllers (Controller, Keyboard, Mouse, Joystick), InputAction and controller events (Rewired).
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }

    public enum InputActionType { Axis = 0, Button = 1 }

    public class InputAction
    {
        public int id { get; private set; }
        public string name { get; private set; }
        public string descriptiveName { get; private set; }
        public InputActionType type { get; set; } = InputActionType.Button;
        public int categoryId { get; set; }
        public string categoryName { get; set; } = "Default";

        public InputAction(int _iId, string _sName)
        {
            id = _iId;
            name = _sName;
            descriptiveName = _sName;
        }
    }

    public class ControllerStatusChangedEventArgs : System.EventArgs
    {
        public string controllerName { get; private set; }
        public int controllerId { get; private set; }
        public ControllerType controllerType { get; private set; }

        public ControllerStatusChangedEventArgs(string _sName, int _iId, ControllerType _eType)
        {
            controllerName = _sName;
            controllerId = _iId;
            controllerType = _eType;
        }
    }

    public abstract class Controller
    {
        public int id { get; protected set; }
        public string name { get; protected set; }
        public ControllerType type { get; protected set; }
        public bool enabled { get; set; } = true;
        public bool isConnected { get; internal set; } = true;
        public System.Collections.Generic.List<ControllerExtensions.ControllerExtension> extensions { get; } = new System.Collections.Generic.List<ControllerExtensions.ControllerExtension>();

        public T GetExtension<T>() where T : ControllerExtensions.ControllerExtension
        {
            foreach (ControllerExtensions.ControllerExtension l_oExtension in extensions)
                if (l_oExtension is T l_oTyped)
                    return l_oTyped;
            return null;
        }

        protected abstract bool owns(string _sName);

        private bool any(System.Func<string, bool> _oTest)
        {
            if (!enabled)
                return false;
            foreach (string l_sName in System.Enum.GetNames(typeof(KeyCode)))
                if (owns(l_sName) && _oTest(l_sName))
                    return true;
            return false;
        }

        public virtual bool GetAnyButton() { return any(Input.isHeld); }
        public virtual bool GetAnyButtonDown() { return any(Input.isDown); }
        public virtual bool GetAnyButtonUp() { return any(Input.isUp); }
    }

    public class Keyboard : Controller
    {
        public Keyboard() { id = 0; name = "Keyboard"; type = ControllerType.Keyboard; }
        protected override bool owns(string _sName) { return !_sName.StartsWith("Mouse") && !_sName.StartsWith("Joystick"); }
        public bool GetKey(KeyCode _eKey) { return enabled && Input.isHeld(_eKey.ToString()); }
        public bool GetKeyDown(KeyCode _eKey) { return enabled && Input.isDown(_eKey.ToString()); }
        public bool GetKeyUp(KeyCode _eKey) { return enabled && Input.isUp(_eKey.ToString()); }
    }

    public class Mouse : Controller
    {
        public Mouse() { id = 0; name = "Mouse"; type = ControllerType.Mouse; }
        protected override bool owns(string _sName) { return _sName.StartsWith("Mouse"); }
        public Vector2 screenPosition { get { return Input.mousePosition; } }
    }

    public class Joystick : Controller
    {
        public Joystick(int _iId, string _sName) { id = _iId; name = _sName; type = ControllerType.Joystick; }
        protected override bool owns(string _sName) { return _sName.StartsWith("Joystick" + (id + 1) + "Button") || _sName.StartsWith("JoystickButton"); }
    }
}
