/*
 * Owns one instantiated Avatar together with a cache of up to ten Equipment instances created
 * under it. Re-equipping a recently used item reuses its instance instead of instantiating it
 * again. When the cache is full, adding another instance disposes the least recently accessed
 * entry, destroying its GameObject. Dispose destroys all cached equipment and then the avatar's
 * GameObject.
 */
using System;
using UnityEngine;

/// Contains the logic for caching instantiated Avatars
public sealed class AvatarCacheEntry : IDisposable
{
    public readonly Avatar m_oAvatar;
    /// <summary>
    /// Keyed by the Item reference passed to equip, so each distinct item gets at most one cached
    /// instance.
    /// </summary>
    CompendiumCache<Item, EquipmentCacheEntry> EquipmentCache = new(m_ikEquipmentCacheSize);
    private const int m_ikEquipmentCacheSize = 10;


    public AvatarCacheEntry(Avatar _oAvatar)
    {
        m_oAvatar = _oAvatar;
    }
    public void Dispose()
    {
        EquipmentCache.Dispose();
        if (!Utils.isNullOrDestroyed(m_oAvatar))
        {
            Utils.destroy(m_oAvatar.gameObject, bPlayUpdateDebugErrors: false);
        }
    }
    public void equip(Item _oItem, bool _bTryMergeSprites)
    {
        // Only Weapon and Robes items map to an avatar part. Any other type leaves oPart null, and
        // oPart.Value throws below.
        eAvatarPart? oPart = _oItem.m_iType switch
        {
            emItem.Weapon => eAvatarPart.WEAPON,
            emItem.Robes => eAvatarPart.ROBES,
            _ => null
        };

        Equipment oInstance;
        if (EquipmentCache.tryGet(_oItem, out EquipmentCacheEntry oCacheEntry))
        {
            oInstance = oCacheEntry.m_oEquipment;
        }
        else
        {
            // The new instance is parented under the avatar. Adding it may evict and destroy the
            // oldest cached equipment instance.
            oInstance = UnityEngine.Object.Instantiate(_oItem, m_oAvatar.gameObject.transform) as Equipment;
            EquipmentCache.add(_oItem, new EquipmentCacheEntry(oInstance));
        }
        m_oAvatar.equipItem(oPart.Value, oInstance, bTryMerge: _bTryMergeSprites);
    }

    // Entry in the cache that contains both the logic for controlling the lifetime of the object
    // as well as associated data.
    private readonly struct EquipmentCacheEntry : IDisposable
    {
        public readonly Equipment m_oEquipment;
        public EquipmentCacheEntry(Equipment _oEquipment)
        {
            m_oEquipment = _oEquipment;
        }
        /// <summary>
        /// Destroys the equipment's GameObject unless it is already null or destroyed.
        /// </summary>
        public void Dispose()
        {
            if (!Utils.isNullOrDestroyed(m_oEquipment))
            {
                Utils.destroy(m_oEquipment.gameObject, bPlayUpdateDebugErrors: false);
            }
        }
    }
}
