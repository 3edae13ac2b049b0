// Stand-in for Rewired.ReInput (Rewired): players, controllers and actions; input comes from the names the host holds (UnityEngine.Input).
using System;
using System.Collections.Generic;

namespace Rewired
{
    public static class ReInput
    {
        public const int SystemPlayerId = 9999999;

        public static bool isReady { get { return true; } }
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        internal static void raiseConnected(Controller _oController, bool _bConnected)
        {
            ControllerStatusChangedEventArgs l_oArgs = new ControllerStatusChangedEventArgs(_oController.name, _oController.id, _oController.type);
            if (_bConnected)
                ControllerConnectedEvent?.Invoke(l_oArgs);
            else
                ControllerDisconnectedEvent?.Invoke(l_oArgs);
        }

        public class PlayerHelper
        {
            private readonly List<Player> m_aoPlayers = new List<Player> { new Player(0, "Player0", "Player 0") };
            private readonly Player m_oSystem = new Player(SystemPlayerId, "SYSTEM", "System");

            public int playerCount { get { return m_aoPlayers.Count; } }
            public int allPlayerCount { get { return m_aoPlayers.Count + 1; } }
            public IList<Player> Players { get { return m_aoPlayers.AsReadOnly(); } }
            public IList<Player> AllPlayers { get { List<Player> l_aoAll = new List<Player> { m_oSystem }; l_aoAll.AddRange(m_aoPlayers); return l_aoAll.AsReadOnly(); } }
            public Player SystemPlayer { get { return m_oSystem; } }

            public IList<Player> GetPlayers(bool _bIncludeSystemPlayer = false)
            {
                return _bIncludeSystemPlayer ? AllPlayers : Players;
            }

            public Player GetPlayer(int _iId)
            {
                if (_iId == SystemPlayerId)
                    return m_oSystem;
                foreach (Player l_oPlayer in m_aoPlayers)
                    if (l_oPlayer.id == _iId)
                        return l_oPlayer;
                return null;
            }

            public Player GetPlayer(string _sName)
            {
                foreach (Player l_oPlayer in AllPlayers)
                    if (l_oPlayer.name == _sName)
                        return l_oPlayer;
                return null;
            }
        }

        public class ControllerHelper
        {
            private readonly Keyboard m_oKeyboard = new Keyboard();
            private readonly Mouse m_oMouse = new Mouse();
            private readonly List<Joystick> m_aoJoysticks = new List<Joystick>();
            private Controller m_oLastActive;

            public Keyboard Keyboard { get { return m_oKeyboard; } }
            public Mouse Mouse { get { return m_oMouse; } }
            public IList<Joystick> Joysticks { get { return m_aoJoysticks.AsReadOnly(); } }
            public int joystickCount { get { return m_aoJoysticks.Count; } }
            public int controllerCount { get { return m_aoJoysticks.Count + 2; } }

            public IList<Controller> Controllers
            {
                get
                {
                    List<Controller> l_aoAll = new List<Controller> { m_oKeyboard, m_oMouse };
                    l_aoAll.AddRange(m_aoJoysticks);
                    return l_aoAll.AsReadOnly();
                }
            }

            public Joystick connectJoystick(string _sName)
            {
                Joystick l_oJoystick = new Joystick(m_aoJoysticks.Count, _sName);
                m_aoJoysticks.Add(l_oJoystick);
                raiseConnected(l_oJoystick, true);
                return l_oJoystick;
            }

            public void disconnectJoystick(Joystick _oJoystick)
            {
                if (!m_aoJoysticks.Remove(_oJoystick))
                    return;
                _oJoystick.isConnected = false;
                if (m_oLastActive == _oJoystick)
                    m_oLastActive = null;
                raiseConnected(_oJoystick, false);
            }

            public Controller GetController(ControllerType _eType, int _iId)
            {
                foreach (Controller l_oController in Controllers)
                    if (l_oController.type == _eType && l_oController.id == _iId)
                        return l_oController;
                return null;
            }

            public Joystick GetJoystick(int _iId)
            {
                return GetController(ControllerType.Joystick, _iId) as Joystick;
            }

            public Controller GetLastActiveController()
            {
                foreach (Controller l_oController in Controllers)
                    if (l_oController.GetAnyButton())
                        m_oLastActive = l_oController;
                return m_oLastActive ?? m_oKeyboard;
            }

            public ControllerType GetLastActiveControllerType()
            {
                return GetLastActiveController().type;
            }

            public bool GetAnyButton()
            {
                foreach (Controller l_oController in Controllers)
                    if (l_oController.GetAnyButton())
                        return true;
                return false;
            }

            public bool GetAnyButtonDown()
            {
                foreach (Controller l_oController in Controllers)
                    if (l_oController.GetAnyButtonDown())
                        return true;
                return false;
            }

            public bool GetAnyButtonUp()
            {
                foreach (Controller l_oController in Controllers)
                    if (l_oController.GetAnyButtonUp())
                        return true;
                return false;
            }
        }

        public class MappingHelper
        {
            private readonly List<InputAction> m_aoActions = new List<InputAction>();

            public IList<InputAction> Actions { get { return m_aoActions.AsReadOnly(); } }

            public InputAction GetAction(string _sName)
            {
                if (string.IsNullOrEmpty(_sName))
                    return null;
                foreach (InputAction l_oAction in m_aoActions)
                    if (l_oAction.name == _sName)
                        return l_oAction;
                InputAction l_oNew = new InputAction(m_aoActions.Count, _sName);
                m_aoActions.Add(l_oNew);
                return l_oNew;
            }

            public InputAction GetAction(int _iId)
            {
                return _iId >= 0 && _iId < m_aoActions.Count ? m_aoActions[_iId] : null;
            }

            public int GetActionId(string _sName)
            {
                InputAction l_oAction = GetAction(_sName);
                return l_oAction == null ? -1 : l_oAction.id;
            }
        }
    }
}
