/*
 * Holds references to a boss health bar's UI elements. init sets only m_oName, from the entity's
 * name; nothing here writes the sliders or the life texts.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class BossUI : MonoBehaviour
{
    public GameObject m_oBossLifeBar;

    [SerializeField] public TextMeshProUGUI m_oLifeInfoText = null;

    [SerializeField] public Slider[] m_aoCurrentFillsSliders = null;

    [SerializeField] public Slider m_oLifeGreenSlider = null;

    [SerializeField] public Slider m_oLifeRedSlider = null;

    [SerializeField] public TextMeshProUGUI m_oCurrentLifeText = null;
    [SerializeField] public TextMeshProUGUI m_oMaxLifeText = null;
    [SerializeField] public TextMeshProUGUI m_oName = null;

    public void init(GameEntity _oEntity) 
    {
        m_oName.text = _oEntity.getName();
    }
}
