/*
 * Records a source object's hierarchy as serializable snapshots and later rebuilds an instantiated
 * prefab from them. createObject walks every transform under the source, skipping those for which
 * Utils.getComponentInParents finds a GameEntity. For each remaining transform it stores a
 * GameObjectData with its local transform, active flag, layer, Behaviour enabled states and any
 * entity or zone data. It also collects the subscene's dialogue and cinematic events tied to the
 * object. spawn instantiates the prefab under this transform, replays each snapshot onto the child
 * found by its relative path, and then registers the new instance with those collected events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Snapshot of one transform relative to a root, built by createObject and replayed onto a spawned
/// copy by applyChangesToInstance.
/// </summary>
[System.Serializable]
public class GameObjectData
{
    /// <summary>
    /// The assembly-qualified name is what lets Type.GetType resolve the component again, while the
    /// short type name only feeds warning messages.
    /// </summary>
    [Serializable]
    public class ComponentData
    {
        public string m_sTypeName;
        public string m_sAssemblyQualifiedName;
        public bool m_bEnabled;
    }

    /// <summary>
    /// Built by Utils.getRelativePath and later passed to Transform.Find on the spawned instance,
    /// so the two must agree on format.
    /// </summary>
    public string                               m_sPath;
    public Vector3                              m_vPosition;
    public Quaternion                           m_vRotation;
    public Vector3                              m_vScale;
    public bool                                 m_bActive;
    public int                                  m_iLayer;
    public List<ComponentData>                  m_aoComponents = new List<ComponentData>();
    /// <summary>
    /// Filled only when the transform carries a GameEntity or Zone; applyChangesToInstance checks
    /// their m_bSaved flag before applying them.
    /// </summary>
    public GameEntitysOnBuildData               m_oEntityData;
    public ZoneOnBuildData                      m_oZoneData;  

    public GameObjectData(Transform _oT, Transform _oP)
    {
        m_sPath = Utils.getRelativePath(_oT, _oP);
        m_vPosition = _oT.localPosition;
        m_vRotation = _oT.localRotation;
        m_vScale = _oT.localScale;
        m_bActive = _oT.gameObject.activeSelf;
        m_iLayer = _oT.gameObject.layer;

        // Only Behaviours are recorded, since they carry an enabled flag; Transform and other
        // non-Behaviour components are skipped, and GameEntity or Zone data is captured only
        // inside that Behaviour branch.
        Component[] aoComponents = _oT.GetComponents<Component>();
        foreach (Component oComponent in aoComponents)
        {
            if(oComponent is Behaviour oResult)
            {
                m_aoComponents.Add(
                    new ComponentData()
                    {
                        m_sTypeName = oComponent.GetType().Name,
                        m_sAssemblyQualifiedName = oComponent.GetType().AssemblyQualifiedName,
                        m_bEnabled = oResult.enabled
                    });
                if (oComponent is GameEntity oEntity)
                {
                    m_oEntityData = new GameEntitysOnBuildData(oEntity);
                }
                if(oComponent is Zone oZone)
                {
                    m_oZoneData = new ZoneOnBuildData(oZone);
                }
            }
        }
    }
    
    /// <summary>
    /// Steps run in order: transform and active state first, then component enabled states, then
    /// entity initialization before its saved data is applied.
    /// </summary>
    public void applyChangesToInstance(GameObject _oInstance)
    {
        
        Transform      oTransform = _oInstance.transform;
        oTransform.SetLocalPositionAndRotation(m_vPosition, m_vRotation);
        oTransform.localScale = m_vScale;
        oTransform.gameObject.SetActive(m_bActive);

        // The layer is left alone on objects with a GameEntity, so an entity keeps the layer it
        // already has on the instance.
        if(_oInstance.GetComponent<GameEntity>() == null)
        {
            oTransform.gameObject.layer = m_iLayer;
        }

        Component[] aoComponents = _oInstance.GetComponents<Component>();

        // Keyed by exact runtime type, so when two components share a type the last one wins and
        // only it gets its enabled state restored.
        Dictionary<Type, Component> dComponents = new Dictionary<Type, Component>();
        foreach (Component oComponent in aoComponents)
        {
            Type oComponentType = oComponent.GetType();
            dComponents[oComponentType] = oComponent;
        }
        
        foreach (ComponentData oCData in m_aoComponents)
        {
            try
            {
                // An unresolved name returns null and skips the entry quietly; the catch logs
                // anything thrown so the remaining components are still processed.
                Type oType = Type.GetType(oCData.m_sAssemblyQualifiedName);
                if (oType != null && dComponents.TryGetValue(oType, out Component oComponent))
                {
                    if (oComponent is Behaviour oBehaviour && oBehaviour.enabled != oCData.m_bEnabled)
                    {
                        oBehaviour.enabled = oCData.m_bEnabled;
                    }
                }
            }
            catch (Exception exception)
            {
                Debug.LogWarning("Error processing component " + oCData.m_sTypeName + ": " + exception.Message);
            }
        }
        // The entity's components are initialized before the saved data is applied; this expects a
        // GameEntity on the instance whenever entity data was saved.
        if(m_oEntityData.m_bSaved)
        {
            GameEntity oEntity = _oInstance.GetComponent<GameEntity>();
            oEntity.initializeEntityComponents();
            m_oEntityData.applyDataToEntity(oEntity);
        }
        if(m_oZoneData.m_bSaved)
        {
            m_oZoneData.applyDataToEntity(_oInstance.GetComponent<Zone>());
        }
    }
}

/// <summary>
/// Holds one prefab plus the recorded child snapshots and event links needed to spawn it with those
/// overrides restored.
/// </summary>
public class AssetsOnBuildCreator : MonoBehaviour
{
    /// <summary>
    /// Points at one entry of a cinematic event's m_aoEvents: m_iEvent is its index, and
    /// m_bCustomOrExcept picks the custom-objects list when true and the except-objects list when
    /// false.
    /// </summary>
    [System.Serializable]
    public class CinematicEventOnBuildAsset
    {
        public CinematicEvent m_oCinematicEvent;
        public int m_iEvent; 
        public bool m_bCustomOrExcept;
    }
    
    public GameObject                                   m_oObjectPrefab;
    public List<DialogueSceneEvent>                     m_aoDialogueSceneEvent = new List<DialogueSceneEvent>();
    public List<DialogueSceneEvent>                     m_aoDialogueSceneEventShow = new List<DialogueSceneEvent>();
    public List<DialogueSceneEvent>                     m_aoDialogueSceneEventHide = new List<DialogueSceneEvent>();
    public List<CinematicEventOnBuildAsset>             m_aoCinematicEvent = new List<CinematicEventOnBuildAsset>();
    public List<GameObjectData>                         m_aoChildsTransformData = new List<GameObjectData>();

    /// <summary>
    /// Returns null without a prefab. Each call creates a new copy and appends it to the event
    /// lists, so repeated calls register every copy.
    /// </summary>
    public GameObject spawn()
    {
        if (m_oObjectPrefab != null)
        {
            GameObject  oObject         = GameObject.Instantiate(m_oObjectPrefab, transform);
            Transform   oObjectTransform = oObject.transform;
            Transform   oChildTransform = null;

            foreach (GameObjectData oData in m_aoChildsTransformData)
            {
                // A missing path only logs a warning, so a renamed or removed child drops its
                // overrides without stopping the spawn.
                oChildTransform = oObjectTransform.Find(oData.m_sPath);
                if (oChildTransform != null)
                {
                    oData.applyChangesToInstance(oChildTransform.gameObject);
                }
                else
                {
                    Debug.LogWarning("Child " + oData.m_sPath + " not found in prefab " + m_oObjectPrefab.name);
                }
            }

            for (int i = 0; i < m_aoDialogueSceneEvent.Count; i++)
            {
                DialogueSceneEvent oEnter = m_aoDialogueSceneEvent[i];

                if (oEnter != null)
                {
                    // Each call overwrites the reference, so these events follow the most recently
                    // spawned copy.
                    oEnter.m_oReferenceTransform = oObjectTransform;
                }
            }

            for (int i = 0; i < m_aoDialogueSceneEventHide.Count; i++)
            {
                DialogueSceneEvent oEnter = m_aoDialogueSceneEventHide[i];

                if (oEnter != null)
                {
                    oEnter.m_aoToHide.Add(oObject);
                }
            }

            for (int i = 0; i < m_aoDialogueSceneEventShow.Count; i++)
            {
                DialogueSceneEvent oEnter = m_aoDialogueSceneEventShow[i];

                if (oEnter != null)
                {
                    oEnter.m_aoToShow.Add(oObject);
                }
            }

            for (int i = 0; i < m_aoCinematicEvent.Count; i++)
            {
                CinematicEvent oEnter = m_aoCinematicEvent[i].m_oCinematicEvent;

                if (oEnter != null)
                {
                    if (m_aoCinematicEvent[i].m_bCustomOrExcept)
                    {
                        // m_iEvent must be a valid index into m_aoEvents, or this throws.
                        oEnter.m_aoEvents[m_aoCinematicEvent[i].m_iEvent].m_aoCustomObjects.Add(oObject);
                    }
                    else
                    {
                        oEnter.m_aoEvents[m_aoCinematicEvent[i].m_iEvent].m_aoExceptObjects.Add(oObject);
                    }
                }
            }
            return oObject;
        }
        return null;
    }

    /// <summary>
    /// Appends without clearing, so calling it twice for the same object duplicates the snapshots
    /// and event links.
    /// </summary>
    public void createObject(GameObject _oObject, SubScene _oSubscene)
    {
        Transform[] childTransforms = _oObject.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < childTransforms.Length; i++)
        {
            if (Utils.getComponentInParents<GameEntity>(childTransforms[i]) == null)
            {
                m_aoChildsTransformData.Add(new GameObjectData(childTransforms[i], _oObject.transform));
            }
        }

        // The transform overload fetches events referencing the object; the boolean overloads
        // fetch the hide (true) and show (false) events, matching the lists spawn fills.
        List<DialogueSceneEvent> aoDialogueSceneEvent = _oSubscene.getDialogueSceneEvent(_oObject.transform);
        m_aoDialogueSceneEvent.AddRange(aoDialogueSceneEvent);
        aoDialogueSceneEvent = _oSubscene.getDialogueSceneEvent(_oObject, true);
        m_aoDialogueSceneEventHide.AddRange(aoDialogueSceneEvent);
        aoDialogueSceneEvent = _oSubscene.getDialogueSceneEvent(_oObject, false);
        m_aoDialogueSceneEventShow.AddRange(aoDialogueSceneEvent);
        List<CinematicEventOnBuildAsset> aoCinematicEvent = _oSubscene.getAssetCinematicEvents(_oObject);
        m_aoCinematicEvent.AddRange(aoCinematicEvent);
    }
}
