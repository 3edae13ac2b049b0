/*
 * Asks the combat component of m_oEntity for its alive state. The public field and the Entity
 * property set the same target, and the clone points at the same entity.
 */
using UnityEngine;

/// <summary>
/// Check if a game entity is alive.
/// </summary>
public class IsEntityAlive : Condition, IEntityCondition
{
    public GameEntity m_oEntity;
    public override bool isMet(ICondition iC = null)
    {
        return m_oEntity.m_oCombat.isAlive();
    }

	public GameEntity Entity
    {
        get
        {
            return m_oEntity;
        }
        set
        {
            m_oEntity = value;
        }
    }

    public override object Clone()
    {
        var oReturn = new IsEntityAlive();
        oReturn.m_oEntity = m_oEntity;
        return oReturn;
    }
}
