/*
 * Holds a combat's objectives and outcome flag; prepareCombat clears each objective's done flag so
 * areObjectivesCompleted can later report whether every objective was met.
 */
using System.Collections.Generic;

[System.Serializable]
public class CombatData
{
    public List<CombatObjective> m_aoCombatObjectives = new List<CombatObjective>();

    [System.NonSerialized]
    public bool m_bVictoryOrDefeat = true;

    /// <summary>
    /// Returns true for an empty objective list, since no objective is left undone.
    /// </summary>
    public bool areObjectivesCompleted()
    {
        for(int i=0; i < m_aoCombatObjectives.Count; i++)
        {
            if(!m_aoCombatObjectives[i].m_bDone)
            {
                return false;
            }
        }

        return true;
    }

    public void prepareCombat()
    {
        foreach(CombatObjective loObjective in m_aoCombatObjectives)
        {
            loObjective.m_bDone = false;
        }
    }

    public void setVictory()
    {
        m_bVictoryOrDefeat = true;
    }

    public void setDefeat()
    {
        m_bVictoryOrDefeat = false;
    }
}
