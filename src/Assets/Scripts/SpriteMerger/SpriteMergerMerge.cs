/*
 * Collapses a character's active sprite renderers into one merged sprite and can restore them on
 * demand. updateMergedSprite builds a cache key from the avatar name, a hash of the current sprite
 * variants and the active renderers. It then reuses or builds SpriteData through createSpriteData
 * and pushes it to the merged sprite only when it changed. Finally it hides the source renderers
 * and shows the merged one. unmerge undoes this and clears the current data, so the next merge
 * reapplies the sprite.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SpriteMerger
{
    public partial class SpriteMerger
    {
        /// <summary>
        /// Static, so every SpriteMerger shares these entries, and two objects with equal keys get
        /// the same SpriteData.
        /// </summary>
        private static readonly Dictionary<AvatarVariantIdentifier, SpriteData> ms_dSpriteDataCache = new Dictionary<AvatarVariantIdentifier, SpriteData>();

        public int? getSpriteVariantIdentifier()
        {
            if (m_aoSpriteVariants == null || m_aoSpriteVariants.Length == 0)
                return null;
            // Combines variant indices in order, so the same indices in a different order give a
            // different value; a null variant or an unmatched sprite counts as -1. E.g. indices
            // [2, none]: 17*31+2 = 529, then 529*31-1 = 16398. Returns null when there are no
            // variants.
            int l_iHash = 17;
            foreach (SpriteVariant l_oVariant in m_aoSpriteVariants)
                l_iHash = l_iHash * 31 + (l_oVariant?.getVariantIndex() ?? -1);
            return l_iHash;
        }

        public void updateMergedSprite(GameEntity _oGameEntity, Avatar _oAvatar, List<SpriteRenderer> _aoAllActiveRenderers, List<SpriteRenderer> _aoBaseRenderers, List<SpriteRenderer> _aoOverlayRenderers, bool _bForce)
        {
            // With merging off, no merged renderer or no base renderers, nothing is merged and any
            // earlier merge is undone.
            if (!m_bMerge || m_oMergedSprite == null || _aoBaseRenderers.Count == 0)
            {
                if (m_oMergedSprite != null)
                    restoreOriginalRenderers();
                return;
            }
            StringBuilder l_oName = new StringBuilder(_oAvatar != null ? _oAvatar.name : name);
            int? l_iVariant = getSpriteVariantIdentifier();
            if (l_iVariant != null)
                l_oName.Append('#').Append(l_iVariant.Value);
            AvatarVariantIdentifier l_oIdentifier = new AvatarVariantIdentifier(l_oName.ToString(), _aoAllActiveRenderers);
            // The do-not-use-cache flag skips both the lookup and the store; a forced call
            // rebuilds the data and overwrites the cached entry.
            if (m_bDoNotUseCache || _bForce || !ms_dSpriteDataCache.TryGetValue(l_oIdentifier, out SpriteData l_oData))
            {
                l_oData = createSpriteData(_oAvatar, _aoBaseRenderers);
                if (!m_bDoNotUseCache)
                    ms_dSpriteDataCache[l_oIdentifier] = l_oData;
            }
            // Comparing with the current data avoids reapplying an unchanged sprite; unmerge nulls
            // it so the next call applies again.
            if (m_oCurrentSpriteData == null || !m_oCurrentSpriteData.Value.Equals(in l_oData))
                updateSprite(in l_oData);
            m_oCurrentSpriteData = l_oData;
            if (m_aoDisabledRenders == null)
                m_aoDisabledRenders = new List<SpriteRenderer>();
            // Each renderer is recorded once, even across repeated merges.
            foreach (SpriteRenderer l_oRenderer in _aoAllActiveRenderers)
            {
                if (!m_aoDisabledRenders.Contains(l_oRenderer))
                    m_aoDisabledRenders.Add(l_oRenderer);
            }
            setRenderersEnabled(_aoAllActiveRenderers, false);
            m_oMergedSprite.enabled = true;
            m_fMergeTime = Time.time;
        }

        public void unmerge()
        {
            if (m_oMergedSprite != null)
                restoreOriginalRenderers();
            m_oCurrentSpriteData = null;
        }

        private SpriteData createSpriteData(Avatar _oAvatar, List<SpriteRenderer> _aoBaseRenderers)
        {
            // Falls back to the first base renderer's bounds when there is no avatar or it reports
            // none; the early return in updateMergedSprite guarantees at least one base renderer.
            Bounds l_oBounds = (_oAvatar != null ? _oAvatar.getBounds() : null) ?? _aoBaseRenderers[0].bounds;
            Sprite l_oFirst = _aoBaseRenderers[0].sprite;
            float l_fPixelsPerUnit = l_oFirst != null ? l_oFirst.pixelsPerUnit : 100f;
            // The border is the blank margin on both sides, converted to world units: 4 pixels at
            // 100 pixels per unit gives 8/100 = 0.08.
            float l_fBorder = m_uMinimumBlankPixelsAroundSprite * 2f / l_fPixelsPerUnit;
            Vector2 l_vSize = new Vector2(l_oBounds.size.x + l_fBorder, l_oBounds.size.y + l_fBorder);
            Vector2 l_vMin = new Vector2(l_oBounds.center.x, l_oBounds.center.y) - l_vSize * 0.5f;
            // E.g. bounds of 2 x 3 with that border give 2.08 x 3.08 units, so a 208 x 308
            // texture; each side is at least 1 pixel.
            int l_iWidth = Mathf.Max(1, Mathf.RoundToInt(l_vSize.x * l_fPixelsPerUnit));
            int l_iHeight = Mathf.Max(1, Mathf.RoundToInt(l_vSize.y * l_fPixelsPerUnit));
            Vector3 l_vOrigin = m_oMergedSprite.transform.position;
            // The pivot is the merged object's position as a fraction of the padded box, so the
            // sprite lines up with it: centre (0,1.5) and origin (0,0) give min (-1.04,-0.04) and
            // pivot (0.5, about 0.013).
            Vector2 l_vPivot = new Vector2(l_vSize.x > 0f ? (l_vOrigin.x - l_vMin.x) / l_vSize.x : 0.5f, l_vSize.y > 0f ? (l_vOrigin.y - l_vMin.y) / l_vSize.y : 0.5f);
            Texture2D l_oDiffuse = new Texture2D(l_iWidth, l_iHeight);
            return new SpriteData(l_oDiffuse, null, null, new Rect(0, 0, l_iWidth, l_iHeight), l_vPivot, l_fPixelsPerUnit);
        }
    }
}
