/*
 * Holds one merged SpriteData together with what keeps it alive: weak references to each avatar
 * and sprite variant that uses it, and optional crystal, adventurer and follower party data.
 * tryAddReference records a new pair and refreshes the party data, and tryRemoveReference drops
 * one pair. purgeStaleReferences removes references to collected or destroyed avatars and, once a
 * run has started, party data that has left the party. It returns true when nothing is left, so
 * the owner can call onDestroy.
 */
using System;
using System.Collections.Generic;


namespace SpriteMerger {


public class SpriteMergerCacheEntry
{
    public readonly SpriteData m_oSpriteData;
    private CrystalEntryData? m_oCrystalEntryData;
    private AdventurerEntryData? m_oAdventurerData;
    private FollowerEntryData? m_oFollowerData;
    private readonly List<RegisteredReference> m_aoRegisteredReferences = new();


    public SpriteMergerCacheEntry(in SpriteData _oSpriteData)
    {
        m_oSpriteData = _oSpriteData;
    }

    public void onDestroy()
    {
        m_oSpriteData.onDestroy();
    }
    
    /// <summary>
    /// Builds a temporary reference and compares it with each stored one; a match needs the same
    /// variant and the same live avatar.
    /// </summary>
    public bool isRegistered(Avatar _oAvatar, int? _iSpriteVariantIdentifier)
    {
        RegisteredReference oRegisteredReference = new(_oAvatar, _iSpriteVariantIdentifier);
        return isRegistered(oRegisteredReference);
    }

    private bool isRegistered(in RegisteredReference _oRequestedReference)
    {
        foreach(RegisteredReference oRegisteredReference in m_aoRegisteredReferences)
        {
            if(_oRequestedReference.equals(oRegisteredReference))
            {
                return true;
            }
        }
        return false;
    }

    public void tryAddReference(Avatar _oAvatar, int? _iSpriteVariantIdentifier, GameEntity _oGameEntity)
    {
        // Duplicates are ignored, and in that case the party data is not refreshed either.
        if(!isRegistered(_oAvatar, _iSpriteVariantIdentifier))
        {
            m_aoRegisteredReferences.Add(new RegisteredReference(_oAvatar, _iSpriteVariantIdentifier));
            updatePersistentData(_oGameEntity);
        }
    }

    public void tryRemoveReference(Avatar _oAvatar, int? _iSpriteVariantIdentifier)
    {
        int? iIndex = null;
        RegisteredReference oRegisteredReference = new(_oAvatar, _iSpriteVariantIdentifier);
        // The loop stops at the first match, so at most one stored reference is removed; nothing
        // happens when none matches.
        for(int iCount = m_aoRegisteredReferences.Count, i = 0; iIndex == null && i < iCount; ++i)
        {
            RegisteredReference oReference = m_aoRegisteredReferences[i];
            if(oRegisteredReference.equals(oReference))
            {
                iIndex = i;
            }
        }
        if(iIndex != null)
        {
            m_aoRegisteredReferences.RemoveAt((int)iIndex);
        }
    }

    public bool purgeStaleReferences()
    {
        // Walks backwards so that RemoveAt does not shift entries still to be checked.
        for(int i = m_aoRegisteredReferences.Count-1; i >= 0; --i)
        {
            if(!m_aoRegisteredReferences[i].isValid())
            {
                m_aoRegisteredReferences.RemoveAt(i);
            }
        }

        // Outside a started run, party data is kept as it is.
        if(DataManager.SaveDataRun != null && DataManager.SaveDataRun.m_bRunStarted)
        {
            m_oCrystalEntryData = (m_oCrystalEntryData?.isInParty() ?? false) ? m_oCrystalEntryData : null;
            m_oAdventurerData = (m_oAdventurerData?.isInParty() ?? false) ? m_oAdventurerData : null;
            m_oFollowerData = (m_oFollowerData?.isInParty() ?? false) ? m_oFollowerData : null;
        }

        return !m_oCrystalEntryData.HasValue && !m_oAdventurerData.HasValue && !m_oFollowerData.HasValue && (m_aoRegisteredReferences.Count == 0);
    }

    public void updatePersistentData(GameEntity _oGameEntity)
    {
        // A null entity changes nothing; otherwise only the field for the entity's kind is
        // overwritten.
        if(_oGameEntity != null)
        {
            if(_oGameEntity.isCrystal())
            {
                m_oCrystalEntryData = CrystalEntryData.createIfPartyCrystal(_oGameEntity);
            }
            else if(_oGameEntity.isFollower())
            {
                m_oFollowerData = FollowerEntryData.createIfPartyFollower(_oGameEntity);
            }
            else
            {
                m_oAdventurerData = AdventurerEntryData.createIfPartyAdventurer(_oGameEntity);
            }
        }
    }

    private readonly struct RegisteredReference
    {
        /// <summary>
        /// Weak, so a registration alone does not keep an avatar alive; isValid also treats a
        /// destroyed Unity object as gone.
        /// </summary>
        private readonly WeakReference<Avatar> m_oAvatar;
        private readonly int? m_iSpriteVariantIdentifier;

        public RegisteredReference(Avatar _oAvatar, int? _iSpriteVariantIdentifier)
        {
            m_oAvatar = new(_oAvatar);
            m_iSpriteVariantIdentifier = _iSpriteVariantIdentifier;
        }

        public bool isValid()
        {
            return m_oAvatar.TryGetTarget(out Avatar oAvatar) && !oAvatar.isNullOrDestroyed();
        }

        /// <summary>
        /// A null variant equals only another null variant, and two references never match once
        /// either avatar has been collected.
        /// </summary>
        public bool equals(in RegisteredReference _oOther)
        {
            return (m_iSpriteVariantIdentifier == _oOther.m_iSpriteVariantIdentifier)
                && m_oAvatar.TryGetTarget(out Avatar oAvatar)
                && _oOther.m_oAvatar.TryGetTarget(out Avatar oOtherAvatar)
                && (oAvatar == oOtherAvatar);
        }
    }
}
}
