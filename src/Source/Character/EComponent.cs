/*
 * Base class for entity components: initialize finds the parent GameEntity, including inactive
 * ones, and caches it and its UI, while afterInitialized is an empty hook.
 */
using UnityEngine;

public class EComponent : MonoBehaviour
{
    GameEntity m_oThisEntity;
    GameEntityUI m_oThisEntityUI;


    public GameEntity GameEntity => m_oThisEntity;
    public GameEntityUI GameEntityUI => m_oThisEntityUI;


    public virtual void initialize()
    {
        m_oThisEntity  = GetComponentInParent<GameEntity>(true);
        m_oThisEntityUI = m_oThisEntity.m_oElementUI;
    }


    public virtual void afterInitialized()
    {
    }
}
