/*
 * Describes one combat objective by kind, round count, life value and target entities; its done
 * flag is runtime-only and not serialized.
 */
using System.Collections.Generic;

[System.Serializable]
public class CombatObjective
{
    public eCombatObjective m_eCombatObjective;
    public int m_iRounds;
    public float m_fLife100;

    public List<GameEntity> m_aoTargets = new List<GameEntity>();

    [System.NonSerialized]
    public bool m_bDone = false;

    public CombatObjective(eCombatObjective eCombatObjective)
    {
        m_eCombatObjective = eCombatObjective;
    }
}
