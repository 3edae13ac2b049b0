/*
 * Plays a named state on one of four boss-related animators, chosen by m_eAnimationType. play
 * looks up only the chosen animator from the scene singletons and stores it in its field.
 * getAnimator then returns that same field.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using static TimedEvent;

public class PlayBossAnimation : TimedEvent
{
    public enum eAnimationType
    {
        CombatCamera,
        BossLifeBar,
        Intro,
        LetterBox
    }

    /// <summary>
    /// Only the field for the selected type is set; the others stay null.
    /// </summary>
    [HideInInspector]
    private Animator m_oCombatCameraAnimator;
    [HideInInspector]
    private Animator m_oBossLifeBarAnimator;
    [HideInInspector]
    private Animator m_oBossIntroAnimator;
    [HideInInspector]
    private Animator m_oBossLetterBoxAnimator;

    [SerializeField]
    private eAnimationType m_eAnimationType;
    [SerializeField]
    private string m_sAnimationState;

    public override void play()
    {
        base.play();

        switch (m_eAnimationType)
        {
            case eAnimationType.CombatCamera:
                // The camera animator is searched upward from the combat camera and the UI ones
                // downward from their objects, with inactive objects included.
                m_oCombatCameraAnimator = SceneSingleton<GameplayManager>.Instance.m_oCombatCamera.GetComponentInParent<Animator>(true);
                break;
            case eAnimationType.BossLifeBar:
                m_oBossLifeBarAnimator = SceneSingleton<ManagementUI>.Instance.m_oBossLifeBar.GetComponentInChildren<Animator>(true);
                break;
            case eAnimationType.Intro:
                m_oBossIntroAnimator = SceneSingleton<ManagementUI>.Instance.m_oBossIntro.GetComponentInChildren<Animator>(true);
                break;
            case eAnimationType.LetterBox:
                m_oBossLetterBoxAnimator = SceneSingleton<ManagementUI>.Instance.m_oBossLetterBox.GetComponentInChildren<Animator>(true);
                break;
        }

        // The lookup runs on every play, so a replaced UI or camera object is picked up.
        Utils.play(getAnimator(), m_sAnimationState);
    }

    /// <summary>
    /// Maps the type to its cached field; unknown values return null.
    /// </summary>
    private Animator getAnimator()
    {
        switch (m_eAnimationType)
        {
            case eAnimationType.CombatCamera:
                return m_oCombatCameraAnimator;
            case eAnimationType.BossLifeBar:
                return m_oBossLifeBarAnimator;
            case eAnimationType.Intro:
                return m_oBossIntroAnimator;
            case eAnimationType.LetterBox:
                return m_oBossLetterBoxAnimator;
            default:
                return null;
        }
    }
}
