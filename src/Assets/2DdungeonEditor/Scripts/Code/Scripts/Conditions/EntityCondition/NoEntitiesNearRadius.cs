/*
 * Reports true unless an opponent of this condition's entity is within the first radius set on
 * m_oTarget. isMet gets the entity's character opponents from the combat manager and tests each
 * one with isEntityNearToWithRadius, returning false at the first near one. It is true when there
 * is no entity, no opponents, or an empty radius array.
 */
using System.Collections.Generic;
using UnityEngine;


public class NoEntitiesNearRadius : GameEntityCondition
{
    public StepTarget m_oTarget = null;

    public override bool isMet(ICondition iC = null)
    {
        if (getGameEntity() != null)
        {
            List<GameEntity> oCharacters = StateMachineSingleton<CombatManager>.Instance.getAllCharacterOpponents(getGameEntity());

            for (int i = 0; i < oCharacters.Count; i++)
            {
                if(Utils.isNullOrEmpty(m_oTarget.m_oTarget.m_oRadius.m_afRadius) == false)
                {
                    if (isEntityNearToWithRadius(oCharacters[i], m_oTarget.m_oTarget.m_oRadius.getFirstRadius()))
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    public bool isEntityNearToWithRadius(GameEntity oTargetGameEntity, float _fRadius)
    {
        // The entity always counts as near to itself, so finding it among the opponents would fail
        // the condition.
        if (getGameEntity() == oTargetGameEntity)
            return true;

        Vector2 vTargetPosition = oTargetGameEntity.m_oShapeC.m_oShape.getClosestPointFromShape(getGameEntity().getPosition());
        // Distance runs from this entity to the nearest point of the target's shape and is
        // compared to the radius minus this entity's own radius. For example, a radius of 5 and an
        // own radius of 1 mean near within 4.
        return Utils.distance(getGameEntity().getPosition(), vTargetPosition) <= (_fRadius - getGameEntity().getRadius());
    }

    public override string getUnavailableText()
    {
        return getUnavailableConditionKeywordTranslation("nearTo");
    }

    public override object Clone()
    {
        return new NoEntitiesNearRadius()
        {
            m_oTarget = m_oTarget,
        };
    }
}
