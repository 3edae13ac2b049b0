/*
 * Identifies an avatar variant by its name plus the ordered names of its sprite renderers'
 * GameObjects, so it can serve as an equatable key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SpriteMerger
{
	public class AvatarVariantIdentifier : IEquatable<AvatarVariantIdentifier>
	{
		private readonly string m_sAvatarName;
		private readonly string[] m_asRenderNames;
		private readonly int m_iHash;

		public AvatarVariantIdentifier(string _sAvatarName, List<SpriteRenderer> _aoSpriteRenderers)
		{
			m_sAvatarName = _sAvatarName;
			m_iHash = _sAvatarName.GetHashCode();
			int l_iCount = _aoSpriteRenderers.Count;
			m_asRenderNames = new string[l_iCount];
			for (int i = 0; i < l_iCount; ++i)
			{
				string l_sSpriteRendererName = _aoSpriteRenderers[i].gameObject.name;
				m_asRenderNames[i] = l_sSpriteRendererName;
				// XOR ignores order and cancels equal names, so two identical renderer names leave
				// the hash as if neither were present. Equals still compares names in order, so
				// such cases only collide.
				m_iHash ^= l_sSpriteRendererName.GetHashCode();
			}
		}

		public bool Equals(AvatarVariantIdentifier _oOther)
		{
			bool l_bIsEqual = m_sAvatarName == _oOther.m_sAvatarName;
			int l_iCount = m_asRenderNames.Length;
			l_bIsEqual = l_bIsEqual && l_iCount == _oOther.m_asRenderNames.Length;
			for (int i = 0; l_bIsEqual && i < l_iCount; ++i)
			{
				l_bIsEqual = m_asRenderNames[i] == _oOther.m_asRenderNames[i];
			}

			return l_bIsEqual;
		}

		public override int GetHashCode()
		{
			return  m_iHash;
		}
	}
}
