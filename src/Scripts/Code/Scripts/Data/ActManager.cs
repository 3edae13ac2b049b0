/*
 * Holds per-act tuning and answers queries about the act currently set. setCurrentAct must run
 * before the other getters, because they read m_oCurrentAct, which starts null. Difficulty and
 * enemy-variant probabilities interpolate between a Vector2's x and y using an AnimationCurve
 * evaluated at a progression value. Anomalous map nodes scale difficulty up and take their variant
 * probabilities from the next act.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ActManager : SceneSingleton<ActManager>
{
    #region Serializable
    /// <summary>
    /// Each Vector2 range gives x at a curve value of 0 and y at a curve value of 1; the curves
    /// choose the fraction between them.
    /// </summary>
    [Serializable]
    public class ActClass
    {
        public eActs m_eAct;

        public Vector2 m_vDifficulty;
        public AnimationCurve m_oDifficultyCurve;

        /// <summary>
        /// One range and curve per map within the act, indexed by the current map index;
        /// getDifficulty reads these instead of m_vDifficulty.
        /// </summary>
        public Vector2[] m_avDifficulty;
        public AnimationCurve[] m_aoDifficultyCurve;

        public Vector2 m_vCorruptedProbability;
        public AnimationCurve m_oCorruptedCurve;

        public Vector2 m_vDemonicProbability;
        public AnimationCurve m_oDemonicCurve;

        public int m_iInitialGold = 15;
        public int m_iInitialFood = 10;
        public int m_iInitialBooze = 5;
        public int m_iInitialWood = 5;
        public int m_iInitialHerbs = 5;
        public int m_iInitialScrap = 5;
        public float m_fInitialBadRisk = 0.30f;
        public float m_fLootMultiplier = 1.0f;
    }
    #endregion

    #region ActManager
    /// <summary>
    /// Added to both ends of the difficulty range while the tutorial is in save data; for example,
    /// (10, 20) becomes (5, 15).
    /// </summary>
    public float m_fTutorialDifficultyModifier = -5;
    public List<ActClass> m_aoActs = new List<ActClass>();
    private ActClass m_oCurrentAct = null;

    public void setCurrentAct(eActs _eAct)
    {
        m_oCurrentAct = getActClass(_eAct);
    }

    public ActClass getActClass(eActs _eAct)
    {
        for (int i = 0; i < m_aoActs.Count; i++)
        {
            ActClass oAct = m_aoActs[i];
            if (oAct.m_eAct == _eAct)
            {
                return oAct;
            }
        }
        // An unmatched act falls back to the last entry, which also covers the anomalous lookup of
        // the act after the final one; an empty list throws here.
        return m_aoActs[m_aoActs.Count - 1];
    }

    public int getInitialResources(emItem _eItem)
    {
        switch (_eItem)
        {
            case emItem.Gold:
                return m_oCurrentAct.m_iInitialGold;
            case emItem.Food:
                return m_oCurrentAct.m_iInitialFood;
            case emItem.Booze:
                return m_oCurrentAct.m_iInitialBooze;
            case emItem.Wood:
                return m_oCurrentAct.m_iInitialWood;
            case emItem.Herbs:
                return m_oCurrentAct.m_iInitialHerbs;
            case emItem.Scrap:
                return m_oCurrentAct.m_iInitialScrap;
        }
        // Items other than the six starting resources yield -1.
        return -1;
    }

    public float getCurrentCorruptedProbabilityEnemyVariant()
    {
        // Example: a range of (0.1, 0.5) with the curve at 0.25 gives 0.1 + 0.25 × 0.4 = 0.2.
        ActClass oAct = isAnomalousNode() ? getActClass(m_oCurrentAct.m_eAct + 1) : m_oCurrentAct;
        return oAct.m_vCorruptedProbability.x + (oAct.m_oCorruptedCurve.Evaluate(GameCommon.CurrentRun.getProgression()) * (oAct.m_vCorruptedProbability.y - oAct.m_vCorruptedProbability.x));
    }

    public float getCurrentDemonicProbabilityEnemyVariant()
    {
        ActClass oAct = isAnomalousNode() ? getActClass(m_oCurrentAct.m_eAct + 1) : m_oCurrentAct;
        return oAct.m_vDemonicProbability.x + (oAct.m_oDemonicCurve.Evaluate(GameCommon.CurrentRun.getProgression()) * (oAct.m_vDemonicProbability.y - oAct.m_vDemonicProbability.x));
    }

    public float getDifficulty(float _fProgression)
    {
        // A multiplier of 1 plus the configured increase on anomalous nodes, otherwise 1.
        float extraDifficulty = isAnomalousNode() ? 1f + SceneSingleton<GameCommon>.Instance.DifficultyIncreaseInAnomalousNodes : 1f;

        int mapNumber = StateMachineSingleton<MapManager>.Instance.getCurrentMapIndex();

        Vector2 vDifficulty = m_oCurrentAct.m_avDifficulty[mapNumber];

        if(SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData())
        {
            vDifficulty = vDifficulty + new Vector2(m_fTutorialDifficultyModifier,m_fTutorialDifficultyModifier);
        }

        AnimationCurve diffCurveReference = m_oCurrentAct.m_aoDifficultyCurve[mapNumber];
        float f = diffCurveReference.Evaluate(_fProgression);
        // Example: range (10, 30), curve value 0.5 and an anomalous increase of 0.2 give (10 + 0.5
        // × 20) × 1.2 = 24.
        return (vDifficulty.x + (f * (vDifficulty.y - vDifficulty.x))) * extraDifficulty;
    }

    public bool isAnomalousNode()
    {
        // A null current node counts as not anomalous.
        return StateMachineSingleton<MapManager>.Instance.CurrentNode != null && StateMachineSingleton<MapManager>.Instance.CurrentNode.MapNodeType == eMapNodeType.Anomalous;
    }

    public float getLootMultiplier()
    {
        return m_oCurrentAct.m_fLootMultiplier;
    }
    
    public float getInitialCampfireBadEvent()
    {
        return m_oCurrentAct.m_fInitialBadRisk;
    }

    public eActs getCurrentAct()
    {
        return m_oCurrentAct.m_eAct;
    }
    #endregion
}
