/*
 * Sequential step that serves dinner to the party one character at a time. activate copies the
 * run's characters except the first entry, shuffles them with the named random stream and sorts
 * them hungriest first, so hunger sets the order and the shuffle only affects ties. On each update
 * where the timer is idle or done, the front character eats if stored food covers the
 * per-adventurer amount, which lowers their hunger; otherwise their hunger rises. Their hero then
 * rechecks its hungry status and the timer restarts for the gap before the next character.
 */
using System;
using System.Collections.Generic;

public class UpdateCampfireDinnerTime : SequentialBehavior
{
    #region STATE_VARIABLES
    public float m_fTimeBetweenCharacters = 0.5f;
    #endregion
    private List<PartyCharacterData> m_aoCharactersToEat = new List<PartyCharacterData>();
    private Timer m_oTimer = null;

    #region State
    public override void activate()
    {
        base.activate();
        this.m_oTimer = new Timer(eType.StopWhenPaused);
        m_aoCharactersToEat.Clear();
        m_aoCharactersToEat.AddRange(DataManager.SaveDataRun.m_aoCharacters);
        // Needs at least one character in the run, because RemoveAt(0) on an empty list throws.
        m_aoCharactersToEat.RemoveAt(0);
        RandomUtils.shuffle(m_aoCharactersToEat, "NODE", "[UpdateCampfireDinnerTime] Eating order");
        m_aoCharactersToEat.Sort(this.sortByHunger);
        if (m_aoCharactersToEat.Count == 0)
        {
            this.toNextState();
        }
    }

    /// <summary>
    /// Descending comparison: a higher m_eStatusHunger returns -1 and therefore sorts earlier.
    /// </summary>
    private int sortByHunger(PartyCharacterData _oA, PartyCharacterData _oB)
    {
        if (_oA.m_eStatusHunger > _oB.m_eStatusHunger)
        {
            return -1;
        }
        if (_oB.m_eStatusHunger > _oA.m_eStatusHunger)
        {
            return 1;
        }
        return 0;
    }

    public override void update()
    {
        base.update();

        if (m_aoCharactersToEat.Count > 0)
        {
            if (!m_oTimer.isActive() || m_oTimer.isFinished())
            {
                PartyCharacterData oCharacter = m_aoCharactersToEat[0];
                m_aoCharactersToEat.RemoveAt(0);

                int food = SceneSingleton<Campfire>.Instance.m_iFoodPerAdventurer;

                if (DataManager.SaveDataRun.m_iFood >= food)
                {
                    SceneSingleton<Campfire>.Instance.eat(oCharacter, 1);
                    oCharacter.decreaseHunger();
                }
                else
                {
                    oCharacter.increaseHunger();
                }

                // The dictionary is indexed directly, so every served character needs an entry in
                // m_dCharactersGameEntities.
                SceneSingleton<Campfire>.Instance.m_dCharactersGameEntities[oCharacter].m_oHero?.checkHungryStatus(true);

                this.m_oTimer.start(m_fTimeBetweenCharacters);
            }
        }
        else
        {
            // Runs on the update after the last character is served, without waiting out that
            // character's gap.
            this.toNextState();
        }
    }
    #endregion
}
