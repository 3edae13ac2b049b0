/*
 * Builds an avatar's look from equipment by instantiating each item's visual under a part root,
 * keeping one visual per part, and recording the item ID at the part's index in the visual save
 * data. After each change it reapplies the stored layer and rendering mask and the facing, and can
 * merge the sprites through a SpriteMerger on the same object. A merge asked for while the object
 * is inactive is deferred through a pending flag and retried in OnEnable. It also measures sprite
 * bounds and stops animators, particles and visual effects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

public class Avatar : VisualEntity
{
    public Transform m_oUnflipRoot;
    public Transform m_oFXsWithMovementRoot;
    public Transform m_oBodyRoot;
    public Transform m_oHeadRoot;
    public Transform m_oRobesRoot;
    public Transform m_oWeaponRoot;
    public SpriteRenderer m_oEmitterSprite;

    /// <summary>
    /// Holds one instantiated visual per part, so equipping a part again replaces its earlier
    /// visual.
    /// </summary>
    private readonly Dictionary<eAvatarPart, GameObject> m_dEquippedVisuals = new Dictionary<eAvatarPart, GameObject>();
    /// <summary>
    /// Stays null until setLayers runs, and until then updateLayers does nothing.
    /// </summary>
    private int? m_iLayer;
    private uint? m_uRenderingLayerMask;
    /// <summary>
    /// Set when a merge was asked for while inactive, so that OnEnable can run it later.
    /// </summary>
    private bool m_bMergePending;

    /// <summary>
    /// Looked up on each access and null when no merger is attached.
    /// </summary>
    private SpriteMerger.SpriteMerger Merger => GetComponent<SpriteMerger.SpriteMerger>();

    public Transform getPartRoot(eAvatarPart _ePart)
    {
        // The weapon goes under the weapon root and every other part goes under the robes root. If
        // that root is unassigned, the avatar's own transform is used.
        Transform l_oRoot = _ePart == eAvatarPart.WEAPON ? m_oWeaponRoot : m_oRobesRoot;
        return l_oRoot != null ? l_oRoot : transform;
    }

    public void equipItem(eAvatarPart _ePart, Equipment _oItem, PartyCharacterData _oCharacter = null, bool bTryMerge = true)
    {
        if (m_dEquippedVisuals.TryGetValue(_ePart, out GameObject l_oPrevious) && l_oPrevious != null)
        {
            // Destroy only takes effect at the end of the frame, so the old visual is deactivated
            // first to hide it at once.
            l_oPrevious.SetActive(false);
            Destroy(l_oPrevious);
        }
        // The entry is removed even when the new item is null, so equipping null clears the part.
        m_dEquippedVisuals.Remove(_ePart);
        if (_oItem != null && _oItem.m_oVisual != null)
        {
            GameObject l_oVisual = Instantiate(_oItem.m_oVisual, getPartRoot(_ePart));
            l_oVisual.transform.localPosition = Vector3.zero;
            l_oVisual.transform.localRotation = Quaternion.identity;
            m_dEquippedVisuals[_ePart] = l_oVisual;
        }
        if (m_oLastVisualSaveData == null)
            m_oLastVisualSaveData = new SaveData();
        // Pads the list with nulls until the part's index exists; for example, a count of 1 and a
        // part value of 3 adds three nulls.
        while (m_oLastVisualSaveData.m_asEquipment.Count <= (int)_ePart)
            m_oLastVisualSaveData.m_asEquipment.Add(null);
        m_oLastVisualSaveData.m_asEquipment[(int)_ePart] = _oItem != null ? _oItem.ID : null;
        if (_oCharacter != null)
            _oCharacter.m_oAvatarSaveData = m_oLastVisualSaveData;
        // Gives the new visual's renderers the stored layer and mask.
        updateLayers();
        updateFacing(m_bFacingRight);
        if (bTryMerge)
            tryMergeSprite(GetComponentInParent<GameEntity>());
    }

    public void updateVisuals(bool _bTryMergeSprites)
    {
        if (m_oLastVisualSaveData != null)
            setData(m_oLastVisualSaveData);
        updateLayers();
        if (_bTryMergeSprites)
            tryMergeSprite(GetComponentInParent<GameEntity>());
    }

    public void setLayers(int _iLayer, uint _uRenderingLayerMask = 1u)
    {
        m_iLayer = _iLayer;
        m_uRenderingLayerMask = _uRenderingLayerMask;
        updateLayers();
    }

    public void updateLayers()
    {
        if (m_iLayer == null)
            return;
        GameUtils.setLayer(transform, m_iLayer.Value);
        foreach (Renderer l_oRenderer in GetComponentsInChildren<Renderer>(true))
            l_oRenderer.renderingLayerMask = m_uRenderingLayerMask ?? 1u;
    }

    public void tryMergeSprite(GameEntity _oGameEntity = null, bool _bMergeEvenIfDisabled = false, bool _bReactivateDisabledPartsRenderers = false)
    {
        SpriteMerger.SpriteMerger l_oMerger = Merger;
        // With no merger, or with merging off, this returns without setting the pending flag.
        if (l_oMerger == null || !l_oMerger.Merge)
            return;
        if (!gameObject.activeInHierarchy && !_bMergeEvenIfDisabled)
        {
            m_bMergePending = true;
            return;
        }
        m_bMergePending = false;
        if (_bReactivateDisabledPartsRenderers)
            l_oMerger.unmerge();
        l_oMerger.updateMergedSprite(_oGameEntity != null ? _oGameEntity : GetComponentInParent<GameEntity>(), this);
    }

    /// <summary>
    /// Unlike tryMergeSprite, this always unmerges first, ignores whether the object is active and
    /// leaves the pending flag alone.
    /// </summary>
    public void updateMergedSprite(GameEntity _oGameEntity)
    {
        SpriteMerger.SpriteMerger l_oMerger = Merger;
        if (l_oMerger != null && l_oMerger.Merge)
        {
            l_oMerger.unmerge();
            l_oMerger.updateMergedSprite(_oGameEntity, this);
        }
    }

    private void OnEnable()
    {
        if (m_bMergePending)
            tryMergeSprite();
    }

    public Bounds? getBounds()
    {
        SpriteMerger.SpriteMerger l_oMerger = Merger;
        SpriteRenderer l_oMerged = l_oMerger != null ? l_oMerger.MergedSprite : null;
        // Leaves out the merged sprite and anything under the FX root, so the bounds come from the
        // individual part renderers.
        return getSpriteBounds(this, r => r != l_oMerged && (m_oFXsWithMovementRoot == null || !r.transform.IsChildOf(m_oFXsWithMovementRoot)));
    }

    /// <summary>
    /// Utils.stopAll gets a test for a running animator and the action that disables it.
    /// </summary>
    public List<Animator> stopAnimation()
    {
        return Utils.stopAll<Animator>(this, a => a.enabled, a => a.enabled = false);
    }

    public List<ParticleSystem> stopParticles()
    {
        return Utils.stopAll<ParticleSystem>(this, p => p.isPlaying, p => p.Stop());
    }

    public List<VisualEffect> stopVisualEffects()
    {
        return Utils.stopAll<VisualEffect>(this, v => v.enabled, v => v.enabled = false);
    }
}
