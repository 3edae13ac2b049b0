/*
 * Exposes a read-only, serialized character instantiate position data, created with a default
 * instance.
 */
using UnityEngine;

public class AdventurerHUBPositionComponent : MonoBehaviour
{
    [SerializeField] private CharacterInstantiatePositionData m_oInstantiatePositionData = new CharacterInstantiatePositionData();

    public CharacterInstantiatePositionData InstantiatePositionData => m_oInstantiatePositionData;
}
