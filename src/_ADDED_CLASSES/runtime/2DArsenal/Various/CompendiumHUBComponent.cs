/*
 * Base for compendium hub panels. Each time the component is enabled, or refresh is called, it
 * destroys the entries it made before. It then makes one copy of a template per entity that the
 * subclass's HUBEntryEntities returns, filling the copy's first text with the entity name and its
 * first image with the entity icon.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class CompendiumHUBComponent : MonoBehaviour
{
    public Transform m_oEntriesParent;
    public GameObject m_oEntryTemplate;

    private readonly List<GameObject> m_aoEntries = new List<GameObject>();

    protected abstract List<GameEntity> HUBEntryEntities { get; }

    protected virtual void OnEnable()
    {
        refresh();
    }

    public void refresh()
    {
        foreach (GameObject l_oEntry in m_aoEntries)
        {
            if (l_oEntry != null)
                Destroy(l_oEntry);
        }
        m_aoEntries.Clear();
        List<GameEntity> l_aoEntities = HUBEntryEntities;
        // A null list or a missing template leaves the panel empty, since the old entries are
        // already gone.
        if (l_aoEntities == null || m_oEntryTemplate == null)
            return;
        // The template is hidden so only its copies show, and each copy is switched on below.
        m_oEntryTemplate.SetActive(false);
        foreach (GameEntity l_oEntity in l_aoEntities)
        {
            if (l_oEntity == null)
                continue;
            GameObject l_oEntry = Instantiate(m_oEntryTemplate, m_oEntriesParent != null ? m_oEntriesParent : m_oEntryTemplate.transform.parent);
            l_oEntry.SetActive(true);
            TMP_Text l_oName = l_oEntry.GetComponentInChildren<TMP_Text>(true);
            if (l_oName != null)
                l_oName.text = l_oEntity.name;
            Image l_oIcon = l_oEntry.GetComponentInChildren<Image>(true);
            if (l_oIcon != null)
                l_oIcon.sprite = l_oEntity.getIcon();
            m_aoEntries.Add(l_oEntry);
        }
    }
}
