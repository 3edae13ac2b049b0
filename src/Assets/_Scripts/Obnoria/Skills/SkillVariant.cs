/*
 * Applies a list of SkillVariantChange entries to the Skill on the same GameObject, reverts them,
 * and works out the variant's translated name. initializeVariant hands that Skill and an optional
 * ImpassOnEventSkill to each change in list order, and reset calls each change's own reset.
 * getNewSkillName uses the first change that targets the skill's name, turning its key into a
 * rarity-suffixed one through getI2Key.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillVariant : MonoBehaviour
{
	public string m_sKey;
	public List<SkillVariantChange> m_aoChanges;
    
    //--------------------------------------------------------
    public void initializeVariant(ImpassOnEventSkill _oOES = null)
    {
        Skill skill = GetComponent<Skill>();
        for (int i = 0; i < m_aoChanges.Count; i++)
        {
            m_aoChanges[i].apply(skill, _oOES);
        }
    }

    //--------------------------------------------------------
    public void reset()
    {
        for (int i = 0; i < m_aoChanges.Count; i++)
        {
            m_aoChanges[i].reset();
        }
    }
    //---------------------------------------------------
    public string getNewSkillName()
    {
        for (int i = 0; i < m_aoChanges.Count; i++)
        {
            if (m_aoChanges[i].m_eObject == SkillVariantChange.eObject.Skill && m_aoChanges[i].m_eSkillType == SkillVariantChange.eSkillType.Name)
            {
                // For example, key "fire" on a Rare skill becomes "fireII", so the lookup is
                // "skill_title_fireII" in the "skills" category.
                var key = getI2Key(m_aoChanges[i].m_sI2NewKey);
                return Utils.getTranslation("skill_title_" + key, "skills");
            }
        }

        Deb.log("skill variant with no new skill name");
        // Without a name change, callers receive an empty string.
        return "";
    }

    //---------------------------------------------------
    public string getI2Key(string s)
    {
        Skill skill = GetComponent<Skill>();
        // With no Skill component, the suffix is dropped and the key becomes empty.
        if (skill == null)
            return "";

        switch (skill.m_eSkillRarity)
        {
            case eSkillRarity.Common:
                s += "I";
                break;
            case eSkillRarity.Rare:
                s += "II";
                break;
            case eSkillRarity.Epic:
                s += "III";
                break;
            case eSkillRarity.Heroic:
                s += "IV";
                break;
            // Legendary and any unlisted rarity keep the key unchanged, with no numeral.
            case eSkillRarity.Legendary:
                break;
            default:
                break;
        }
        return s;
    }
}
