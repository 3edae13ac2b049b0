/*
 * Captures, at build time, the scene-side data tied to one GameEntity and later puts it back onto
 * an entity. The constructor reads the entity's facing, its base life and whether its SubScene's
 * difficulty manager marks it as mandatory. It also collects every scene dialogue, recruit, bark,
 * cinematic and loot entry that refers to the entity, plus the vertex, UV and triangle data of its
 * ShapePolygon meshes. applyDataToEntity then writes the entity back into each of those scene
 * objects and rebuilds the meshes from the stored arrays, so it must run after the constructor and
 * against the same scene objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[System.Serializable]
public class GameEntitysOnBuildData
{
    /// <summary>
    /// Pairs a cinematic event with the index in its m_aoEvents list whose entity slot points at
    /// this entity; applyDataToEntity uses that index to set the slot.
    /// </summary>
    [System.Serializable]
    public class CinematicEventOnBuildGameEntity
    {
        public CinematicEvent m_oCinematicEvent;
        public int m_iEvent;
    }

    /// <summary>
    /// Pairs a combat dialogue with the index of the objective in m_aoCombatObjectives whose target
    /// list holds this entity.
    /// </summary>
    [System.Serializable]
    public class CombatObjectivesData
    {
        public DialogueCombat m_oDialogueCombat;
        public int m_iObjectiveLine;
        public CombatObjectivesData(DialogueCombat dialogueCombat, int iObj)
        {
            m_oDialogueCombat = dialogueCombat;
            m_iObjectiveLine = iObj;
        }
    }

    public float m_fMaxLife;

    //visuals
    public bool m_bInitialFacingRight;

    //scene event
    public bool m_bIsMandatory;
    public List<DialogueSceneEvent> m_aoDialogueSceneEventEntity = new List<DialogueSceneEvent>();
    public List<DialogueChooseEventCondition> m_aoDialogueChooseEventConditions = new List<DialogueChooseEventCondition>();
    public List<CombatObjectivesData> m_aoDialogueCombatObjectiveEntity = new List<CombatObjectivesData>();
    public List<DialogueRecruitFromScene> m_aoDialogueRecruitEntity = new List<DialogueRecruitFromScene>();
    public List<BarkCinematicEvent> m_aoBarkCinematicEvent = new List<BarkCinematicEvent>();
    public List<CinematicEventOnBuildGameEntity> m_aoCinematicEvent = new List<CinematicEventOnBuildGameEntity>();
    public List<CinematicLoot> m_aoCinematicLoot = new List<CinematicLoot>();
    public bool m_bSaved;
    public bool m_bIsPrimaryHero;
    //shapePolygon
    public Vector3[] m_avPoints2D;
    public Vector2[] m_avUV2D;
    public int[] m_aiTriangles2D;
    public Vector3 m_vMesh2DLocalPos;
    public Vector3[] m_avPoints3D;
    public Vector2[] m_avUV3D;
    public int[] m_aiTriangles3D;
    public Vector3 m_vMesh3DLocalPos;

    /// <summary>
    /// The entity must sit under a SubScene, which is found even through inactive parents. The mesh
    /// fields stay null when there is no ShapePolygon, or when a mesh filter has no shared mesh.
    /// </summary>
    public GameEntitysOnBuildData(GameEntity _oE)
    {
        m_bSaved = true;
        m_bIsPrimaryHero = _oE.getIsPrimaryHero();

        if (_oE.m_oVisual != null)
            m_bInitialFacingRight = _oE.m_oVisual.m_bFaceRightOrLeft;

        if (_oE.m_oCombat != null)
            m_fMaxLife = _oE.m_oCombat.m_fBaseLife;

        SubScene oScene = _oE.GetComponentInParent<SubScene>(true);
        m_bIsMandatory = oScene.getDifficultyManager().m_aoMandatoryEntities.Contains(_oE);
        m_aoDialogueSceneEventEntity.AddRange(oScene.getDialogueSceneEvent(_oE));        
        m_aoDialogueRecruitEntity.AddRange(oScene.getRecruitSceneEvent(_oE));
        m_aoDialogueChooseEventConditions.AddRange(oScene.getDialogueChooseEventConditions(_oE));
        m_aoDialogueCombatObjectiveEntity.AddRange(oScene.getDialogueCombatObjectives(_oE));
        m_aoBarkCinematicEvent.AddRange(oScene.getBarkCinematicEvents(_oE));
        m_aoCinematicEvent.AddRange(oScene.getEntityCinematicEvents(_oE));
        m_aoCinematicLoot.AddRange(oScene.getEntityCinematicLoot(_oE));

        if (_oE.m_oShapeC != null)
        {
            ShapePolygon oShapePolygon = _oE.m_oShapeC.m_oShape as ShapePolygon;
            if (oShapePolygon != null)
            {
                MeshFilter oMesh;
                oMesh = oShapePolygon.m_oMesh2D;
                if (oMesh != null)
                {
                    if (oMesh.sharedMesh != null)
                    {
                        // Vertices, UVs and triangles are kept as separate arrays so that
                        // applyDataToEntity can build a fresh Mesh from them, and the filter's
                        // local position is kept alongside.
                        m_avPoints2D = oMesh.sharedMesh.vertices;
                        m_avUV2D = oMesh.sharedMesh.uv;
                        m_aiTriangles2D = oMesh.sharedMesh.triangles;
                        m_vMesh2DLocalPos = oMesh.transform.localPosition;
                    }
                    else
                    {
                        // The scene named in this log is the last loaded scene, which need not be
                        // the one holding the entity.
                        Deb.logError(_oE.gameObject.name + " in parent: " + _oE.transform.parent.name + " in scene: " + UnityEngine.SceneManagement.SceneManager.GetSceneAt(UnityEngine.SceneManagement.SceneManager.sceneCount - 1).name + " has bug in shared mesh of ShapePolygon 2D mesh, please check it.");
                    }
                }

                oMesh = oShapePolygon.m_oMesh3D;
                if (oMesh != null)
                {
                    if (oMesh.sharedMesh != null)
                    {
                        m_avPoints3D = oMesh.sharedMesh.vertices;
                        m_avUV3D = oMesh.sharedMesh.uv;
                        m_aiTriangles3D = oMesh.sharedMesh.triangles;
                        m_vMesh3DLocalPos = oMesh.transform.localPosition;
                    }
                    else
                    {
                        Deb.logError(_oE.gameObject.name + " in parent: " + _oE.transform.parent.name + " in scene: " + UnityEngine.SceneManagement.SceneManager.GetSceneAt(UnityEngine.SceneManagement.SceneManager.sceneCount - 1).name + " has bug in shared mesh of ShapePolygon 3D mesh, please check it.");
                    }
                }
               
            }
        }

        

    }

    /// <summary>
    /// Adds the entity to each captured list with no duplicate check, so calling this twice on the
    /// same entity registers it twice.
    /// </summary>
    public virtual void applyDataToEntity(GameEntity _oE)
    {
        _oE.setIsPrimaryHero(m_bIsPrimaryHero);


        for (int i = 0; i < m_aoDialogueSceneEventEntity.Count; i++)
        {
            var e = m_aoDialogueSceneEventEntity[i];
            if (e != null) e.m_aoEntities.Add(_oE);
        }

        for (int i = 0; i < m_aoDialogueRecruitEntity.Count; i++)
        {
            var e = m_aoDialogueRecruitEntity[i];
            if (e != null) e.m_lAdventurers.Add(_oE);
        }

        for (int i = 0; i < m_aoDialogueCombatObjectiveEntity.Count; i++)
        {
            var e = m_aoDialogueCombatObjectiveEntity[i].m_oDialogueCombat;
            // m_iObjectiveLine indexes m_aoCombatObjectives directly, so an index past the end of
            // the list throws.
            if (e != null) e.m_aoCombatObjectives[m_aoDialogueCombatObjectiveEntity[i].m_iObjectiveLine].m_aoTargets.Add(_oE);
        }

        for (int i = 0; i < m_aoDialogueChooseEventConditions.Count; i++)
        {
            var e = m_aoDialogueChooseEventConditions[i].m_oCondition as IEntityCondition;
            if (e != null) e.Entity = _oE;
        }

        for (int i = 0; i < m_aoBarkCinematicEvent.Count; i++)
            m_aoBarkCinematicEvent[i].m_oEntityReference = new GameEntityReference(_oE);

        for (int i = 0; i < m_aoCinematicLoot.Count; i++)
            m_aoCinematicLoot[i].m_oRecruitedEntitySceneReference = _oE;

        for (int i = 0; i < m_aoCinematicEvent.Count; i++)
        {
            var e = m_aoCinematicEvent[i].m_oCinematicEvent;
            // Uses the same direct indexing as the combat objectives, with m_iEvent as the index
            // into m_aoEvents.
            if (e != null) e.m_aoEvents[m_aoCinematicEvent[i].m_iEvent].m_oEntity = new GameEntityReference(_oE);
        }

        if (_oE.m_oVisual != null)
            _oE.m_oVisual.setFacingRightOrLeft(m_bInitialFacingRight);

        if(m_bIsMandatory)
            _oE.GetComponentInParent<SubScene>(true).getDifficultyManager().m_aoMandatoryEntities.Add(_oE);

        if (_oE.m_oCombat != null) {
            // Base life is written first so that reCalculateMaxLife derives the maximum from the
            // restored value.
            _oE.m_oCombat.m_fBaseLife = m_fMaxLife;
            _oE.m_oCombat.reCalculateMaxLife();
        }

        if (_oE.m_oShapeC != null)
        {
            ShapePolygon oShapePolygon = _oE.m_oShapeC.m_oShape as ShapePolygon;
            if (oShapePolygon != null)
            {
                // Runs before the meshes are replaced, so the cleanup sees the old shape state.
                GameUtils.destroyShapePolygonUnusedStuff(oShapePolygon);
                MeshFilter oMeshComponent;

                //2D mesh
                oMeshComponent = oShapePolygon.m_oMesh2D;
                if (oMeshComponent != null)
                {
                    // Vertices are set before triangles because Unity checks triangle indices
                    // against the current vertex count. Normals and tangents are not stored, so
                    // they are recomputed here, normals first, since tangents are built from
                    // normals and UVs.
                    Mesh oMesh = new Mesh();
                    oMesh.vertices = m_avPoints2D;
                    oMesh.uv = m_avUV2D;
                    oMesh.triangles = m_aiTriangles2D;
                    oMesh.RecalculateBounds();
                    oMesh.RecalculateNormals();
                    oMesh.RecalculateTangents();
                    oMeshComponent.mesh = oMesh;
                    oMeshComponent.transform.localPosition = m_vMesh2DLocalPos;
                }

                //3D mesh
                oMeshComponent = oShapePolygon.m_oMesh3D;
                if (oMeshComponent != null)
                {
                    Mesh oMesh = new Mesh();
                    oMesh.vertices = m_avPoints3D;
                    oMesh.uv = m_avUV3D;
                    oMesh.triangles = m_aiTriangles3D;
                    oMesh.RecalculateBounds();
                    oMesh.RecalculateNormals();
                    oMesh.RecalculateTangents();
                    oMeshComponent.mesh = oMesh;
                    oMeshComponent.transform.localPosition = m_vMesh3DLocalPos;
                }
            }

            //shape update after mesh change
            _oE.m_oShapeC.m_oShape.calculateShape();
        }

        if (_oE.m_oSelectable != null)
        {
            // Runs last, after the shape has been recalculated from the new meshes.
            _oE.m_oSelectable?.reCalculateRadiusAndShapes();
        }
    }
}
