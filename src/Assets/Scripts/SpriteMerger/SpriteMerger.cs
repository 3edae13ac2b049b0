/*
 * Collects a character's active child sprite renderers, sorts them into base and overlay groups,
 * and drives one merged SpriteRenderer from the resulting sprite data. The public
 * updateMergedSprite builds the renderer list without the merged renderer itself and without
 * anything under the avatar's movement-root FX, then hands both groups to the six-argument
 * overload. updateSprite turns a SpriteData into a Sprite, feeds size, normal and emissive inputs
 * to the merged material, and then points particle shapes and visual effects at the new diffuse
 * texture. restoreOriginalRenderers undoes the swap by re-enabling recorded renderers and hiding
 * the merged one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

namespace SpriteMerger
{
    public partial class SpriteMerger : MonoBehaviour
    {
        [SerializeField]
        private bool m_bMerge = false;

        [SerializeField]
        private SpriteRenderer m_oMergedSprite = null;

        [SerializeField]
        private Material m_oLitMaterial = null;

        [SerializeField]
        private GameObject m_oRoot = null;

        /// <summary>
        /// Passed to Sprite.Create as the extrude amount, so it pads the generated mesh outward by
        /// this many pixels.
        /// </summary>
        [SerializeField, Range(0, 512)]
        private uint m_uMinimumBlankPixelsAroundSprite = 0;

        [SerializeField]
        private bool m_bUseFullRect = false;

        [SerializeField]
        private SpriteVariant[] m_aoSpriteVariants = null;

        [Header("References to update"), SerializeField]
        private ParticleSystem[] m_oParticleSystemsToUpdate = null;

        [SerializeField]
        private VisualEffect[] m_oVisualEffectsToUpdate = null;

        [SerializeField]
        private bool m_bDoNotUseCache = false;

        [SerializeField]
        private float m_fMergeTime = 0.0f;

        /// <summary>
        /// Renderers to re-enable later; null or empty means restoreOriginalRenderers only hides
        /// the merged sprite.
        /// </summary>
        [NonSerialized]
        private List<SpriteRenderer> m_aoDisabledRenders = null;

        public bool Merge => m_bMerge;
        public GameObject Root => m_oRoot;
        public bool UseFullRect => m_bUseFullRect;
        public uint MinimumBlankPixelsAroundSprite => m_uMinimumBlankPixelsAroundSprite;

        public SpriteRenderer MergedSprite => m_oMergedSprite;

        private SpriteData? m_oCurrentSpriteData = null;

        public void updateMergedSprite(GameEntity _oGameEntity, Avatar _oAvatar)
        {
            var aoAllActiveRenderers = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>(false));
            // The merged renderer is a child too, so without this it would be merged into itself;
            // Remove is a no-op if it is absent.
            aoAllActiveRenderers.Remove(m_oMergedSprite);

            // Renderers under the FX movement root stay separate and are not folded into the
            // merge.
            if( _oAvatar.m_oFXsWithMovementRoot != null )
            {
                foreach (SpriteRenderer oRenderer in _oAvatar.m_oFXsWithMovementRoot.GetComponentsInChildren<SpriteRenderer>(false))
                {
                    aoAllActiveRenderers.Remove(oRenderer);
                }
            }

            var (aoBaseRenderers, aoOverlayRenderers) = getBaseAndOverlayRenderers(aoAllActiveRenderers);

            updateMergedSprite(_oGameEntity, _oAvatar, aoAllActiveRenderers, aoBaseRenderers, aoOverlayRenderers, false);
        }

        (List<SpriteRenderer> BaseRenderers, List<SpriteRenderer> OverlayRenderers) getBaseAndOverlayRenderers(List<SpriteRenderer> _aoAllActiveRenderers)
        {
            var aoBaseRenderers = new List<SpriteRenderer>();
            var aoOverlayRenderers = new List<SpriteRenderer>();

            foreach (SpriteRenderer oRenderer in _aoAllActiveRenderers)
            {
                if (isBaseRenderer(oRenderer))
                {
                    aoBaseRenderers.Add(oRenderer);
                }
                else
                {
                    aoOverlayRenderers.Add(oRenderer);
                }
            }

            return (aoBaseRenderers, aoOverlayRenderers);
        }


        /// <summary>
        /// Walks up parents recursively; true only for strict descendants of m_oRoot, so the root's
        /// own transform returns false.
        /// </summary>
        bool isConnectedToRoot(Transform _oTransform)
        {
            Transform oParent = _oTransform.parent;
            return oParent != null && (oParent == m_oRoot.transform || isConnectedToRoot(oParent));
        }

        private void updateSprite(in SpriteData _oSpriteData)
        {
            m_oMergedSprite.sprite = Sprite.Create(_oSpriteData.m_oDiffuse, _oSpriteData.m_oRect, _oSpriteData.m_v2PivotPoint, _oSpriteData.m_fPixelPerUnit, m_uMinimumBlankPixelsAroundSprite, m_bUseFullRect ? SpriteMeshType.FullRect : SpriteMeshType.Tight);

            // Uploads CPU-side pixel edits; the texture is kept readable when particle systems are
            // listed, because their shape module samples it.
            if (_oSpriteData.m_oDiffuse.isReadable)
                _oSpriteData.m_oDiffuse.Apply(false, m_oParticleSystemsToUpdate == null || m_oParticleSystemsToUpdate.Length == 0);

            Material oMergedSpriteMaterial = m_oMergedSprite.material;
            // Bounds are a world-space box, so a rotated sprite would measure larger (a square at
            // 45° grows by about 1.41); measuring at identity gives the true size before restoring
            // rotation.
            Quaternion rotation = m_oMergedSprite.transform.rotation;
            m_oMergedSprite.transform.rotation = Quaternion.identity;
            Vector2 v2Size = m_oMergedSprite.bounds.size;
            m_oMergedSprite.transform.rotation = rotation;
            oMergedSpriteMaterial.SetVector("_SpriteSize", v2Size);
            Texture2D oNormalMap = _oSpriteData.m_oNormal;
            // When the data has no normal or emissive map, the material keeps whatever texture it
            // already had.
            if (!(oNormalMap is null))
            {
                oMergedSpriteMaterial.SetTexture("_NormalMap", oNormalMap);
            }
            Texture2D oEmissive = _oSpriteData.m_oEmissive;
            if (!(oEmissive is null))
            {
                oMergedSpriteMaterial.SetTexture("_EmissiveMap", oEmissive);
            }

            updateReferences(in _oSpriteData);
        }

        private void updateReferences(in SpriteData _oSpriteData)
        {
            // Both arrays must be assigned, since iterating a null array throws; the shape module
            // is a handle, so writing through the local copy changes the particle system.
            foreach (ParticleSystem oParticleSystem in m_oParticleSystemsToUpdate)
            {
                var oShapeModule = oParticleSystem.shape;
                oShapeModule.texture = _oSpriteData.m_oDiffuse;
            }

            foreach (VisualEffect oVisualEffect in m_oVisualEffectsToUpdate)
            {
                // Effects without a "sprite" texture property are skipped with a warning instead
                // of failing.
                if (oVisualEffect.HasTexture("sprite"))
                    oVisualEffect.SetTexture("sprite", _oSpriteData.m_oDiffuse);
                else
                    Deb.logWarning("Missing 'sprite' texture in visual effect " + oVisualEffect.name);
            }
        }

        private void restoreOriginalRenderers()
        {
            if(m_aoDisabledRenders != null)
            {
                setRenderersEnabled(m_aoDisabledRenders, true);
                m_aoDisabledRenders.Clear();
            }

            m_oMergedSprite.enabled = false;
        }

        bool isBaseRenderer(SpriteRenderer _oRenderer)
        {
            // A substring test, because an instantiated material's name carries a suffix such as "
            // (Instance)" and would fail an exact comparison.
            return _oRenderer.material.name.Contains(m_oLitMaterial.name);
        }

        static void setRenderersEnabled(List<SpriteRenderer> _aoRendereres, bool _bValue)
        {
            foreach(SpriteRenderer oRenderer in _aoRendereres)
            {
                oRenderer.enabled = _bValue;
            }
        }
    }

}
