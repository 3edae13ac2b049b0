/*
 * Checks whether the current run's saved party holds a hero of the given class who came from the
 * initial party. m_bNegate inverts the answer.
 */
using UnityEngine;

public class IsMainHeroInPartyCondition : Condition
{
    [SerializeField]
    private eAdventurerClass m_eClass;
    [SerializeField]
    private bool m_bNegate;

    public eAdventurerClass AdventurerClass
    {
        get
        {
            return m_eClass;
        }
    }
    public bool Negate
    {
        get
        {
            return m_bNegate;
        }
    }

    public IsMainHeroInPartyCondition(eAdventurerClass _eClass, bool _bNegate)
    {
        this.m_eClass = _eClass;
        this.m_bNegate = _bNegate;
    }

    public override bool isMet(ICondition iC = null)
    {
        return checkInSaveDataRun();
    }

    private bool checkInSaveDataRun()
    {
        // Reads the run save data rather than the live combat state, so heroes recruited during
        // the run are seen but do not qualify.
        PartyCharacterData[] partyCharacterDatas = SystemManager.DataManager.SaveDataRun.m_aoCharacters.ToArray();
        for (int i = 0; i < partyCharacterDatas.Length; i++)
        {
            // Entries whose prefab has no hero component are skipped instead of being
            // dereferenced.
            bool bAdventurer = partyCharacterDatas[i].EntityPrefab.m_oHero != null && (partyCharacterDatas[i].EntityPrefab.m_oHero.m_eAdventurerClass == m_eClass);
            bool bInitialParty = partyCharacterDatas[i].m_bIsFromInitialParty;
            if (bAdventurer && bInitialParty)
            {
                // The first qualifying character decides; for example, with m_bNegate true,
                // finding that hero returns false.
                return !m_bNegate;
            }
        }
        // Reached when no character qualifies, including when the party is empty.
        return m_bNegate;
    }

    public override object Clone()
    {
        var oReturn = new IsMainHeroInPartyCondition(m_eClass, m_bNegate);
        return oReturn;
    }
}
