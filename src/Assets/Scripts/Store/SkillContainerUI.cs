/*
 * Shows hover and selection highlights for a skill slot through mouseEnter, mouseExit and
 * mouseClick. Leaving the slot hides both, so a selection lasts only while the pointer stays over
 * the slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillContainerUI : MonoBehaviour
{
    public eSkillRarity m_eRarity;
    public Image m_oImage;
    public Image m_oDefaultFrame;
    public Transform m_oActionsPointsContainer;
    public Transform m_oSwiftActionPointContainer;
    public GameObject m_oHover;
    public GameObject m_oSelected;

    public void mouseEnter()
    {
        if (m_oHover != null) m_oHover.SetActive(true);
    }

    public void mouseExit()
    {
        if (m_oHover != null) m_oHover.SetActive(false);
        if (m_oSelected != null) m_oSelected.SetActive(false);
    }

    public void mouseClick()
    {
        if (m_oSelected != null) m_oSelected.SetActive(true);
    }
}
