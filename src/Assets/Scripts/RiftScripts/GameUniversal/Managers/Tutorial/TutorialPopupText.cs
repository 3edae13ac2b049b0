/*
 * Tutorial text popup: sets its description and exposes the offset transform and continue button
 * that TutorialShowText positions and toggles.
 */
using UnityEngine;
using TMPro;

public class TutorialPopupText : MonoBehaviour
{
    public Transform m_oOffsetTransform;
    [SerializeField]
    private TextMeshProUGUI m_oDescription;
    public GameObject m_oContinueButton;

    public void setDescription(string _sDescription)
    {
        m_oDescription.text = _sDescription;
    }
}
