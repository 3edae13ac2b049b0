/*
 * Holds a skill's score breakdown and dead-enemy list for one evaluation, and orders executions by
 * m_fLastScore with the highest first.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillExecution : System.IComparable<SkillExecution>
{
    public Skill m_oSkill;
    public float m_fLastScore;

    /// <summary>
    /// Descending order, so List.Sort puts higher scores first; NaN compares equal to everything.
    /// </summary>
    public int CompareTo(SkillExecution other)
    {
        if (m_fLastScore > other.m_fLastScore)
        {
            return -1;
        }

        if (m_fLastScore < other.m_fLastScore)
        {
            return 1;
        }

        return 0;
    }

    public void reset()
    {
        m_oScores.Clear();
        m_aoDeadEnemies.Clear();
    }

    /// <summary>
    /// Clears, then appends the other's entries; m_oSkill and m_fLastScore are not copied, and
    /// copying from itself leaves both lists empty.
    /// </summary>
    public void copy(SkillExecution _oSkillExecution)
    {
        reset();

        m_oScores.AddRange(_oSkillExecution.m_oScores);
        m_aoDeadEnemies.AddRange(_oSkillExecution.m_aoDeadEnemies);
    }

    public void AddScore(float scoreValue, GameEntity targetEntity, ScoreType type)
    {
        m_oScores.Add(new Score(scoreValue, targetEntity, type));
    }

    public List<Score> m_oScores = new List<Score>();
    public List<GameEntity> m_aoDeadEnemies = new List<GameEntity>();
}
