/*
 * Settings for spawning a particle effect: its object, where on the character it emits, an offset
 * and parenting flags.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[System.Serializable]
public class SpawnFX
{
    public GameObject m_oParticleSystem;
    public eEmitterLocation m_eEmitterLocation = eEmitterLocation.HalfCharacterHeight;    
    public bool m_bFXsFollowingCharMovement;
    public bool m_bWorldParent;
    public Vector3 m_vOffset;
}
