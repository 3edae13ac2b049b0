/*
 * Drives one skill card's visuals: its texts, icon and rarity frame, the action-point or
 * swift-point pips its cost needs, an optional shortcut number, and the hover, selected and
 * disabled overlays. The mouse methods set two flags, and refresh redraws the overlays and the
 * icon tint from them. Any UI element left unassigned is skipped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RarityUI : MonoBehaviour
{
    public eSkillRarity m_eRarity;
    public Image m_oFrame;
    public Sprite[] m_aoRarityFrames = new Sprite[0];
    public Image m_oIcon;
    public TextMeshProUGUI m_oName;
    public TextMeshProUGUI m_oDescription;
    public TextMeshProUGUI m_oProperties;
    public TextMeshProUGUI m_oShortcutNumber;
    public Transform m_oActionPointsContainer;
    public Transform m_oSwiftActionPointsContainer;
    public GameObject m_oHover;
    public GameObject m_oSelected;
    public GameObject m_oDisabled;
    public Color m_oEnabledColor = Color.white;
    public Color m_oDisabledColor = Color.gray;

    private bool m_bHover;
    private bool m_bDisabled;

    public void SetActive(bool _bValue)
    {
        gameObject.SetActive(_bValue);
    }

    public void setInfo(string _sName, string _sDescription, string _sProperties, Sprite _oIcon)
    {
        setText(m_oName, _sName);
        setText(m_oDescription, _sDescription);
        setText(m_oProperties, _sProperties);
        if (m_oIcon != null)
            m_oIcon.sprite = _oIcon;
        // The frame is indexed by the rarity's enum value, so a value of 2 uses
        // m_aoRarityFrames[2]. The frame is left unchanged when that index is past the array or
        // the entry is null.
        if (m_oFrame != null && (int)m_eRarity < m_aoRarityFrames.Length && m_aoRarityFrames[(int)m_eRarity] != null)
            m_oFrame.sprite = m_aoRarityFrames[(int)m_eRarity];
    }

    private static void setText(TMP_Text _oText, string _sText)
    {
        if (_oText == null)
            return;
        _oText.text = _sText;
        // A null or empty text hides its object.
        _oText.gameObject.SetActive(!string.IsNullOrEmpty(_sText));
    }

    public void updatePoints(int _iAPLeft, int _iSPLeft, Skill _oSkill)
    {
        // A skill that costs zero action points, or is swift, costs exactly one swift point
        // instead.
        bool l_bSwift = _oSkill != null && (_oSkill.m_iActionPoints == 0 || _oSkill.isSwift());
        int l_iCost = _oSkill == null ? 0 : (l_bSwift ? 1 : _oSkill.m_iActionPoints);
        // Example: a non-swift 2-AP skill shows two action pips and hides the swift container; a
        // 0-AP skill shows one swift pip; a null skill hides both.
        fillPoints(m_oActionPointsContainer, l_bSwift ? 0 : l_iCost, _iAPLeft);
        fillPoints(m_oSwiftActionPointsContainer, l_bSwift ? l_iCost : 0, _iSPLeft);
    }

    private static void fillPoints(Transform _oContainer, int _iCost, int _iLeft)
    {
        if (_oContainer == null)
            return;
        _oContainer.gameObject.SetActive(_iCost > 0);
        ActionPointUI[] l_aoPoints = _oContainer.GetComponentsInChildren<ActionPointUI>(true);
        for (int i = 0; i < l_aoPoints.Length; i++)
        {
            // Pips beyond the cost are hidden; if there are fewer pips than the cost, only the
            // available pips are shown.
            l_aoPoints[i].gameObject.SetActive(i < _iCost);
            if (i < _iCost && l_aoPoints[i].m_oImage != null)
            {
                // All shown pips are full when the cost is affordable and all are empty otherwise.
                // Example: a cost of 3 with 2 points left shows three empty pips.
                if (_iCost <= _iLeft) l_aoPoints[i].setFull();
                else l_aoPoints[i].setEmpty();
            }
        }
    }

    public bool addShortcutNumber(int _iShortcut)
    {
        // A shortcut of 0 or less hides the number; the return value reports whether it is shown.
        bool l_bShown = m_oShortcutNumber != null && _iShortcut > 0;
        if (m_oShortcutNumber != null)
        {
            m_oShortcutNumber.text = l_bShown ? _iShortcut.ToString() : "";
            m_oShortcutNumber.gameObject.SetActive(l_bShown);
        }
        return l_bShown;
    }

    public void resetNumber(int _iShortcut)
    {
        addShortcutNumber(_iShortcut);
    }

    public void mouseEnter()
    {
        m_bHover = true;
        // Hovering clears the disabled state, and so does leaving.
        m_bDisabled = false;
        refresh();
    }

    public void mouseExit()
    {
        m_bHover = false;
        m_bDisabled = false;
        refresh();
    }

    public void mouseDisabled()
    {
        m_bHover = false;
        m_bDisabled = true;
        refresh();
    }

    public void mouseClick()
    {
        // Only a click turns the selected overlay on; refresh turns it off whenever the card is
        // not hovered, so mouseExit or mouseDisabled hides it.
        if (m_oSelected != null)
            m_oSelected.SetActive(true);
    }

    private void refresh()
    {
        if (m_oHover != null) m_oHover.SetActive(m_bHover);
        if (m_oDisabled != null) m_oDisabled.SetActive(m_bDisabled);
        if (m_oSelected != null && !m_bHover) m_oSelected.SetActive(false);
        if (m_oIcon != null) m_oIcon.color = m_bDisabled ? m_oDisabledColor : m_oEnabledColor;
    }
}
