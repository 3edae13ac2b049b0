/*
 * Holds one sprite's diffuse, normal and emissive textures along with its rect, pivot and
 * pixels-per-unit. It compares them field by field and can destroy the textures it references.
 */
using System;
using UnityEngine;

namespace SpriteMerger
{
	public readonly struct SpriteData
	{
		public readonly Texture2D m_oDiffuse;
		public readonly Texture2D m_oNormal;
		public readonly Texture2D m_oEmissive;
		public readonly Rect m_oRect;
		public readonly Vector2 m_v2PivotPoint;
		public readonly float m_fPixelPerUnit;

		public SpriteData(Texture2D _oDiffuse, Texture2D _oNormal, Texture2D _oEmissive, Rect _oRect, Vector2 _v2PivotPoint, float _fPixelPerUnit)
		{
			m_oDiffuse = _oDiffuse;
			m_oNormal = _oNormal;
			m_oEmissive = _oEmissive;
			m_oRect = _oRect;
			m_v2PivotPoint = _v2PivotPoint;
			m_fPixelPerUnit = _fPixelPerUnit;
		}

		public bool Equals(in SpriteData _Other)
		{
			// Textures compare by reference through Unity's object equality, and pixels-per-unit
			// uses exact float equality.
			return (m_oDiffuse == _Other.m_oDiffuse) && (m_oNormal == _Other.m_oNormal) && (m_oEmissive == _Other.m_oEmissive) && (m_oRect == _Other.m_oRect) && (m_v2PivotPoint == _Other.m_v2PivotPoint) && (m_fPixelPerUnit == _Other.m_fPixelPerUnit);
		}

		public void onDestroy()
		{
			// Copies of this struct share these textures, so destroying through one copy affects
			// every copy.
			UnityEngine.Object.Destroy(m_oDiffuse);
			UnityEngine.Object.Destroy(m_oNormal);
			UnityEngine.Object.Destroy(m_oEmissive);
		}
	}
}
