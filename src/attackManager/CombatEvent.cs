/*
 * Describes one combat action by its kind, the entity that performed it, and the affected
 * entities.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CombatEvent
{
    public enum eType
    {
        ATTACK,
        KILL,
        DIE,
        ACTIVATE_TRAP,
        PICK
    }

    public eType m_eType;

    public GameEntity m_oDoer;
    public List<GameEntity> m_aoTargets;
}
