/*
 * Describes one map node asset: its type, biome, time of day, progression and difficulty values,
 * music, and an optional Condition that decides whether it may appear on the map. The scene name
 * is the custom name when set and the asset name otherwise, and getDescription parses that name to
 * look up a translated text.
 */
using System;
using UnityEngine;

public class NodeInfoSO : ScriptableObject
{
    public eMapNodeType m_eMapNodeType = eMapNodeType.Combat;
    public eBiome m_oBiome = eBiome.None;
    public eTimeOfDay m_eTimeOfDay;
    public Vector2 m_vProgression = new Vector2(0, 1);
    public Vector2 m_vDifficultyExtra;

    [SerializeReference]
    private Condition m_oCondition;

    [SerializeField]
    private string m_sCustomSceneName;

    public eSceneMusicPlaying m_eSceneMusic;
    public SoundUnit m_oCustomSceneEntranceSong;
    public eSceneMusicPlaying m_eSceneCombatMusic = eSceneMusicPlaying.COMBAT;
    public SoundUnit m_oCustomSceneCombatSong;


    #region PublicMethods
    public string getDescription()
    {
        // Part 1 is taken as the language and parts 2 onward, re-joined with '_', as the key base;
        // part 0 is not used. Example: A_B_C_D looks up C_D_info in language B.
        string[] asSceneParts = getSceneName().Split('_');
        if (asSceneParts.Length > 1)
        {
            string sDialogueBase = "";
            for(int i = 2;i < asSceneParts.Length; ++i)
            {
                if(i > 2)
                {
                    sDialogueBase += "_";
                }
                sDialogueBase += asSceneParts[i];
            }
            string sLanguage = asSceneParts[1];

            string sDescription = Utils.getTranslation(sDialogueBase + "_info", sLanguage);
            // With exactly two parts the key is just _info; an empty result is logged but still
            // returned.
            if (sDescription.isNullOrEmpty())
            {
                Deb.log("Empty description in NodeInfoSO asset: " + name);
            }
            return sDescription;
        }
        else
        {
            Deb.log("Empty description in NodeInfoSO asset: " + name);
        }
        return "";
    }

    public string getSceneName()
    {
        if (!m_sCustomSceneName.isNullOrEmpty())
        {
            return m_sCustomSceneName;
        }
        return name;
    }
    public bool canBeShownInMap()
    {
        // An asset with no condition is always shown.
        return m_oCondition == null || m_oCondition.isMet();
    }

    #endregion


    #region IsTypeXXX
    /// <summary>
    /// True for the three boss node types only.
    /// </summary>
    public bool isBossType(){ return m_eMapNodeType == eMapNodeType.Combat_First_Boss || m_eMapNodeType == eMapNodeType.Combat_Second_Boss || m_eMapNodeType == eMapNodeType.Final_Boss;  }
    #endregion
}
