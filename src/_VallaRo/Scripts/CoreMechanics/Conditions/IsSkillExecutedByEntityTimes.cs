/*
 * Looks up in run save data how often the entity executed m_oSkill, and tests that count with the
 * nested Number rule.
 */
using UnityEngine;
using static SystemManager;

public class IsSkillExecutedByEntityTimes : GameEntityCondition
{
    public Number m_eTriggeredTimes;
    public Skill m_oSkill;

    public override bool isMet(ICondition iC = null)
    {
        // Only entities with a character component are counted; all others return false.
        if (getGameEntity().m_oCharacter != null)
        {
            var iOccurences = DataManager.SaveDataRun.getSkillExecutedByEntity(m_oSkill, getGameEntity());
            return m_eTriggeredTimes.isMet(iOccurences);
        }
        return false;
    }

    public override object Clone()
    {
        return new IsSkillExecutedByEntityTimes
        {
            m_eTriggeredTimes = this.m_eTriggeredTimes != null ? new Number
            {
                m_iNum = m_eTriggeredTimes.m_iNum,
                m_eNumType = m_eTriggeredTimes.m_eNumType
            } : null,
            m_oSkill = m_oSkill
        };
    }

    [System.Serializable]
    public class Number
    {
        public int m_iNum;
        public eNumType m_eNumType;

        /// <summary>
        /// The result depends on m_eNumType; an enum value not handled here returns true.
        /// </summary>
        public bool isMet(int _iNumber)
        {
            switch (m_eNumType)
            {
                case eNumType.NORMAL:
                    // NORMAL is a strict test; for example, with m_iNum 2 a count of 3 passes and
                    // 2 fails.
                    return _iNumber > m_iNum;
                case eNumType.MULTIPLE_OF:
                    // MULTIPLE_OF passes when the count divides evenly; for example, with m_iNum 3
                    // the counts 0, 3 and 6 pass.
                    return _iNumber % m_iNum == 0;
            }
            return true;
        }

        public enum eNumType
        {
            NORMAL = 0,
            MULTIPLE_OF = 1,
        }
    }
}
