/*
 * A screen fade driven by one alpha value, shown on either an overlay image or an image behind the
 * UI while the other image stays hidden. Fade records the start and target alpha, and Update lerps
 * between them over the duration. When the target is reached, one finished event is raised per
 * Fade call, named for the direction of the fade. The manager also runs the state's update when it
 * has no parent state.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeManager : StateMachineSingleton<FadeManager>
{
    public Image m_oOverlayImage;
    public Image m_oBehindUIImage;
    private bool m_bBehindUI;
    private Color m_oColor = Color.black;
    private float m_fAlpha;
    private float m_fStartAlpha;
    private float m_fTargetAlpha;
    private float m_fDuration;
    private float m_fElapsed;
    private bool m_bNotifyEnd;

    public Color CurrentColor
    {
        get { return new Color(m_oColor.r, m_oColor.g, m_oColor.b, m_fAlpha); }
    }

    public void setCurrentBehindUI()
    {
        m_bBehindUI = true;
        apply();
    }

    public void setCurrentOverlay()
    {
        m_bBehindUI = false;
        apply();
    }

    public void Fade(bool _bToBlack, Color _oColor, float _fDuration)
    {
        m_oColor = _oColor;
        // Starting from the current alpha lets a fade begun in the middle of another continue
        // smoothly instead of jumping.
        m_fStartAlpha = m_fAlpha;
        m_fTargetAlpha = _bToBlack ? 1f : 0f;
        // A negative duration is clamped to zero, so it snaps to the target like a zero duration
        // does.
        m_fDuration = Mathf.Max(0f, _fDuration);
        m_fElapsed = 0f;
        m_bNotifyEnd = true;
        if (m_fDuration <= 0f)
        {
            m_fAlpha = m_fTargetAlpha;
        }
        apply();
    }

    public void FadeToBlack(float _fDuration)
    {
        Fade(true, Color.black, _fDuration);
    }

    public void FadeFromBlack(float _fDuration)
    {
        // Fading back in keeps the last color, so a colored fade-out reverses in the same color.
        Fade(false, m_oColor, _fDuration);
    }

    public bool IsFadeFinished()
    {
        // Exact comparison works because Update assigns the target value itself on the last step.
        return m_fAlpha == m_fTargetAlpha;
    }

    private void Update()
    {
        if (m_fAlpha != m_fTargetAlpha)
        {
            m_fElapsed += Time.deltaTime;
            // Example: a fade from 0 to 1 over 0.5 s gives alpha 0.4 after 0.2 s.
            m_fAlpha = m_fElapsed >= m_fDuration ? m_fTargetAlpha : Mathf.Lerp(m_fStartAlpha, m_fTargetAlpha, m_fElapsed / m_fDuration);
            apply();
        }
        // Told on the frame the fade ends (an instant fade the frame after), once those who asked for it listen
        if (m_bNotifyEnd && m_fAlpha == m_fTargetAlpha)
        {
            m_bNotifyEnd = false;
            // The event name depends only on the target, so any target above zero reports
            // fade_to_black_finished, even for a colored fade.
            Singleton<EventManager>.Instance.TriggerEvent(m_fTargetAlpha > 0f ? "fade_to_black_finished" : "fade_from_black_finished");
        }
        if (m_oParentState == null && m_bActivated && enabled)
        {
            update();
        }
    }

    private void apply()
    {
        Image l_oActive = m_bBehindUI ? m_oBehindUIImage : m_oOverlayImage;
        Image l_oOther = m_bBehindUI ? m_oOverlayImage : m_oBehindUIImage;
        if (l_oOther != null)
        {
            l_oOther.gameObject.SetActive(false);
        }
        if (l_oActive != null)
        {
            l_oActive.color = CurrentColor;
            // The image is deactivated at alpha 0, so a fully cleared fade leaves no active image.
            l_oActive.gameObject.SetActive(m_fAlpha > 0f);
        }
    }
}
