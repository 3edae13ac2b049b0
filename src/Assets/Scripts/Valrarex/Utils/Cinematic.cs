/*
 * Base for cinematic components. It exposes the serialized priority, type and group, and
 * canBeShown decides whether the cinematic may play. Subclasses supply the cinematic through get
 * and may override forceEnd, which does nothing here.
 */
using UnityEngine;

public abstract class Cinematic : MonoBehaviour
{
    public int Priority { get { return m_iPriority; } }
    public eCinematic Type { get { return m_eCinematicType; } }
    public eCinematicGroup Group { get { return m_eCinematicGroup; } }

    [SerializeField] protected int m_iPriority = 0;
    [SerializeField] private bool m_bOnlyPlayOnce = false;

    [SerializeReference] protected Condition m_oCondition = null;

    [SerializeField] protected eCinematicGroup m_eCinematicGroup = eCinematicGroup.None;
    [SerializeField] protected eCinematic m_eCinematicType = eCinematic.None;
    [SerializeField] private bool m_bShowObjectsOnFinish = true;

    public bool ShowObjectsOnEnd { get { return m_bShowObjectsOnFinish; } }

    public virtual bool canBeShown(Condition _oCondition = null)
    {
        // A play-once cinematic is rejected as soon as the manager counts one play of its type,
        // before any condition is initialized.
        if (m_bOnlyPlayOnce && SceneSingleton<CinematicManager>.Instance.getCinematicTypeTimesPlayed(m_eCinematicType) > 0)
            return false;

        m_oCondition?.initialize(gameObject);

        if (_oCondition != null)
        {
            _oCondition.initialize(gameObject);
        }

        // Both the cinematic's own condition and the optional queue condition must pass. A missing
        // condition counts as met, so with neither present the result is true.
        bool bValidCondition = (m_oCondition == null || m_oCondition.isMet(null));

        // If there is some condition in the cinematic queue process (because of a position), check it as well.
        bool bQueueConditionValid = (_oCondition == null) || _oCondition.isMet(null);

        return bValidCondition && bQueueConditionValid;
    }

    public abstract SingleCinematic get();
    public virtual void forceEnd()
    {
    }
}
