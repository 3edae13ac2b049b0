/*
 * Met when progression save data lists the ID of the serialized unlockable; there is no Clone of
 * its own.
 */
using UnityEngine;
using static SystemManager;

public class IsUnlockUnlocked : Condition
{
    [SerializeField]
    private Unlockable m_oUnlock;

    public override bool isMet(ICondition iC = null)
    {
        return DataManager.SaveDataProgression.m_asUnlocks.Contains(m_oUnlock.ID);
    }
}
