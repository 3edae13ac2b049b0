/*
 * Colors a crystal's materials and light from the runes currently equipped in each skill branch.
 * setColor must run first because it stores the CrystalBody that both helpers write to. It first
 * looks for a custom entry that matches the exact per-branch rune counts. Only when none matches
 * does it fall back to combining the per-branch default colors in HSV through ColorHSV. Custom
 * matches write their RGB colors directly, and light intensity in both paths is computed from the
 * equipped rune count, CrystalMaxLevel and the min and max intensity fields.
 */
using System;

using UnityEngine;

[Serializable]
public class CrystalVisual
{
    /// <summary>
    /// One color set keyed by how many runes of each branch it stands for; the level fields are
    /// only compared in checkForCustomColors.
    /// </summary>
    [Serializable]
    public struct CrystalVisualInstance
    {
        [SerializeField, Range(0, 5)] private uint m_iCombatLevel;
        [SerializeField, Range(0, 5)] private uint m_iSupportLevel;
        [SerializeField, Range(0, 5)] private uint m_iManagementLevel;

        [SerializeField] private float m_fIntensity;

        [SerializeField, ColorUsage(true, true)] private Color m_oBaseColor_1;
        [SerializeField, ColorUsage(true, true)] private Color m_oBaseColor_2;
        [SerializeField, ColorUsage(true, true)] private Color m_oBaseColor_3;

        [SerializeField, ColorUsage(true, true)] private Color m_oEmittedLightColor;

        public uint CombatLevel
        {
            get { return m_iCombatLevel; }
        }
        public uint SupportLevel
        {
            get { return m_iSupportLevel; }
        }
        public uint ManagementLevel
        {
            get { return m_iManagementLevel; }
        }
        public Color BaseColor_1
        {
            get { return m_oBaseColor_1; }
        }
        public Color BaseColor_2
        {
            get { return m_oBaseColor_2; }
        }
        public Color BaseColor_3
        {
            get { return m_oBaseColor_3; }
        }
        public Color EmittedLightColor
        {
            get { return m_oEmittedLightColor; }
        }
        public float Intensity
        {
            get { return m_fIntensity; }
        }
    }

    /// <summary>
    /// Bounds for the light's intensity: it starts at m_fMinIntensity and adds a rune-based
    /// fraction of the gap to m_fMaxIntensity.
    /// </summary>
    [SerializeField] private float m_fMinIntensity;
    [SerializeField] private float m_fMaxIntensity;

    /// <summary>
    /// Colors used when the rune count from setColor is zero.
    /// </summary>
    [SerializeField] private CrystalVisualInstance m_oBaseColor;

    /// <summary>
    /// Per-branch defaults of which only index 0 is read, so each array needs an entry whenever
    /// runes of that branch can be equipped.
    /// </summary>
    [SerializeField] private CrystalVisualInstance[] m_aDefaultCombatColor;

    [SerializeField] private CrystalVisualInstance[] m_aDefaultSupportColor;

    [SerializeField] private CrystalVisualInstance[] m_aDefaultManagementColor;

    /// <summary>
    /// Custom entries chosen only on an exact match of the Assault, Bastion and Harmony rune
    /// counts.
    /// </summary>
    [SerializeField] private CrystalVisualInstance[] m_aoCrystalColor;

    /// <summary>
    /// Set by setColor; both helpers write through it, so they are only reached after it is
    /// assigned.
    /// </summary>
    private CrystalBody m_oBody;
    public void setColor(CrystalBody _oBody)
    {
        m_oBody = _oBody;
        GameCommon oCommon = SceneSingleton<GameCommon>.Instance;
        // Example: 5 equipped runes with 1 of them in the None branch gives 4.
        int iEquippedRunes = oCommon.getAllEquippedRunes().Count - oCommon.getNumberOfRunesEquippedFromBranch(eEarthglassSkillBranch.None); // this is so if there ar no runes, the amount below doesnt change

        bool customColorFound = checkForCustomColors(iEquippedRunes);

        // A matching custom entry fully replaces the default blend for that exact combination.
        if (!customColorFound)
        {
            checkForDefaultColors(iEquippedRunes);
        }
    }

    private bool checkForCustomColors(int iEquippedRunes)
    {
        GameCommon oCommon = SceneSingleton<GameCommon>.Instance;
        int iCombatRunes = oCommon.getNumberOfRunesEquippedFromBranch(eEarthglassSkillBranch.Assault);
        int iSupportRunes = oCommon.getNumberOfRunesEquippedFromBranch(eEarthglassSkillBranch.Bastion);
        int iManagementRunes = oCommon.getNumberOfRunesEquippedFromBranch(eEarthglassSkillBranch.Harmony);

        CrystalVisualInstance? oCrystalVisualInstance = null;

        // There is no break, so when several entries match the same counts, the last one in the
        // array wins.
        for (int i = 0; i < m_aoCrystalColor.Length; i++)
        {
            CrystalVisualInstance oInstance = m_aoCrystalColor[i];
            if (iCombatRunes == oInstance.CombatLevel && iSupportRunes == oInstance.SupportLevel && iManagementRunes == oInstance.ManagementLevel)
            {
                oCrystalVisualInstance = oInstance;
            }
        }

        // Returning false leaves materials and light untouched for checkForDefaultColors to set.
        if (!oCrystalVisualInstance.HasValue)
        {
            return false;
        }

        // Custom colors are written as stored, with no HSV round trip.
        foreach (Material oMaterial in m_oBody.getMaterials())
        {
            oMaterial.SetColor("_COLOR_1", oCrystalVisualInstance.Value.BaseColor_1);
            oMaterial.SetColor("_COLOR_2", oCrystalVisualInstance.Value.BaseColor_2);
            oMaterial.SetColor("_COLOR_3", oCrystalVisualInstance.Value.BaseColor_3);
        }

        m_oBody.Light.color = oCrystalVisualInstance.Value.EmittedLightColor;
        // Same intensity formula as the default path, driven by the count from setColor rather
        // than by per-branch counts.
        m_oBody.Light.intensity = m_fMinIntensity + (iEquippedRunes / SceneSingleton<GameCommon>.Instance.CrystalMaxLevel) * (m_fMaxIntensity - m_fMinIntensity);

        return true;
    }

    private void checkForDefaultColors(int iEquippedRunes)
    {
        // These stay at zero HSV unless one of the branches below has runes.
        ColorHSV oBaseColor_1 = new ColorHSV(0, 0, 0);
        ColorHSV oBaseColor_2 = new ColorHSV(0, 0, 0);
        ColorHSV oBaseColor_3 = new ColorHSV(0, 0, 0);
        ColorHSV oEmittedLight = new ColorHSV(0, 0, 0);

        // Rune counts in the order Assault, Bastion, Harmony, read below by loop index.
        int[] kind = new int[3];
        GameCommon oCommon = SceneSingleton<GameCommon>.Instance;
        kind[0] = oCommon.getNumberOfRunesEquippedFromBranch(eEarthglassSkillBranch.Assault);
        kind[1] = oCommon.getNumberOfRunesEquippedFromBranch(eEarthglassSkillBranch.Bastion);
        kind[2] = oCommon.getNumberOfRunesEquippedFromBranch(eEarthglassSkillBranch.Harmony);

        if (iEquippedRunes != 0)
        {
            // Marks whether some branch has contributed yet: the first branch with runes assigns
            // the colors, and later ones add to them. Example: with runes only at indexes 0 and 2,
            // index 0's default colors are assigned and index 2's are added on top.
            bool customColorFound = false;
            for (int i = 0; i < 3; ++i)
            {
                CrystalVisualInstance[] oVisual;
                // The loop index is cast to the branch enum; Assault and Bastion pick their own
                // arrays, and any other value takes the management array.
                eEarthglassSkillBranch eBranch = (eEarthglassSkillBranch)i;
                if (eBranch == eEarthglassSkillBranch.Assault)
                {
                    oVisual = m_aDefaultCombatColor;
                }
                else if (eBranch == eEarthglassSkillBranch.Bastion)
                {
                    oVisual = m_aDefaultSupportColor;
                }
                else
                {
                    oVisual = m_aDefaultManagementColor;
                }

                if (kind[i] != 0)
                {
                    float weight = ((float)kind[i] / (float)iEquippedRunes);
                    weight = 1; // YEAH don't want this! =/ don't want values under 1 to create a darker one... 	
                    // Scaling and addition here use ColorHSV operators, so colors combine on HSV
                    // components rather than RGB.
                    oBaseColor_1 = !customColorFound ? weight * new ColorHSV(oVisual[0].BaseColor_1) : oBaseColor_1 + weight * new ColorHSV(oVisual[0].BaseColor_1);
                    oBaseColor_2 = !customColorFound ? weight * new ColorHSV(oVisual[0].BaseColor_2) : oBaseColor_2 + weight * new ColorHSV(oVisual[0].BaseColor_2);
                    oBaseColor_3 = !customColorFound ? weight * new ColorHSV(oVisual[0].BaseColor_3) : oBaseColor_3 + weight * new ColorHSV(oVisual[0].BaseColor_3);
                    oEmittedLight = !customColorFound ? weight * new ColorHSV(oVisual[0].EmittedLightColor) : oEmittedLight + weight * new ColorHSV(oVisual[0].EmittedLightColor);

                    customColorFound = true;
                }
            }
        }
        else
        {
            // With no counted runes, the base set is used unchanged.
            oBaseColor_1 = new ColorHSV(m_oBaseColor.BaseColor_1);
            oBaseColor_2 = new ColorHSV(m_oBaseColor.BaseColor_2);
            oBaseColor_3 = new ColorHSV(m_oBaseColor.BaseColor_3);
            oEmittedLight = new ColorHSV(m_oBaseColor.EmittedLightColor);
        }


        // Every material of the body gets the same three colors, converted back to RGB.
        foreach (Material oMaterial in m_oBody.getMaterials())
        {
            Color oColor1_v = oBaseColor_1.toRGB();

            oMaterial.SetColor("_COLOR_1", oColor1_v);
            oMaterial.SetColor("_COLOR_2", oBaseColor_2.toRGB());
            oMaterial.SetColor("_COLOR_3", oBaseColor_3.toRGB());
        }

        m_oBody.Light.color = oEmittedLight.toRGB();
        m_oBody.Light.intensity = m_fMinIntensity + (iEquippedRunes / SceneSingleton<GameCommon>.Instance.CrystalMaxLevel) * (m_fMaxIntensity - m_fMinIntensity);
    }
}
