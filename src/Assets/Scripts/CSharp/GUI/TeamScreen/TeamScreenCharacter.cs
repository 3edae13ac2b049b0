/*
 * Component storing one serialized GameEntity reference, read and written through Entity.
 */
using UnityEngine;

public class TeamScreenCharacter : MonoBehaviour
{
    [SerializeField] private GameEntity m_oEntity;

    public GameEntity Entity
    {
        get => m_oEntity;
        set => m_oEntity = value;
    }
}
