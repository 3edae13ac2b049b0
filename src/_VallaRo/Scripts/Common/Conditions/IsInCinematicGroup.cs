/*
 * Checks whether the Group of the Cinematic component on the initialized object is one of the
 * serialized groups. initialize must run before isMet.
 */
using System.Linq;
using UnityEngine;

public class IsInCinematicGroup : Condition
{
    [SerializeField]
    private eCinematicGroup[] m_aeCinematics;

    private Cinematic m_oCinematic;

    public IsInCinematicGroup(eCinematicGroup _eGroup)
    {
        this.m_aeCinematics = new eCinematicGroup[] { _eGroup };
    }

    public override void initialize(GameObject _oGameObject)
    {
        base.initialize(_oGameObject);
        m_oCinematic = _oGameObject.GetComponent<Cinematic>();
    }

    public override bool isMet(ICondition iC = null)
    {
        return m_aeCinematics.Contains(m_oCinematic.Group);
    }

    public override object Clone()
    {
        // The constructor argument only fills the required parameter, because the array copy
        // replaces it next; the cached cinematic is not carried over.
        var oC = new IsInCinematicGroup(eCinematicGroup.StartRun);
        oC.m_aeCinematics = (eCinematicGroup[])m_aeCinematics?.Clone();
        return oC;
    }
}
