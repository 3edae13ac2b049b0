// Stand-in for Rewired.ControllerExtensions (Rewired): a joystick's extension, DualShock 4 light bar and vibration kept as state.
using UnityEngine;

namespace Rewired.ControllerExtensions
{
    public abstract class ControllerExtension { }

    public class DualShock4Extension : ControllerExtension
    {
        private Color m_oLightColor = Color.white;
        private float m_fLeftMotor;
        private float m_fRightMotor;

        public void SetLightColor(Color _oColor) { m_oLightColor = _oColor; }
        public Color GetLightColor() { return m_oLightColor; }
        public void SetVibration(float _fLeft, float _fRight) { m_fLeftMotor = _fLeft; m_fRightMotor = _fRight; }
        public void StopVibration() { m_fLeftMotor = 0f; m_fRightMotor = 0f; }
        public float leftMotorValue { get { return m_fLeftMotor; } }
        public float rightMotorValue { get { return m_fRightMotor; } }
    }
}
