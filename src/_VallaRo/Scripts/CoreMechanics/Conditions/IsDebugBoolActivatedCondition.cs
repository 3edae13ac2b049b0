/*
 * Always returns false; the serialized name is never read.
 */
using UnityEngine;

public class IsDebugBoolActivatedCondition : Condition
{
    [SerializeField]
    private string m_sName;

    public override bool isMet(ICondition iC = null)
    {
        return false;
    }
}
