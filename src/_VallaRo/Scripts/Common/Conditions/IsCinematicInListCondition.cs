/*
 * Checks whether the Type of a cinematic is one of the serialized cinematic types. The cinematic
 * is read from the initialized object, or given directly through the Cinematic setter, which
 * accepts a SingleCinematic; one of the two must happen before isMet is called.
 */
using System.Linq;
using UnityEngine;

public class IsCinematicInListCondition : Condition
{
    [SerializeField]
    private eCinematic[] m_aeCinematics;

    private Cinematic m_oCinematic;

    public IsCinematicInListCondition(eCinematic _eType)
    {
        this.m_aeCinematics = new eCinematic[] { _eType };
    }

    public override void initialize(GameObject _oGameObject)
    {
        base.initialize(_oGameObject);
        m_oCinematic = _oGameObject.GetComponent<Cinematic>();
    }

    public override bool isMet(ICondition iC = null)
    {
        return m_aeCinematics.Contains(m_oCinematic.Type);
    }

    public SingleCinematic Cinematic
    {
        set
        {
            m_oCinematic = value;
        }
    }

    public override object Clone()
    {
        // The constructor argument only fills the required parameter, because the array is
        // replaced next; a null array stays null, and the cached cinematic is not carried over.
        var oC = new IsCinematicInListCondition(eCinematic.StartAct1);
        oC.m_aeCinematics = (eCinematic[])m_aeCinematics?.Clone();
        return oC;
    }
}
