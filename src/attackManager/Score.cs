/*
 * Pairs a numeric score with the entity it belongs to and the kind of score.
 */
using UnityEngine;

[System.Serializable]
public class Score
{
    public float m_fScore;
    public GameEntity m_oEntity;
    public ScoreType m_eScoreType;

    public Score(float _fScore, GameEntity _oEntity, ScoreType _eScoreType)
    {
        m_fScore = _fScore;
        m_oEntity = _oEntity;
        m_eScoreType = _eScoreType;
    }
}
