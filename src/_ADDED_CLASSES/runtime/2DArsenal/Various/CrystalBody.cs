using System.Collections.Generic;
using UnityEngine;

public class CrystalBody : MonoBehaviour
{
    public SpriteRenderer m_oRender;
    [SerializeField] private Light m_oLight;

    public Light Light => m_oLight != null ? m_oLight : (m_oLight = GetComponentInChildren<Light>(true));

    public List<Material> getMaterials()
    {
        List<Material> l_aoMaterials = new List<Material>();
        foreach (Renderer l_oRenderer in GetComponentsInChildren<Renderer>(true))
            l_aoMaterials.AddRange(l_oRenderer.materials);
        return l_aoMaterials;
    }

    public Bounds? getBounds()
    {
        Bounds? l_oBounds = null;
        foreach (SpriteRenderer l_oRenderer in GetComponentsInChildren<SpriteRenderer>(false))
        {
            if (!l_oRenderer.enabled || l_oRenderer.sprite == null)
                continue;
            if (l_oBounds == null)
                l_oBounds = l_oRenderer.bounds;
            else
            {
                Bounds l_oValue = l_oBounds.Value;
                l_oValue.Encapsulate(l_oRenderer.bounds);
                l_oBounds = l_oValue;
            }
        }
        return l_oBounds;
    }

    public List<Animator> stopAnimation()
    {
        return Utils.stopAll<Animator>(this, a => a.enabled, a => a.enabled = false);
    }

    public List<ParticleSystem> stopParticles()
    {
        return Utils.stopAll<ParticleSystem>(this, p => p.isPlaying, p => p.Stop());
    }
}
