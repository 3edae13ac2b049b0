/*
 * Represents one timed step of a cinematic. It exposes its configured display duration and a
 * CursorTarget found under it. The appear/show pair and the disappear/hide pair each turn the
 * whole GameObject on or off through GameUtils.setActive.
 */
using UnityEngine;

public class CinematicFragment : MonoBehaviour
{
    private CursorTarget m_oCursorTarget;

    [SerializeField]
    private float m_fDuration;

    private void Awake()
    {
        // Looked up once in Awake from this object or its active children; stays null if none
        // carries a CursorTarget.
        m_oCursorTarget = GetComponentInChildren<CursorTarget>();
    }

    #region getter
    public CursorTarget CursorTarget
    {
        get { return m_oCursorTarget; }
    }
    #endregion


    //Attention comportement des animators, retirer le game object/"desactiver"
    public void appear()
    {
        GameUtils.setActive(gameObject, true);
    }

    public void disappear()
    {
        GameUtils.setActive(gameObject, false);
    }

    public void show()
    {
        GameUtils.setActive(gameObject, true);
    }

    public void hide()
    {
        GameUtils.setActive(gameObject, false);
    }

    #region getter
    public float Duration
    {
        get { return m_fDuration; }
    }
    #endregion
}
