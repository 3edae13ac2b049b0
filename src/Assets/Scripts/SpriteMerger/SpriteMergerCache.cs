/*
 * Renders an avatar's sprite renderers off-screen into a square render target and copies the
 * covered region into new diffuse textures, plus normal and emissive textures when present,
 * packaged as SpriteData. It also keeps cache entries keyed by AvatarVariantIdentifier.
 * createMergedSpriteData first resets the merger's transforms, facing, layer, materials and
 * animation, and picks a power-of-two target size. It then either renders once through the MRT
 * camera and render feature or, above the MRT limit, renders one pass per map through the
 * sequential camera, and finally restores that state. Entries are freed through
 * purgeUnreferencedSpriteData, which asks each entry whether anything still holds it, or all at
 * once through reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using Debug = UnityEngine.Debug;


namespace SpriteMerger {


public class SpriteMergerCache : SceneSingleton<SpriteMergerCache>
{
    /// <summary>
    /// Camera and materials for the per-map passes used when the target size is above the MRT
    /// limit; the normal and emissive materials replace the renderers' materials in
    /// createCollapsedTexture.
    /// </summary>
    [Header("Sequential")]
    [SerializeField] private Camera m_oCameraSequential;
    [SerializeField] private Material m_oNormalMaterial;
    [SerializeField] private Material m_oEmissiveMaterial;

    /// <summary>
    /// Camera, per-combination merge materials and render feature for the single multi-target pass;
    /// getSpriteRendererMaterial picks a renderer's material from its overlay, normal and emissive
    /// flags.
    /// </summary>
    [Header("MRT")]
    [SerializeField] private Camera m_oCameraMRT;
    [SerializeField] private Material m_oSpriteMergerDifusseMaterial;
    [SerializeField] private Material m_oSpriteMergerDifusseColorMaterial;
    [SerializeField] private Material m_oSpriteMergerDifusseColorNormalMaterial;
    [SerializeField] private Material m_oSpriteMergerDifusseColorNormalEmissiveMaterial;
    [SerializeField] private Material m_oSpriteMergerDifusseNormalMaterial;
    [SerializeField] private Material m_oSpriteMergerDifusseNormalEmissiveMaterial;
    [SerializeField] private SpriteMergerLegacyScriptableRenderFeature m_oSpriteMergerScriptableRenderFeature;

    /// <summary>
    /// Bounds for the side of the square render target; getRenderTextureSize rounds up to a power
    /// of two and clamps into this range, so the size is 1024, 2048 or 4096.
    /// </summary>
    private const int m_kiMinRenderTextureSize = 1024;
    private const int m_kiMaxRenderTextureSize = 4096;
    private const int m_ikMaxTextureSizeForMRT = 2048; // Beyond this threshold, we lose enough precision that MRT transfer artifacts are too visible
    /// <summary>
    /// One entry per avatar variant; entries are destroyed through onDestroy before they are
    /// removed.
    /// </summary>
    private readonly Dictionary<AvatarVariantIdentifier, SpriteMergerCacheEntry> m_doSpriteData = new();
    private int m_iSpriteMergerLayerMask;
    /// <summary>
    /// Shader property IDs resolved once in Awake and used when filling the overlay property
    /// blocks.
    /// </summary>
    private int m_iColorSpriteUVOffsetNameId;
    private int m_iColor1NameId;
    private int m_iColor2NameId;
    private int m_iColor3NameId;
    private int m_iColorSkinNameId;


    /// <summary>
    /// Runs the singleton setup first, then resolves the overlay shader property names so
    /// setSpriteMergerMaterials can set them by ID.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_iColorSpriteUVOffsetNameId = Shader.PropertyToID("_ColorSpriteUVOffset");
        m_iColor1NameId = Shader.PropertyToID("_COLOR_1");
        m_iColor2NameId = Shader.PropertyToID("_COLOR_2");
        m_iColor3NameId = Shader.PropertyToID("_COLOR_3");
        m_iColorSkinNameId = Shader.PropertyToID("_COLOR_SKIN");
    }

    /// <summary>
    /// Calls onDestroy on every entry before clearing, because clearing the dictionary alone does
    /// not call it.
    /// </summary>
    public void reset()
    {
        foreach(SpriteMergerCacheEntry oCacheEntry in m_doSpriteData.Values)
        {
            oCacheEntry.onDestroy();
        }
        m_doSpriteData.Clear();
    }

    public void purgeUnreferencedSpriteData()
    {
        // Iterates over a copy of the keys because destroySpriteData removes from the dictionary,
        // which would break a live enumeration.
        foreach(AvatarVariantIdentifier oAvatarAndVariantIndex in m_doSpriteData.Keys.ToArray())
        {
            // purgeStaleReferences both prunes the entry and returns true when nothing references
            // it any more.
            if(m_doSpriteData[oAvatarAndVariantIndex].purgeStaleReferences())
            {
                destroySpriteData(oAvatarAndVariantIndex);
            }
        }
    }

    /// <summary>
    /// Unknown identifiers are ignored; otherwise the entry is destroyed before it is removed.
    /// </summary>
    private void destroySpriteData(AvatarVariantIdentifier _oAvatarVariantIdentifier)
    {
        if(!m_doSpriteData.TryGetValue(_oAvatarVariantIdentifier, out SpriteMergerCacheEntry oSpriteMergerCacheEntry))
        {
            return;
        }
        oSpriteMergerCacheEntry.onDestroy();
        _ = m_doSpriteData.Remove(_oAvatarVariantIdentifier);
    }

    /// <summary>
    /// Linear search returning the first entry that has this avatar and variant registered; a null
    /// variant only matches references registered with null. Returns (null, null) when no entry has
    /// it.
    /// </summary>
    private (AvatarVariantIdentifier, SpriteMergerCacheEntry) findPreviousIdentifier(Avatar _oAvatar, int? _iSpriteVariantIndex)
    {
        foreach(var kvp in m_doSpriteData)
        {
            var (oAvatarVariantIdentifier, oSpriteMergerCacheEntry) = kvp;
            if(oSpriteMergerCacheEntry.isRegistered(_oAvatar, _iSpriteVariantIndex))
            {
                return (oAvatarVariantIdentifier, oSpriteMergerCacheEntry);
            }
        }
        return (null, null);
    }

    /// <summary>
    /// The SpriteData is destroyed into the SpriteMergerCacheEntry object which also stores data that we don't want to be lost when the avatar is disabled.
    /// </summary>
    private SpriteData createMergedSpriteData(SpriteMerger _oSpriteMerger, GameEntity _oGameEntity, Avatar _oAvatar, List<SpriteRenderer> _aoBaseRenderers, List<SpriteRenderer> _aoOverlayRenderers)
    {
        // When the entity faces left, it is turned right for the capture and turned back
        // afterwards; a null entity skips this.
        bool bInvertFacingDirection = false;
        if(_oGameEntity != null)
        {
            // Only invert if not already facing right
            EVisual oVisual = _oGameEntity.m_oVisual;
            bInvertFacingDirection = !oVisual.isFacingRight();
            if(bInvertFacingDirection)
            {
                oVisual.setFacingRightOrLeft(true);
            }
        }

        // Animation, particles and visual effects are stopped so the capture is of one still pose;
        // the returned lists are restarted after rendering.
        List<Animator> aoAnimators = _oAvatar.stopAnimation();
        List<ParticleSystem> aoParticles = _oAvatar.stopParticles();
        List<UnityEngine.VFX.VisualEffect> aoVisualEffects = _oAvatar.stopVisualEffects();
        Transform oSpriteMergerTransform = _oSpriteMerger.transform;
        // The merger is detached keeping its local values, and the root is reset to identity, so
        // the capture does not depend on where the avatar sits; all of this is restored after the
        // render.
        Transform oSpriteMergerParentBackup = oSpriteMergerTransform.parent;
        oSpriteMergerTransform.SetParent(null, false);
        GameObject oRoot = _oSpriteMerger.Root;
        Transform oRootTransform = oRoot.transform;
        Vector3 v3RootPositionBackup = oRootTransform.localPosition;
        Quaternion qRootRotationBackup = oRootTransform.localRotation;
        Vector3 v3RootScaleBackup = oRootTransform.localScale;
        oRootTransform.localPosition = Vector3.zero;
        oRootTransform.localRotation = Quaternion.identity;
        oRootTransform.localScale = Vector3.one;
        // The first base renderer's sprite sets the pixels per unit for the whole merge, so the
        // base list must not be empty.
        SpriteRenderer oFirstRenderer = _aoBaseRenderers[0];
        float fPixelsPerUnit = oFirstRenderer.sprite.pixelsPerUnit;
        // These bounds are taken before the rescale and only choose the target size.
        Bounds oCombinedBoundsPixel = _oAvatar.getBounds()!.Value;
        int iRenderTextureSize = getRenderTextureSize(oCombinedBoundsPixel, _oSpriteMerger.MinimumBlankPixelsAroundSprite, fPixelsPerUnit);
        // Scale that makes one sprite texel cover one target pixel, since the camera spans 2 *
        // orthographicSize units over iRenderTextureSize pixels. E.g. orthographic size 5, a 1024
        // target and 100 pixels per unit give 102.4 target pixels per unit, so the scale is 100 /
        // 102.4 ≈ 0.977.
        float fDesiredPixelsPerUnit = fPixelsPerUnit / (iRenderTextureSize / (2f * m_oCameraMRT.orthographicSize));
        Vector3 v3SpriteMergerScaleBackup = oSpriteMergerTransform.localScale;
        oSpriteMergerTransform.localScale = new Vector3(fDesiredPixelsPerUnit, fDesiredPixelsPerUnit, 1f);
        // Bounds are measured again after the rescale, then grown by the blank border on both
        // sides, converted from pixels to units; camera placement, copy region and pivot all use
        // these.
        Bounds oCombinedBounds = _oAvatar.getBounds()!.Value;
        float fSpriteBorderSize = (float)_oSpriteMerger.MinimumBlankPixelsAroundSprite * 2f / fPixelsPerUnit;
        oCombinedBounds = new Bounds(oCombinedBounds.center, oCombinedBounds.size + new Vector3(fSpriteBorderSize, fSpriteBorderSize));
        // Both cameras sit one unit in front of the bounds centre, so the centre lands in the
        // middle of the square target.
        m_oCameraMRT.transform.position = oCombinedBounds.center + new Vector3(0, 0, -1);
        m_oCameraSequential.transform.position = oCombinedBounds.center + new Vector3(0, 0, -1);
        Vector2Int v2SizeInPixels = getTextureSize(oCombinedBounds, iRenderTextureSize);
        Vector2Int v2StartOffsetInPixels = getTextureBottomRight(oCombinedBounds, iRenderTextureSize);
        // Shared diffuse target, released after whichever path has copied out of it.
        RenderTexture oRenderTexture = RenderTexture.GetTemporary(iRenderTextureSize, iRenderTextureSize, 0, GraphicsFormat.B8G8R8A8_UNorm);
        int iPreviousLayer = oRoot.layer;
        // The hierarchy moves onto the merge-cache layer for the capture and back afterwards.
        // Overlay renderers are hidden, and their colours and UV offset go to the base renderers
        // in setSpriteMergerMaterials.
        GameUtils.setLayer(oRoot.transform, Layers.ms_iLayerUI_SpriteMergeCache);
        setRenderersEnabled(_aoOverlayRenderers, false);
        
        (bool bHasNormalTextures, bool bHasEmissiveTextures) = getHasNormalAndEmissiveTextures(_aoBaseRenderers, out List<bool> abNormalTextures, out List<bool> abEmissiveTextures);
        // Materials are saved before any merge material is assigned and are restored by index
        // after rendering.
        List<Material> aoMaterialsBackup = getMaterials(_aoBaseRenderers);

        // When UseFullRect is false, the diffuse is read back to the CPU with ReadPixels; when
        // true, it is copied on the GPU only.
        bool bUseFullRect = _oSpriteMerger.UseFullRect;
        Texture2D oTexture;
        Texture2D oNormalTexture;
        Texture2D oEmissiveTexture;
        // Up to 2048, one render through the MRT camera writes diffuse, normal and emissive at
        // once; larger targets use one sequential pass per map.
        if(iRenderTextureSize <= m_ikMaxTextureSizeForMRT)
        {
            // MRT version
            setSpriteMergerMaterials(_aoBaseRenderers, _aoOverlayRenderers, abNormalTextures, abEmissiveTextures);
            // Normal and emissive targets are allocated only if at least one base renderer has
            // that secondary texture; otherwise the render feature receives null.
            RenderTexture oNormalRenderTexture = bHasNormalTextures ? RenderTexture.GetTemporary(iRenderTextureSize, iRenderTextureSize, 0, GraphicsFormat.B8G8R8A8_UNorm) : null;
            RenderTexture oEmissiveRenderTexture = bHasEmissiveTextures ? RenderTexture.GetTemporary(iRenderTextureSize, iRenderTextureSize, 0, GraphicsFormat.B8G8R8A8_UNorm) : null;
            m_oSpriteMergerScriptableRenderFeature.setup(oRenderTexture, oNormalRenderTexture, oEmissiveRenderTexture);
            // The camera's own target is swapped in for the render and restored right after.
            RenderTexture oCameraMRTPreviousRenderTexture = m_oCameraMRT.targetTexture;
            m_oCameraMRT.targetTexture = oRenderTexture;
            m_oCameraMRT.Render();
            m_oCameraMRT.targetTexture = oCameraMRTPreviousRenderTexture;
            // In this path, the normal and emissive copies use the same CPU read-back choice as
            // the diffuse.
            oTexture = toTexture2D(oRenderTexture, v2StartOffsetInPixels, v2SizeInPixels, !bUseFullRect);
            oNormalTexture = bHasNormalTextures ? toTexture2D(oNormalRenderTexture, v2StartOffsetInPixels, v2SizeInPixels, !bUseFullRect) : null;
            oEmissiveTexture = bHasEmissiveTextures ? toTexture2D(oEmissiveRenderTexture, v2StartOffsetInPixels, v2SizeInPixels, !bUseFullRect) : null;
            if(oNormalRenderTexture != null)
            {
                RenderTexture.ReleaseTemporary(oNormalRenderTexture);
            }
            if(oEmissiveRenderTexture != null)
            {
                RenderTexture.ReleaseTemporary(oEmissiveRenderTexture);
            }
        }
        else
        {
            // Sequential version
            RenderTexture oPrevious = m_oCameraSequential.targetTexture;
            m_oCameraSequential.targetTexture = oRenderTexture;
            // Every pass renders into the same target, so each texture is copied out before the
            // next pass overwrites it. The diffuse comes first because the collapsed passes
            // replace materials and hide renderers without that map.
            oTexture = createDiffuseTexture(oRenderTexture, _aoBaseRenderers, _aoOverlayRenderers, Utils.posXY(oSpriteMergerTransform), oCombinedBounds, v2StartOffsetInPixels, v2SizeInPixels, fPixelsPerUnit, bUseFullRect);
            oNormalTexture = bHasNormalTextures ? createCollapsedTexture(oRenderTexture, _aoBaseRenderers, abNormalTextures, m_oNormalMaterial, v2StartOffsetInPixels, v2SizeInPixels) : null;
            oEmissiveTexture = bHasEmissiveTextures ? createCollapsedTexture(oRenderTexture, _aoBaseRenderers, abEmissiveTextures, m_oEmissiveMaterial, v2StartOffsetInPixels, v2SizeInPixels) : null;
            m_oCameraSequential.targetTexture = oPrevious;
        }
        RenderTexture.ReleaseTemporary(oRenderTexture);

        // Original materials go back by index, in the same order getMaterials saved them.
        setMaterials(_aoBaseRenderers, aoMaterialsBackup);
        setRenderersEnabled(_aoBaseRenderers, false); // Hide avatar so we don't see it for 1 frame due to it being reactivated on the Post Process
        oRootTransform.localPosition = v3RootPositionBackup;
        oRootTransform.localRotation = qRootRotationBackup;
        oRootTransform.localScale = v3RootScaleBackup;
        GameUtils.setLayer(oRoot.transform, iPreviousLayer);
        oSpriteMergerTransform.localScale = v3SpriteMergerScaleBackup;
        oSpriteMergerTransform.SetParent(oSpriteMergerParentBackup, false);
        if (bInvertFacingDirection)
        {
            _oGameEntity!.m_oVisual.setFacingRightOrLeft(false);
        }

        // Everything stopped before the capture restarts: animators are re-enabled, particles
        // played and visual effects re-enabled.
        foreach(Animator oAnimator in aoAnimators)
        {
            oAnimator.enabled = true;
        }
        foreach(ParticleSystem oParticles in aoParticles)
        {
            oParticles.Play();
        }
        foreach(var oVisualEffect in aoVisualEffects)
        {
            oVisualEffect.enabled = true;
        }
        // The rect covers the whole copied region, and the pivot places the point where x and y
        // are zero inside it.
        Vector2 v2Pivot = getPivot(oCombinedBounds.size, oCombinedBounds.min);
        return new SpriteData(oTexture, oNormalTexture, oEmissiveTexture, new Rect(0, 0, v2SizeInPixels.x, v2SizeInPixels.y), v2Pivot, fPixelsPerUnit);
    }

    /// <summary>
    /// Returns the normalized position of the coordinate origin within a box of this size whose
    /// minimum corner is _v2BottomRight. E.g. size (4, 5) and corner (-2, -0.5) give a pivot of
    /// (0.5, 0.1).
    /// </summary>
    private static Vector2 getPivot(Vector2 _v2Size, Vector2 _v2BottomRight)
    {
        return new Vector2(-_v2BottomRight.x / _v2Size.x, -_v2BottomRight.y / _v2Size.y);
    }

    private static void setRenderersEnabled(List<SpriteRenderer> _aoRendereres, bool _bValue)
    {
        foreach(SpriteRenderer oRenderer in _aoRendereres)
        {
            oRenderer.enabled = _bValue;
        }
    }

    /// <summary>
    /// Builds flag lists parallel to _aoRenderers, true where the sprite's _NormalMap or
    /// _EmissiveMap secondary texture is set, and returns whether any renderer has each map.
    /// </summary>
    private static (bool, bool) getHasNormalAndEmissiveTextures(List<SpriteRenderer> _aoRenderers, out List<bool> _abNormalTextures, out List<bool> _abEmissiveTextures)
    {
        int iRendererCount = _aoRenderers.Count;
        bool bHasNormals = false;
        bool bHasEmissive = false;
        _abNormalTextures = new List<bool>(iRendererCount);
        _abEmissiveTextures = new List<bool>(iRendererCount);
        foreach(SpriteRenderer oRenderer in _aoRenderers)
        {
            // At most two secondary textures are read per sprite; GetSecondaryTextures returns how
            // many it filled, and only that many are scanned.
            SecondarySpriteTexture[] aoSecondarySpriteTexture = new SecondarySpriteTexture[2];
            int iSecondaryTexturesCount = oRenderer.sprite.GetSecondaryTextures(aoSecondarySpriteTexture);
            bool bHasThisNormals = false;
            bool bHasThisEmissive = false;
            foreach(ref readonly SecondarySpriteTexture oSecondarySpriteTexture in aoSecondarySpriteTexture.AsSpan(0 , iSecondaryTexturesCount))
            {
                switch(oSecondarySpriteTexture.name)
                {
                    case "_NormalMap": bHasThisNormals = (oSecondarySpriteTexture.texture != null); break;
                    case "_EmissiveMap": bHasThisEmissive = (oSecondarySpriteTexture.texture != null); break;
                }
            }
            _abNormalTextures.Add(bHasThisNormals);
            _abEmissiveTextures.Add(bHasThisEmissive);
            bHasNormals |= bHasThisNormals;
            bHasEmissive |= bHasThisEmissive;
        }
        return (bHasNormals, bHasEmissive);
    }

    private static List<Material> getMaterials(List<SpriteRenderer> _aoRenderers)
    {
        List<Material> aoMaterials = new(_aoRenderers.Count);
        foreach(SpriteRenderer oRenderer in _aoRenderers)
        {
            aoMaterials.Add(oRenderer.material);
        }
        return aoMaterials;
    }

    /// <summary>
    /// _aoMaterials must have at least as many entries as there are renderers, in the order
    /// getMaterials produced.
    /// </summary>
    private static void setMaterials(List<SpriteRenderer> _aoRenderers, List<Material> _aoMaterials)
    {
        for(int iCount = _aoRenderers.Count, i = 0; i < iCount; ++i)
        {
            _aoRenderers[i].material = _aoMaterials[i];
        }
    }

    /// <summary>
    /// Converts the bounds' size from units to target pixels as size / (2 * orthographicSize) *
    /// target size, rounded. E.g. 4 units, orthographic size 5 and a 1024 target give 409.6,
    /// rounded to 410.
    /// </summary>
    private Vector2Int getTextureSize(in Bounds _oEntityBounds, int _iRenderTextureSize)
    {
        float fCameraSize = m_oCameraMRT.orthographicSize;
        Vector2 v2TopRight = ((Vector2)_oEntityBounds.size) / fCameraSize * _iRenderTextureSize * 0.5f;
        return new Vector2Int(Mathf.RoundToInt(v2TopRight.x), Mathf.RoundToInt(v2TopRight.y));
    }

    /// <summary>
    /// Pixel position of the bounds' minimum corner in the target. E.g. a width of 4 centred on the
    /// camera with orthographic size 5 gives (-2 / 10 + 0.5) * 1024 = 307.2, rounded to 307.
    /// </summary>
    private Vector2Int getTextureBottomRight(in Bounds _oEntityBounds, int _iRenderTextureSize)
    {
        float fCameraSize = m_oCameraMRT.orthographicSize;
        Vector2 v2EntityCenter = _oEntityBounds.center;
        Vector2 v2BottomRight = getPositionInRenderTargetSpaceNormalized(_oEntityBounds.min.xy(), v2EntityCenter, fCameraSize) * _iRenderTextureSize;
        return new Vector2Int(Mathf.RoundToInt(v2BottomRight.x), Mathf.RoundToInt(v2BottomRight.y));
    }

    /// <summary>
    /// Takes the larger side in sprite pixels plus the border on both sides, rounds up to the next
    /// power of two and clamps to 1024–4096. E.g. 1500 pixels with an 8-pixel border give 1516 and
    /// log2 ≈ 10.57, so the size is 2^11 = 2048 and the MRT path is used; 2500 pixels would give
    /// 4096 and the sequential path.
    /// </summary>
    private static int getRenderTextureSize(in Bounds _oEntityBounds, uint _iBorderSize, float _fPixelsPerUnit)
    {
        Vector2 v2SizeInPixels = _oEntityBounds.size * _fPixelsPerUnit;
        Vector2Int v2SizeInPixelsAsInt = new(Mathf.RoundToInt(v2SizeInPixels.x), Mathf.RoundToInt(v2SizeInPixels.y));
        int iRenderTexturePowerOfTwo = Mathf.CeilToInt(Mathf.Log(Mathf.Max(v2SizeInPixelsAsInt.x, v2SizeInPixelsAsInt.y) + (2 * _iBorderSize), 2));
        int iRenderTextureSize = Math.Clamp(1 << iRenderTexturePowerOfTwo, m_kiMinRenderTextureSize, m_kiMaxRenderTextureSize);
        return iRenderTextureSize;
    }

    // ==============================
    // Sequential version
    private Texture2D createDiffuseTexture(RenderTexture _oRenderTexture, List<SpriteRenderer> _aoRenderers, List<SpriteRenderer> _aoOverlayRenderers, Vector2 _v2EntityPosition, in Bounds _oEntityBounds, Vector2Int _v2BottomRightInPixels, Vector2Int _v2SizeInPixels, float _fPixelsPerUnit, bool _bUseFullRect)
    {
        // No normal or emissive flags are passed, so each renderer gets the diffuse or
        // diffuse-colour material.
        setSpriteMergerMaterials(_aoRenderers, _aoOverlayRenderers);
        m_oCameraSequential.Render();
        Texture2D oDiffuseTexture = toTexture2D(_oRenderTexture, _v2BottomRightInPixels, _v2SizeInPixels, !_bUseFullRect);
        return oDiffuseTexture;
    }

    /// <summary>
    /// Picks one of six merge materials for the flag combination. Emissive without normal has no
    /// material, so the method recurses with emissive off; e.g. overlay on, normal off and emissive
    /// on resolve to the diffuse-colour material. The recursion stops after one step because both
    /// of those cases then match.
    /// </summary>
    private Material getSpriteRendererMaterial(bool _bHasColorOverlay, bool _bHasNormal, bool _bHasEmissive)
    {
        SpriteMergerMaterial oSpriteMergerMaterial = new (_bHasColorOverlay, _bHasNormal, _bHasEmissive);
        return oSpriteMergerMaterial switch
        {
            { m_bHasColorOverlay: false, m_bHasNormal: false, m_bHasEmissive: false } => m_oSpriteMergerDifusseMaterial,
            { m_bHasColorOverlay: true,  m_bHasNormal: false, m_bHasEmissive: false } => m_oSpriteMergerDifusseColorMaterial,
            { m_bHasColorOverlay: true,  m_bHasNormal: true,  m_bHasEmissive: false } => m_oSpriteMergerDifusseColorNormalMaterial,
            { m_bHasColorOverlay: true,  m_bHasNormal: true,  m_bHasEmissive: true  } => m_oSpriteMergerDifusseColorNormalEmissiveMaterial,
            { m_bHasColorOverlay: false, m_bHasNormal: true,  m_bHasEmissive: false } => m_oSpriteMergerDifusseNormalMaterial,
            { m_bHasColorOverlay: false, m_bHasNormal: true,  m_bHasEmissive: true  } => m_oSpriteMergerDifusseNormalEmissiveMaterial,
            _ => getSpriteRendererMaterial(_bHasColorOverlay, _bHasNormal, false),
        };
    }

    /// <summary>
    /// Null flag lists count as false for every renderer. Renderers with an overlay get a property
    /// block holding the colour sprite's UV offset and the four colours read from the overlay's
    /// material.
    /// </summary>
    private void setSpriteMergerMaterials(List<SpriteRenderer> _aoRenderers, List<SpriteRenderer> _aoOverlayRenderers, [AllowNull] List<bool> _abHasNormalTextures = null, [AllowNull] List<bool> _abHasEmissiveTextures = null)
    {
        for(int iCount = _aoRenderers.Count, i = 0; i < iCount; i++)
        {
            SpriteRenderer oRenderer = _aoRenderers[i];
            // An overlay belongs to a renderer when its transform's parent is that renderer's
            // transform; the first match wins.
            SpriteRenderer oOverlayRenderer = getRendererOverlay(oRenderer, _aoOverlayRenderers);
            bool bHasColorOverlay = oOverlayRenderer != null;
            bool bHasNormal = _abHasNormalTextures?[i] ?? false;
            bool bHasEmissive = _abHasEmissiveTextures?[i] ?? false;
            Material oMaterial = getSpriteRendererMaterial(bHasColorOverlay, bHasNormal, bHasEmissive);
            oRenderer.material = oMaterial;
            if(bHasColorOverlay)
            {
                MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
                Vector2 v2ColorUVOffset = getColorUVOffset(oRenderer.sprite, oOverlayRenderer.sprite);
                propertyBlock.SetVector(m_iColorSpriteUVOffsetNameId, v2ColorUVOffset);

                Material oColorSpriteMaterial = oOverlayRenderer.material;
                propertyBlock.SetColor(m_iColor1NameId, oColorSpriteMaterial.GetColor(m_iColor1NameId));
                propertyBlock.SetColor(m_iColor2NameId, oColorSpriteMaterial.GetColor(m_iColor2NameId));
                propertyBlock.SetColor(m_iColor3NameId, oColorSpriteMaterial.GetColor(m_iColor3NameId));
                propertyBlock.SetColor(m_iColorSkinNameId, oColorSpriteMaterial.GetColor(m_iColorSkinNameId));

                oRenderer.SetPropertyBlock(propertyBlock);
            }
        }
    }

    /// <summary>
    /// Value used only for the property pattern in getSpriteRendererMaterial.
    /// </summary>
    private readonly struct SpriteMergerMaterial
    {
        public SpriteMergerMaterial(bool _bHasColorOverlay, bool _bHasNormal, bool _bHasEmissive)
        {
            m_bHasColorOverlay = _bHasColorOverlay;
            m_bHasNormal = _bHasNormal;
            m_bHasEmissive = _bHasEmissive;
        }

        public readonly bool m_bHasColorOverlay;
        public readonly bool m_bHasNormal;
        public readonly bool m_bHasEmissive;
    }

    private static SpriteRenderer getRendererOverlay(SpriteRenderer oRenderer, List<SpriteRenderer> _aoOverlayRenderers)
    {
        foreach(SpriteRenderer oOverlayRenderer in _aoOverlayRenderers)
        {
            if(oOverlayRenderer.transform.parent == oRenderer.transform)
            {
                return oOverlayRenderer;
            }
        }
        return null;
    }

    /// <summary>
    /// Offset between the colour sprite's and the diffuse sprite's texture rects, converted to UV
    /// with the diffuse texture's texel size. E.g. rects at (0, 0) and (512, 0) on a 1024-wide
    /// texture give (0.5, 0).
    /// </summary>
    private static Vector2 getColorUVOffset(Sprite _oDiffuseSprite, Sprite _oColorSprite)
    {
        Vector2 v2TexelSize = _oDiffuseSprite.texture.texelSize;
        Vector2 v2DiffuseSpriteTexturePosition = _oDiffuseSprite.textureRect.position;
        Vector2 v2RectangleDifference = _oColorSprite.textureRect.position - v2DiffuseSpriteTexturePosition;
        v2RectangleDifference.Scale(v2TexelSize);
        return v2RectangleDifference;
    }

    // ==============================
    // Render Textures to Textures
    /// <summary>
    /// The function returns the position relative to the render target,
    /// in normalized coordinates.
    /// </summary>
    private static Vector2 getPositionInRenderTargetSpaceNormalized(Vector2 _v2Position,
            Vector2 _v2EntityCenter, float _fCameraSize)
    {
        // The render target is square centered at the position of the entity,
        // and its width is twice the camera's.
        Vector2 v2PositionInRenderTargetSpaceUnnormalized = _v2Position - _v2EntityCenter;
        return v2PositionInRenderTargetSpaceUnnormalized / (2 * _fCameraSize) + new Vector2(0.5f, 0.5f);
    }

    // ==============================
    // Collapse Textures
    // We want to create artifical normals and emissive render textures utilizing the same sprites because they don't always have this type of spritesheets available.
    // Additionally, the random motion and placement of extra sprites makes it technically difficult to track all variations in the spritesheets, so we want to make it dynamically
    private Texture2D createCollapsedTexture(RenderTexture _oRenderTexture, List<SpriteRenderer> _aoRenderers, List<bool> _abHasTextures, Material _oTextureRenderMaterial, Vector2Int _v2BottomRightInPixels, Vector2Int _v2SizeInPixels)
    {
        // Each renderer is shown only if its sprite has the requested map, with
        // _oTextureRenderMaterial in place of its material; the rest are hidden for this pass.
        for(int iCount = _aoRenderers.Count, i = 0; i < iCount; i++)
        {
            SpriteRenderer renderer = _aoRenderers[i];
            bool bHasTexture = _abHasTextures[i];
            if(!bHasTexture)
            {
                renderer.enabled = false;
            }
            else
            {
                renderer.enabled = true;
                renderer.material = _oTextureRenderMaterial;
            }
        }
        // Renders with the visibility and materials set by the loop; the caller restores materials
        // and hides the base renderers afterwards. The copy never reads back to the CPU.
        m_oCameraSequential.Render();
        return toTexture2D(_oRenderTexture, _v2BottomRightInPixels, _v2SizeInPixels, false);
    }

    /// <summary>
    /// Allocates an uninitialised texture the size of the copied region, in the render texture's
    /// colour format; it is hidden and not saved, so its holder has to destroy it.
    /// </summary>
    private static Texture2D toTexture2D(RenderTexture rTex, Vector2Int _v2OffsetInPixels, Vector2Int _v2SizeInPixels, bool _bEnsureCPUSideUpdate)
    {
        Texture2D oTexture = new(_v2SizeInPixels.x, _v2SizeInPixels.y, GraphicsFormatUtility.GetGraphicsFormat(rTex.format, false), TextureCreationFlags.DontInitializePixels | TextureCreationFlags.DontUploadUponCreate);
        oTexture.hideFlags = HideFlags.HideAndDontSave;
        
        // If the storing Mono Behaviour is part of a pooled object, we need to make sure that the Asset is updated CPU side.
        // However, ReadPixels is costly here because it synchronizes CPU and THREAD which halts the process so we want to ensure that we use it only when needed.
        if(_bEnsureCPUSideUpdate)
        {
            // ReadPixels reads from the active render texture, so that target is swapped in and
            // the previous one restored; Apply then uploads the CPU copy.
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = rTex;
            oTexture.ReadPixels(new Rect(_v2OffsetInPixels.x, _v2OffsetInPixels.y, _v2SizeInPixels.x, _v2SizeInPixels.y), 0, 0);
            oTexture.Apply();
            RenderTexture.active = previous;
        }
        else
        {
            // Uploads the empty texture and drops its CPU copy, then copies the region on the GPU,
            // so the result is not readable from the CPU.
            oTexture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            Graphics.CopyTexture(rTex, 0, 0, _v2OffsetInPixels.x, _v2OffsetInPixels.y, _v2SizeInPixels.x, _v2SizeInPixels.y, oTexture, 0, 0, 0, 0);
        }

        return oTexture;
    }
}
}
