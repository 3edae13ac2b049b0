/*
 * Checks whether the adventurer class chosen in the Inspector counts as unlocked. It asks the
 * shared GameCommon instance, always passing true as the second argument of isClassUnlock.
 */
using UnityEngine;

[System.Serializable]
public class IsAdventurerUnlockedCondition : Condition
{
	[SerializeField]
	private eAdventurerClass m_eAdventurerClass;
	
	public eAdventurerClass AdventurerClass {
		get {
			return m_eAdventurerClass;
		}
	}
	
	public override bool isMet (ICondition iC = null)
	{
		return SceneSingleton<GameCommon>.Instance.isClassUnlock(m_eAdventurerClass, true);
	}

    public override object Clone()
    {
        var oReturn = new IsAdventurerUnlockedCondition();
        // The clone carries over only the class setting, because the class has no other state.
        oReturn.m_eAdventurerClass = m_eAdventurerClass;
        return oReturn;
    }
}
