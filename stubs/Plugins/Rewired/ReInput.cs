// Stand-in for Rewired.ReInput (Rewired): one player; the last active controller is the keyboard, the mouse or a joystick (a held JoystickButtonN), from the names the host holds (UnityEngine.Input).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2 }

    public static class ReInput
    {
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();

        public class PlayerHelper
        {
            private readonly List<Player> m_aoPlayers = new List<Player> { new Player() };

            public IList<Player> GetPlayers() { return m_aoPlayers.AsReadOnly(); }
            public Player GetPlayer(int _iId) { return _iId >= 0 && _iId < m_aoPlayers.Count ? m_aoPlayers[_iId] : null; }
        }

        public class ControllerHelper
        {
            private static readonly string[] ms_asKeys = Enum.GetNames(typeof(KeyCode));
            private ControllerType m_eLastActive = ControllerType.Keyboard;

            /// <summary>
            /// Only held key names count here, so mouse movement or stick axes leave the result as
            /// it was, unlike Rewired. A held Mouse or Joystick name always beats held keyboard
            /// keys.
            /// </summary>
            public ControllerType GetLastActiveControllerType()
            {
                bool l_bKeyboard = false;
                foreach (string l_sKey in ms_asKeys)
                {
                    if (!Input.isHeld(l_sKey))
                        continue;
                    if (l_sKey.StartsWith("Mouse"))
                        return m_eLastActive = ControllerType.Mouse;
                    if (l_sKey.StartsWith("Joystick"))
                        return m_eLastActive = ControllerType.Joystick;
                    l_bKeyboard = true;
                }
                if (l_bKeyboard)
                    m_eLastActive = ControllerType.Keyboard;
                return m_eLastActive;
            }
        }
    }
}
