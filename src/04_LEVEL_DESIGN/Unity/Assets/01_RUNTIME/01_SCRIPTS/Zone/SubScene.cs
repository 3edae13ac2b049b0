/*
 * Manages one sub-scene of a level: its spawn points, boundary markers, terrain visuals and the
 * event lists used when the scene is built. activate moves the object to the origin, shows it,
 * loads terrain and lake materials, initializes lighting, records itself in the static m_oCurrent
 * and recomputes each child entity's shapes; deactivate undoes the placement and visibility.
 * addEntitiesToBuild must run before any lookup method, because it is the only shown code that
 * assigns the event lists those methods scan. Spawn positions are read lazily from the spawn-point
 * hierarchy on first request and then cached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.VFX;
using Random = UnityEngine.Random;

public class SubScene : MonoBehaviour
{
    public bool m_bMainSubScene;
    [Header("Transforms")]
    public Transform m_oHumanTeamSpawnPointGeneric;
    public Transform m_oHumanTeamSpawnPointCampfire;

    /// <summary>
    /// The four position lists below are caches filled on the first call to getIndividualPositions
    /// or getCampfireIndividualPositions; a null list means it has not been built yet.
    /// </summary>
    public bool m_bOverridePositions;
    // NOT SERIALIZED
    [NonSerialized] private List<Vector2> m_aoIndividualPositions;
    [NonSerialized] private List<Vector2> m_aoIndividualPositionsCampfire;
    [NonSerialized] private List<Vector2> m_aoIndividualFollowerPositions;
    [NonSerialized] private List<Vector2> m_aoIndividualFollowerPositionsCampfire;
    

    public Transform m_oEnemiesTransform;
    public Transform m_oPropsTransform;
    public Transform m_oSceneEntitiesTransform;
    public Transform m_oAlliesInCombatTransform;
    public Transform m_oSceneTerrainMeshesTransform;
    public Transform m_oSceneTerrainPlateausTransform;
    public Transform m_oSceneAssetsTransform;
    public Transform m_oSceneZonesTransform;

    [Header("Limits")]
    [SerializeField] private Transform m_oLimitR;
    [SerializeField] private Transform m_oLimitL;
    [SerializeField] private Transform m_oLimitU;
    [SerializeField] private Transform m_oLimitD;

    public LightConfigurator m_oLightConfiguration;
    public Camera m_oTopCamera;
    public MeshRenderer m_oTerrainPlane;
    private SubSceneDifficulty m_oSubsceneDifficultyManager;

    public List<ProbabilityPair<eWeather>> m_aoRandomWeather = new List<ProbabilityPair<eWeather>>(); 


    /// <summary>
    /// activate sets this to the SubScene being activated, and deactivate sets it to null whichever
    /// SubScene is deactivated.
    /// </summary>
    public static SubScene m_oCurrent;

    // Editor generated
    private List<DialogueSceneEvent> m_aoDialogueEvent;
    private List<DialogueCombat> m_aoDialogueCombatEvent;
    private List<DialogueChooseEventCondition> m_aoDialogueChooseEvent;
    private List<DialogueRecruitFromScene> m_aoDialogueRecruitEvent;
    private List<CinematicEvent> m_aoCinematicEvent;
    private List<BarkCinematicEvent> m_aoBarkCinematicEvent;
    private List<CinematicLoot> m_aoCinematicLoot;

    /// <summary>
    /// Works only on the direct children of the child named "visuals"; if there is no such child,
    /// the method returns before the lake and baked-texture steps as well.
    /// </summary>
    public void loadTerrainMaterial()
    {
        GameObject oVisual = Utils.getChild(base.transform, "visuals")?.gameObject;

        if (oVisual == null)
        {
            return;
        }

        foreach (Transform oT in oVisual.transform)
        {
     
            // Children that hold a TextureInkSelector or a LightConfigurator keep their current
            // materials; every MeshRenderer under the remaining children goes through
            // GameUtils.loadMaterial.
            if (oT.GetComponent<TextureInkSelector>() != null)
            {
                continue;
            }

            if (oT.GetComponent<LightConfigurator>() != null)
            {
                continue;
            }

            MeshRenderer[] aoMeshRenderer = oT.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer oRenderer in aoMeshRenderer)
            {
                GameUtils.loadMaterial(oRenderer);
            }
        }

        // Loads the lake material
        LightConfigurator oLightCOnfigurator = oVisual.GetComponentInChildren<LightConfigurator>();
        if (oLightCOnfigurator != null)
        {
            
            // Uses the most recently loaded scene, not necessarily the scene that holds this
            // object. The name is split on '_' and the second token picks the material, so a scene
            // named "ab_cd" asks for "mat_terrain_lake_cd". A name without '_' throws
            // IndexOutOfRangeException.
            int iSceneCount = SceneManager.sceneCount;
            Scene oScene = SceneManager.GetSceneAt(iSceneCount - 1);
            string[] aName = oScene.name.Split('_');

            Material oMat = SceneSingleton<ContentManager>.Instance.getMaterial("mat_terrain_lake_" + aName[1]);
            if (oMat != null)
            {
                oLightCOnfigurator.m_oWaterLakeMaterial = oMat;
            }
        }

        //Load vertex color baked texture
        {
            int iSceneCount = SceneManager.sceneCount;
            Scene oScene = SceneManager.GetSceneAt(iSceneCount - 1);
            // Substring(3) drops the first three characters of the scene name, so scene "ab_cd"
            // with this object named "X" gives "txt_terrain_vcBakedcd_X". A scene name shorter
            // than three characters throws ArgumentOutOfRangeException.
            String sTextureName = "txt_terrain_vcBaked" + oScene.name.Substring(3) + "_" + gameObject.name;
            Texture oTex = SceneSingleton<ContentManager>.Instance.getBackedTexture(sTextureName);

            if (oTex != null)
            {
                // FindGameObjectsWithTag returns active objects with this tag in every loaded
                // scene, not only under this SubScene.
                GameObject[] TerrainGOs = GameObject.FindGameObjectsWithTag("terrainBakedTexture");

                foreach ( GameObject GO in TerrainGOs) {
                    if(GO.TryGetComponent<MeshRenderer>(out MeshRenderer render))
                    {
                        // Writes to sharedMaterial, so the texture and flag apply to every
                        // renderer that shares that material, not just the tagged object.
                        render.sharedMaterial.SetTexture("_Baked_VertexColor_Texture", oTex);
                        render.sharedMaterial.SetInt("_Baked_Texture_ON_OFF", 1);
                    }
                }
            }
        }
    }

    public void activate()
    {
        // Resets to the origin, the counterpart of deactivate, which moves the object 100 units
        // along x.
        transform.position = Vector3.zero;
        gameObject.SetActive(true);

        // Materials and lighting are set up before m_oCurrent is assigned; m_oLightConfiguration
        // must be assigned in the inspector or initialize throws.
        loadTerrainMaterial();

        m_oLightConfiguration.initialize();

        m_oCurrent = this;
        GameEntity[] aoEntities = this.GetComponentsInChildren<GameEntity>();
        for (int i = 0; i < aoEntities.Length; i++)
        {
            // Polygon shapes get their points recomputed from the shape component's transform
            // before the selectable's radius and shapes are rebuilt from that shape. This runs
            // after SetActive, so GetComponentsInChildren also finds entities that were inactive
            // only because this object was.
            if (aoEntities[i].m_oShapeC.m_oShape is ShapePolygon oShapePolygon)
            {
                oShapePolygon.calculatePoints(aoEntities[i].m_oShapeC.transform);
            }

            aoEntities[i].m_oSelectable?.reCalculateRadiusAndShapes(aoEntities[i].m_oShapeC.m_oShape, aoEntities[i].m_oElementUI, aoEntities[i].isZone());
        }
    }

    public void deactivate()
    {
        m_oCurrent = null;
        gameObject.SetActive(false);
        transform.position = Vector3.right * 100;
    }

    /// <summary>
    /// Lazily finds the SubSceneDifficulty on this object or its children and caches it. While none
    /// is found the cache stays null, so each later call searches again.
    /// </summary>
    public SubSceneDifficulty getDifficultyManager()
    {
        if (m_oSubsceneDifficultyManager == null)
        {
            m_oSubsceneDifficultyManager = GetComponentInChildren<SubSceneDifficulty>();
        }
        return m_oSubsceneDifficultyManager;
    }

    /// <summary>
    /// Returns the x extent between the right and left markers and the z extent between the up and
    /// down markers; with R at x=40 and L at x=-10 the first component is 50. The values are
    /// signed, so swapped markers give negative sizes.
    /// </summary>
    public Vector2 getLimits()
    {
        return new Vector2(m_oLimitR.position.x - m_oLimitL.position.x, m_oLimitU.position.z - m_oLimitD.position.z);
    }

    /// <summary>
    /// True if the collider belongs to any of the four limit transforms; colliders on their
    /// children are not checked.
    /// </summary>
    public bool isColliderFromLimits(Collider _oCollider)
    {
        if (Utils.contains(m_oLimitR.GetComponents<Collider>(), _oCollider))
        {
            return true;
        }

        if (Utils.contains(m_oLimitL.GetComponents<Collider>(), _oCollider))
        {
            return true;
        }

        if (Utils.contains(m_oLimitU.GetComponents<Collider>(), _oCollider))
        {
            return true;
        }

        if (Utils.contains(m_oLimitD.GetComponents<Collider>(), _oCollider))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Each lookup below is a linear scan over one cached list and returns a new list, empty when
    /// nothing matches.
    /// </summary>
    public List<DialogueSceneEvent> getDialogueSceneEvent(GameEntity _oE)
    {
        List<DialogueSceneEvent> aoResult = new List<DialogueSceneEvent>();
        for (int i = 0; i < m_aoDialogueEvent.Count; i++)
        {
            if (m_aoDialogueEvent[i].m_aoEntities.Contains(_oE))
            {
                aoResult.Add(m_aoDialogueEvent[i]);
            }
        }
        return aoResult;
    }

    public List<DialogueRecruitFromScene> getRecruitSceneEvent(GameEntity _oE)
    {
        List<DialogueRecruitFromScene> aoResult = new List<DialogueRecruitFromScene>();
        for (int i = 0; i < m_aoDialogueRecruitEvent.Count; i++)
        {
            if (m_aoDialogueRecruitEvent[i].m_lAdventurers.Contains(_oE))
            {
                aoResult.Add(m_aoDialogueRecruitEvent[i]);
            }
        }
        return aoResult;
    }

    public List<DialogueChooseEventCondition> getDialogueChooseEventConditions(GameEntity _oE)
    {
        List<DialogueChooseEventCondition> aoResult = new List<DialogueChooseEventCondition>();
        for (int i = 0; i < m_aoDialogueChooseEvent.Count; i++)
        {
            // Only conditions that implement IEntityCondition are considered; other condition
            // types never match.
            if ((m_aoDialogueChooseEvent[i].m_oCondition as IEntityCondition) is IEntityCondition oCondition && oCondition.Entity == _oE)
            {
                aoResult.Add(m_aoDialogueChooseEvent[i]);
            }
        }
        return aoResult;
    }

    /// <summary>
    /// Returns one entry per matching objective, so a combat event with two objectives targeting
    /// the entity yields two entries that differ only in the objective index o.
    /// </summary>
    public List<GameEntitysOnBuildData.CombatObjectivesData> getDialogueCombatObjectives(GameEntity _oE)
    {
        List<GameEntitysOnBuildData.CombatObjectivesData> aoResult = new List<GameEntitysOnBuildData.CombatObjectivesData>();

        for (int i = 0; i < m_aoDialogueCombatEvent.Count; i++)
        {
            for (int o = 0; o < m_aoDialogueCombatEvent[i].m_aoCombatObjectives.Length; o++)
            {
                if (m_aoDialogueCombatEvent[i].m_aoCombatObjectives[o].m_aoTargets.Contains(_oE))
                {
                    aoResult.Add(new GameEntitysOnBuildData.CombatObjectivesData(m_aoDialogueCombatEvent[i], o));
                }
            }
        }
        return aoResult;
    }

    public List<DialogueSceneEvent> getDialogueSceneEvent(Transform _oT)
    {
        List<DialogueSceneEvent> aoResult = new List<DialogueSceneEvent>();
        for (int i = 0; i < m_aoDialogueEvent.Count; i++)
        {
            if (m_aoDialogueEvent[i].m_oReferenceTransform == _oT)
            {
                aoResult.Add(m_aoDialogueEvent[i]);
            }
        }
        return aoResult;
    }

    /// <summary>
    /// _bHide chooses which list is searched: true matches events whose m_aoToHide holds the
    /// object, false matches events whose m_aoToShow holds it.
    /// </summary>
    public List<DialogueSceneEvent> getDialogueSceneEvent(GameObject _oGO, bool _bHide)
    {
        List<DialogueSceneEvent> aoResult = new List<DialogueSceneEvent>();
        for (int i = 0; i < m_aoDialogueEvent.Count; i++)
        {
            if(_bHide)
            {
                if (m_aoDialogueEvent[i].m_aoToHide.Contains(_oGO))
                {
                    aoResult.Add(m_aoDialogueEvent[i]);
                }
            }
            else
            {
                if (m_aoDialogueEvent[i].m_aoToShow.Contains(_oGO))
                {
                    aoResult.Add(m_aoDialogueEvent[i]);
                }
            }
        }
        return aoResult;
    }

    public List<AssetsOnBuildCreator.CinematicEventOnBuildAsset> getAssetCinematicEvents(GameObject _oGO)
    {
        List<AssetsOnBuildCreator.CinematicEventOnBuildAsset> aoResult = new List<AssetsOnBuildCreator.CinematicEventOnBuildAsset>();
        for (int i = 0; i < m_aoCinematicEvent.Count; i++)
        {
            for (int o = 0; o < m_aoCinematicEvent[i].m_aoEvents.Count; o++)
            {
                // The custom list is checked first, so a sub-event listing the object as both
                // custom and except gives a single entry with m_bCustomOrExcept true. Each entry
                // records the event and the sub-event index o.
                if (m_aoCinematicEvent[i].m_aoEvents[o].m_aoCustomObjects.Contains(_oGO))
                {
                    AssetsOnBuildCreator.CinematicEventOnBuildAsset oEvent = new AssetsOnBuildCreator.CinematicEventOnBuildAsset();
                    oEvent.m_oCinematicEvent = m_aoCinematicEvent[i];
                    oEvent.m_iEvent = o;
                    oEvent.m_bCustomOrExcept = true;
                    aoResult.Add(oEvent);
                }
                else if (m_aoCinematicEvent[i].m_aoEvents[o].m_aoExceptObjects.Contains(_oGO))
                {
                    AssetsOnBuildCreator.CinematicEventOnBuildAsset oEvent = new AssetsOnBuildCreator.CinematicEventOnBuildAsset();
                    oEvent.m_oCinematicEvent = m_aoCinematicEvent[i];
                    oEvent.m_iEvent = o;
                    oEvent.m_bCustomOrExcept = false;
                    aoResult.Add(oEvent);
                }
            }
        }
        return aoResult;
    }

    public List<BarkCinematicEvent> getBarkCinematicEvents(GameEntity _oGO)
    {
        List<BarkCinematicEvent> aoResult = new List<BarkCinematicEvent>();
        for (int i = 0; i < m_aoBarkCinematicEvent.Count; i++)
        {
            // Only the first entity returned by getGameEntities is compared; an empty result
            // throws IndexOutOfRangeException or ArgumentOutOfRangeException, depending on the
            // collection type.
            if ((m_aoBarkCinematicEvent[i].m_oEntityReference as GameEntityReference) is GameEntityReference oGERef && oGERef.getGameEntities()[0] == _oGO)
            {
                aoResult.Add(m_aoBarkCinematicEvent[i]);
            }
        }
        return aoResult;
    }

    public List<GameEntitysOnBuildData.CinematicEventOnBuildGameEntity> getEntityCinematicEvents(GameEntity _oGO)
    {
        List< GameEntitysOnBuildData.CinematicEventOnBuildGameEntity > aoResult = new List<GameEntitysOnBuildData.CinematicEventOnBuildGameEntity>();
        for (int i = 0; i < m_aoCinematicEvent.Count; i++)
        {
            for (int o = 0; o < m_aoCinematicEvent[i].m_aoEvents.Count; o++)
            {
                if ((m_aoCinematicEvent[i].m_aoEvents[o].m_oEntity as GameEntityReference) is GameEntityReference oGERef && oGERef.getGameEntities()[0] == _oGO)
                {
                    GameEntitysOnBuildData.CinematicEventOnBuildGameEntity oEvent = new GameEntitysOnBuildData.CinematicEventOnBuildGameEntity();
                    oEvent.m_oCinematicEvent = m_aoCinematicEvent[i];
                    oEvent.m_iEvent = o;
                    aoResult.Add(oEvent);
                }
            }
        }
        return aoResult;
    }

    public List<CinematicLoot> getEntityCinematicLoot(GameEntity _oGO)
    {
        List< CinematicLoot > aoResult = new List<CinematicLoot>();
        for (int i = 0; i < m_aoCinematicLoot.Count; i++)
        {
            if (m_aoCinematicLoot[i].m_oRecruitedEntitySceneReference == _oGO)
            {
                aoResult.Add(m_aoCinematicLoot[i]);
            }
        }
        return aoResult;
    }


    /// <summary>
    /// Stores the event lists before any conversion, so the lookup methods already work while each
    /// createObject call, which receives this SubScene, runs.
    /// </summary>
    public void addEntitiesToBuild(List<DialogueSceneEvent> aoDialogueEvent, List<DialogueCombat> aoDialogueCombatEvent, List<DialogueChooseEventCondition> _aoDialogueChooseEvent, 
        List<DialogueRecruitFromScene> aoDialogueRecruitEvent, List<CinematicEvent> aoCinematicEvent, List<BarkCinematicEvent> aoBarkCinematicEvent, List<CinematicLoot> _aoCinematicLoot)
    {
        m_aoDialogueCombatEvent = aoDialogueCombatEvent;
        m_aoDialogueEvent = aoDialogueEvent;
        m_aoDialogueChooseEvent = _aoDialogueChooseEvent;
        m_aoDialogueRecruitEvent = aoDialogueRecruitEvent;
        m_aoCinematicEvent = aoCinematicEvent;
        m_aoBarkCinematicEvent = aoBarkCinematicEvent;
        m_aoCinematicLoot = _aoCinematicLoot;

        GameEntity oE;
        // A new AssetsOnBuildCreator is added to the container for each converted child.
        // DestroyImmediate removes the child at once, so the next child shifts into index i and
        // i-- makes the loop visit it. Children without a GameEntity are left in place and
        // skipped. The same pattern repeats for props, scene entities, allies and zones.
        for (int i = 0; i < m_oEnemiesTransform.childCount; i++)
        {
            oE = m_oEnemiesTransform.GetChild(i).GetComponent<GameEntity>();
            if (oE != null)
            {
                m_oEnemiesTransform.gameObject.AddComponent<AssetsOnBuildCreator>().createObject(oE.gameObject, this);
                DestroyImmediate(oE.gameObject);
                i--;
            }
        }

        for (int i = 0; i < m_oPropsTransform.childCount; i++)
        {
            oE = m_oPropsTransform.GetChild(i).GetComponent<GameEntity>();
            if (oE != null)
            {
                m_oPropsTransform.gameObject.AddComponent<AssetsOnBuildCreator>().createObject(oE.gameObject, this);
                DestroyImmediate(oE.gameObject);
                i--;
            }
        }

        for (int i = 0; i < m_oSceneEntitiesTransform.childCount; i++)
        {
            oE = m_oSceneEntitiesTransform.GetChild(i).GetComponent<GameEntity>();
            if (oE != null)
            {
                m_oSceneEntitiesTransform.gameObject.AddComponent<AssetsOnBuildCreator>().createObject(oE.gameObject, this);
                DestroyImmediate(oE.gameObject);
                i--;
            }
        }

        for (int i = 0; i < m_oAlliesInCombatTransform.childCount; i++)
        {
            oE = m_oAlliesInCombatTransform.GetChild(i).GetComponent<GameEntity>();
            if (oE != null)
            {
                m_oAlliesInCombatTransform.gameObject.AddComponent<AssetsOnBuildCreator>().createObject(oE.gameObject, this);
                DestroyImmediate(oE.gameObject);
                i--;
            }
        }

        for (int i = 0; i < m_oSceneZonesTransform.childCount; i++)
        {
            oE = m_oSceneZonesTransform.GetChild(i).GetComponent<GameEntity>();
            if (oE != null)
            {
                m_oSceneZonesTransform.gameObject.AddComponent<AssetsOnBuildCreator>().createObject(oE.gameObject, this);
                DestroyImmediate(oE.gameObject);
                i--;
            }
        }

        // i--, i++ leaves i at 0, so every pass converts and destroys the first child, whether or
        // not it has a GameEntity, until the container is empty. This terminates only because
        // DestroyImmediate lowers childCount right away; a deferred Destroy would leave child 0 in
        // place and repeat it forever.
        for (int i = 0; i < m_oSceneAssetsTransform.childCount; i--, i++)
        {
            m_oSceneAssetsTransform.gameObject.AddComponent<AssetsOnBuildCreator>().createObject(m_oSceneAssetsTransform.GetChild(i).gameObject, this);
            DestroyImmediate(m_oSceneAssetsTransform.GetChild(i).gameObject);
        }
        for (int i = 0; i < m_oSceneTerrainPlateausTransform.childCount; i--, i++)
        {
            m_oSceneTerrainPlateausTransform.gameObject.AddComponent<AssetsOnBuildCreator>().createObject(m_oSceneTerrainPlateausTransform.GetChild(i).gameObject, this);
            DestroyImmediate(m_oSceneTerrainPlateausTransform.GetChild(i).gameObject);
        }
        for (int i = 0; i < m_oSceneTerrainMeshesTransform.childCount; i--, i++)
        {
            m_oSceneTerrainMeshesTransform.gameObject.AddComponent<AssetsOnBuildCreator>().createObject(m_oSceneTerrainMeshesTransform.GetChild(i).gameObject, this);
            DestroyImmediate(m_oSceneTerrainMeshesTransform.GetChild(i).gameObject);

        }

        // Runs after every conversion and needs a SubSceneDifficulty in the hierarchy; otherwise
        // getDifficultyManager returns null and this throws.
        getDifficultyManager().m_aoMandatoryEntities.Clear();
    }

    /// <summary>
    /// On first use, each child of the generic spawn point gives one leader position, and that
    /// child's first child gives the matching follower position, so index k pairs a leader with its
    /// follower. Every spawn child must have at least one child, and _iIndex must be below the
    /// spawn child count.
    /// </summary>
    public Vector2 getIndividualPositions(bool bFollower, int _iIndex)
    {
        if (m_aoIndividualPositions == null)
        {
            m_aoIndividualPositions = new List<Vector2>();
            for (int i = 0; i < m_oHumanTeamSpawnPointGeneric.childCount; i++)
            {
                m_aoIndividualPositions.Add(m_oHumanTeamSpawnPointGeneric.GetChild(i).posXZ());
            }
        }

        if (m_aoIndividualFollowerPositions == null)
        {
            m_aoIndividualFollowerPositions = new List<Vector2>();
            for (int i = 0; i < m_oHumanTeamSpawnPointGeneric.childCount; i++)
            {
                m_aoIndividualFollowerPositions.Add(m_oHumanTeamSpawnPointGeneric.GetChild(i).GetChild(0).posXZ());
            }
        }
        // The caches are never rebuilt, so spawn children added or moved after the first call are
        // ignored.
        return (bFollower ? m_aoIndividualFollowerPositions : m_aoIndividualPositions)[_iIndex];
    }
    public int getCampfireIndividualPositionsCount()
    {
        // Returns the cached count once the campfire lists exist, otherwise the live child count;
        // the two differ only if children change after the first getCampfireIndividualPositions
        // call.
        return m_aoIndividualPositionsCampfire?.Count ?? m_oHumanTeamSpawnPointCampfire.childCount;
    }
    /// <summary>
    /// Same lazy leader and follower pairing as getIndividualPositions, read from the campfire
    /// spawn point and kept in separate caches.
    /// </summary>
    public Vector2 getCampfireIndividualPositions(bool bFollower, int _iIndex)
    {
        if (m_aoIndividualPositionsCampfire == null)
        {
            m_aoIndividualPositionsCampfire = new List<Vector2>();
            for (int i = 0; i < m_oHumanTeamSpawnPointCampfire.childCount; i++)
            {
                m_aoIndividualPositionsCampfire.Add(m_oHumanTeamSpawnPointCampfire.GetChild(i).posXZ());
            }
        }
        if (m_aoIndividualFollowerPositionsCampfire == null)
        {
            m_aoIndividualFollowerPositionsCampfire = new List<Vector2>();
            for (int i = 0; i < m_oHumanTeamSpawnPointCampfire.childCount; i++)
            {
                m_aoIndividualFollowerPositionsCampfire.Add(m_oHumanTeamSpawnPointCampfire.GetChild(i).GetChild(0).posXZ());
            }
        }
        return (bFollower ? m_aoIndividualFollowerPositionsCampfire : m_aoIndividualPositionsCampfire)[_iIndex];
    }

}
