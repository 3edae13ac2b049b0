/*
 * Copies the configured entity's name into the banner text and sets the finished flag within the
 * same activation.
 */
using UnityEngine;
using TMPro;


public class MapArcNodeAppearBanner : Behavior
{
    [SerializeField]
    private TextMeshProUGUI m_oText;

    [SerializeField]
    private GameEntity m_oAyanur;

    public override void activate()
    {
        m_oText.text = m_oAyanur.getName();
        m_bFinished = true;
    }
}
