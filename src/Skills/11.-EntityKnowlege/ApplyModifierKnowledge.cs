/*
 * A knowledge reward that hands each listed ImpassEffect to a party character or to an entity's
 * modifiers. Its description concatenates each effect's text with no separator.
 */
using System.Collections.Generic;

public class ApplyModifierKnowledge : EntityKnowledgeEffect
{
    public List<ImpassEffect> m_aoModifiers = new List<ImpassEffect>();

    public override void applyReward(PartyCharacterData _oCharacter = null)
    {
        for (int i = 0; i < m_aoModifiers.Count; ++i)
            _oCharacter.addEffect(m_aoModifiers[i]);
    }

    public override void applyReward(GameEntity _oEntity = null)
    {
        // Unlike the character overload, this passes the entity's m_aoModifiersKnowledge list to
        // addEffect along with the flags.
        for (int i = 0; i < m_aoModifiers.Count; ++i)
            _oEntity.m_oModifiers.addEffect(m_aoModifiers[i], false, true, _oEntity.m_oModifiers.m_aoModifiersKnowledge);
    }

    public override string getDescription(GameEntity _oEntity)
    {
        string sResponse = "";

        for (int i = 0; i < m_aoModifiers.Count; ++i)
            sResponse += m_aoModifiers[i].getText(false);

        return sResponse;
    }
}
