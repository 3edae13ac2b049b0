/*
 * Holds inspector settings for how an entity appears in a cinematic, by fade, movement or
 * animation, and exposes them through getters. playAnim activates the entity and plays the named
 * animation on its visual.
 */
using UnityEngine;

public class CinematicSpawnMode : MonoBehaviour
{
    public enum eSpawnMode
    {
        Fade,
        Movement,
        Animation
    }

    [SerializeField] private eSpawnMode m_eSpawnMode;
    [SerializeField] private bool m_bTrueOrFalse = true;
    [SerializeField] private CinematicEvent.Event.eMoveType m_eMoveType;
    [SerializeField] private float m_fDistance = 1f;
    [SerializeField] private bool m_bPrepareAnticipation;
    [SerializeField] private float m_fDuration = 1f;
    [SerializeField] private float m_fFadeDuration = 0.5f;
    [SerializeField] private string m_sAnimation = "";

    public eSpawnMode getSpawnMode() => m_eSpawnMode;
    /// <summary>
    /// Looks up the component on every call; the result is not cached.
    /// </summary>
    public GameEntity getGameEntity() => GetComponent<GameEntity>();
    public bool getTrueOrFalse() => m_bTrueOrFalse;
    public CinematicEvent.Event.eMoveType getMoveType() => m_eMoveType;
    public float getDistance() => m_fDistance;
    public bool getPrepareAnticipation() => m_bPrepareAnticipation;
    public float getDuration() => m_fDuration;
    public float getFadeDuration() => m_fFadeDuration;

    public void playAnim()
    {
        // Expects a GameEntity on this same object; the object is activated first, so the
        // animation is started on an active object.
        GameEntity l_oEntity = getGameEntity();
        l_oEntity.gameObject.SetActive(true);
        l_oEntity.m_oVisual?.playAnimation(m_sAnimation);
    }
}
