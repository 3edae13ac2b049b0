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

    private bool m_bHover;
    private int m_iClicks;

    public bool IsHover => m_bHover;
    public int Clicks => m_iClicks;

    public void mouseEnter()
    {
        m_bHover = true;
        if (m_oHover != null) m_oHover.SetActive(true);
    }

    public void mouseExit()
    {
        m_bHover = false;
        if (m_oHover != null) m_oHover.SetActive(false);
        if (m_oSelected != null) m_oSelected.SetActive(false);
    }

    public void mouseClick()
    {
        m_iClicks++;
        if (m_oSelected != null) m_oSelected.SetActive(true);
    }
}
