/*
 * Asks the scene's Campfire whether the entity's character ate extra food and compares that with
 * m_bValue. It is false without an entity.
 */
using UnityEngine;

public class TargetAteExtraFoodCondition : GameEntityCondition
{
    public bool m_bValue = true;

    public override bool isMet(ICondition iC = null)
    {
        return (getGameEntity() != null) && (SceneSingleton<Campfire>.Instance.ateExtraFood(getGameEntity().m_oCharacter) == m_bValue);
    }

    public override object Clone()
    {
        return new TargetAteExtraFoodCondition()
        {
            m_bValue = m_bValue,
        };
    }
}
