/*
 * Fits an entity's physics colliders to its logical shape and builds a grid of hit-point objects
 * on it. It also forwards turn updates to the ObstacleLevel components on the same object.
 * `initialize` collects those obstacles. `afterInitialized` then sizes the main and ranged
 * colliders from the shape and lays out hit points under the rotator transform. During play,
 * `rotate3RaysCollisions` turns that rotator to face a shooter. `paintHitPoints` and
 * `resetHitPoints` walk the grid, skipping its empty cells.
 */
using System.Collections.Generic;
using UnityEngine;

public class ECollidable : EComponent
{
    public int m_iSize = 1;                           // Tamaďż˝o de la entidad en casillas.
    public float m_fCollidingExtraDamage;
    public Vector2 m_vRangedHitsRequired = new Vector2(5,10);
    /// <summary>
    /// Extra collider used for ranged attacks. `setCollisionsDimensions` sizes it from the shape,
    /// and `isColliderFromEntity` accepts it alongside the main collider.
    /// </summary>
    public Collider m_oColliderRanged = null;

    [Header("Colliders3dEntity")]
    public Transform m_oCollisionPointsParentRotator;
    [System.NonSerialized]
    public Colliders3dEntity[,] m_aoHitPositions = new Colliders3dEntity[0, 0];
    [System.NonSerialized]
    public int m_iTotalHitPositions = 0;
    /// <summary>
    /// Filled once in `initialize` from the ObstacleLevel components on this object.
    /// </summary>
    ObstacleLevel[] m_aoObstacles = null;

    /// <summary>
    /// Height above the character base of the lowest hit-point row. It is also the minimum height a
    /// character needs to get one row.
    /// </summary>
    const float Y_MIN_HITPOINTS_SEPARATION = 0.05f;
    const float X_HITPOINTS_SEPARATION = 0.175f;
    const float Y_HITPOINTS_SEPARATION = 0.35f;
    #region Main
    //////////////////////////////////////////////////
    public override void initialize()
    {
        // Obstacles are gathered here, before `afterInitialized` sizes colliders and builds hit
        // points from GameEntity.
        base.initialize();

        m_aoObstacles = GetComponents<ObstacleLevel>();
    }
    //////////////////////////////////////////////////
    public override void afterInitialized()
    {
        base.afterInitialized();

        setCollisionsDimensions( GameEntity);

        createCollisionPoints( GameEntity);
    }

    #region Collisions3dEntity
    /// <summary>
    /// Colorea los puntos de colision para tener una referencia clara de que puntos son al disparar.
    /// </summary>
    //////////////////////////////////////////////////
    public void paintHitPoints()
    {
        for(int i = 0; i < m_aoHitPositions.GetLength(0); i++)
        {
            for(int j = 0; j < m_aoHitPositions.GetLength(1); j++)
            {
                if(m_aoHitPositions[i,j]!=null)
                {
                    m_aoHitPositions[i, j].paint();
                }
            }
        }
    }
    //////////////////////////////////////////////////
    public void resetHitPoints()
    {
        for (int i = 0; i < m_aoHitPositions.GetLength(0); i++)
        {
            for (int j = 0; j < m_aoHitPositions.GetLength(1); j++)
            {
                if (m_aoHitPositions[i, j] != null)
                {
                    m_aoHitPositions[i, j].resetHitCollider();
                }
            }
        }
    }
    //////////////////////////////////////////////////
    public void createCollisionPoints( GameEntity _oEntity)
    {
        if ( m_oCollisionPointsParentRotator != null)
        {
            // Starts at 1 so the template at child 0 survives while earlier clones are destroyed.
            // Outside play mode the destroy is requested immediately.
            for (int i = 1; i < m_oCollisionPointsParentRotator.childCount; i++)
            {
                Utils.destroy( m_oCollisionPointsParentRotator.GetChild( i), 0f, !Application.isPlaying);
            }

            // Calculas la cantidad de columnas.
            float fShapeWidth;
            Shape oDefaultShape = _oEntity.m_oShapeC.m_oShape;

            if ( oDefaultShape as ShapeRadius != null)
            {
                fShapeWidth = (oDefaultShape as ShapeRadius).getRadius(false);
            }
            else
            {
                // Half the bounds width, so both the radius case and the polygon case give a
                // distance from the centre.
                fShapeWidth = ( oDefaultShape.m_oBounds.maxX - oDefaultShape.m_oBounds.minX) / 2;
            }

            int iColumns = 0;
            // Counts how many 0.175 steps fit in the half-width. For example, radius 0.5 gives
            // 0.175 then 0.35 inside, so 2 columns per side and 5 in total.
            while ( fShapeWidth > X_HITPOINTS_SEPARATION * (1+ iColumns))
            {
                iColumns++;
            }

            // Calculas la cantidad de filas.
            int iRows = 0;
            // Counts rows spaced 0.35 apart above the 0.05 offset. A height of 1.0 passes at 0.05,
            // 0.4 and 0.75, giving 3 rows. A height of 0.05 or less gives 0 rows, so no hit points
            // are made.
            while ( _oEntity.m_fCharacterHeight > Y_MIN_HITPOINTS_SEPARATION + Y_HITPOINTS_SEPARATION * iRows)
            {
                iRows++;
            }

            int iColumnsCreate = iColumns * 2+ 1;

            m_iTotalHitPositions = 0;
            m_aoHitPositions = new Colliders3dEntity[iRows, iColumnsCreate];

            // La posiciďż˝n del puntero seria la parte mďż˝s a la izquierda / abajo de todos los puntos.
            // Desplazamos el punio hacia la derecha y arriba para crear los colliders donde queremos.
            Vector3 vPointerPos = transform.localPosition + Vector3.up * (Y_MIN_HITPOINTS_SEPARATION + _oEntity.m_fCharacterHeightBase) + Vector3.left * X_HITPOINTS_SEPARATION * iColumns;

            // Toggled on every visited cell and never reset between rows, so the spawned cells
            // form a checkerboard. With 3 rows of 5 it spawns 3, then 2, then 2 on the trimmed top
            // row, 7 in total.
            bool bSpawnCollider = true;
            for (int i = 0; i < iRows; i++)
            {
                int iStart = 0;
                int iEnd = iColumnsCreate;  // El numero de colliders != columnas.

                // The top row of a grid with more than one row drops its first and last columns.
                // With 5 columns it visits only j = 1 to 3.
                if ( i+1  == iRows && i != 0) // Mientras creas 3 filas la ultima saltas la primera y la ultima.
                {
                    iStart = 1;
                    iEnd -= iStart;
                }

                for (int j = iStart; j < iEnd; j++)
                {
                    // Si el collider debe ser creado.

                    if ( bSpawnCollider)
                    {
                        m_iTotalHitPositions++;
                        // Cell (0,0) always spawns because the toggle starts true and row 0 starts
                        // at j = 0. It reuses the template itself; every other spawned cell clones
                        // it and takes the newly added last child.
                        if (j != 0 || i != 0)
                        {
                            // Mantiene los colliders ya existentes en la transform.
                            Instantiate(m_oCollisionPointsParentRotator.GetChild(0).gameObject, m_oCollisionPointsParentRotator);
                        }
                        m_aoHitPositions[i, j] = m_oCollisionPointsParentRotator.GetChild((j != 0 || i != 0) ? m_oCollisionPointsParentRotator.childCount - 1 : 0).GetComponent<Colliders3dEntity>();
                        m_aoHitPositions[i, j].initialize();

                        // x steps 0.175 per column from the pointer, y steps 0.35 per row, and z
                        // is 0 in the rotator's local space.
                        m_aoHitPositions[i, j].transform.localPosition = new Vector3( vPointerPos.x + j* X_HITPOINTS_SEPARATION, 0, 0 );
                        Utils.setLocalPositionZ(m_aoHitPositions[i, j].transform, 0);
                        Utils.setLocalPositionY(m_aoHitPositions[i, j].transform, vPointerPos.y + i * Y_HITPOINTS_SEPARATION);
                    }
                    bSpawnCollider = !bSpawnCollider;
                }
            }
        }
    }
    /// Usado para poner los rayos de los costados laterales de la entidad segďż˝n la posiciďż˝n con el jugador.
    //////////////////////////////////////////////////
    public void rotate3RaysCollisions(Transform _oShooter)
    {
        Shape oShape = GameEntity.m_oShapeC.m_oShape;
        float fShapeWidth;

        if (oShape as ShapeRadius != null)
        {
            fShapeWidth = (oShape as ShapeRadius).getRadius(false);
        }
        else
        {
            // Uses the full bounds width for polygons but the radius for circles. This value sizes
            // the tall-grass collisions only.
            fShapeWidth = (oShape.m_oBounds.maxX - oShape.m_oBounds.minX);
        }

        // Facing the shooter keeps the hit-point grid perpendicular to the line of fire.
        m_oCollisionPointsParentRotator.LookAt(_oShooter, Vector3.up);

        // Only while covered by vegetation: each vegetation zone touching or containing the entity
        // also turns its three-ray grass collider. It is then sized from the shape point closest
        // to the shooter on the XZ plane.
        if (GameEntity.m_oModifiers.hasStatus(eStatus.CoveredByVegetation, false))
        {
            List<Zone> aoZones = SceneSingleton<ZoneManager>.Instance.getZonesFromEntityByContactOrInside( GameEntity, false);
            for (int i = 0; i < aoZones.Count; i++)
            {
                if (aoZones[i].m_eZoneType == eZoneType.Vegetation)
                {
                    aoZones[i].m_oTallGrassCollider3Rays.transform.LookAt(_oShooter, Vector3.up);
                    aoZones[i].setTallGrassCollisions( oShape.getClosestPointFromShape( Utils.posXZ( _oShooter)), fShapeWidth);
                }
            }
        }

    }
    /// Fija las dieferencias de collision del caracter predefinido en la escena con el ahora instanciado.
    //////////////////////////////////////////////////
    public void setCollisionsDimensions( GameEntity _oE)
    {
        // Usado para cuando hay shapes circulares.
        ShapeRadius oShapeRadius = _oE.m_oShapeC.m_oShape as ShapeRadius;
        // Shapes that are neither radius nor polygon leave the colliders untouched.
        if ( oShapeRadius != null)
        {
            if (_oE.m_oCollider != null)
            {
                SphereCollider oCollider = _oE.m_oCollider as SphereCollider;
                if (oCollider != null)
                {
                    oCollider.radius = oShapeRadius.getRadius(false);
                }
                // Material que actďż˝a al chocar con otras entidades.
                _oE.m_oCollider.material = StateMachineSingleton<CombatManager>.Instance.getMaterial(getSize());
            }

            if (m_oColliderRanged != null)
            {
                CapsuleCollider m_oColliderRangedCasted = m_oColliderRanged as CapsuleCollider;
                if (m_oColliderRangedCasted != null)
                {
                    m_oColliderRangedCasted.radius = oShapeRadius.getRadius(false);
                    m_oColliderRangedCasted.height = _oE.m_fCharacterHeight;

                    // Raises the capsule so its bottom sits at the base height. For example,
                    // height 2 with base 0.5 gives centre y 1.5, so the capsule spans 0.5 to 2.5.
                    float fPartialHeight = ( m_oColliderRangedCasted.height / 2) + _oE.m_fCharacterHeightBase;
                    m_oColliderRangedCasted.center = Vector3.up * fPartialHeight; // Para usar colliders de personajes grandes.
                }
            }
        }
        else // Para personajes polygonales.
        {
            ShapePolygon oShapePolygon = _oE.m_oShapeC.m_oShape as ShapePolygon;
            if (oShapePolygon != null)
            {
                if (_oE.m_oCollider != null)
                {
                    // Update the main collider.
                    MeshCollider oColliderCasted = _oE.m_oCollider as MeshCollider;
                    if (oColliderCasted != null && oShapePolygon.m_oMesh3D != null)
                    {
                        oColliderCasted.sharedMesh = oShapePolygon.m_oMesh3D.sharedMesh;
                        oColliderCasted.transform.localPosition = oShapePolygon.m_oMesh3D.transform.localPosition;
                    }

                    // Material que actďż˝a al chocar con otras entidades.
                    _oE.m_oCollider.material = StateMachineSingleton<CombatManager>.Instance.getMaterial(getSize());
                }

                // Update the ranged collider.
                MeshCollider oColliderRangedCasted = m_oColliderRanged as MeshCollider;
                // The ranged mesh is assigned only when it has none, so a mesh already set on the
                // object is kept.
                if (oColliderRangedCasted != null && oShapePolygon.m_oMesh3D != null && oColliderRangedCasted.sharedMesh == null)
                {
                    oColliderRangedCasted.sharedMesh = oShapePolygon.m_oMesh3D.sharedMesh;
                    oColliderRangedCasted.transform.localPosition = oShapePolygon.m_oMesh3D.transform.localPosition;
                }

                // Material que actďż˝a al chocar con otras entidades.
                if (m_oColliderRanged != null)
                {
                    // In the polygon case the ranged collider gets the size material whatever its
                    // collider type. The radius case does not set a material on it.
                    m_oColliderRanged.material = StateMachineSingleton<CombatManager>.Instance.getMaterial(getSize());
                }
            }
        }
    }

    //////////////////////////////////////////////////
    public bool isColliderFromEntity( Collider _oC)
    {
        // Si el collider principal es el de ataques.
        if (m_oColliderRanged != null && _oC == m_oColliderRanged)
        {
            return true;
        }

        // Si el collider es el 3d.
        if (GameEntity.m_oCollider != null && _oC == GameEntity.m_oCollider)
        {
            return true;
        }

        return false;
    }

    #endregion
    //////////////////////////////////////////////////
    #region ObstacleLevel
    public void initializeObstacles()
    {
        for(int i = 0; i < m_aoObstacles.Length; i++)
        {
            // Gives each obstacle the owning entity's combat team. This needs `initialize` to have
            // filled the array first.
            m_aoObstacles[i].initialize( GameEntity.m_oCombat.m_oTeam);
        }
    }
    //////////////////////////////////////////////////
    public void setObstacles( bool _bEndTurn = false)
    {
        for (int i = 0; i < m_aoObstacles.Length; i++)
        {
            // Null entries, such as components destroyed since `initialize`, are skipped.
            if ( m_aoObstacles[i] != null)
            {
                m_aoObstacles[i].updateObstacleState( _bEndTurn);
            }
        }
    }
    #endregion

    #region Getters
    //////////////////////////////////////////////////
    public int getSize()
    {
        if ( GameEntity == null)
        {
            return m_iSize;
        }
        else
        {
            // The Size modifier is added and the result cast to int, which truncates toward zero.
            // For example, 1 + 1.7 gives 2, and 1 - 0.5 gives 0. Without a GameEntity the base
            // size is returned unchanged.
            return (int)(m_iSize + GameEntity.m_oModifiers.getEffectValue(eModifierStat.Size, false, false, true));
        }
    }
    //////////////////////////////////////////////////
    public int numberOfObstaclesLevel()
    {
        return m_aoObstacles.Length;
    }


    #endregion
    #endregion Main
}
