/*
 * Writes the selected ink texture into a named material property on every renderer under this
 * object, inactive ones included. It uses a property block, so the shared materials stay
 * unchanged. The texture is applied on enable and whenever apply is called. An index outside the
 * array makes Selected null, and apply then does nothing.
 */
using UnityEngine;

public class TextureInkSelector : MonoBehaviour
{
    public Texture2D[] m_aoInkTextures = new Texture2D[0];
    public string m_sTextureProperty = "_InkTexture";
    public int m_iSelected;

    public Texture2D Selected => m_iSelected >= 0 && m_iSelected < m_aoInkTextures.Length ? m_aoInkTextures[m_iSelected] : null;

    private void OnEnable()
    {
        apply();
    }

    public void apply()
    {
        Texture2D l_oTexture = Selected;
        if (l_oTexture == null)
            return;
        MaterialPropertyBlock l_oBlock = new MaterialPropertyBlock();
        foreach (Renderer l_oRenderer in GetComponentsInChildren<Renderer>(true))
        {
            // Reading the renderer's current block first keeps any other per-renderer overrides it
            // already carries.
            l_oRenderer.GetPropertyBlock(l_oBlock);
            l_oBlock.SetTexture(m_sTextureProperty, l_oTexture);
            l_oRenderer.SetPropertyBlock(l_oBlock);
        }
    }
}
