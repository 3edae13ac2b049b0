/*
 * Holds a passive skill's data as a component (localization key, icon, rarity, modifiers, cost,
 * level-up reward lists) and exposes it through the level-up reward and identity interfaces. Its
 * description text has {keyword} placeholders; each one is passed to
 * DescriptionParser.parseRewardDescription, and the result is cached in
 * m_sActionDescriptionParsed. Awake subscribes resetDescription to the localize event and
 * OnDestroy removes it, so the cache is rebuilt on each language change. The modifier list also
 * drives the hover preview and containsSkill.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class where to insert all common property passive skills (upgrade items, total stat boost, etc.)
/// </summary>
public class PassiveSkill : MonoBehaviour, ILevelUpReward, IIdentifiable
{
    public string m_sPassiveI2Key;
    [SerializeField] Sprite m_oIcon;
    [SerializeField, TextArea] public string m_sDescription;
    /// <summary>
    /// Null until the first parse; getSkillParsed-style calls with empty text return whatever this
    /// holds from an earlier call.
    /// </summary>
    [NonSerialized] private string m_sActionDescriptionParsed;
    /// <summary>
    /// SerializeReference lets the list hold ImpassModifier subclasses; the preview and
    /// containsSkill act only on ImpassOnEventSkill entries and on ImpassEffect entries that add a
    /// skill.
    /// </summary>
    [SerializeReference] public List<ImpassModifier> m_aoModifiers = new List<ImpassModifier>();
    public bool m_bHideInCombat;
    public bool m_bHideInManagement;
    public eSkillRarity m_eSkillRarity;
    public SkillRarityVersions m_oPassiveSkillVersions;
    public bool m_bCampfireSkill;
	public int m_iRank;
    [SerializeField] private string m_sID;
    [SerializeField] private string m_sInstanceID;
    public int m_iCost;
    public LevelUpManager.LevelUpRewardList m_aoRequisites;
    public LevelUpManager.LevelUpRewardList m_aoRemoveWhenObtained;

    void showParsedEditor()
    {
        resetDescription();
        Deb.log(getName() + " " + GameUtils.getTranslatedDescription(this));
    }

    public void resetDescription()
    {
        m_sActionDescriptionParsed = "";
        m_sActionDescriptionParsed = GameUtils.getTranslatedDescription(this);
    }

    public string ID { get => m_sID; set => m_sID = value; }

	public string InstanceID
	{
		get
		{
			// Lazily assigns a GUID on the first read while empty, so the ID stays stable
			// afterwards unless the setter replaces it.
			if (Utils.isNullOrEmpty(m_sInstanceID))
				m_sInstanceID = Guid.NewGuid().ToString();
			return m_sInstanceID;
		}
		set => m_sInstanceID = value;
	}

    void Awake()
    {
		LocalizationManager.OnLocalizeEvent += resetDescription;
    }
    void OnDestroy()
    {
		// Pairs with the subscription in Awake so a destroyed component is not called on a
		// language change.
		LocalizationManager.OnLocalizeEvent -= resetDescription;
	}
	public Sprite getIcon()
    {
        return m_oIcon;
    }

    public string getI2Key()
    {
        // Adds a Roman numeral per rarity, e.g. Rare turns the base key into base + "II";
        // Legendary and any other value keep the base key.
        string key = m_sPassiveI2Key;
        switch (m_eSkillRarity)
        {
            case eSkillRarity.Common:
                key += "I";
                break;
            case eSkillRarity.Rare:
                key += "II";
                break;
            case eSkillRarity.Epic:
                key += "III";
                break;
            case eSkillRarity.Heroic:
                key += "IV";
                break;
            case eSkillRarity.Legendary:
                //NO FIFTH VERSION OF A PASSIVE SKILL
                break;
        }
        return key;
    }

    public string getName()
    {
        // The title uses the unsuffixed key, so all rarity versions share one name; with no
        // translation the raw key is shown.
        string s = Utils.getTranslation(m_sPassiveI2Key + "_title", "skills");
        if (Utils.isNullOrEmpty(s))
        {
            return m_sPassiveI2Key;
        }
        return s;
    }

    public string getDescription()
    {
        // The description uses the rarity-suffixed key, so each tier has its own text.
        return getSkillDescription(Utils.getTranslation(getI2Key() + "_description", "skills"));
    }

    public int getRank()
    {
        return m_iRank;
    }

    public eSkillRarity getRarity()
    {
        return m_eSkillRarity;
    }

    public string getID()
    {
        return ID;
    }

    public ILevelUpReward getUpgradedVersion()
    {
        return m_oPassiveSkillVersions.getUpgradedReward();
    }

    public ILevelUpReward getPreviousVersion()
    {
        return m_oPassiveSkillVersions.getPreviousReward();
    }
    public string getSkillDescription()
    {
        return getSkillDescription(m_sDescription);
    }

    private string getSkillDescription(string _s)
    {
        // Empty input leaves the cache untouched and returns the previous result.
        if (!Utils.isNullOrEmpty(_s))
        {
            if (_s.Contains("{"))
            {
                string sFinalDescription = "";
                string sKeyTemp = "";
                bool bInsideKey = false;
                // Text outside braces is copied and text between them collected as a key; both
                // braces are dropped. E.g. "Gain {mod0_value} armor" becomes "Gain " +
                // parsed("mod0_value") + " armor".
                for (int i = 0; i < _s.Length; ++i)
                {
                    if (_s[i] == '}')
                    {
                        bInsideKey = false;
                        sFinalDescription += DescriptionParser.parseRewardDescription(this, sKeyTemp, SceneSingleton<GameCommon>.Instance.getEntityOwnerFromReward(this));
                        sKeyTemp = "";
                    }
                    else
                    {
                        if (bInsideKey)
                        {
                            sKeyTemp += _s[i];
                        }

                        // The opening brace sets the flag after the collect check and before the
                        // copy check, so it is neither collected nor copied.
                        if (_s[i] == '{')
                        {
                            bInsideKey = true;
                        }

                        if (!bInsideKey)
                        {
                            sFinalDescription += _s[i];
                        }
                    }
                }

                m_sActionDescriptionParsed = sFinalDescription;
            }
            else
            {
                m_sActionDescriptionParsed = _s;
            }
        }
        return m_sActionDescriptionParsed;
    }

    /// <summary>
    /// Questo e' la meccanica di Shadow per mostrare la skill che viene triggerata dal passivo in una preview
    /// </summary>
    public void previewOnMouseEnter(bool _bActive)
    {

        // On-event skills are set up before showing and hidden before disabling; skills added by
        // an effect are looked up by ID on the parent GameEntity and only have their UI toggled.
        for (int i = 0; i < m_aoModifiers.Count; ++i)
        {
            ImpassOnEventSkill oOnEventSkill = m_aoModifiers[i] as ImpassOnEventSkill;
            if (oOnEventSkill != null)
            {
                Skill oSkill = oOnEventSkill.getSkill();
                if (oSkill != null)
                {
                    if (_bActive)
                    {
                        oSkill.setupForPrePreview();
                        oSkill.showPrePreviewUI(true);
                    }
                    else
                    {
                        oSkill.showPrePreviewUI(false);
                        oSkill.disablePrePreview();
                    }
                }
            }
            else
            {
                ImpassEffect oEffect = m_aoModifiers[i] as ImpassEffect;
                if (oEffect != null && oEffect.addsSkill())
                {
                    Skill oSkill = GameUtils.getSkillByID(GetComponentInParent<GameEntity>(), oEffect.m_oSkill.ID);
                    if (oSkill != null)
                    {
                        oSkill.showPrePreviewUI(_bActive);
                    }
                }
            }
        }
    }

    public bool containsSkill(Skill _oSkill)
    {
        // Matches by ID over the same two modifier kinds as the preview; an empty list returns
        // false.
        for (int i = 0; i < m_aoModifiers.Count; ++i)
        {
            ImpassOnEventSkill oOnEventSkill = m_aoModifiers[i] as ImpassOnEventSkill;
            if (oOnEventSkill != null)
            {
                Skill oSkill = oOnEventSkill.getSkill();
                if (oSkill != null && _oSkill.ID.Equals(oSkill.ID))
                    return true;
            }
            else
            {
                ImpassEffect oEffect = m_aoModifiers[i] as ImpassEffect;
                if (oEffect != null && oEffect.addsSkill())
                {
                    if (_oSkill.ID.Equals(oEffect.m_oSkill.ID))
                        return true;
                }
            }
        }
        return false;
    }

    public int getCost()
    {
        return m_iCost;
    }

    public List<ILevelUpReward> getRemoveWhenObtained()
    {
        return m_aoRemoveWhenObtained.getRewards();
    }

    public List<ILevelUpReward> getRequisites()
    {
        return m_aoRequisites.getRewards();
    }
}
