/*
 * Wraps a recruitable hero as an item. It can build its party character in either of two ways. It
 * can ask the recruit manager for a random character at m_iLevel, using the content entity that
 * matches m_oEntity's ID. It can also copy the character of an entity already in the scene. Both
 * paths fill m_oSavedChar and m_sAdventurerName. getSprite needs the entity, its hero and the
 * saved character all set, so one of these paths must run first; otherwise it logs an exception
 * and returns null.
 */
using System.Collections.Generic;
using UnityEngine;
public class Adventurer : Item
{
    public GameEntity m_oEntity;
    [SerializeField]
    private bool m_bIsPrimaryHero;
    [System.NonSerialized]
    public string m_sAdventurerName;
    [System.NonSerialized]
    public int m_iLevel;


    [System.NonSerialized]
    public PartyCharacterData m_oSavedChar; //the character ready for the party
    public List<Adventurer> m_aoFollowers = new List<Adventurer>();

    public PartyCharacterData createGameCharacter()
    {

        // The entity is fetched from ContentManager by m_oEntity's ID, so m_oEntity must already
        // be assigned before this call.
        m_oSavedChar =SceneSingleton<RecruitManager>.Instance.createRandomCharacter(SceneSingleton<ContentManager>.Instance.getEntity(m_oEntity.ID), m_bIsPrimaryHero,m_iLevel);
        // The same primary-hero flag passed to createRandomCharacter also marks the character as
        // part of the initial party.
        m_oSavedChar.m_bIsFromInitialParty = m_bIsPrimaryHero;
        m_sAdventurerName = m_oSavedChar.getName();


        return m_oSavedChar;
    }
    public eAdventurerClass getAdventurerClass()
    {
        return m_oEntity.m_oHero.m_eAdventurerClass;
    }
    public void copyFromScene(GameEntity _oEntityReference)
    {
        m_oSavedChar = _oEntityReference.m_oCharacter;
        m_oEntity= _oEntityReference;
        m_sAdventurerName = _oEntityReference.getName();


        // The portrait cached here in m_oSprite is not what getSprite returns; that method
        // rebuilds the portrait from m_oSavedChar on each call.
        m_oSprite =  _oEntityReference.m_oHero.getPortraitImage(_oEntityReference.m_oCharacter);

    }

    public override Sprite getSprite()
    {
        if (m_oEntity != null)
        {
            if (m_oEntity.m_oHero != null)
            {
                if (m_oSavedChar != null)
                {
                    return m_oEntity.m_oHero.getPortraitImage(m_oSavedChar);
                }
                else
                {
                    Debug.LogException(new System.Exception("no hay character saved puesto en la entitidad " + m_oEntity.name + " para el get.sprite del item"));
                }
            }
            else
            {
                Debug.LogException(new System.Exception("no hay hero puesto en la entitidad " + m_oEntity.name + " para el get.sprite del item"));
            }
        }
        else
        {
            Debug.LogException(new System.Exception("no hay entity para el get.sprite del item"));
        }
        return null;
    }
}
