/*
 * Gives other code a crystal's materials, light, sprite bounds, animators and particle systems,
 * searching inactive children too. stopAnimation disables animators and stopParticles stops
 * particle systems through Utils.stopAll, and each returns a list.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrystalBody : MonoBehaviour
{
    public SpriteRenderer m_oRender;
    [SerializeField] private Light m_oLight;

    /// <summary>
    /// Uses the serialized light if set, otherwise finds the first Light in the children and caches
    /// it in the field.
    /// </summary>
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
        return VisualEntity.getSpriteBounds(this, r => r.enabled);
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
