/*
 * When played, enables or disables the Animator on or above the combat camera, found even if
 * inactive, according to m_bIsActive.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using static TimedEvent;

public class ActivateCombatCameraAnimation : TimedEvent
{
    [SerializeField]
    private bool m_bIsActive;

    public override void play()
    {
        base.play();
        Animator oAnimatorController = SceneSingleton<GameplayManager>.Instance.m_oCombatCamera.GetComponentInParent<Animator>(true);
        oAnimatorController.enabled = m_bIsActive;
    }
}
