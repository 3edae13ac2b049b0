/*
 * A timed dialogue event that changes the current run according to m_eEventType when played. It
 * can take a random equipment item, take some or all of one material, add blight to game entities,
 * or apply an effect to them. The last two save the combat manager's current characters
 * afterwards. getText builds the matching bracketed description, using getResourceAmount so that
 * per-adventurer amounts show scaled. The show predicates and getResourceLabel map each event type
 * to the fields it reads.
 */
using System.Collections.Generic;
using UnityEngine;

public class DialogueEvent : TimedEvent
{
    public enum eEventType
    {
        GiveRandomItem,
        GiveResource,
        GiveAll,
        GainBlight,
        ApplyEffect
    }

    public enum eAmountType
    {
        Single,
        PerAdventurer
    }
    
    public eEventType m_eEventType;

    /// <summary>
    /// Only GiveResource uses this: PerAdventurer multiplies m_iResourceAmount by the adventurer
    /// count in getResourceAmount.
    /// </summary>
    [SerializeField]
    private eAmountType m_eAmountType;

    //Item
    public emItem m_eItem;

    //GiveResource/Gain blight
    public int m_iResourceAmount;

    //Apply Effect
    [SerializeReference]
    public IGameEntity m_oGameEntity;

    [SerializeReference]
    private ImpassEffect m_oEffect;

    public override void play()
    {
        base.play();
        switch(m_eEventType)
        {            
            case eEventType.GiveRandomItem:
                // Order matters: an equipment item is selected first, then the selected item is
                // removed from the run.
                GameCommon.CurrentRun.selectRandomEquipment();
                GameCommon.CurrentRun.loseSelectedEquipment();
                break;
            case eEventType.GiveResource:
                GameCommon.CurrentRun.consumeMaterials(m_eItem, getResourceAmount());
                break;
            case eEventType.GiveAll:
                // Consumes the material's entire current quantity. m_iResourceAmount is not read
                // here.
                GameCommon.CurrentRun.consumeMaterials(m_eItem, GameCommon.CurrentRun.getMaterialQuantity(m_eItem));
                break;
            case eEventType.GainBlight:
                gainBlight();
                break;
            case eEventType.ApplyEffect:
                applyEffect();
                break;
            default:
                break;
        }
    }

    private void gainBlight()
    {
        //Blight
        List<GameEntity> aoItems = new List<GameEntity>(m_oGameEntity.getGameEntities());
        for (int i = 0; i < aoItems.Count; i++)
        {
            // Entities that can't be blighted are skipped. The raw m_iResourceAmount is added to
            // each remaining hero, since getResourceAmount only scales GiveResource.
            if(aoItems[i].canBeBlighted())
            aoItems[i].m_oHero.addBlight(m_iResourceAmount);
        }

        // Characters are saved once, after every entity has been processed.
        StateMachineSingleton<CombatManager>.Instance.saveCurrentCharacters();
    }

    private void applyEffect()
    {
        //Effect
        List<GameEntity> aoItems = new List<GameEntity>(m_oGameEntity.getGameEntities());

        for (int i = 0; i < aoItems.Count; i++)
        {    
            // The shared effect goes onto every entity's modifiers. For durations other than
            // Turns, a per-entity duplicate is also added directly to the character.
            aoItems[i].m_oModifiers.addEffect(m_oEffect, false, false, null);
            if (m_oEffect.m_eDurationType != eDurationType.Turns)
            {
                ImpassEffect oAddedEffect = (ImpassEffect)m_oEffect.duplicate(aoItems[i].gameObject);

                //Setting this in effects causes issues with the duplicates that are created when applying different impass
                aoItems[i].m_oCharacter.addEffect(oAddedEffect);
            }
            // Modifier numbers are displayed from the shared m_oEffect, not from the duplicate.
            SceneSingleton<DamageManager>.Instance.setModifiersNumbers(m_oEffect, aoItems[i]);
        }

        StateMachineSingleton<CombatManager>.Instance.saveCurrentCharacters();
    }

    public string getText()
    {
        // Example: GiveResource with amount 3, PerAdventurer and 4 adventurers yields "(12 " plus
        // the item icon text and ")". GiveAll has no branch, so it yields "()".
        string sDescription = "(";

        if(m_eEventType == eEventType.GainBlight)
        {
            if (m_oGameEntity is AdventurersFromCombat)
            {
                sDescription += Utils.getTranslation("dialogueEvent_blightAll");
            }
            else
            {
                sDescription += Utils.getTranslation("dialogueEvent_blight");
            }
            
            // Placeholders are filled after translation: {blightIcon} becomes a small blight
            // sprite tag and {value0} becomes the amount.
            sDescription = sDescription.Replace("{blightIcon}", " <sprite name=\"blightSmall\">");
            sDescription = sDescription.Replace("{value0}", getResourceAmount().ToString());
        }
        else if(m_eEventType == eEventType.ApplyEffect)
        {
            if(m_oEffect.m_eStat == eModifierStat.CampfireActions)
            {
                sDescription += Utils.getTranslation("dialogueEvent_campfireAP");
                sDescription = sDescription.Replace("{value0}", m_oEffect.getValueAsInt().ToString());
                // Removes the campfire AP placeholder together with its leading space.
                sDescription = sDescription.Replace(" {campfireAP}", "");
            }
            else
            {
                sDescription += m_oEffect.getText();
            }            
        }
        else if(m_eEventType == eEventType.GiveResource)
        {
            sDescription += string.Format("{0} {1}", getResourceAmount(), GameUtils.iconText(m_eItem));
        }
        else if (m_eEventType == eEventType.GiveRandomItem)
        {
            sDescription += Utils.getTranslation("dialogueEvent_randomItem");
        }

        sDescription += ")";

        return sDescription;
    }

    private int getResourceAmount()
    {
        int iValue = m_iResourceAmount;

        // Example: amount 2 with PerAdventurer and 3 adventurers returns 6. Any other event type
        // or amount type returns 2 unchanged.
        if (m_eEventType == eEventType.GiveResource && m_eAmountType == eAmountType.PerAdventurer)
        {
            iValue *= StateMachineSingleton<CombatManager>.Instance.getAdventurers().Count;
        }

        return iValue;
    }

    /// <summary>
    /// Labels and visibility map to event types. For example, GiveResource uses the amount and item
    /// fields, while ApplyEffect uses the entity and effect fields.
    /// </summary>
    private string getResourceLabel()
    {
        switch (m_eEventType)
        {
            case eEventType.GiveResource:
                return "Resource Amount";
            case eEventType.GainBlight:
                return "Blight";
            default:
                return "Value";
        }
    }

    private bool showResourceAmount()
    {
        if(m_eEventType == eEventType.GiveResource || m_eEventType == eEventType.GainBlight)
        {
            return true;
        }

        return false;
    }

    private bool showItem()
    {
        if (m_eEventType == eEventType.GiveResource || m_eEventType == eEventType.GiveAll)
        {
            return true;
        }

        return false;
    }

    private bool showGameEntity()
    {
        if (m_eEventType == eEventType.GainBlight || m_eEventType == eEventType.ApplyEffect)
        {
            return true;
        }

        return false;
    }

    private bool showEffect()
    {
        return m_eEventType == eEventType.ApplyEffect;
    }
}
