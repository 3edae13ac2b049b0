/*
 * Pairs an attacking entity with the amount of damage it dealt, for serialization.
 */
using System;

[Serializable]
public class DamageHistory
{
    public float m_fDamage;
    public GameEntity m_oAttacker;
    public DamageHistory(GameEntity _oA, float _fDamage) { m_oAttacker = _oA; m_fDamage = _fDamage; }
}
