/*
 * Keeps references to three render textures, for diffuse, normal and emissive, which setup assigns
 * in that parameter order.
 */
using UnityEngine;

public class SpriteMergerLegacyScriptableRenderFeature : ScriptableObject
{
    private RenderTexture m_oDiffuseTarget;
    private RenderTexture m_oNormalTarget;
    private RenderTexture m_oEmissiveTarget;

    public void setup(RenderTexture _oDiffuse, RenderTexture _oNormal, RenderTexture _oEmissive)
    {
        m_oDiffuseTarget = _oDiffuse;
        m_oNormalTarget = _oNormal;
        m_oEmissiveTarget = _oEmissive;
    }
}
