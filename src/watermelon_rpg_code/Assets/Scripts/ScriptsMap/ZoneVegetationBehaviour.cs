/*
 * Plays one animated state change for a group of vegetation plants that belong to a zone. A caller
 * sets m_aoPlants and m_oReferencedZone, then calls toIgnited, toBurning or toBurnt; each plays
 * its event object, stamps the new state on every plant and arms LateUpdate. While armed,
 * LateUpdate copies this object's animated material block onto each plant's renderer every frame.
 * When the animator's layer-0 state has finished, it spreads fire to nearby pending zone entities
 * and disarms. Unless setDestroy(false) was called, it then unregisters from the zone and destroys
 * its GameObject.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class ZoneVegetationBehaviour : MonoBehaviour
{
    [Header("Animation Events"), SerializeField] private GameObject m_oNormalToIgnitedEvent;

    [SerializeField] private GameObject m_oNormalToBurningEvent;

    [SerializeField] private GameObject m_oIgnitedToBurningEvent;

    [SerializeField] private GameObject m_oToBurntEvent;

    [NonSerialized] public List<ZoneVegetation> m_aoPlants = new List<ZoneVegetation>();

    [NonSerialized] public Zone m_oReferencedZone;

    private MaterialPropertyBlock m_oMaterialBlock;

    private Animator m_oAnimator;

    private Renderer m_oRenderer;

    private bool m_bStarted = false;

    private bool m_bDestroy = true;

    /// <summary>
    /// Caches the components LateUpdate needs, so this object must carry both an Animator and a
    /// MeshRenderer.
    /// </summary>
    private void Awake()
    {
        m_oMaterialBlock = new MaterialPropertyBlock();
        m_oAnimator = GetComponent<Animator>();
        m_oRenderer = GetComponent<MeshRenderer>();
    }

    public void toIgnited()
    {
        HOCUtils.playHOCEvents(m_oNormalToIgnitedEvent);
        setPlantsTo(eZoneState.Ignited);
    }
    public void toBurning(bool _bFromNormal)
    {
        if (_bFromNormal)
        {
            HOCUtils.playHOCEvents(m_oNormalToBurningEvent);
        }
        else
        {
            HOCUtils.playHOCEvents(m_oIgnitedToBurningEvent);
        }
        setPlantsTo(eZoneState.Burning);
    }
    public void toBurnt()
    {
        HOCUtils.playHOCEvents(m_oToBurntEvent);
        setPlantsTo(eZoneState.Destroyed);
    }
    private void LateUpdate()
    {
        if (m_bStarted)
        {
            // Reads the values the animator wrote to this renderer this frame and mirrors them
            // onto every plant still alive.
            m_oRenderer.GetPropertyBlock(m_oMaterialBlock);
            for (int i = 0; i < m_aoPlants.Count; ++i)
            {
                if (!Utils.isNullOrDestroyed(m_aoPlants[i]))
                {
                    m_aoPlants[i].getRenderer().SetPropertyBlock(m_oMaterialBlock);
                }
            }
            // A normalizedTime above 1 means the current state has played through once. The
            // transition check stops this from firing in the middle of a blend.
            if (m_oAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1 && !m_oAnimator.IsInTransition(0))
            {
                for (int i = 0; i < m_aoPlants.Count; ++i)
                {
                    if (!Utils.isNullOrDestroyed(m_aoPlants[i]))
                    {
                        // Plants are tested by their XZ ground position, matching the 2D shapes
                        // the zone uses.
                        checkEntitiesHit(Utils.posXZ(m_aoPlants[i]));
                    }
                }
                // Disarming makes the hit check run once per state change.
                m_bStarted = false;

                if (m_bDestroy)
                {
                    m_oReferencedZone.m_aoZoneVegetationBehaviours.Remove(this);
                    Destroy(gameObject);
                }
            }
        }
    }
    /// <summary>
    /// An entity is hit when the closest point of its shape lies within the zone's plant radius.
    /// For example, with a radius of 0.5, a point 0.3 away burns it. It is then removed from the
    /// pending list so later plants cannot burn it again, and i-- keeps the index in step after
    /// RemoveAt.
    /// </summary>
    private void checkEntitiesHit(Vector2 _vPlantPos)
    {
        for (int i = 0; i < m_oReferencedZone.m_aoEntitiesToPropagate.Count; ++i)
        {
            if (Utils.distance(_vPlantPos, m_oReferencedZone.m_aoEntitiesToPropagate[i].m_oShapeC.m_oShape.getClosestPointFromShape(_vPlantPos)) < m_oReferencedZone.m_fPlantsRadius)
            {
                m_oReferencedZone.propagateFireStatus(m_oReferencedZone.m_aoEntitiesToPropagate[i], SceneSingleton<CommonStats>.Instance.m_oStatusBurnFromZoneVegetation,false);
                m_oReferencedZone.m_aoEntitiesToPropagate.RemoveAt(i);
                i--;
            }
        }
    }

    private void setPlantsTo(eZoneState _eZoneState)
    {
        for (int i = 0; i < m_aoPlants.Count; ++i)
        {
            m_aoPlants[i].m_eZoneState = _eZoneState;
        }
        m_bStarted = true;
    }

    /// <summary>
    /// Passing false keeps this object alive and registered in its zone after the animation ends.
    /// </summary>
    public void setDestroy(bool _bDestroy)
    {
        m_bDestroy = _bDestroy;
    }
}
