/*
 * Fills one character's campfire panel. It shows the name, one action slot per campfire skill,
 * life bars for the character and an optional follower, and a blight bar. setEntity stores both
 * entities and redraws everything. The update methods re-read the stored entities, so they can be
 * called again later to refresh the bars. Each UI reference is null-checked, so a prefab may leave
 * any of them unassigned.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CampfireActionsContainer : MonoBehaviour
{
    public List<CampfireActionUI> m_aoCampfireActions = new List<CampfireActionUI>();
    public TextMeshProUGUI m_oName;
    public Slider m_oLifeSlider;
    public TextMeshProUGUI m_oLifeText;
    public GameObject m_oFollowerRoot;
    public Slider m_oFollowerLifeSlider;
    public TextMeshProUGUI m_oFollowerLifeText;
    public GameObject m_oBlightRoot;
    public Slider m_oBlightSlider;
    public TextMeshProUGUI m_oBlightText;

    private GameEntity m_oEntity;
    private GameEntity m_oFollower;

    public GameEntity Entity => m_oEntity;

    public void setEntity(GameEntity _oEntity, GameEntity _oFollower)
    {
        m_oEntity = _oEntity;
        m_oFollower = _oFollower;
        if (m_oName != null && _oEntity != null && _oEntity.m_oCharacter != null)
            m_oName.text = _oEntity.m_oCharacter.getName();
        // With no Campfire in the scene the skill list is empty, so every action slot is hidden.
        Skill[] l_aoSkills = SceneSingleton<Campfire>.Instance != null ? SceneSingleton<Campfire>.Instance.getCampfireSkills() : new Skill[0];
        for (int i = 0; i < m_aoCampfireActions.Count; i++)
        {
            // Slot i is shown only when a skill exists at index i: slots beyond the skill count
            // are hidden, and skills beyond the slot count are not shown.
            bool l_bUsed = i < l_aoSkills.Length && l_aoSkills[i] != null;
            m_aoCampfireActions[i].gameObject.SetActive(l_bUsed);
            if (l_bUsed)
                m_aoCampfireActions[i].setAction(l_aoSkills[i]);
        }
        if (m_oFollowerRoot != null)
            m_oFollowerRoot.SetActive(_oFollower != null);
        updateLifebar();
        updateLifebarFollower();
        // A crystal or a missing entity gets its blight bar hidden instead of filled.
        if (_oEntity != null && !_oEntity.isCrystal())
            updateBlightBar();
        else if (m_oBlightRoot != null)
            m_oBlightRoot.SetActive(false);
    }

    private static void showLife(GameEntity _oEntity, Slider _oSlider, TMP_Text _oText)
    {
        // A missing entity or combat component leaves the slider and text as they were; they are
        // not cleared.
        if (_oEntity == null || _oEntity.m_oCombat == null)
            return;
        ECombat l_oCombat = _oEntity.m_oCombat;
        if (_oSlider != null)
            _oSlider.value = l_oCombat.m_fMaxLife > 0f ? Mathf.Clamp01(l_oCombat.m_fCurrentLife / l_oCombat.m_fMaxLife) : 0f;
        if (_oText != null)
            _oText.text = Mathf.RoundToInt(l_oCombat.m_fCurrentLife) + "/" + Mathf.RoundToInt(l_oCombat.m_fMaxLife);
    }

    public void updateLifebar()
    {
        showLife(m_oEntity, m_oLifeSlider, m_oLifeText);
    }

    public void updateLifebarFollower()
    {
        showLife(m_oFollower, m_oFollowerLifeSlider, m_oFollowerLifeText);
    }

    public void updateBlightBar()
    {
        EHero l_oHero = m_oEntity != null ? m_oEntity.m_oHero : null;
        // The blight bar is shown only for an entity with a hero component.
        if (m_oBlightRoot != null)
            m_oBlightRoot.SetActive(l_oHero != null);
        if (l_oHero == null)
            return;
        if (m_oBlightSlider != null)
            m_oBlightSlider.value = l_oHero.m_fBlight * 0.01f;
        if (m_oBlightText != null)
            m_oBlightText.text = Mathf.RoundToInt(l_oHero.m_fBlight).ToString();
    }
}
