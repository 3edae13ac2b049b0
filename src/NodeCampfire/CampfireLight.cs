/*
 * Drives the fire animator: setWood plays the animation for a wood amount, and switchOff plays the
 * extinguish animation.
 */
using System.Collections.Generic;
using UnityEngine;

public class CampfireLight : MonoBehaviour
{
    [SerializeField] private Animator m_oFireAnimator = null;
    public List<string> m_asAnimations = null;
    public string m_sSwitchOffAnimation = null;

    private int m_iLastWood = 0;

    #region Functions
    public void setWood(int _iWood)
    {
        // Clamps to the last animation, e.g. with four animations a wood value of 7 plays index 3;
        // the value is stored even without an animator.
        m_iLastWood = Mathf.Min(_iWood, m_asAnimations.Count - 1);

        if (m_oFireAnimator == null)
        {
            return;
        }

        Utils.play(m_oFireAnimator, m_asAnimations[m_iLastWood]);
    }

    public void switchOff()
    {
        if (m_oFireAnimator == null)
        {
            return;
        }

        Utils.play(m_oFireAnimator, m_sSwitchOffAnimation);
    }
    #endregion
}
