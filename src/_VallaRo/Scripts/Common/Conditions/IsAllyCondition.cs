/*
 * Checks whether the GameEntity that owns this object is on the side chosen in m_eTeam. initialize
 * must run first to find that entity; without it isMet returns false.
 */
using UnityEngine;

public class IsAllyCondition : Condition
{
    [SerializeField]
    private eTeam m_eTeam;
    private GameEntity m_oEntity;

    public override void initialize(GameObject _oGameObject)
    {
        base.initialize(_oGameObject);
        // The search starts at this object, then walks up its parents, and includes inactive
        // components.
        m_oEntity = _oGameObject.GetComponentInParent<GameEntity>(true);
    }

    public override bool isMet(ICondition iC = null)
    {
        if (Utils.isNull(m_oEntity)) {
            return false;
        }
        // ALLY matches an entity that is not on the enemy team, and OPPONENT matches one that is;
        // any other eTeam value falls through to false.
        if (m_eTeam == eTeam.ALLY && !m_oEntity.m_oCombat.isEnemyTeam()) {
            return true;
        } else if (m_eTeam == eTeam.OPPONENT && m_oEntity.m_oCombat.isEnemyTeam()) {
            return true;
        }
        return false;
    }

    public override object Clone()
    {
        var oReturn = new IsAllyCondition();
        // The clone copies only the team setting, so it has no entity until it is initialized
        // itself.
        oReturn.m_eTeam = m_eTeam;
        return oReturn;
    }
}
