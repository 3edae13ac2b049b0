/*
 * A MonoBehaviour that holds the data for one forge entry: its icon, price, unlock threshold,
 * links to a previous and an upgraded entry, an optional condition, modifiers and items.
 * getPrevious and getUpgrade return the object itself when no link is set, so a caller can step
 * along the chain without null checks and use hasPrevious or hasUpgrade to detect the end.
 * isUnlocked combines the spending threshold with the condition. The name and description are
 * built by adding a suffix to m_sI2Key and looking it up under "forge".
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class AyanurCraft : MonoBehaviour, IIdentifiable
{
    // ** attributes

    [SerializeField] private eState m_eState;

    [HeaderAttribute("Properties")]
    [SerializeField] private Sprite m_oIcon;
    [SerializeField, Range(0, 1000)] private int m_iPrice;
    /// <summary>
    /// Compared against the total strands of time spent in isUnlocked.
    /// </summary>
    [SerializeField] private int m_iBlockUnlock;

    [HeaderAttribute("Relations")]
    [SerializeField] private AyanurCraft m_oPrevious;
    [SerializeField] private AyanurCraft m_oUpgrade;
    [SerializeReference] private Condition m_oNecessaryCondition;
    
    [HeaderAttribute("Identifiers")]
    [SerializeField] private string m_sI2Key;
    [SerializeField] private string m_sID;
    public string ID { get => m_sID; set => m_sID = value; }
    /// <summary>
    /// Always returns an empty string, and any assigned value is discarded.
    /// </summary>
    public string InstanceID { get => ""; set { } }

    [HeaderAttribute("Effects")]
    [SerializeReference] private List<ImpassModifier> m_aoModifiers = new();
    [SerializeField] private List<Item> m_aoItems = new();

    [SerializeField, Range(0, 10)] private int m_iLevel = 1;

    // ** methods
    public AyanurCraft getPrevious()
    {
        if (m_oPrevious != null)
            return m_oPrevious;

        return this;
    }

    public AyanurCraft getUpgrade()
    {
        if (m_oUpgrade != null)
            return m_oUpgrade;

        return this;
    }
    public bool hasUpgrade()
    {
        return m_oUpgrade != null;
    }
    public bool hasPrevious()
    {
        return m_oPrevious != null;
    }

    public bool isUnlocked(int _iTotalStrandsOfTimeSpend)
    {
        // With m_iBlockUnlock 5, a total of 4 returns false, while a total of 5 goes on to the
        // condition check.
        if (m_iBlockUnlock > _iTotalStrandsOfTimeSpend)
            return false;
        // When GameUtils.isNullOrEmpty reports the condition as null or empty, nothing else blocks
        // unlocking; otherwise isMet decides.
        return GameUtils.isNullOrEmpty(m_oNecessaryCondition) || m_oNecessaryCondition.isMet();
    }

    public List<Item> getItems()
    {
        return Utils.copy(m_aoItems);
    }

    public int getPrice()
    {
        return m_iPrice;
    }

    public string getName()
    {
        return Utils.getTranslation(m_sI2Key + "_title", "forge");
    }

    public Sprite getIcon()
    {
        return m_oIcon;
    }

    public string getDescription()
    {
        return Utils.getTranslation(m_sI2Key + "_description", "forge");
    }

    public int getLevel()
    {
        return m_iLevel;
    }

    public List<ImpassModifier> getModifiers()
    {
        // Hands out the stored list itself, so changes made by a caller alter this entry's
        // modifiers, unlike getItems, which goes through Utils.copy.
        return m_aoModifiers;
    }

    public int getBlockUnlock()
    {
        return m_iBlockUnlock;
    }
    public bool isEnabled()
    {
        // Only Enabled counts, so Disabled gives false.
        return m_eState == eState.Enabled;
    }

    // ** private ennumerates

    private enum eState
    {
        Enabled,
        Disabled
    }
}
