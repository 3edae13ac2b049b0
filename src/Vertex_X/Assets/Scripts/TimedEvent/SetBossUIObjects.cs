/*
 * Shows or hides the boss UI parent and enables or disables the combat camera's animator together;
 * hiding also deactivates the boss life bar.
 */
using UnityEngine;

public class SetBossUIObjects : TimedEvent
{
    [SerializeField]
    private bool m_bIsActive;

    public override void play()
    {
        base.play();

        SceneSingleton<ManagementUI>.Instance.m_oBossObjectsParent.SetActive(m_bIsActive);
        Animator oAnimatorController = SceneSingleton<GameplayManager>.Instance.m_oCombatCamera.GetComponentInParent<Animator>(true);
        oAnimatorController.enabled = m_bIsActive;
        if (!m_bIsActive)
        {
            SceneSingleton<ManagementUI>.Instance.m_oBossLifeBar.gameObject.SetActive(false);
        }
    }
}
