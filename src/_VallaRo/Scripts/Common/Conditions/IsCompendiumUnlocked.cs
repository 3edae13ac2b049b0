/*
 * Met exactly when GameCommon reports the compendium as unlocked; it has no settings, so Clone
 * just builds a new instance.
 */
using UnityEngine;

public class IsCompendiumUnlocked : Condition
{
    public override bool isMet(ICondition iC = null)
    {
        return SceneSingleton<GameCommon>.Instance.isCompendiumUnlocked();
    }

    public override object Clone()
    {
        return new IsCompendiumUnlocked();
    }
}
