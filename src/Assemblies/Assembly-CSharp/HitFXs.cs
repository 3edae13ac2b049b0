/*
 * Serializable record holding a 2D damage value, a hit direction and effects to spawn.
 */
using System;
using UnityEngine;

[Serializable]
public class HitFXs
{
    public Vector2 m_vDamageDealt;
    public eHitDirection m_eHitDirection = eHitDirection.AttackDirection;
    public SpawnFX[] m_aoSpawnsFX;
}
