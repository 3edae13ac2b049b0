/*
 * Met when the entity under test is taking part in the current combat and GameUtils reports it as
 * standing in shadow.
 */
using UnityEngine;
using static StateMachine;

public class IsInShadow : GameEntityCondition
{
    public override bool isMet(ICondition iC = null)
    {
        // Combat membership is checked before the shadow test, so entities outside the combat
        // manager's list never count.
        return getGameEntity() != null && StateMachineSingleton<CombatManager>.Instance.getAllEntities().Contains(getGameEntity()) && GameUtils.isEntityInShadow(getGameEntity());
    }

    public override string getConditionText()
    {
        return getConditionKeywordTranslation("shadow");
    }

    public override string getUnavailableText()
    {
        return getUnavailableConditionKeywordTranslation("shadow");
    }

    public override object Clone()
    {
        return new IsInShadow();
    }
}
