/*
 * Spawns a temporary combat entity that acts as a wall or pillar: either a horizontal box
 * stretched from an origin target to a destination target, or an upright capsule at the origin.
 * setup instantiates the entity hidden, with collisions off. checkStrings then resolves the target
 * names into Target objects. calculateStep can forbid the destination when a sphere cast meets
 * another combat collider, and it keeps the entity at the midpoint; preview draws a line or a
 * circle. update runs doStep, and createSceneCollider rebuilds the colliders, nav-mesh obstacle,
 * 2D shape and visuals, then registers the entity again with CombatManager.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// 1. create the collider for each point 
/// 2. fit animator into segments
/// </summary>
public class StepCreateColliders : Step
{
    /// <summary>
    /// Only BOX_HORIZONTAL has a length (see hasLength) and spans origin to destination;
    /// CAPSULE_VERTICAL stands at the origin alone and ignores m_sDestiny.
    /// </summary>
    public enum eShapeCollider { BOX_HORIZONTAL, CAPSULE_VERTICAL }

    /// <summary>
    /// Prefab copied in setup; the copy is m_oCurrentPerformer.
    /// </summary>
    public GameEntity m_oColliderEntity;

    /// <summary>
    /// Half-width of the box or radius of the capsule; getWidth(true) adds CombatManager.SKIN_WIDTH
    /// for physics colliders and the obstacle cast.
    /// </summary>
    public float m_fWidth = .5f;
    /// <summary>
    /// Caps the origin-to-destination distance in getDestinyPosition; it is squared there, so 100
    /// compares against 10000.
    /// </summary>
    public uint m_iMaxLength = 100;

    [HeaderAttribute("Params")]
    public eShapeCollider m_eShapeCollider = eShapeCollider.BOX_HORIZONTAL;
    /// <summary>
    /// Used as collider height, as the key for CombatManager.getMaterial, and halved to lift the
    /// ranged collider's center.
    /// </summary>
    public int _iSize;
    /// <summary>
    /// Read as a single layer: its value becomes a layer index through a base-2 logarithm, so a
    /// mask of 256 gives layer 8.
    /// </summary>
    public LayerMask m_iLayer;

    /// <summary>
    /// When true, calculateStep skips the sphere cast, so this step never forbids the destination.
    /// </summary>
    [FormerlySerializedAs("m_bDontCollide")] public bool m_bDontCheckObstaclesBetweenPoints = false;

    [HeaderAttribute("Fit into animator")]
    public FitIntoLength m_oFitIntoLength;

    [HeaderAttribute("Targets")]
    public string m_sOrigin = "t1";
    public string m_sDestiny = "t2";

    Target m_oOrigin;
    Target m_oDestiny;
    /// <summary>
    /// Each entry is duplicated onto the main collider's GameObject in addEffectsToCollider.
    /// </summary>
    [SerializeReference] public List<ImpassModifier> m_aoModifiers = new List<ImpassModifier>();

    /// <summary>
    /// Created in setup and read by every later method, so setup must run first.
    /// </summary>
    GameEntity m_oCurrentPerformer;

    /// <summary>
    /// A box needs both targets resolved and non-empty, while a capsule needs only the origin;
    /// before checkStrings both are null, so the result is false.
    /// </summary>
    public override bool checkIfStepValid()
    {
        if (hasLength())
        {
            if (m_oOrigin != null && m_oDestiny != null)
            {
                return !m_oOrigin.isEmpty() && !m_oDestiny.isEmpty();
            }
        }
        else
        {
            if (m_oOrigin != null)
            {
                return !m_oOrigin.isEmpty();
            }
        }
        return false;
    }
    public override void setup()
    {
        base.setup();
        // The copy is parented under the current SubScene's props transform.
        m_oCurrentPerformer = Object.Instantiate(m_oColliderEntity, SubScene.m_oCurrent.m_oPropsTransform) as GameEntity;
        // The capsule radius is set right away, so the shape already has the step's width before
        // doStep rebuilds it.
        if (m_eShapeCollider == eShapeCollider.CAPSULE_VERTICAL)
        {
            (m_oCurrentPerformer.m_oShapeC.m_oShape as ShapeRadius).m_fCharacterRadius = m_fWidth;
        }
        m_oCurrentPerformer.showCharacterAndLifeAndMarkers(false);
        // First registration with the team of the owner's combat, third argument true; doStep
        // registers again with false.
        StateMachineSingleton<CombatManager>.Instance.addActorFromStepSpawn(m_oCurrentPerformer, this.m_oOwner.m_oCombat.m_oTeam, true, false);
        m_oCurrentPerformer.enableCollisions(false);
        m_oSkill.createColliders(m_oCurrentPerformer);
        // Stays invalid until createSceneCollider finishes, with the entity's visual present, and
        // sets it true.
        m_oCurrentPerformer.m_oShapeC.m_bIsShapeValid = false;
    }

    public override void activate()
    {
        // An invalid step never reaches the base activation.
        if (!checkIfStepValid()) return;
        base.activate();
    }
    public override void checkStrings()
    {
        base.checkStrings();

        if (!Utils.isNullOrEmpty(m_sOrigin))
        {
            // Indexing [0] below is possible because the string was checked for null or empty.
            if (m_sOrigin.Contains("self"))
            {
                m_oOrigin = new Target();
                m_oOrigin.initialize(m_oOwner, m_oSkill);
            }
            else if (m_sOrigin[0] == 't')
            {
                m_oOrigin = m_oSkill.getTarget(m_sOrigin);
            }
        }
        else
        {
            Deb.logError("Skill " + m_oSkill + " needs a origin on StepCreateColliders");
        }

        // Only the box shape needs a destination, so the capsule never resolves or reports one.
        if (hasLength())
        {
            if (!Utils.isNullOrEmpty(m_sDestiny))
            {
                if (m_sDestiny.Contains("self"))
                {
                    m_oDestiny = new Target();
                    m_oDestiny.initialize(m_oOwner, m_oSkill);
                }
                else if (m_sDestiny[0] == 't')
                {
                    m_oDestiny = m_oSkill.getTarget(m_sDestiny);
                }
            }
            else
            {
                Deb.logError("Skill " + m_oSkill + " needs a destiny on StepCreateColliders");
            }
        }
    }
    public override void calculateStep()
    {
        if (!checkIfStepValid()) return;

        Vector2 origin, destiny;
        if (hasLength())
        {
            // The cast starts at the origin and uses the clamped destination, so it covers at most
            // m_iMaxLength; its result switches the destination's "collider" forbid on or off each
            // time this runs.
            if (!m_bDontCheckObstaclesBetweenPoints)
            {
                origin = m_oOrigin.getPosition();
                destiny = getDestinyPosition();
                Vector2 dir = (destiny - origin).normalized;
                float length = Utils.distance(origin, destiny);

                // search for obstacles
                bool aObstacleIsInTheMiddle = false;
                RaycastHit[] hits;
                // The sphere radius includes skin width, and only Layers.ms_maskCombatColliders is
                // tested.
                hits = Physics.SphereCastAll(origin.toVector3xz(), getWidth(true), dir.toVector3xz(), length, Layers.ms_maskCombatColliders);
                for (int i = 0; i < hits.Length; i++)
                {
                    GameEntity e = hits[i].collider.GetComponentInParent<GameEntity>();
                    // Hits on the spawned entity itself are ignored; any other hit, including a
                    // collider with no GameEntity parent, counts as an obstacle.
                    if (e == null || m_oCurrentPerformer.InstanceID != e.InstanceID)
                    {
                        aObstacleIsInTheMiddle = true;
                        break;
                    }
                }

                //forbid destiny if is not free
                m_oDestiny.setForbid(aObstacleIsInTheMiddle, "collider", this);
            }
        }

        // Called on every calculation, so the hidden entity follows the targets while they move.
        updateSpawnPosition();
    }

    void updateSpawnPosition()
    {
        if (hasLength())
        {
            // Uses the clamped destination, so origin (0,0) and destination (10,0) put the entity
            // at (5,0).
            Vector2 p = (m_oOrigin.getPosition() + getDestinyPosition()) / 2;
            m_oCurrentPerformer.setPosition(p, false, false);
        }
        else
        {
            m_oCurrentPerformer.setPosition(m_oOrigin.getPosition(), false, false);
        }
    }

    Vector2 getDestinyPosition()
    {
        // Example with m_iMaxLength 5, origin (0,0) and destination (6,8): 100 exceeds 25, so the
        // result is (0,0) + (0.6,0.8)*5 = (3,4).
        if ((m_oDestiny.getPosition() - m_oOrigin.getPosition()).sqrMagnitude > (m_iMaxLength * m_iMaxLength))
        {
            Vector2 dir = (m_oDestiny.getPosition() - m_oOrigin.getPosition()).normalized;
            return m_oOrigin.getPosition() + dir * m_iMaxLength;
        }
        else
        {
            return m_oDestiny.getPosition();
        }
    }

    public override void preview()
    {
        if (!checkIfStepValid()) return;

        // Nothing is drawn while the AI evaluates skills.
        if (!AIManager.CALCULATING_SKILL)
        {
            if (hasLength())
            {
                // The pooled line is appended, so the last list element below is the one just
                // added.
                m_oSkill.m_aoUITempInstancesPreviews.Add(SceneSingleton<CombatUI>.Instance.getLineFromPool(false));
                GameUtils.setLinePath(m_oSkill.m_aoUITempInstancesPreviews[m_oSkill.m_aoUITempInstancesPreviews.Count - 1].GetComponent<PathLine>(), m_oOrigin.getPosition(), getWidth(true));
                GameUtils.updateLinePath(m_oSkill.m_aoUITempInstancesPreviews[m_oSkill.m_aoUITempInstancesPreviews.Count - 1].GetComponent<PathLine>(), m_oOrigin.getPosition(), 0, new List<Vector2> { m_oOrigin.getPosition(), getDestinyPosition() }, 300, 0.0f, false);
            }
            else
            {
                // The capsule preview is a circle of the plain width, without skin, drawn with
                // Target.ForbiddenClick.
                m_oSkill.m_aoUITempInstancesPreviews.Add(SceneSingleton<CombatUI>.Instance.getCircleFromPool());
                GameUtils.setCircle(m_oSkill.m_aoUITempInstancesPreviews[m_oSkill.m_aoUITempInstancesPreviews.Count - 1].GetComponent<UICircle>(), m_oOrigin.getPosition(), getWidth(false), Target.ForbiddenClick);
            }
        }
    }
    
    public override void update()
    {
        if (!checkIfStepValid())
        {
            m_bFinished = true;
            return;
        }

        // Without a timeline the collider is built at once and the step ends in the same update.
        if (m_oTimeline == null)
        {
            doStep();
            m_bFinished = true;
        }
        else
        {
            m_oTimeline.update();
            // The step finishes only once the timeline has no timed events left.
            if (m_oTimeline.m_iTimedEventsLeft <= 0)
            {
                if (m_oTimeline.GetComponent<PlayStep>() == null) // if the timeline does the action it will be automatically done
                {
                    doStep();
                }
                m_bFinished = true;
            }
        }
    }

    public override void doStep()
    {
        // Runs the base step first; the entity hidden in setup is shown only after its colliders
        // exist.
        base.doStep();
        createSceneCollider();
        m_oCurrentPerformer.showCharacterAndLifeAndMarkers(true);
    }

    public void createSceneCollider()
    {
        Vector2 p1 = m_oOrigin.getPosition();
        // For the capsule p2 equals p1, so dir below is the zero vector and length is m_fWidth.
        Vector2 p2 = p1;
        float length = m_fWidth;

        if (hasLength())
        {
            p2 = getDestinyPosition();
            length = Vector2.Distance(p1, p2);
        }

        Vector2 dir = (p2 - p1).normalized;

        // Colliders from a previous call are destroyed, on both the main and ranged objects, so
        // repeated calls do not stack them.
        foreach (var col in m_oCurrentPerformer.m_oCollider.gameObject.GetComponents<Collider>())
        {
            Object.Destroy(col);
        }

        foreach (var col in m_oCurrentPerformer.m_oCollidable.m_oColliderRanged.gameObject.GetComponents<Collider>())
        {
            Object.Destroy(col);
        }

        var go = m_oCurrentPerformer.m_oCollider.gameObject;
        go.layer = (int)Mathf.Log(m_iLayer.value, 2);

        // Places the entity at the midpoint (box) or the origin (capsule) before the new colliders
        // are added.
        updateSpawnPosition();

        if (m_eShapeCollider == eShapeCollider.BOX_HORIZONTAL)
        {
            BoxCollider col = go.AddComponent<BoxCollider>();
            // Width doubles the skinned half-width and depth adds 0.02; with width 0.5 and length
            // 4 the size is (2*(0.5+SKIN_WIDTH), _iSize, 4.02).
            col.size = new Vector3(getWidth(true) * 2, _iSize, length + 0.02f);
            col.material = StateMachineSingleton<CombatManager>.Instance.getMaterial(_iSize);
            // The entity's main collider reference now points at the new box.
            m_oCurrentPerformer.m_oCollidable.GameEntity.m_oCollider = col;
            addEffectsToCollider(col.gameObject);

            // The cursor target's old collider is swapped for a box without skin.
            if (m_oCurrentPerformer.m_oSelectable.m_oCursorTarget.GetComponentInChildren<Collider>() != null)
            {
                Object.Destroy(m_oCurrentPerformer.m_oSelectable.m_oCursorTarget.GetComponentInChildren<Collider>());
            }

            col = m_oCurrentPerformer.m_oSelectable.m_oCursorTarget.gameObject.AddComponent<BoxCollider>();
            col.size = new Vector3(getWidth(false) * 2, _iSize, length);

            go = m_oCurrentPerformer.m_oCollidable.m_oColliderRanged.gameObject;
            go.layer = (int)Mathf.Log(m_iLayer.value, 2);
            col = go.AddComponent<BoxCollider>();
            col.size = new Vector3(getWidth(false) * 2, _iSize, length);
            // Lifting the center by half the height puts the collider's base at the object's local
            // origin.
            col.center = Vector3.up * _iSize / 2;
            col.material = StateMachineSingleton<CombatManager>.Instance.getMaterial(_iSize);
            m_oCurrentPerformer.m_oCollidable.m_oColliderRanged = col;

            // The obstacle is centered at length/2 on Z because its parent sits at p1 and is
            // turned to face p2, so the box runs from p1 toward p2, with 0.04 extra margin in both
            // axes.
            if (m_oCurrentPerformer.m_oCombat != null && m_oCurrentPerformer.m_oNavMeshColliderParent2 != null)
            {
                ECombat c = m_oCurrentPerformer.m_oCombat;
                UnityEngine.AI.NavMeshObstacle nav = m_oCurrentPerformer.m_oNavMeshColliderParent2.GetComponentInChildren<UnityEngine.AI.NavMeshObstacle>(true);
                nav.shape = UnityEngine.AI.NavMeshObstacleShape.Box;
                nav.center = new Vector3(0, 0, length / 2);
                nav.size = new Vector3(getWidth(true) * 2 + 0.04f, 1, length + 0.02f + 0.04f);
                c.setNavmeshPosition(p1, false, false);
                m_oCurrentPerformer.m_oNavMeshColliderParent2.transform.LookAt(p2.toVector3xz());
            }

            Vector2[] points = new Vector2[4];
            // The corners offset each end by the half-width along the perpendicular: p1 (0,0), p2
            // (4,0) and width 0.5 give (0,0.5), (4,0.5), (4,-0.5), (0,-0.5).
            points[0] = p1 + Vector2.Perpendicular(dir) * getWidth(false);
            points[1] = p2 + Vector2.Perpendicular(dir) * getWidth(false);
            points[2] = p2 - Vector2.Perpendicular(dir) * getWidth(false);
            points[3] = p1 - Vector2.Perpendicular(dir) * getWidth(false);
            (m_oCurrentPerformer.m_oShapeC.m_oShape as ShapePolygon).setPoints(points);

            // A new "collider2D" child on Layers.ms_iLayer2DColliders carries the same four-point
            // outline.
            PolygonCollider2D col2d = Utils.createChild(m_oCurrentPerformer.transform, "collider2D", false).gameObject.AddComponent<PolygonCollider2D>();
            col2d.gameObject.layer = Layers.ms_iLayer2DColliders;
            col2d.SetPath(0, points);
        }
        else if(m_eShapeCollider == eShapeCollider.CAPSULE_VERTICAL)
        {
            CapsuleCollider col = go.AddComponent<CapsuleCollider>();
            col.height = _iSize;
            col.radius = getWidth(true);
            // Direction 1 is the Y axis, so the capsule stands upright with height _iSize.
            col.direction = 1;
            col.material = StateMachineSingleton<CombatManager>.Instance.getMaterial(_iSize);
            m_oCurrentPerformer.m_oCollidable.GameEntity.m_oCollider = col;
            addEffectsToCollider(col.gameObject);

            go = m_oCurrentPerformer.m_oCollidable.m_oColliderRanged.gameObject;
            // If the ranged object is missing, a "colliderRanged" child is created for it.
            if (go == null)
            {
                go = Utils.createChild(m_oCurrentPerformer.transform, "colliderRanged", true).gameObject;
            }
            go.layer = (int)Mathf.Log(m_iLayer.value, 2);
            col = go.AddComponent<CapsuleCollider>();
            col.height = _iSize;
            col.radius = getWidth(false);
            col.center = Vector3.up * _iSize / 2;
            col.material = StateMachineSingleton<CombatManager>.Instance.getMaterial(_iSize);
            m_oCurrentPerformer.m_oCollidable.m_oColliderRanged = col;

            if (m_oCurrentPerformer.m_oCombat != null && m_oCurrentPerformer.m_oNavMeshColliderParent2 != null)
            {
                ECombat c = m_oCurrentPerformer.m_oCombat;
                UnityEngine.AI.NavMeshObstacle nav = m_oCurrentPerformer.m_oNavMeshColliderParent2.GetComponentInChildren<UnityEngine.AI.NavMeshObstacle>(true);
                nav.shape = UnityEngine.AI.NavMeshObstacleShape.Capsule;
                nav.center = Vector3.up * 1;
                nav.radius = getWidth(true);
                nav.height = _iSize;
                c.setNavmeshPosition(p1, false, false);
                m_oCurrentPerformer.m_oNavMeshColliderParent2.transform.LookAt(p2.toVector3xz());
            }

            (m_oCurrentPerformer.m_oShapeC.m_oShape as ShapeRadius).m_fCharacterRadius = getWidth(false);

            CircleCollider2D col2d = Utils.createChild(m_oCurrentPerformer.transform, "collider2D", false).gameObject.AddComponent<CircleCollider2D>();
            col2d.gameObject.layer = Layers.ms_iLayer2DColliders;
            col2d.radius = getWidth(false);
        }

        // Only the box is turned: aiming each collider's Z axis at p2 lines up the depth set above
        // with the segment.
        if (hasLength())
        {
            m_oCurrentPerformer.m_oCollidable.GameEntity.m_oCollider.transform.LookAt(p2.toVector3xz());
            m_oCurrentPerformer.m_oCollidable.m_oColliderRanged.transform.LookAt(p2.toVector3xz());
            m_oCurrentPerformer.m_oSelectable.m_oCursorTarget.transform.LookAt(p2.toVector3xz());
        }
        // Without a visual this block is skipped, so collisions stay disabled, the shape stays
        // invalid and the second registration does not happen.
        if (m_oCurrentPerformer.m_oVisual != null)
        {
            // Visuals are fitted inside root/visualObjects, and the child is created when absent.
            Transform t = Utils.getChild(Utils.getChild(m_oCurrentPerformer.m_oVisual.m_oAnimator.transform, "root"), "visualObjects");
            if (t == null)
            {
                t = Utils.createChild(Utils.getChild(m_oCurrentPerformer.m_oVisual.m_oAnimator.transform, "root"), "visualObjects", false);
            }
            m_oFitIntoLength.fitInto(p1, dir, length, t);
            m_oCurrentPerformer.enableCollisions(true);
            m_oCurrentPerformer.m_oShapeC.m_bIsShapeValid = true;
            m_oCurrentPerformer.m_oOwnerSpawner = m_oOwner;
            m_oCurrentPerformer.m_oSelectable.reCalculateRadiusAndShapes();
            // Second registration, now with the third argument false, after collisions are enabled
            // and the spawner is recorded.
            StateMachineSingleton<CombatManager>.Instance.addActorFromStepSpawn(m_oCurrentPerformer, this.m_oOwner.m_oCombat.m_oTeam, false, false);
        }
        // Runs whether or not the visual block ran; the null-conditional skips it when there is no
        // collidable.
        m_oCurrentPerformer.m_oCollidable?.afterInitialized();
    }

    void addEffectsToCollider(GameObject _oToDuplicate)
    {
        for (int i = 0; i < m_aoModifiers.Count; i++)
        {
            // Each modifier gets its own duplicate bound to the given GameObject, appended to the
            // entity's collider modifiers.
            m_oCurrentPerformer.m_oModifiers.m_aoModifiersFromCollider.Add(m_aoModifiers[i].duplicate(_oToDuplicate));
        }
    }

    float getWidth(bool _bSkinWidth = false)
    {
        // With m_fWidth 0.5, the result is 0.5 + CombatManager.SKIN_WIDTH when _bSkinWidth is true
        // and 0.5 when it is false.
        return m_fWidth + (_bSkinWidth ? CombatManager.SKIN_WIDTH : 0);
    }

    bool hasLength()
    {
        // Length, and therefore a destination, exists only for the box shape.
        return m_eShapeCollider == eShapeCollider.BOX_HORIZONTAL;
    }
}
