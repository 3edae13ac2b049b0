/// <summary>
/// Skill event triggers valued zero to twelve in order, then OnStartRun 40 and OnEndStore 41.
/// </summary>
public enum eOnEventSkillType
{
    OnStartTurn,
    OnEndTurn,
    OnStartSkill,
    OnEndSkill,
    OnStartMove,
    OnEndMove,
    OnHit,
    OnReceiveDamage,
    OnHeal,
    OnDie,
    OnContact,
    OnBlight100,
    OnTriggerEvent,
    OnStartRun = 40,
    OnEndStore
}
