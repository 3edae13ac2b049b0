/*
 * Inspector-set data naming an entity, its spawn point, its companions' positions and its facing,
 * which is Right unless set. With no position Transform, Position gives the world origin.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterInstantiatePositionData
{
    [SerializeField] private GameEntity m_oEntity;
    [SerializeField] private Transform m_oPosition;
    [SerializeField] private Transform[] m_aoCompanionPositions = new Transform[0];
    [SerializeField] private eFacing m_eFacing = eFacing.Right;

    public GameEntity Entity => m_oEntity;
    public Vector3 Position => m_oPosition != null ? m_oPosition.position : Vector3.zero;
    public Transform[] CompanionPositions => m_aoCompanionPositions;
    public eFacing Facing => m_eFacing;
}
