/*
 * Hides a UI object either at once or by fading its CanvasGroup alpha to zero over m_fDuration and
 * then deactivating it. The group is fetched, or added if absent, on first use. OnEnable restores
 * full alpha and clears the fading flag, so the object reappears opaque. The flag stops a second
 * animated disable from starting another fade.
 */
using System.Collections;
using UnityEngine;

public class CanvasAnimationComponent : MonoBehaviour
{
    public float m_fDuration = 0.2f;
    public bool m_bIsBeingDisabled;

    private CanvasGroup m_oGroup;

    public bool IsBeingDisabled => m_bIsBeingDisabled;

    private CanvasGroup Group
    {
        get
        {
            if (m_oGroup == null)
                m_oGroup = GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();
            return m_oGroup;
        }
    }

    private void OnEnable()
    {
        m_bIsBeingDisabled = false;
        Group.alpha = 1f;
    }

    public void disable(bool _bAnimated = true)
    {
        if (m_bIsBeingDisabled && _bAnimated)
            return;
        // Hiding happens immediately when not animated, when the duration is zero or less, or when
        // the object is inactive, since a coroutine cannot start there. Stopping coroutines also
        // ends any fade already running.
        if (!_bAnimated || m_fDuration <= 0f || !gameObject.activeInHierarchy)
        {
            StopAllCoroutines();
            m_bIsBeingDisabled = false;
            gameObject.SetActive(false);
            return;
        }
        m_bIsBeingDisabled = true;
        StartCoroutine(fadeOut());
    }

    private IEnumerator fadeOut()
    {
        float l_fTime = 0f;
        while (l_fTime < m_fDuration)
        {
            l_fTime += Time.deltaTime;
            // Example: with a duration of 0.2, after 0.05 seconds the alpha is 0.75.
            Group.alpha = 1f - Mathf.Clamp01(l_fTime / m_fDuration);
            yield return null;
        }
        m_bIsBeingDisabled = false;
        gameObject.SetActive(false);
    }
}
