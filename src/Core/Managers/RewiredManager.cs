/*
 * Wraps Rewired input queries for the game. Each frame it records in the static USING_GAMEPAD
 * whether a joystick was the last active controller. Button checks look across all players, and
 * GetActionDownAnyPlayer also honours an input lock that is either permanent or timed on unscaled
 * time, so a time scale of zero does not stretch it.
 */
using Rewired;
using UnityEngine;

public class RewiredManager : SceneSingleton<RewiredManager>
{
    public static bool USING_GAMEPAD;

    /// <summary>
    /// Multipliers handed to getControllerCursorMovement by callers; the string fields name the
    /// Rewired axis actions read there.
    /// </summary>
    public float m_fLSMovementAmountTeamScreen = 800f;
    public float m_fLSMovementAmountRotation = 3f;
    public float m_fRSMovementAmountRotation = 3f;
    public string m_sLSHorizontal = "LSHorizontal";
    public string m_sLSVertical = "LSVertical";
    public string m_sRSHorizontal = "RSHorizontal";
    public string m_sRSVertical = "RSVertical";

    private float m_fLockedUntil = -1f;
    private bool m_bLockedForever;

    public bool AreInputsLocked
    {
        get { return m_bLockedForever || Time.unscaledTime < m_fLockedUntil; }
    }

    /// <summary>
    /// A negative duration, the default, locks until UnlockInputs. A timed lock only ever extends:
    /// locked until 5 seconds, a call at 2 seconds with 1 second keeps 5.
    /// </summary>
    public void LockInputs(float _fDuration = -1f)
    {
        if (_fDuration < 0f)
        {
            m_bLockedForever = true;
        }
        else
        {
            m_fLockedUntil = Mathf.Max(m_fLockedUntil, Time.unscaledTime + _fDuration);
        }
    }

    /// <summary>
    /// Clears both the permanent and the timed lock at once.
    /// </summary>
    public void UnlockInputs()
    {
        m_bLockedForever = false;
        m_fLockedUntil = -1f;
    }

    private void Update()
    {
        USING_GAMEPAD = ReInput.controllers.GetLastActiveControllerType() == ControllerType.Joystick;
    }

    public bool GetActionDownAnyPlayer(string _sAction, bool _bIgnoreLock = false)
    {
        if (!_bIgnoreLock && AreInputsLocked)
        {
            return false;
        }
        foreach (Player l_oPlayer in ReInput.players.GetPlayers())
        {
            if (l_oPlayer.GetButtonDown(_sAction))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Ignores the input lock and also checks Unity's own Input.anyKeyDown, so keys outside Rewired
    /// count too.
    /// </summary>
    public bool anyKeyPressed()
    {
        foreach (Player l_oPlayer in ReInput.players.GetPlayers())
        {
            if (l_oPlayer.GetAnyButtonDown())
            {
                return true;
            }
        }
        return Input.anyKeyDown;
    }

    public bool anyKeyHeld()
    {
        foreach (Player l_oPlayer in ReInput.players.GetPlayers())
        {
            if (l_oPlayer.GetAnyButton())
            {
                return true;
            }
        }
        return Input.anyKey;
    }

    /// <summary>
    /// Reads player 0 only and sums both sticks after scaling: left (1,0) times 800 plus right
    /// (0,0.5) times 3 gives (800,1.5).
    /// </summary>
    public Vector2 getControllerCursorMovement(float _fLSAmount, float _fRSAmount)
    {
        Player l_oPlayer = ReInput.players.GetPlayer(0);
        if (l_oPlayer == null)
        {
            return Vector2.zero;
        }
        return l_oPlayer.GetAxis2D(m_sLSHorizontal, m_sLSVertical) * _fLSAmount + l_oPlayer.GetAxis2D(m_sRSHorizontal, m_sRSVertical) * _fRSAmount;
    }
}
