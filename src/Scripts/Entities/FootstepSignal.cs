/// <summary>
/// Data for one footstep: entity id, entity kind, size, surface and two velocities.
/// </summary>
public class FootstepSignal
{
    public string m_iEntityId;
    public eFootStepEntity m_eEntity;
    public eFootStepSize m_eSize;
    public eFootStepType m_eSurface;
    public float m_fVelocity;
    public float m_fBaseVelocity;
}
