/*
 * Met when GameCommon reports the serialized craft as an equipped thread; this class defines no
 * Clone of its own.
 */
using UnityEngine;
using static GameCommon;

public class IsAyanurCraftUnlocked : Condition
{
    [SerializeField]
    private AyanurCraft m_oItem;

    public override bool isMet(ICondition iC = null)
    {
        return SceneSingleton<GameCommon>.Instance.hasEquippedThread(m_oItem);
    }
}
