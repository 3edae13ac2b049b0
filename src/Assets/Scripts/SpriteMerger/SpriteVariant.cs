/*
 * Lists alternative sprites for one renderer and reports which of them it is showing, by position
 * in that list.
 */
using System;
using UnityEngine;

namespace SpriteMerger
{
    [Serializable]
    public class SpriteVariant
    {
        public SpriteRenderer m_oRenderer;
        public Sprite[] m_aoSprites = new Sprite[0];

        public int? getVariantIndex()
        {
            if (m_oRenderer == null || m_oRenderer.sprite == null)
                return null;
            int l_iIndex = Array.IndexOf(m_aoSprites, m_oRenderer.sprite);
            // Null when the renderer or its sprite is missing, or the sprite is not in the list.
            return l_iIndex < 0 ? (int?)null : l_iIndex;
        }
    }
}
