/*
 * Base for knowledge rewards, each applying to a party character or an entity and describing
 * itself.
 */
using UnityEngine;

public abstract class EntityKnowledgeEffect : MonoBehaviour
{
    [SerializeField] private string m_sDescription;

    public abstract void applyReward(PartyCharacterData _oEntity);
    public abstract void applyReward(GameEntity _oEntity);
    public abstract string getDescription(GameEntity _oEntity);
}
