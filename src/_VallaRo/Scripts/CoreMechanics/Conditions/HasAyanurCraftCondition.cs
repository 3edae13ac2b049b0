/*
 * Met when GameCommon reports the serialized craft as an equipped thread; it has no Clone of its
 * own.
 */
using UnityEngine;

public class HasAyanurCraftCondition : Condition
{
    [SerializeField]
    private AyanurCraft m_oCraft;

    public override bool isMet(ICondition iC = null)
    {
        return SceneSingleton<GameCommon>.Instance.hasEquippedThread(m_oCraft);
    }
}
