/*
 * Static helpers shared by combat, UI and AI: list filtering, text tag substitution and
 * translation keys, resource and price rules, input checks that respect a global input lock,
 * preview shapes drawn with line renderers, navmesh paths clamped by action points, free-position
 * searches against shaped entities, skill target parsing and filtering, ranged hit chances from
 * raycasts, and AI position sorting. Most of them read scene state through singletons such as
 * CombatManager, GameplayManager and ZoneManager; several check isNull first and return a neutral
 * value when one is absent. Apart from a fixed list of scene names, no helper keeps state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameUtils
{
    /// <summary>
    /// One obstacle found between a shooter and a target: the hit point, the weight of the ray that
    /// found it as coverage, and flags set later by checkCovered and setAroundCollisionedLessHit.
    /// The hit chance starts at 1 and drops to 0.5 for obstacles close to the target.
    /// </summary>
    public class ObstacleHit
    {
        public GameEntity m_oEntity;
        public Vector2 m_vHitPoint;
        public float m_fCoverage;
        public bool m_bCovered;
        public bool m_bLessHit;
        public float m_fHitChance = 1f;
        public Transform m_oTransform;
    }

    /// <summary>
    /// Scene names for which isInPreGameScenes is true; compared exactly, case included.
    /// </summary>
    private static readonly string[] ms_asPreGameScenes = { "intro_scene" };

    // lists and lambdas
    public static List<T> mixWithLamba<T>(IEnumerable<T> _aoList, Func<T, bool> _oCondition)
    {
        // Null input gives an empty list, never null; the result is always a new list.
        return _aoList == null ? new List<T>() : _aoList.Where(_oCondition).ToList();
    }

    public static List<GameEntity> mixEntities(IEnumerable<GameEntity> _aoEntities, Func<GameEntity, bool> _oCondition)
    {
        return mixWithLamba(_aoEntities, _oCondition);
    }

    public static List<T> checkListWithLambda<T>(List<T> _aoList, Predicate<T> _oKeep)
    {
        // Filters in place and returns the same list; null stays null.
        if (_aoList != null)
        {
            _aoList.RemoveAll(x => !_oKeep(x));
        }
        return _aoList;
    }

    public static void add<K>(Dictionary<K, int> _dValues, K _oKey, int _iAmount)
    {
        int l_iCurrent;
        // A missing key leaves the out value at 0, so it starts from 0; e.g. adding 3 to an absent
        // key stores 3, adding 2 more stores 5.
        _dValues.TryGetValue(_oKey, out l_iCurrent);
        _dValues[_oKey] = l_iCurrent + _iAmount;
    }

    public static void add(List<Move.CollisionedTarget> _aoTargets, GameEntity _oEntity, Vector2 _vPosition)
    {
        _aoTargets.Add(new Move.CollisionedTarget { m_oEntity = _oEntity, m_vCollisionedPosition = _vPosition });
    }

    public static T getNextItemInList<T>(IList<T> _aoList, T _oCurrent, bool _bForward)
    {
        // A null or empty list gives default; a current element not in the list gives the first
        // element.
        if (_aoList == null || _aoList.Count == 0)
        {
            return default(T);
        }
        int l_iIndex = _aoList.IndexOf(_oCurrent);
        if (l_iIndex < 0)
        {
            return _aoList[0];
        }
        return _bForward ? Utils.getNextCircular(_aoList, l_iIndex) : Utils.getPreviousSafe(_aoList, l_iIndex);
    }

    public static T getPrevious<T>(T _eValue) where T : struct, Enum
    {
        return Utils.getPreviousSafe(_eValue);
    }

    public static bool isNullOrEmpty(object _oObject)
    {
        // True for whatever Utils.isNull reports as null, or for any ICollection holding no
        // elements.
        return Utils.isNull(_oObject) || (_oObject is System.Collections.ICollection l_oCollection && l_oCollection.Count == 0);
    }

    public static bool areConditionsMet(IEnumerable<Condition> _aoConditions, bool _bAll)
    {
        // No conditions at all count as met. With _bAll, null entries are ignored and every other
        // one must be met; otherwise at least one non-null entry must be met.
        if (_aoConditions == null || !_aoConditions.Any())
        {
            return true;
        }
        return _bAll ? _aoConditions.All(c => c == null || c.isMet()) : _aoConditions.Any(c => c != null && c.isMet());
    }

    // texts
    public static void substituteTag(ref string _sText, params string[] _asValues)
    {
        // Replaces brace tags left to right, one value per tag: "{a} of {b}" with "3" and "5"
        // gives "3 of 5". Stops as soon as no tag is left, and tags beyond the values stay as they
        // are.
        if (_sText == null || _asValues == null)
        {
            return;
        }
        for (int i = 0; i < _asValues.Length; i++)
        {
            // Each pass searches from the start of the text, so a value that itself contains
            // braces is treated as the next tag.
            int l_iStart = _sText.IndexOf('{');
            int l_iEnd = l_iStart >= 0 ? _sText.IndexOf('}', l_iStart) : -1;
            if (l_iStart < 0 || l_iEnd < 0)
            {
                return;
            }
            _sText = _sText.Substring(0, l_iStart) + _asValues[i] + _sText.Substring(l_iEnd + 1);
        }
    }

    public static string translatedText(Enum _eValue)
    {
        if (_eValue == null)
        {
            return "";
        }
        string l_sType = _eValue.GetType().Name;
        // Key is the type name without a leading "e", lowercased, then "_" and the value as
        // written; e.g. eStatus.Covered gives "status_Covered", looked up in the enums table.
        string l_sKey = (l_sType.StartsWith("e") && l_sType.Length > 1 ? l_sType.Substring(1) : l_sType).ToLowerInvariant() + "_" + _eValue;
        string l_sTranslation = Utils.getTranslation(l_sKey, "enums", false);
        // With no translation found, the plain value name is shown.
        return string.IsNullOrEmpty(l_sTranslation) ? _eValue.ToString() : l_sTranslation;
    }

    public static string iconText(emItem _eItem)
    {
        // A rich text sprite tag named after the enum value.
        return "<sprite name=\"" + _eItem.ToString() + "\">";
    }

    public static string getSkillName(ILevelUpReward _oReward)
    {
        // A missing reward gives the literal text "null".
        return Utils.isNull(_oReward) ? "null" : _oReward.getName();
    }

    public static string getTranslatedDescription(ILevelUpReward _oReward, GameEntity _oGameEntity = null)
    {
        if (_oReward == null)
        {
            return "";
        }
        // Each {...} part is handed without its braces to the reward's own parser, optionally for
        // an entity, and the text around it is copied as is; e.g. "Deals {dmg} damage" becomes
        // "Deals " plus the parsed "dmg" plus " damage".
        string l_sText = _oReward.getDescription() ?? "";
        System.Text.StringBuilder l_oBuilder = new System.Text.StringBuilder();
        int l_iIndex = 0;
        while (l_iIndex < l_sText.Length)
        {
            int l_iStart = l_sText.IndexOf('{', l_iIndex);
            int l_iEnd = l_iStart >= 0 ? l_sText.IndexOf('}', l_iStart) : -1;
            // An opening brace with no closing one ends the scan and the rest is copied literally.
            if (l_iStart < 0 || l_iEnd < 0)
            {
                l_oBuilder.Append(l_sText, l_iIndex, l_sText.Length - l_iIndex);
                break;
            }
            l_oBuilder.Append(l_sText, l_iIndex, l_iStart - l_iIndex);
            l_oBuilder.Append(_oReward.parseRewardDescription(l_sText.Substring(l_iStart + 1, l_iEnd - l_iStart - 1), _oGameEntity));
            l_iIndex = l_iEnd + 1;
        }
        return l_oBuilder.ToString();
    }

    // items
    public static bool isResource(this emItem _eItem, bool _bIncludeSpecials = true)
    {
        // emItem is treated as bit flags: an item counts when all its bits fall inside the basic
        // set, or inside the specials when they are included, so a combined value such as
        // Gold|Food also counts.
        emItem l_eBasic = emItem.Gold | emItem.Food | emItem.Booze | emItem.Wood | emItem.Herbs | emItem.Scrap;
        emItem l_eSpecials = emItem.EarthglassPieces | emItem.StrandsOfTime;
        // None is excluded explicitly because its zero value would pass either mask test.
        return _eItem != emItem.None && ((l_eBasic & _eItem) == _eItem || (_bIncludeSpecials && (l_eSpecials & _eItem) == _eItem));
    }

    public static bool isNegative(eStatus _eStatus)
    {
        // Any status not listed below falls to the default and counts as negative.
        switch (_eStatus)
        {
            case eStatus.None:
            case eStatus.Concealed:
            case eStatus.Covered:
            case eStatus.CoveredByVegetation:
            case eStatus.Enraged:
            case eStatus.Hastened:
            case eStatus.Reviving:
            case eStatus.Thorned:
            case eStatus.Resilient:
                return false;
            default:
                return true;
        }
    }

    public static int getPrice(Item _oItem)
    {
        if (_oItem == null)
        {
            return 0;
        }
        // The discount is a fraction summed over modifiers: a value of 100 with 0.2 discount costs
        // 80, and a discount of 1 or more gives 0, never a negative price.
        float l_fDiscount = SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.StoreDiscount100);
        // Mathf.RoundToInt sends halves to the even number, e.g. 12.5 becomes 12.
        return Mathf.Max(0, Mathf.RoundToInt(_oItem.getValue() * (1f - l_fDiscount)));
    }

    public static int getSalePrice(Item _oItem)
    {
        // Half the value rounded down, e.g. a value of 15 sells for 7.
        return _oItem == null ? 0 : Mathf.Max(0, Mathf.FloorToInt(_oItem.getValue() * 0.5f));
    }

    // scenes, input
    public static bool isInPreGameScenes()
    {
        string l_sScene = SceneManager.GetActiveScene().name;
        return ms_asPreGameScenes.Any(s => s == l_sScene);
    }

    private static bool areInputsLocked()
    {
        // With no Rewired manager present, inputs never count as locked.
        return !SceneSingleton<RewiredManager>.isNull() && SceneSingleton<RewiredManager>.Instance.AreInputsLocked;
    }

    private static bool actionDown(string _sAction)
    {
        // Without a Rewired manager the check goes to Input.isDown; with one, a press by any
        // player counts.
        return SceneSingleton<RewiredManager>.isNull() ? Input.isDown(_sAction) : SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer(_sAction);
    }

    public static bool acceptButton(bool _bIncludeMouse = true, bool _bIncludeKeyboard = true, bool _bIgnoreLock = false)
    {
        // A locked input gives false unless the lock is ignored; otherwise the submit action, the
        // left mouse button or Return each count, the last two only when included.
        if (!_bIgnoreLock && areInputsLocked())
        {
            return false;
        }
        return actionDown("UISubmit") || (_bIncludeMouse && Input.GetMouseButtonDown(0)) || (_bIncludeKeyboard && Input.GetKeyDown(KeyCode.Return));
    }

    public static bool acceptButtonIgnoringLock(bool _bIncludeMouse = true)
    {
        // Keyboard is always included here; only the mouse stays optional.
        return acceptButton(_bIncludeMouse, true, true);
    }

    public static bool cancelButton(bool _bIgnoreLock = false)
    {
        if (!_bIgnoreLock && areInputsLocked())
        {
            return false;
        }
        // Escape counts for both cancel and pause, so one press satisfies both checks in the same
        // frame.
        return actionDown("UICancel") || Input.GetKeyDown(KeyCode.Escape);
    }

    public static bool pauseButton(bool _bIgnoreLock = false)
    {
        if (!_bIgnoreLock && areInputsLocked())
        {
            return false;
        }
        return actionDown("Pause") || Input.GetKeyDown(KeyCode.Escape);
    }

    public static bool isPressingAttackDirection()
    {
        // Held checks are true every frame the action or LeftControl stays down, unlike the down
        // checks above.
        return Input.isHeld("AttackDirection") || Input.GetKey(KeyCode.LeftControl);
    }

    public static bool isUnpressingAttackDirection()
    {
        return Input.isUp("AttackDirection") || Input.GetKeyUp(KeyCode.LeftControl);
    }

    public static bool isPressingAddIntermediatePoint()
    {
        return Input.isHeld("AddIntermediatePoint") || Input.GetKey(KeyCode.LeftShift);
    }

    public static bool isUnpressingAddIntermediatePoint()
    {
        return Input.isUp("AddIntermediatePoint") || Input.GetKeyUp(KeyCode.LeftShift);
    }

    public static void setGamepadPosition(ref Vector3 _vScreenPosition)
    {
        // Moves a screen-space cursor by the controller stick scaled by unscaled delta time, so
        // time scale does not change its speed; the clamp to the screen below applies even with no
        // Rewired manager.
        if (!SceneSingleton<RewiredManager>.isNull())
        {
            RewiredManager l_oRewired = SceneSingleton<RewiredManager>.Instance;
            _vScreenPosition += (Vector3)(l_oRewired.getControllerCursorMovement(l_oRewired.m_fLSMovementAmountTeamScreen, l_oRewired.m_fLSMovementAmountTeamScreen) * Time.unscaledDeltaTime);
        }
        _vScreenPosition.x = Mathf.Clamp(_vScreenPosition.x, 0f, Screen.width);
        _vScreenPosition.y = Mathf.Clamp(_vScreenPosition.y, 0f, Screen.height);
    }

    // objects and UI
    public static void setActive(this GameObject _oObject, bool _bActive)
    {
        // Null is ignored and SetActive is skipped when the object is already in the wanted state;
        // as an extension method it can be called on a null reference.
        if (_oObject != null && _oObject.activeSelf != _bActive)
        {
            _oObject.SetActive(_bActive);
        }
    }

    public static void setLayer(Transform _oRoot, int _iLayer)
    {
        if (_oRoot == null)
        {
            return;
        }
        // Recurses through every descendant, inactive ones included.
        _oRoot.gameObject.layer = _iLayer;
        for (int i = 0; i < _oRoot.childCount; i++)
        {
            setLayer(_oRoot.GetChild(i), _iLayer);
        }
    }

    public static void destroy(UnityEngine.Object _oObject)
    {
        Utils.destroy(_oObject);
    }

    public static void refreshLayoutGroupsImmediateAndRecursive(RectTransform _oRoot)
    {
        if (_oRoot == null)
        {
            return;
        }
        // Rebuilds each active layout group on or under the root, then the root once more.
        foreach (LayoutGroup l_oGroup in _oRoot.GetComponentsInChildren<LayoutGroup>())
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(l_oGroup.GetComponent<RectTransform>());
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(_oRoot);
    }

    public static void loadMaterial(Renderer _oRenderer)
    {
        if (_oRenderer != null)
        {
            // Gives the renderer its own copies of its shared materials, so later edits to them do
            // not change other renderers using the same assets; null slots stay null.
            _oRenderer.sharedMaterials = _oRenderer.sharedMaterials.Select(m => m == null ? null : new Material(m)).ToArray();
        }
    }

    public static void loadMaterialsInChildren(Transform _oRoot)
    {
        if (_oRoot != null)
        {
            // Includes renderers on inactive children.
            foreach (Renderer l_oRenderer in _oRoot.GetComponentsInChildren<Renderer>(true))
            {
                loadMaterial(l_oRenderer);
            }
        }
    }

    public static Vector3 getVectorRotated(Camera _oCamera, Vector3 _vVector)
    {
        return _oCamera.transform.rotation * _vVector;
    }

    public static Vector3 getPositionInCamera(Vector3 _vWorldPosition, bool _bFromCombatCamera = false)
    {
        GameplayManager l_oGameplay = SceneSingleton<GameplayManager>.Instance;
        Camera l_oWorldCamera = l_oGameplay.m_oCombatCamera;
        Camera l_oUICamera = l_oGameplay.m_oManagementCamera;
        // With either camera missing, the world position comes back unchanged.
        if (l_oWorldCamera == null || l_oUICamera == null)
        {
            return _vWorldPosition;
        }
        // Maps the world point to the same viewport spot under the management camera and flattens
        // z to 0.
        Vector3 l_vViewport = l_oWorldCamera.WorldToViewportPoint(_vWorldPosition);
        Vector3 l_vResult = l_oUICamera.ViewportToWorldPoint(l_vViewport);
        l_vResult.z = 0f;
        return l_vResult;
    }

    public static Vector3 getPositionInCamera(Vector2 _vPositionXZ)
    {
        return getPositionInCamera(_vPositionXZ.toVector3xz(), true);
    }

    /// <summary>
    /// True inside the central 90% of the combat camera's view and in front of it; e.g. viewport x
    /// 0.03 is outside, 0.5 inside. A missing camera counts as inside.
    /// </summary>
    public static bool isPositionV2InCameraSafeZone(Vector2 _vPosition)
    {
        Camera l_oCamera = SceneSingleton<GameplayManager>.Instance.m_oCombatCamera;
        if (l_oCamera == null)
        {
            return true;
        }
        Vector3 l_vViewport = l_oCamera.WorldToViewportPoint(_vPosition.toVector3xz());
        const float l_fMargin = 0.05f;
        return l_vViewport.z >= 0f && l_vViewport.x >= l_fMargin && l_vViewport.x <= 1f - l_fMargin && l_vViewport.y >= l_fMargin && l_vViewport.y <= 1f - l_fMargin;
    }

    public static Vector2 getClosestPointFromCombatCameraViewportAndOrigin(Vector2 _vPosition, bool _bInCameraSafeZone, bool _bNavMeshReachable, float radius = 0f)
    {
        Vector2 l_vResult = _vPosition;
        // Only a point outside the margin zone is moved, by clamping its viewport position to the
        // 5% margin.
        if (_bInCameraSafeZone && !isPositionV2InCameraSafeZone(l_vResult))
        {
            Camera l_oCamera = SceneSingleton<GameplayManager>.Instance.m_oCombatCamera;
            Vector3 l_vViewport = l_oCamera.WorldToViewportPoint(l_vResult.toVector3xz());
            l_vViewport.x = Mathf.Clamp(l_vViewport.x, 0.05f, 0.95f);
            l_vViewport.y = Mathf.Clamp(l_vViewport.y, 0.05f, 0.95f);
            Ray l_oRay = l_oCamera.ViewportPointToRay(l_vViewport);
            // A ray parallel to the ground never meets it, so the position is then left unchanged.
            if (Mathf.Abs(l_oRay.direction.y) > 1e-5f)
            {
                // Follows the clamped camera ray down to the y = 0 plane to get the ground point.
                l_vResult = (l_oRay.origin + l_oRay.direction * (-l_oRay.origin.y / l_oRay.direction.y)).xz();
            }
        }
        if (_bNavMeshReachable)
        {
            // Navmesh snapping searches up to 20 units and avoids entities only when a radius
            // above 0 is given.
            l_vResult = getPositionInNavmesh(l_vResult, 20f, null, radius);
        }
        return l_vResult;
    }

    // line renderers and previews
    public static void calculateCircle(LineRenderer _oLine, float _fRadius, float _fStartAngle, float _fEndAngle, int _iSegments = 60)
    {
        if (_oLine == null)
        {
            return;
        }
        // Writes segments + 1 points so the end angle is included and a full 360 closes on itself;
        // e.g. 60 segments over 0 to 360 give 61 points 6 degrees apart, in the renderer's local
        // XY plane.
        _oLine.positionCount = _iSegments + 1;
        for (int i = 0; i <= _iSegments; i++)
        {
            float l_fAngle = Mathf.Lerp(_fStartAngle, _fEndAngle, i / (float)_iSegments) * Mathf.Deg2Rad;
            _oLine.SetPosition(i, new Vector3(Mathf.Cos(l_fAngle) * _fRadius, Mathf.Sin(l_fAngle) * _fRadius, 0f));
        }
    }

    public static void calculatePolygon(LineRenderer _oLine, IList<Vector2> _avPoints)
    {
        if (_oLine == null || _avPoints == null)
        {
            return;
        }
        // The first point is repeated at the end to close the outline; e.g. 3 points give 4
        // positions.
        _oLine.positionCount = _avPoints.Count + 1;
        for (int i = 0; i <= _avPoints.Count; i++)
        {
            _oLine.SetPosition(i, _avPoints[i % _avPoints.Count].toVector3xy());
        }
    }

    public static void setCircle(UICircle _oCircle, Vector2 _vPosition, float _fRadius, bool _bForbidden = false)
    {
        if (_oCircle == null)
        {
            return;
        }
        _oCircle.transform.setPositionXZ(_vPosition);
        calculateCircle(_oCircle.m_oCircleLinePreview, _fRadius, 0, 360);
        // Fills are scaled to the diameter with a tiny floor, so a zero radius still gives a
        // non-zero scale; only one of the default and forbidden fills is shown.
        Vector3 l_vScale = Vector3.one * Mathf.Max(0.0001f, _fRadius * 2f);
        _oCircle.m_oCircleFillTransformDefaultPreview.localScale = l_vScale;
        _oCircle.m_oCircleFillTransformForbiddenPreview.localScale = l_vScale;
        _oCircle.m_oCircleFillTransformDefaultPreview.gameObject.SetActive(!_bForbidden);
        _oCircle.m_oCircleFillTransformForbiddenPreview.gameObject.SetActive(_bForbidden);
    }

    public static void setCone(UICone _oCone, float _fDistance, float _fAngle, float _fConeAngle)
    {
        if (_oCone == null)
        {
            return;
        }
        // Rotates the cone about Z, then puts its two edge lines at plus and minus half the cone
        // angle on a unit circle and scales them to the distance; e.g. a 90 degree cone puts the
        // edges at 45 and -45 degrees.
        _oCone.transform.localRotation = Quaternion.Euler(0f, 0f, _fAngle);
        float l_fHalf = _fConeAngle * 0.5f * Mathf.Deg2Rad;
        _oCone.m_oLine1Preview.SetPosition(1, new Vector3(Mathf.Cos(l_fHalf), Mathf.Sin(l_fHalf), 0f));
        _oCone.m_oLine2Preview.SetPosition(1, new Vector3(Mathf.Cos(-l_fHalf), Mathf.Sin(-l_fHalf), 0f));
        _oCone.m_oLine1TransformPreview.localScale = Vector3.one * _fDistance;
        _oCone.m_oLine2TransformPreview.localScale = Vector3.one * _fDistance;
        // The mask is scaled to twice the distance, the diameter of the reach.
        _oCone.m_oMaskFillPreview.transform.localScale = Vector3.one * _fDistance * 2f;
    }

    public static void setArea(UIArea _oArea, RadiusRange _oRadius)
    {
        if (_oArea == null || _oRadius == null)
        {
            return;
        }
        float l_fBig = _oRadius.getLastRadius();
        // The inner ring uses the first radius only when the range holds more than one; otherwise
        // its radius is 0.
        float l_fSmall = _oRadius.m_afRadius != null && _oRadius.m_afRadius.Length > 1 ? _oRadius.getFirstRadius() : 0f;
        calculateCircle(_oArea.m_oAreaBigLinePreview, l_fBig, 0, 360);
        calculateCircle(_oArea.m_oAreaSmallLinePreview, l_fSmall, 0, 360);
        _oArea.m_oAreaBigTransformPreview.localScale = Vector3.one * Mathf.Max(0.0001f, l_fBig * 2f);
        _oArea.m_oAreaSmallTransformPreview.localScale = Vector3.one * Mathf.Max(0.0001f, l_fSmall * 2f);
    }

    public static void setCapsule(UICapsule _oCapsule, Vector2 _vStart, Vector2 _vEnd, float _fRadius)
    {
        if (_oCapsule == null)
        {
            return;
        }
        LineRenderer l_oLine = _oCapsule.m_oCapsuleLinePreview;
        // A zero-length segment falls back to the right direction.
        Vector2 l_vDirection = (_vEnd - _vStart).sqrMagnitude > 0f ? (_vEnd - _vStart).normalized : Vector2.right;
        Vector2 l_vNormal = new Vector2(-l_vDirection.y, l_vDirection.x) * _fRadius;
        List<Vector2> l_avPoints = new List<Vector2>();
        float l_fBase = Mathf.Atan2(l_vDirection.y, l_vDirection.x) * Mathf.Rad2Deg;
        // Outline as two 17-point half circles: around the end from -90 to +90 degrees relative to
        // the direction, then around the start from +90 to +270, which calculatePolygon closes.
        for (int i = 0; i <= 16; i++)
        {
            float l_fAngle = (l_fBase - 90f + 180f * i / 16f) * Mathf.Deg2Rad;
            l_avPoints.Add(_vEnd + new Vector2(Mathf.Cos(l_fAngle), Mathf.Sin(l_fAngle)) * _fRadius);
        }
        for (int i = 0; i <= 16; i++)
        {
            float l_fAngle = (l_fBase + 90f + 180f * i / 16f) * Mathf.Deg2Rad;
            l_avPoints.Add(_vStart + new Vector2(Mathf.Cos(l_fAngle), Mathf.Sin(l_fAngle)) * _fRadius);
        }
        // Points are made relative to the start and the capsule object is placed at the start.
        calculatePolygon(l_oLine, l_avPoints.Select(v => v - _vStart).ToList());
        _oCapsule.transform.setPositionXZ(_vStart);
    }

    public static void setLinePath(PathLine _oLine, Vector2 _vOrigin, float _fWidth)
    {
        if (_oLine == null)
        {
            return;
        }
        _oLine.transform.setPositionXZ(_vOrigin);
        _oLine.setWidth(_fWidth);
    }

    public static void updateLinePath(PathLine _oLine, Vector2 _vOrigin, float _fEndRadius, List<Vector2> _avPath, float _fLengthPerMarker = 300f, float _fEndMargin = 0f, bool _bLinePerSegment = false)
    {
        if (_oLine == null || _avPath == null)
        {
            return;
        }
        // Path points are made relative to the origin before they are handed to the line.
        _oLine.setPoints(_avPath.Select(v => v - _vOrigin).ToList(), _fLengthPerMarker, _fEndRadius, _fEndMargin, _bLinePerSegment);
    }

    public static void addTrace(GameObject _oTrace, bool _bFixed, Vector2 _vPosition)
    {
        if (_oTrace == null)
        {
            return;
        }
        // Reparented under the combat trigger root keeping its world position; only non-fixed
        // traces are then moved to the given ground position, and the trace is switched on last.
        Transform l_oRoot = CombatManager.Instance.m_oTriggersRoot;
        if (l_oRoot != null)
        {
            _oTrace.transform.SetParent(l_oRoot, true);
        }
        if (!_bFixed)
        {
            _oTrace.transform.setPositionXZ(_vPosition);
        }
        _oTrace.SetActive(true);
    }

    // paths
    public static float totalLength(IList<Vector2> _avPath)
    {
        // Sum of segment lengths; fewer than two points give 0.
        float l_fLength = 0f;
        if (_avPath != null)
        {
            for (int i = 1; i < _avPath.Count; i++)
            {
                l_fLength += Vector2.Distance(_avPath[i - 1], _avPath[i]);
            }
        }
        return l_fLength;
    }

    /// <summary>
    /// Keeps points while the length budget lasts and cuts the segment that exceeds it at the exact
    /// remaining distance; e.g. (0,0), (3,0), (3,4) with max 5 gives (0,0), (3,0), (3,2).
    /// </summary>
    public static List<Vector2> clampPath(IList<Vector2> _avPath, float _fMaxLength)
    {
        List<Vector2> l_avResult = new List<Vector2>();
        if (_avPath == null || _avPath.Count == 0)
        {
            return l_avResult;
        }
        l_avResult.Add(_avPath[0]);
        float l_fLeft = _fMaxLength;
        // A budget of 0 or less keeps only the first point; a path that uses the budget exactly
        // ends on its last kept point.
        for (int i = 1; i < _avPath.Count && l_fLeft > 0f; i++)
        {
            float l_fSegment = Vector2.Distance(_avPath[i - 1], _avPath[i]);
            if (l_fSegment <= l_fLeft)
            {
                l_avResult.Add(_avPath[i]);
                l_fLeft -= l_fSegment;
            }
            else
            {
                l_avResult.Add(Vector2.MoveTowards(_avPath[i - 1], _avPath[i], l_fLeft));
                l_fLeft = 0f;
            }
        }
        return l_avResult;
    }

    public static List<Vector2> getNavMeshPath(Vector2 _vFrom, Vector2 _vTo)
    {
        NavMeshPath l_oPath = new NavMeshPath();
        List<Vector2> l_avResult = new List<Vector2>();
        // Returns the path corners on the ground plane, or an empty list when no path is found or
        // it is invalid; a partial path is kept.
        if (NavMesh.CalculatePath(_vFrom.toVector3xz(), _vTo.toVector3xz(), NavMesh.AllAreas, l_oPath) && l_oPath.status != NavMeshPathStatus.PathInvalid)
        {
            foreach (Vector3 l_vCorner in l_oPath.corners)
            {
                l_avResult.Add(l_vCorner.xz());
            }
        }
        return l_avResult;
    }

    public static bool anyPathToPos(Vector2 _vFrom, Vector2 _vTo)
    {
        // A path needs a start and at least one more corner to count.
        return getNavMeshPath(_vFrom, _vTo).Count >= 2;
    }

    public static List<Vector2> getPath(Vector2 _vFrom, Vector2 _vTo, GameEntity _oEntity, float _fDistancePerAP, float _fActionPoints, float _fAlreadyWalked = 0f, float _fCourtesyDistance = 0f)
    {
        List<Vector2> l_avPath = getNavMeshPath(_vFrom, _vTo);
        if (l_avPath.Count < 2)
        {
            return l_avPath;
        }
        // Walkable length is action points times distance per point, minus what was already
        // walked, plus the courtesy allowance, never below 0; e.g. 2 AP at 3 units, 1 walked and
        // 0.5 courtesy allow 5.5.
        float l_fMax = Mathf.Max(0f, _fDistancePerAP * _fActionPoints - _fAlreadyWalked + _fCourtesyDistance);
        return clampPath(l_avPath, l_fMax);
    }

    public static PathInterpolator getPathInterpolator(Vector2 _vTarget, GameEntity _oEntity, float _fDistancePerAP, float _fActionPoints, float _fCourtesyDistance = 0f)
    {
        // Starts from the entity's position read with getPosition(false); null when no usable path
        // exists.
        List<Vector2> l_avPath = getPath(_oEntity.getPosition(false), _vTarget, _oEntity, _fDistancePerAP, _fActionPoints, 0f, _fCourtesyDistance);
        if (l_avPath.Count < 2)
        {
            return null;
        }
        return new PathInterpolator(l_avPath);
    }

    public static float getPathCost(IList<Vector2> _avPath, float _fDistancePerAP, bool _bRound = false, float _fCourtesyDistance = 0f)
    {
        if (_fDistancePerAP <= 0f)
        {
            return 0f;
        }
        // The courtesy distance is free, then each distance-per-AP costs one point; e.g. 7.5 units
        // at 3 per AP with 1.5 courtesy costs 2. A rate of 0 or less costs 0.
        float l_fCost = Mathf.Max(0f, totalLength(_avPath) - _fCourtesyDistance) / _fDistancePerAP;
        return _bRound ? Mathf.Round(l_fCost) : l_fCost;
    }

    public static int getPathCostInt(IList<Vector2> _avPath, float _fDistancePerAP, bool _bRound = false, float _fCourtesyDistance = 0f)
    {
        // Rounds up with a small tolerance so float error does not add a point: 2.00005 gives 2,
        // 2.1 gives 3.
        return Mathf.CeilToInt(getPathCost(_avPath, _fDistancePerAP, false, _fCourtesyDistance) - 1e-4f);
    }

    public static float getPathInterpolatorCost(PathInterpolator _oPath, float _fDistancePerAP, bool _bRound = false, float _fCourtesyDistance = 0f)
    {
        // A null path costs 0.
        return _oPath == null ? 0f : getPathCost(_oPath.GetPath(), _fDistancePerAP, _bRound, _fCourtesyDistance);
    }

    public static int getPathInterpolatorCostInt(PathInterpolator _oPath, float _fDistancePerAP, bool _bRound = false, float _fCourtesyDistance = 0f)
    {
        return _oPath == null ? 0 : getPathCostInt(_oPath.GetPath(), _fDistancePerAP, _bRound, _fCourtesyDistance);
    }

    // The closest navmesh point; with a radius, the closest one (ring by ring) where that circle overlaps no entity but the exceptions
    public static Vector2 getPositionInNavmesh(Vector2 _vPosition, float _fMaxDistance, List<GameEntity> _aoExceptions, float _fRadius = 0f)
    {
        NavMeshHit l_oHit;
        // Snaps to the nearest navmesh point within the max distance; with none found, the input
        // position is used as is.
        Vector2 l_vResult = NavMesh.SamplePosition(_vPosition.toVector3xz(), out l_oHit, _fMaxDistance, NavMesh.AllAreas) ? l_oHit.position.xz() : _vPosition;
        // Returns at once when no clearance is asked, when no combat manager exists, or when the
        // snapped point is already free.
        if (_fRadius <= 0f || CombatManager.isNull() || !isOverlappingObstacle(l_vResult, _fRadius, _aoExceptions))
        {
            return l_vResult;
        }
        // Rings around the original position grow by the radius, at least 0.25, out to the max
        // distance; each ring gets roughly one point per step of circumference, at least 8. E.g.
        // radius 0.5 puts the 1.0 ring at ceil(2π·1/0.5) = 13 points.
        float l_fStep = Mathf.Max(_fRadius, 0.25f);
        List<Vector2> l_avRing = new List<Vector2>();
        for (float l_fDistance = l_fStep; l_fDistance <= _fMaxDistance; l_fDistance += l_fStep)
        {
            l_avRing.Clear();
            Utils.getPointsOnCircle(ref l_avRing, _vPosition, l_fDistance, Mathf.Max(8, Mathf.CeilToInt(2f * Mathf.PI * l_fDistance / l_fStep)));
            foreach (Vector2 l_vPoint in l_avRing)
            {
                // Each ring point is snapped within one step and the first free snap is returned.
                if (NavMesh.SamplePosition(l_vPoint.toVector3xz(), out l_oHit, l_fStep, NavMesh.AllAreas) && !isOverlappingObstacle(l_oHit.position.xz(), _fRadius, _aoExceptions))
                {
                    return l_oHit.position.xz();
                }
            }
        }
        // When every ring is blocked, the snapped but overlapping point is returned.
        return l_vResult;
    }

    public static void setPositionInNavMesh(GameEntity _oEntity, Vector2 _vPosition)
    {
        if (_oEntity != null)
        {
            // The entity is excluded from its own overlap test and its own radius is the
            // clearance.
            _oEntity.setPosition(getPositionInNavmesh(_vPosition, 20f, new List<GameEntity> { _oEntity }, _oEntity.getRadius(false)), true);
        }
    }

    public static void setPositionInNavMesh(GameEntity _oEntity, float _fMaxDistance = 20f)
    {
        if (_oEntity != null)
        {
            _oEntity.setPosition(getPositionInNavmesh(_oEntity.getPosition(false), _fMaxDistance, new List<GameEntity> { _oEntity }, _oEntity.getRadius(false)), true);
        }
    }

    public static List<Vector2> getCircularPoints(Vector2 _vOrigin, float _fRadius, float _fStep, int _iRings, int _iPointsPerRing)
    {
        List<Vector2> l_avPoints = new List<Vector2>();
        // Appends rings at radius, radius + step, and so on, with at least one ring and one point
        // per ring; with step 0 every ring lands on the same circle.
        for (int r = 0; r < Mathf.Max(1, _iRings); r++)
        {
            float l_fRadius = _fRadius + _fStep * r;
            Utils.getPointsOnCircle(ref l_avPoints, _vOrigin, l_fRadius, Mathf.Max(1, _iPointsPerRing));
        }
        return l_avPoints;
    }

    public static bool isOverlappingObstacle(Vector2 _vPosition, float _fRadius, List<GameEntity> _aoExceptions = null)
    {
        // Overlap means the closest point of a shaped non-zone entity lies strictly within the
        // radius; null entities and the exceptions are skipped.
        foreach (GameEntity l_oEntity in CombatManager.Instance.getAllShapedEntitiesExceptZones())
        {
            if (l_oEntity == null || (_aoExceptions != null && _aoExceptions.Contains(l_oEntity)))
            {
                continue;
            }
            if (Vector2.Distance(l_oEntity.m_oShapeC.m_oShape.getClosestPointFromShape(_vPosition), _vPosition) < _fRadius)
            {
                return true;
            }
        }
        return false;
    }

    public static List<Vector2> getAvailablePositionsAround(Shape _oShape, Vector2 _vOrigin, float _fDistance, object _oFilter = null, bool _bInNavMesh = false)
    {
        List<Vector2> l_avResult = new List<Vector2>();
        // Tries 16 points on a circle at the given distance, at least 0.1, and keeps those whose
        // clearance circle is free, ignoring the shape's own entity.
        float l_fRadius = Mathf.Max(_fDistance, 0.1f);
        GameEntity l_oOwner = _oShape != null ? _oShape.getGameEntity() : null;
        List<GameEntity> l_aoExceptions = l_oOwner != null ? new List<GameEntity> { l_oOwner } : null;
        // Clearance is half the distance, or the owner's radius when the distance is 0 or less;
        // e.g. distance 2 tests points at radius 2 with clearance 1.
        float l_fClearance = _fDistance > 0f ? _fDistance * 0.5f : (l_oOwner != null ? l_oOwner.getRadius(false) : 0f);
        foreach (Vector2 l_vPoint in getCircularPoints(_vOrigin, l_fRadius, 0f, 1, 16))
        {
            // With the navmesh option, each point is first snapped within 1 unit.
            Vector2 l_vCandidate = _bInNavMesh ? getPositionInNavmesh(l_vPoint, 1f, null) : l_vPoint;
            if (!isOverlappingObstacle(l_vCandidate, Mathf.Max(0.01f, l_fClearance), l_aoExceptions))
            {
                l_avResult.Add(l_vCandidate);
            }
        }
        return l_avResult;
    }

    public static void removeFarthestPositionsFrom(List<Vector2> _avPositions, Vector2 _vOrigin)
    {
        removeFarthestFrom(_avPositions, v => v, _vOrigin);
    }

    // Keeps only the elements whose position is (within 0.01) the closest to the origin
    private static void removeFarthestFrom<T>(List<T> _aoList, Func<T, Vector2> _oPosition, Vector2 _vOrigin)
    {
        if (_aoList == null || _aoList.Count == 0)
        {
            return;
        }
        // The 0.01 tolerance keeps near ties: with a minimum of 2.000, a distance of 2.005 stays
        // and 2.02 is removed.
        float l_fMin = _aoList.Min(e => Vector2.Distance(_oPosition(e), _vOrigin));
        _aoList.RemoveAll(e => Vector2.Distance(_oPosition(e), _vOrigin) > l_fMin + 0.01f);
    }

    // entities
    public static float distance(GameEntity _oA, GameEntity _oB)
    {
        // Passes false to getPosition, whereas previewDistance below uses its default argument.
        return Vector2.Distance(_oA.getPosition(false), _oB.getPosition(false));
    }

    public static float previewDistance(GameEntity _oA, GameEntity _oB)
    {
        return Vector2.Distance(_oA.getPosition(), _oB.getPosition());
    }

    public static eTeam getTeamTypeWith(GameEntity _oA, GameEntity _oB, bool _bIgnoreColliderTeam = false)
    {
        // Anything without a combat component, or with no team, is ELSE.
        if (_oA == null || _oB == null || _oA.m_oCombat == null || _oB.m_oCombat == null)
        {
            return eTeam.ELSE;
        }
        if (_oA == _oB)
        {
            // An entity is its own ally; otherwise the same Team object means ALLY and different
            // ones OPPONENT.
            return eTeam.ALLY;
        }
        Team l_oTeamA = _oA.getTeam();
        Team l_oTeamB = _oB.getTeam();
        if (l_oTeamA == null || l_oTeamB == null)
        {
            return eTeam.ELSE;
        }
        return l_oTeamA == l_oTeamB ? eTeam.ALLY : eTeam.OPPONENT;
    }

    public static bool isEntityInContactWith(GameEntity _oA, GameEntity _oB)
    {
        if (_oA == null || _oB == null)
        {
            return false;
        }
        // A's centre must lie within A's radius plus 0.05 of B's shape; only A's radius is used,
        // so swapping the arguments can change the answer.
        Vector2 l_vClosest = _oB.m_oShapeC.m_oShape.getClosestPointFromShape(_oA.getPosition());
        return Vector2.Distance(l_vClosest, _oA.getPosition()) <= _oA.getRadius(false) + 0.05f;
    }

    public static List<GameEntity> getEntitiesInParty(IEnumerable<GameEntity> _aoEntities, bool _bIncludeFollowers, bool _bIncludeCrystal)
    {
        // Nulls always go; followers and the crystal go unless included.
        return mixWithLamba(_aoEntities, e => e != null && (_bIncludeFollowers || !e.isFollower()) && (_bIncludeCrystal || !e.isCrystal()));
    }

    public static void updateEntities(IEnumerable<GameEntity> _aoEntities)
    {
        if (_aoEntities == null)
        {
            return;
        }
        // Iterates a snapshot, so an update that changes the source collection does not break the
        // loop.
        foreach (GameEntity l_oEntity in _aoEntities.ToList())
        {
            if (l_oEntity != null)
            {
                l_oEntity.update();
            }
        }
    }

    public static void setFacing(GameEntity _oEntity, bool _bFaceRight, bool _bInstant = false)
    {
        // Only the visual is flipped; an entity without one is left as is.
        if (_oEntity != null && _oEntity.m_oVisual != null)
        {
            _oEntity.m_oVisual.setFacingRightOrLeft(_bFaceRight);
        }
    }

    public static void setFacing(GameEntity _oEntity, Vector2 _vLookAt, bool _bInstant = false)
    {
        // Facing is kept when the target has the same x, since there is no side to pick.
        if (_oEntity != null && !Mathf.Approximately(_vLookAt.x, _oEntity.getPosition().x))
        {
            setFacing(_oEntity, _vLookAt.x > _oEntity.getPosition().x, _bInstant);
        }
    }

    public static void setCalculatedFacing(GameEntity _oEntity, bool _bInstant = true)
    {
        if (_oEntity == null || CombatManager.isNull())
        {
            return;
        }
        // Turns toward the nearest opponent by real-position distance; with no opponent, facing is
        // unchanged.
        GameEntity l_oClosest = null;
        float l_fDistance = float.MaxValue;
        foreach (GameEntity l_oOther in CombatManager.Instance.getAllEntities())
        {
            if (l_oOther == null || l_oOther == _oEntity || getTeamTypeWith(_oEntity, l_oOther) != eTeam.OPPONENT)
            {
                continue;
            }
            float l_fCurrent = distance(_oEntity, l_oOther);
            if (l_fCurrent < l_fDistance)
            {
                l_fDistance = l_fCurrent;
                l_oClosest = l_oOther;
            }
        }
        if (l_oClosest != null)
        {
            setFacing(_oEntity, l_oClosest.getPosition(), _bInstant);
        }
    }

    public static bool isStatusFromEntityInZone(this ImpassStatus _oStatus, GameEntity _oEntity)
    {
        // Asks the zone manager whether any zone holds this status ID from the entity.
        return SceneSingleton<ZoneManager>.Instance.isAnyIDFromEntityInZone(_oStatus.m_sID, _oEntity);
    }

    public static Skill getSkillByID(this GameEntity _oEntity, string _sID)
    {
        if (_oEntity == null || _oEntity.m_oSkills == null)
        {
            return null;
        }
        // First skill with a matching ID; a null entity or skill component gives null.
        return _oEntity.m_oSkills.m_aoAllSkills.FirstOrDefault(s => s != null && s.ID == _sID);
    }

    public static bool hasSkill(GameEntity _oEntity, Skill _oSkill)
    {
        // Compared by ID, so another instance of the same skill counts.
        return _oSkill != null && getSkillByID(_oEntity, _oSkill.ID) != null;
    }

    public static bool isIDInSkills(IEnumerable<Skill> _aoSkills, string _sID)
    {
        return _aoSkills != null && _aoSkills.Any(s => s != null && s.ID == _sID);
    }

    public static bool isSkillNull(AIManager.AICalculation _oCalculation)
    {
        return _oCalculation == null || _oCalculation.m_oBestSkill == null;
    }

    public static void returnToPool(Skill _oSkill)
    {
        if (_oSkill == null)
        {
            return;
        }
        // Pooled skills go back to their pool; others are destroyed.
        PooledObject l_oPooled = _oSkill.GetComponent<PooledObject>();
        if (l_oPooled != null)
        {
            l_oPooled.returnToPool();
        }
        else
        {
            Utils.destroy(_oSkill.gameObject);
        }
    }

    // skill target strings: "self", "owner", "tN" (targets of the skill's N-th target step)
    public static List<GameEntity> parseEntities(string _sReference, Skill _oSkill, GameEntity _oPerformer, GameEntity _oOwner)
    {
        List<GameEntity> l_aoResult = new List<GameEntity>();
        if (string.IsNullOrEmpty(_sReference))
        {
            return l_aoResult;
        }
        // Trimmed and lowercased before any match.
        string l_sReference = _sReference.Trim().ToLowerInvariant();
        // Contains is used for self and owner, so any string holding those references matches, and
        // self is tested first; performer and holder must match exactly.
        if (l_sReference.Contains(StaticReferences.SELF) || l_sReference == "performer" || l_sReference == "holder")
        {
            l_aoResult.Add(_oPerformer);
        }
        else if (l_sReference.Contains(StaticReferences.OWNER) || l_sReference == "spawner")
        {
            l_aoResult.Add(_oOwner);
        }
        else if (l_sReference[0] == 't' && _oSkill != null)
        {
            // Other strings starting with "t" are looked up on the skill, and the target's own
            // list is returned as is, without the null removal below.
            Target l_oTarget = _oSkill.getTarget(l_sReference);
            if (l_oTarget != null && l_oTarget.m_aoTargets != null)
            {
                return l_oTarget.m_aoTargets;
            }
        }
        // Drops a null performer or owner, so an unknown reference or a missing entity gives an
        // empty list.
        l_aoResult.RemoveAll(e => e == null);
        return l_aoResult;
    }

    public static GameEntity parseEntity(string _sReference, Skill _oSkill, GameEntity _oPerformer, GameEntity _oOwner)
    {
        List<GameEntity> l_aoEntities = parseEntities(_sReference, _oSkill, _oPerformer, _oOwner);
        // First parsed entity, or null when none.
        return l_aoEntities.Count > 0 ? l_aoEntities[0] : null;
    }

    // target filters
    public static bool hasFlag(List<SkillTargetFilterList> _aoFilters, eSkillTargetFilter _eFilter)
    {
        // True when any list holds the filter at all, excepted or not; isExcluded also needs the
        // except flag.
        return _aoFilters != null && _aoFilters.Any(l => l != null && l.m_aoFilters.Any(f => f.m_eFilter == _eFilter));
    }

    public static bool isExcluded(List<SkillTargetFilterList> _aoFilters, eSkillTargetFilter _eFilter)
    {
        return _aoFilters != null && _aoFilters.Any(l => l != null && l.m_aoFilters.Any(f => f.m_eFilter == _eFilter && f.m_bExcept));
    }

    public static bool checkFilter(SkillTargetFilter _oFilter, GameEntity _oEntity, GameEntity _oPerformer, GameEntity _oOwner, Skill _oSkill)
    {
        bool l_bResult;
        // Unknown filter kinds pass; e.g. HEALTH_BELOW with value 0.5 passes at or below half of
        // max life.
        switch (_oFilter.m_eFilter)
        {
            case eSkillTargetFilter.NONE: l_bResult = true; break;
            case eSkillTargetFilter.SELF: l_bResult = _oEntity == _oPerformer; break;
            case eSkillTargetFilter.OWNER: l_bResult = _oEntity == _oOwner; break;
            case eSkillTargetFilter.CHARACTER: l_bResult = _oEntity.isCharacter(); break;
            case eSkillTargetFilter.CRYSTAL: l_bResult = _oEntity.isCrystal(); break;
            case eSkillTargetFilter.ZONE: l_bResult = _oEntity.isZone(); break;
            case eSkillTargetFilter.ALL_FOLLOWERS: l_bResult = _oEntity.isFollower(); break;
            case eSkillTargetFilter.MY_FOLLOWER: l_bResult = _oEntity.isFollower() && _oEntity.m_oLeader == _oPerformer; break;
            case eSkillTargetFilter.REFERENCE: l_bResult = _oEntity == _oFilter.m_oReference; break;
            case eSkillTargetFilter.SKILL_TARGET: l_bResult = _oSkill != null && parseEntities(_oFilter.m_sTarget, _oSkill, _oPerformer, _oOwner).Contains(_oEntity); break;
            case eSkillTargetFilter.LAST_TARGETED: l_bResult = _oPerformer != null && _oPerformer.m_oLastTargeted == _oEntity; break;
            case eSkillTargetFilter.HEALTH_BELOW: l_bResult = _oEntity.m_oCombat != null && _oEntity.m_oCombat.m_fCurrentLife <= _oEntity.m_oCombat.m_fMaxLife * _oFilter.m_fValue; break;
            case eSkillTargetFilter.MAX_OR_EQUAL_SIZE: l_bResult = _oEntity.getRadius(false) <= _oFilter.m_iMaxSize; break;
            default: l_bResult = true; break;
        }
        // The except flag inverts the result; e.g. an excepted SELF filter keeps everyone but the
        // performer.
        return _oFilter.m_bExcept ? !l_bResult : l_bResult;
    }

    public static bool checkEntityInFilter(List<SkillTargetFilterList> _aoFilters, GameEntity _oEntity, GameEntity _oPerformer, GameEntity _oOwner = null, Skill _oSkill = null, eSkillTargetFilter _eFilterToRemove = eSkillTargetFilter.NONE)
    {
        // Lists are alternatives whose filters must all pass: the entity passes when any non-null
        // list passes entirely. No lists at all let everything through, while a null entity never
        // passes.
        if (_oEntity == null)
        {
            return false;
        }
        if (_aoFilters == null || _aoFilters.Count == 0)
        {
            return true;
        }
        foreach (SkillTargetFilterList l_oList in _aoFilters)
        {
            if (l_oList == null)
            {
                continue;
            }
            bool l_bAll = true;
            foreach (SkillTargetFilter l_oFilter in l_oList.m_aoFilters)
            {
                // The removed filter kind is skipped, so it counts neither for nor against.
                if (l_oFilter.m_eFilter == _eFilterToRemove && _eFilterToRemove != eSkillTargetFilter.NONE)
                {
                    continue;
                }
                if (!checkFilter(l_oFilter, _oEntity, _oPerformer, _oOwner, _oSkill))
                {
                    l_bAll = false;
                    break;
                }
            }
            if (l_bAll)
            {
                return true;
            }
        }
        // Reached when every list failed or was null.
        return false;
    }

    public static List<GameEntity> filterTargets(IEnumerable<GameEntity> _aoEntities, GameEntity _oPerformer, GameEntity _oOwner, List<SkillTargetFilterList> _aoFilters, Skill _oSkill = null, eSkillTargetFilter _eFilterToRemove = eSkillTargetFilter.NONE)
    {
        // Keeps entities that pass checkEntityInFilter; nulls always fail it.
        return mixWithLamba(_aoEntities, e => checkEntityInFilter(_aoFilters, e, _oPerformer, _oOwner, _oSkill, _eFilterToRemove));
    }

    public static List<GameEntity> getOneFilterEntities(eSkillTargetFilter _eFilter, GameEntity _oEntity, GameEntity _oPerformer)
    {
        List<GameEntity> l_aoResult = new List<GameEntity>();
        // The performer doubles as owner, so OWNER acts like SELF; with no skill, SKILL_TARGET
        // evaluates to false before any except flag applies.
        if (_oEntity != null && checkFilter(new SkillTargetFilter(_eFilter), _oEntity, _oPerformer, _oPerformer, null))
        {
            l_aoResult.Add(_oEntity);
        }
        return l_aoResult;
    }

    // ranged hits
    public static int getSuccesfulHitPointsNeeded(float _fDistance, Vector2 _vHitsRequired)
    {
        // Interpolates from x at distance 0 to y at distance 10 and beyond, rounded and at least
        // 1; e.g. (1, 3) at distance 5 gives 2. When y is not above x, distance is ignored.
        return Mathf.Max(1, Mathf.RoundToInt(_vHitsRequired.y > _vHitsRequired.x ? Mathf.Lerp(_vHitsRequired.x, _vHitsRequired.y, Mathf.Clamp01(_fDistance / 10f)) : _vHitsRequired.x));
    }

    // The skill's accuracy with the performer's accuracy modifiers and the target's ones that affect its attackers; the target's dodge is left to the callers
    public static float getTotalAccuracy(float _fAccuracy, GameEntity _oPerformer, GameEntity _oTarget, bool _bAffectOthers = false, bool _bPreview = false)
    {
        // E.g. a skill accuracy of 70 with +10 from the performer and -15 from the target gives
        // 65.
        float l_fAccuracy = _fAccuracy;
        if (_oPerformer != null)
        {
            l_fAccuracy += _oPerformer.getAccuracy(_bAffectOthers, _bPreview);
        }
        if (_oTarget != null)
        {
            l_fAccuracy += _oTarget.getAccuracy(!_bAffectOthers, _bPreview);
        }
        return l_fAccuracy;
    }
    // Hiding an object with a CanvasAnimationComponent fades it out first (unless instant); showing it cancels a fade under way
    public static void setActive(this GameObject _oObject, bool _bActive, bool _bAnimated, bool _bInstant = false)
    {
        CanvasAnimationComponent l_oAnimation = _oObject != null ? _oObject.GetComponent<CanvasAnimationComponent>() : null;
        if (l_oAnimation == null)
        {
            setActive(_oObject, _bActive);
        }
        else if (!_bActive)
        {
            l_oAnimation.disable(_bAnimated && !_bInstant);
        }
        else
        {
            if (l_oAnimation.IsBeingDisabled)
            {
                // Stopping the fade and deactivating first makes the next activation a fresh one,
                // so Unity runs the components' OnEnable again instead of letting the fade finish.
                l_oAnimation.StopAllCoroutines();
                _oObject.SetActive(false);
            }
            setActive(_oObject, true);
        }
    }

    // FX and UI refresh
    public static List<GameObject> setFXOnEntity(GameEntity _oEntity, IEnumerable<SpawnFX> _aoFXs, eHitDirection _eDirection, Vector2 _vDirection = default(Vector2))
    {
        // Returns the spawned instances; entries without a particle prefab are skipped.
        List<GameObject> l_aoResult = new List<GameObject>();
        if (_oEntity == null || _aoFXs == null)
        {
            return l_aoResult;
        }
        foreach (SpawnFX l_oFX in _aoFXs)
        {
            if (l_oFX == null || l_oFX.m_oParticleSystem == null)
            {
                continue;
            }
            // Spawned in world space or under the entity, at the entity's position plus the
            // offset, and faced along the direction when one is given.
            GameObject l_oInstance = UnityEngine.Object.Instantiate(l_oFX.m_oParticleSystem, l_oFX.m_bWorldParent ? null : _oEntity.transform);
            l_oInstance.transform.position = _oEntity.transform.position + l_oFX.m_vOffset;
            if (_vDirection != Vector2.zero)
            {
                l_oInstance.transform.rotation = Quaternion.LookRotation(_vDirection.toVector3xz(), Vector3.up);
            }
            l_aoResult.Add(l_oInstance);
        }
        return l_aoResult;
    }

    public static void updateStatusModifiersUIEntities(bool _bPreview = false)
    {
        // Nothing happens without a combat manager; otherwise every combat entity with modifiers
        // refreshes its modifier UI.
        if (CombatManager.isNull())
        {
            return;
        }
        foreach (GameEntity l_oEntity in CombatManager.Instance.getAllEntities())
        {
            if (l_oEntity != null && l_oEntity.m_oModifiers != null)
            {
                l_oEntity.m_oModifiers.updateModifiersUI();
            }
        }
    }

    public static void checkEntityChangesOnScene()
    {
        updateStatusModifiersUIEntities(false);
    }

    public static void resetPreviewAffectedEntities(bool _bResetPosition)
    {
        if (CombatManager.isNull())
        {
            return;
        }
        // Resets each combat entity's preview position and previews; the flag only reaches
        // resetPreviews.
        foreach (GameEntity l_oEntity in CombatManager.Instance.getAllEntities())
        {
            if (l_oEntity != null)
            {
                l_oEntity.resetPreviewPosition();
                l_oEntity.resetPreviews(_bResetPosition);
            }
        }
    }

    public static void setTotalActionPoints(GameEntityUI _oUI, EVisual _oVisual, int _iActionPoints, int _iConditioned, int _iSwift)
    {
        if (_oUI != null)
        {
            // Three named child containers hold the regular, conditioned and swift points; missing
            // ones are skipped.
            fillActionPoints(Utils.getChild(_oUI.transform, "actionPoints"), _iActionPoints);
            fillActionPoints(Utils.getChild(_oUI.transform, "genericActionPoints"), _iConditioned);
            fillActionPoints(Utils.getChild(_oUI.transform, "swiftActionPoints"), _iSwift);
        }
    }

    public static void setLeftActionPoints(GameEntityUI _oUI, EVisual _oVisual, int _iActionPoints, int _iConditioned, int _iSwift)
    {
        if (_oUI != null)
        {
            markActionPointsLeft(Utils.getChild(_oUI.transform, "actionPoints"), _iActionPoints);
            markActionPointsLeft(Utils.getChild(_oUI.transform, "genericActionPoints"), _iConditioned);
            markActionPointsLeft(Utils.getChild(_oUI.transform, "swiftActionPoints"), _iSwift);
        }
    }

    private static void fillActionPoints(Transform _oContainer, int _iAmount)
    {
        if (_oContainer == null)
        {
            return;
        }
        // Shows exactly the first N children, creating missing ones through getOrCreateChild and
        // hiding the rest; e.g. 3 points with 5 children turn on 0 to 2 and off 3 and 4.
        for (int i = 0; i < Mathf.Max(_iAmount, _oContainer.childCount); i++)
        {
            GameObject l_oPoint = i < _iAmount ? Utils.getOrCreateChild(_oContainer, i) : _oContainer.GetChild(i).gameObject;
            l_oPoint.SetActive(i < _iAmount);
        }
    }

    private static void markActionPointsLeft(Transform _oContainer, int _iLeft)
    {
        if (_oContainer == null)
        {
            return;
        }
        for (int i = 0; i < _oContainer.childCount; i++)
        {
            Graphic l_oGraphic = _oContainer.GetChild(i).GetComponent<Graphic>();
            // Spent points are dimmed to 0.3 alpha; e.g. 2 left of 4 keeps children 0 and 1 fully
            // opaque.
            Utils.setAlpha(l_oGraphic, i < _iLeft ? 1f : 0.3f);
        }
    }

    public static bool updateAndCheckTimelineStateFinished(State _oState)
    {
        // A null or inactive state counts as finished without being updated; otherwise it is
        // updated once and finishes when no timed events remain.
        if (_oState == null)
        {
            return true;
        }
        if (!_oState.gameObject.activeInHierarchy)
        {
            return true;
        }
        _oState.update();
        return _oState.m_iTimedEventsLeft <= 0;
    }

    // status lists
    public static void checkDuplicatedStatus(List<ImpassStatus> _aoStatus)
    {
        HashSet<eStatus> l_aeSeen = new HashSet<eStatus>();
        // Keeps the first status of each kind in list order and drops nulls, because HashSet.Add
        // returns false for a kind already seen.
        _aoStatus.RemoveAll(s => s == null || !l_aeSeen.Add(s.m_eStatus));
    }

    public static void checkNonShowableStatusOnSkills(List<ImpassStatus> _aoStatus)
    {
        // Drops nulls and statuses not shown in the UI.
        _aoStatus.RemoveAll(s => s == null || !s.isShownInUI());
    }

    public static bool areEntityItemsStatusUsedForAttack(Skill _oSkill)
    {
        // Every non-null skill except campfire skills.
        return _oSkill != null && !_oSkill.m_bCampfireSkill;
    }

    public static void calculateAvailabilityOfSkills(List<Skill> _aoSkills)
    {
        if (_aoSkills == null)
        {
            return;
        }
        foreach (Skill l_oSkill in _aoSkills)
        {
            if (l_oSkill != null)
            {
                l_oSkill.calculateIfAvailable();
            }
        }
    }

    // ownership and equipment
    public static void setSkillOwner(ILevelUpReward _oReward, GameEntity _oPerformer, GameEntity _oOwner)
    {
        // Rewards that are not skills are ignored.
        Skill l_oSkill = _oReward as Skill;
        if (l_oSkill != null)
        {
            l_oSkill.setSkillOwner(_oPerformer, _oOwner, true);
        }
    }

    public static void setPerksSkillOwner(GameEntity _oPerformer, GameEntity _oOwner, List<ImpassModifier> _aoModifiers, bool _bValue)
    {
        if (_aoModifiers == null)
        {
            return;
        }
        // Only ImpassOnEventSkill modifiers that hold a skill are updated.
        foreach (ImpassModifier l_oModifier in _aoModifiers)
        {
            ImpassOnEventSkill l_oOnEvent = l_oModifier as ImpassOnEventSkill;
            if (l_oOnEvent != null && l_oOnEvent.getSkill() != null)
            {
                l_oOnEvent.getSkill().setSkillOwner(_oPerformer, _oOwner, _bValue);
            }
        }
    }

    public static void equipItemFromCharacter(PartyCharacterData _oCharacter, ItemData _oItemData)
    {
        // Refreshes the character's live entity from its data; nothing happens when it has none in
        // the scene.
        GameEntity l_oEntity = findEntityOf(_oCharacter);
        if (l_oEntity != null)
        {
            l_oEntity.updateInfoFromCharacter(false, true);
        }
    }

    public static void unequipItemFromCharacter(PartyCharacterData _oCharacter, emItem _eSlot)
    {
        GameEntity l_oEntity = findEntityOf(_oCharacter);
        if (l_oEntity != null)
        {
            l_oEntity.updateInfoFromCharacter(false, true);
        }
    }

    private static GameEntity findEntityOf(PartyCharacterData _oCharacter)
    {
        if (_oCharacter == null)
        {
            return null;
        }
        // Scans active scene entities for the matching instance ID; null when none matches.
        foreach (GameEntity l_oEntity in UnityEngine.Object.FindObjectsOfType<GameEntity>())
        {
            if (l_oEntity.InstanceID == _oCharacter.InstanceID)
            {
                return l_oEntity;
            }
        }
        return null;
    }

    public static void resetEntity(GameEntity _oEntity)
    {
        if (_oEntity != null)
        {
            _oEntity.resetPreviewPosition();
            _oEntity.resetPreviews(true);
        }
    }

    public static void removeEntityFromAllZonesAndTriggers(GameEntity _oEntity)
    {
        if (_oEntity != null && !SceneSingleton<ZoneManager>.isNull())
        {
            SceneSingleton<ZoneManager>.Instance.removeEntityFromAllZones(_oEntity);
        }
    }

    public static bool isAnyTeamCharacterSinkingInZone(GameEntity _oEntity)
    {
        if (_oEntity == null || _oEntity.getTeam() == null)
        {
            return false;
        }
        // True when any member of the entity's team, the entity included, has Sinking.
        return _oEntity.getTeam().m_aoMembers.Any(e => e != null && e.m_oModifiers != null && e.m_oModifiers.hasStatus(eStatus.Sinking));
    }

    public static bool isAnyIDFromEntityInTrigger(string _sID, GameEntity _oEntity)
    {
        if (_oEntity == null || CombatManager.isNull())
        {
            return false;
        }
        // Looks through every skill of every combat entity for a step trigger with that ID that
        // has already caught this entity.
        foreach (GameEntity l_oEntity in CombatManager.Instance.getAllEntities())
        {
            if (l_oEntity == null || l_oEntity.m_oSkills == null)
            {
                continue;
            }
            foreach (Skill l_oSkill in l_oEntity.m_oSkills.m_aoAllSkills)
            {
                StepTrigger l_oTrigger = l_oSkill != null ? l_oSkill.getStepTrigger() : null;
                if (l_oTrigger != null && l_oTrigger.m_sTriggerID == _sID && l_oTrigger.m_aoTriggeredEntities.Contains(_oEntity))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static void applyConditionalFiltersToTargets(List<GameEntity> _aoTargets, GameEntity _oPerformer, Target _oTarget = null, Skill _oSkill = null)
    {
        if (_aoTargets == null)
        {
            return;
        }
        // Drops nulls, the performer and dead entities first, then applies the target's filter
        // lists with the performer as owner.
        _aoTargets.RemoveAll(e => e == null || e == _oPerformer || (e.m_oCombat != null && !e.m_oCombat.isAlive()));
        if (_oTarget != null && _oTarget.m_aoFilters != null)
        {
            checkListWithLambda(_aoTargets, e => checkEntityInFilter(_oTarget.m_aoFilters, e, _oPerformer, _oPerformer, _oSkill));
        }
    }

    public static bool areThereTooManyPeople()
    {
        // Counts the run's characters, crystal included, against the party's max size.
        return DataManager.SaveDataRun.m_aoCharacters.Count > GameCommon.CurrentRun.m_oParty.MaxSize;
    }

    public static void destroyShapePolygonUnusedStuff(ShapePolygon _oShape)
    {
        if (_oShape != null && _oShape.m_oMesh2D != null)
        {
            // Destroys every 2D collider under the shape's mesh object, inactive ones included.
            foreach (Collider2D l_oCollider in _oShape.m_oMesh2D.GetComponentsInChildren<Collider2D>(true))
            {
                UnityEngine.Object.Destroy(l_oCollider);
            }
        }
    }

    // colliders and teams for projectiles
    public static bool isAColliderFromSameTeamForProjectiles(GameEntity _oPerformer, Collider _oCollider, GameEntity _oHit)
    {
        // Only a projectile hitting an ally counts as same team.
        return _oPerformer != null && _oHit != null && _oPerformer.isProjectile() && getTeamTypeWith(_oPerformer, _oHit) == eTeam.ALLY;
    }

    public static bool isTriggerFromSameTeamForProjectiles(GameEntity _oPerformer, Collider _oCollider)
    {
        // The owning entity is found through the collider's parents; non-trigger colliders give
        // false.
        GameEntity l_oOwner = _oCollider != null ? _oCollider.GetComponentInParent<GameEntity>() : null;
        return _oCollider != null && _oCollider.isTrigger && l_oOwner != null && isAColliderFromSameTeamForProjectiles(_oPerformer, _oCollider, l_oOwner);
    }

    public static bool isTriggerACollider(GameEntity _oPerformer, Collider _oCollider)
    {
        // A solid collider that sits on the trigger layer.
        return _oCollider != null && _oCollider.gameObject.layer == Layers.ms_iLayerTrigger && !_oCollider.isTrigger;
    }

    // shadows
    public static bool isEntityInShadow(GameEntity _oEntity)
    {
        return _oEntity != null && isEntityInShadowInPreviewPos(_oEntity, _oEntity.getPosition(false));
    }

    public static bool isEntityInShadowInPreviewPos(GameEntity _oEntity, Vector2 _vPosition)
    {
        // No sun means no shadow; otherwise a 100-unit ray toward the sun, against its forward
        // direction, hitting any combat collider means shadow.
        Light l_oSun = SceneSingleton<GameplayManager>.isNull() ? null : SceneSingleton<GameplayManager>.Instance.getSun();
        if (l_oSun == null)
        {
            return false;
        }
        Vector3 l_vOrigin = _vPosition.toVector3xz(0.5f);
        return Physics.Raycast(l_vOrigin, -l_oSun.transform.forward, 100f, Layers.ms_maskCombatColliders);
    }

    // movement previews
    public static void calculateMovingBySteps(GameEntity _oEntity, List<Vector2> _avPath)
    {
        if (_oEntity == null || _avPath == null || _avPath.Count == 0)
        {
            return;
        }
        // Previews each segment in order and flags arrival on the last; a single-point path
        // previews nothing.
        for (int i = 1; i < _avPath.Count; i++)
        {
            checkTriggersOrZonesNew(_oEntity, _avPath[i - 1], _avPath[i], true, i == _avPath.Count - 1);
        }
    }

    public static void calculateMovingBySteps(GameEntity _oEntity, Vector2 _vFrom, Vector2 _vTo, bool _bPreview, bool _bArrived, bool _bTeleport)
    {
        if (_oEntity != null)
        {
            checkTriggersOrZonesNew(_oEntity, _vFrom, _vTo, _bPreview, _bArrived, _bTeleport);
        }
    }

    // Steps through the path previewing triggers and zones; each collided target gets its action previewed once the step reaching it is done
    public static void previewMovingBySteps(GameEntity _oEntity, List<Vector2> _avPath, List<Move.CollisionedTarget> _aoCollisioned = null, List<SkillAction> _aoActions = null, bool _bUndodgeable = false, List<GameObject> _aoTempUI = null)
    {
        if (_oEntity == null || _avPath == null || _avPath.Count == 0)
        {
            return;
        }
        // Targets and actions are paired by index, up to the shorter list.
        int l_iTargets = _aoCollisioned == null || _aoActions == null ? 0 : Mathf.Min(_aoCollisioned.Count, _aoActions.Count);
        int[] l_aiSegments = new int[l_iTargets];
        // Each target goes to the path segment closest to its collision point, the earlier segment
        // winning ties.
        for (int j = 0; j < l_iTargets; j++)
        {
            float l_fBest = float.MaxValue;
            for (int i = 1; i < _avPath.Count; i++)
            {
                float l_fDistance = Utils.getDistancePointToSegment(_aoCollisioned[j].m_vCollisionedPosition, _avPath[i - 1], _avPath[i]);
                if (l_fDistance < l_fBest)
                {
                    l_fBest = l_fDistance;
                    l_aiSegments[j] = i;
                }
            }
        }
        for (int i = 1; i < _avPath.Count; i++)
        {
            checkTriggersOrZonesNew(_oEntity, _avPath[i - 1], _avPath[i], true, i == _avPath.Count - 1);
            previewCollisioned(_oEntity, _aoCollisioned, _aoActions, l_aiSegments, i, _bUndodgeable);
        }
        // A one-point path has no segments, so every target keeps segment 0 and is previewed here.
        if (_avPath.Count == 1)
        {
            previewCollisioned(_oEntity, _aoCollisioned, _aoActions, l_aiSegments, 0, _bUndodgeable);
        }
        // Ends with the entity previewed at the final point.
        _oEntity.setPreviewPosition(_avPath[_avPath.Count - 1]);
    }

    private static void previewCollisioned(GameEntity _oEntity, List<Move.CollisionedTarget> _aoCollisioned, List<SkillAction> _aoActions, int[] _aiSegments, int _iSegment, bool _bUndodgeable)
    {
        for (int j = 0; j < _aiSegments.Length; j++)
        {
            if (_aiSegments[j] == _iSegment && _aoCollisioned[j].m_oEntity != null && _aoActions[j] != null)
            {
                _aoActions[j].previewTarget(_oEntity, _aoCollisioned[j].m_oEntity, _bUndodgeable);
            }
        }
    }

    public static void checkTriggersOrZonesNew(GameEntity _oEntity, Vector2 _vFrom, Vector2 _vTo, bool _bPreview, bool _bArrived, bool _bTeleport = false)
    {
        if (_oEntity == null || SceneSingleton<ZoneManager>.isNull())
        {
            return;
        }
        // In preview, the preview position moves step by step with triggers previewed; for real,
        // zones are only rechecked on arrival or teleport, not per step.
        if (_bPreview)
        {
            _oEntity.setPreviewPosition(_vTo);
            _oEntity.previewTriggersAndZonesSteps();
        }
        else if (_bArrived || _bTeleport)
        {
            SceneSingleton<ZoneManager>.Instance.checkEntities();
        }
    }

    // An entity standing against an obstacle gets the covered status (in preview or for real); moving away removes it
    public static void calculateOrExecuteCoveredCollision(Vector2 _vPosition, GameEntity _oEntity, bool _bPreview)
    {
        ImpassStatus l_oCovered = SceneSingleton<CommonStats>.Instance.m_oStatusCoveredFromObstacles;
        if (_oEntity == null || _oEntity.m_oModifiers == null || l_oCovered == null)
        {
            return;
        }
        CombatManager l_oCombat = CombatManager.Instance;
        // A combat test flag can force cover on; otherwise any object within contact plus courtesy
        // distance of the entity's edge sets it. E.g. radius 0.5, object 0.8 away, contact 0.2 and
        // courtesy 0.1 give 0.3 ≤ 0.3, covered.
        bool l_bCovered = l_oCombat.TEST_COVERED_ALWAYS_ON;
        foreach (GameEntity l_oObstacle in l_oCombat.getAllShapedEntitiesExceptZones())
        {
            if (!l_bCovered && l_oObstacle != _oEntity && l_oObstacle.isObject())
            {
                Vector2 l_vClosest = l_oObstacle.m_oShapeC.m_oShape.getClosestPointFromShape(_vPosition);
                l_bCovered = Vector2.Distance(_vPosition, l_vClosest) - _oEntity.getRadius(false) <= l_oCombat.m_fContactDistance + l_oCombat.m_fCourtesyDistance;
            }
        }
        // The status is added or removed only on change, so repeated calls do not stack it.
        bool l_bHas = _oEntity.m_oModifiers.hasStatus(eStatus.Covered, _bPreview);
        if (l_bCovered && !l_bHas)
        {
            _oEntity.m_oModifiers.addStatus(l_oCovered, _bPreview);
        }
        else if (!l_bCovered && l_bHas)
        {
            _oEntity.m_oModifiers.deleteStatus(eStatus.Covered, _bPreview);
        }
    }

    // ranged rays
    public static float checkRayHits(Vector2 _vOrigin, Vector2 _vTarget, GameEntity _oShooter, GameEntity _oTarget, List<ObstacleHit> _aoObstacles, float _fWeight, object _oDebug = null)
    {
        // Returns the ray's weight when nothing but the shooter or target lies in the way and 0
        // otherwise; a zero-length ray counts as clear.
        Vector2 l_vDirection = _vTarget - _vOrigin;
        float l_fDistance = l_vDirection.magnitude;
        if (l_fDistance <= Mathf.Epsilon)
        {
            return _fWeight;
        }
        // Hits are sorted by distance because RaycastAll returns them in no set order, so the
        // nearest blocker is the one recorded.
        foreach (RaycastHit l_oHit in Physics.RaycastAll(_vOrigin.toVector3xz(0.01f), l_vDirection.toVector3xz().normalized, l_fDistance, Layers.ms_maskCombatColliders).OrderBy(h => h.distance))
        {
            GameEntity l_oEntity = l_oHit.collider != null ? l_oHit.collider.GetComponentInParent<GameEntity>() : null;
            if (l_oEntity == null || l_oEntity == _oShooter || l_oEntity == _oTarget)
            {
                continue;
            }
            // Each blocking entity is recorded once, with the ray's weight as its coverage.
            if (_aoObstacles != null && !_aoObstacles.Any(o => o.m_oEntity == l_oEntity))
            {
                _aoObstacles.Add(new ObstacleHit { m_oEntity = l_oEntity, m_vHitPoint = l_oHit.point.xz(), m_fCoverage = _fWeight, m_oTransform = l_oHit.transform });
            }
            return 0f;
        }
        return _fWeight;
    }

    public static void checkTargetHits(Vector2 _vOrigin, (GameEntity, GameEntity) _oShooters, GameEntity _oTarget, List<ObstacleHit> _aoObstacles)
    {
        if (_oTarget != null)
        {
            // One full-weight ray to the target's position, ignoring the second shooter.
            checkRayHits(_vOrigin, _oTarget.getPosition(), _oShooters.Item2, _oTarget, _aoObstacles, 1f);
        }
    }

    public static void checkCovered(GameEntity _oTarget, List<ObstacleHit> _aoObstacles)
    {
        foreach (ObstacleHit l_oHit in _aoObstacles)
        {
            // An obstacle covers the target when its hit point lies within the target's radius
            // plus 1 of the target's position.
            l_oHit.m_bCovered = _oTarget != null && Vector2.Distance(l_oHit.m_vHitPoint, _oTarget.getPosition()) <= _oTarget.getRadius(false) + 1f;
        }
    }

    public static void setAroundCollisionedLessHit(GameEntity _oTarget, List<ObstacleHit> _aoObstacles)
    {
        foreach (ObstacleHit l_oHit in _aoObstacles)
        {
            // Covering obstacles get the less-hit flag and half hit chance; others keep full
            // chance.
            l_oHit.m_bLessHit = l_oHit.m_bCovered;
            l_oHit.m_fHitChance = l_oHit.m_bCovered ? 0.5f : 1f;
        }
    }

    public static (float, float) calculateRangedProbabilities(int _iHitsNeeded, float _fHitProbability, GameEntity _oTarget, List<ObstacleHit> _aoObstacles, bool _bUndodgeable)
    {
        // Per-hit probability raised to the hits needed, or 1 when undodgeable; e.g. 0.8 over 2
        // hits gives 0.64.
        float l_fChance = _bUndodgeable ? 1f : Mathf.Pow(Mathf.Clamp01(_fHitProbability), Mathf.Max(1, _iHitsNeeded));
        foreach (ObstacleHit l_oHit in _aoObstacles)
        {
            // Each obstacle keeps only its uncovered share, with coverage halved for less-hit
            // ones; e.g. one less-hit obstacle of coverage 1 turns 0.64 into 0.32, and the second
            // value is then 0.256.
            l_fChance *= 1f - l_oHit.m_fCoverage * (l_oHit.m_bLessHit ? 0.5f : 1f);
        }
        return (Mathf.Clamp01(l_fChance), Mathf.Clamp01(l_fChance * _fHitProbability));
    }

    // The rays that reach the target give their weight; a ray stopped by an obstacle that only partly covers (less hit) still gives its weight at the obstacle's hit chance; the target's cover lowers the rest
    public static (float, float) calculate3RaysProbabilities(float _fHitProbability, GameEntity _oTarget, List<ObstacleHit> _aoObstacles, float _fCoverage, bool _bUndodgeable)
    {
        // E.g. 0.5 from clear rays plus one less-hit obstacle of weight 0.25 at 0.5 chance gives
        // 0.625; target cover of 0.2 makes it 0.5, and a 0.9 hit probability gives 0.45 and 0.405.
        float l_fCoverage = _fCoverage;
        foreach (ObstacleHit l_oHit in _aoObstacles)
        {
            if (l_oHit.m_bLessHit)
            {
                l_fCoverage += l_oHit.m_fCoverage * l_oHit.m_fHitChance;
            }
        }
        if (_oTarget != null && _oTarget.m_oModifiers != null)
        {
            l_fCoverage *= 1f - Mathf.Clamp01(_oTarget.m_oModifiers.getEffectValue(eModifierStat.Cover100, false, false));
        }
        float l_fChance = Mathf.Clamp01(l_fCoverage) * (_bUndodgeable ? 1f : Mathf.Clamp01(_fHitProbability));
        return (l_fChance, l_fChance * _fHitProbability);
    }

    // The hit point on the target and a warning with its hit chance on each obstacle in the way, kept with the skill's temporary previews
    public static void preview3RaysHit(Skill _oSkill, Vector2 _vOrigin, Vector2 _vHitPoint, Vector2 _vTargetPosition, bool _bRadius, List<ObstacleHit> _aoObstacles)
    {
        CombatUI l_oUI = SceneSingleton<CombatUI>.Instance;
        _oSkill.m_aoUITempInstancesPreviews.Add(l_oUI.getHitPointFromPool(_vHitPoint, _vTargetPosition, _bRadius));
        foreach (ObstacleHit l_oHit in _aoObstacles)
        {
            // The hit chance shows as a whole percentage, e.g. 0.5 becomes 50.
            _oSkill.m_aoUITempInstancesPreviews.Add(l_oUI.getObstacleWarningFromPool(l_oHit.m_vHitPoint.toVector3xz(), Mathf.RoundToInt(l_oHit.m_fHitChance * 100f)));
        }
    }

    // AI positions
    public static List<Vector2> getRandomPositionsFromFreePosition(StepTarget _oStepTarget, GameEntity _oPerformer)
    {
        // Radius comes from the first individual target's last radius, or 5 when there is none;
        // points that would put the performer's radius over another entity are dropped.
        float l_fRadius = _oStepTarget.m_aoIndividualTargets.Length > 0 ? _oStepTarget.m_aoIndividualTargets[0].m_oRadius.getLastRadius() : 5f;
        float l_fClearance = _oPerformer.getRadius(false);
        List<GameEntity> l_aoExceptions = new List<GameEntity> { _oPerformer };
        return Utils.generatePointsInCircleEqualDistribution(_oPerformer.getPosition(false), 0f, l_fRadius, 1f)
            .Where(v => !isOverlappingObstacle(v, l_fClearance, l_aoExceptions)).ToList();
    }

    public static Dictionary<GameEntity, List<Vector2>> getRandomPositionsFromOpponentsOf(GameEntity _oPerformer, Target _oTarget, Skill _oSkill)
    {
        Dictionary<GameEntity, List<Vector2>> l_dResult = new Dictionary<GameEntity, List<Vector2>>();
        foreach (GameEntity l_oOpponent in CombatManager.Instance.getAllEntities())
        {
            if (l_oOpponent != null && getTeamTypeWith(_oPerformer, l_oOpponent) == eTeam.OPPONENT)
            {
                // For each opponent, the free spots on a ring at the sum of both getRadius(true)
                // values, snapped to the navmesh.
                l_dResult[l_oOpponent] = getAvailablePositionsAround(l_oOpponent.m_oShapeC.m_oShape, l_oOpponent.getPosition(false), _oPerformer.getRadius(true) + l_oOpponent.getRadius(true), null, true);
            }
        }
        return l_dResult;
    }

    private static float distanceToClosestOpponent(Vector2 _vPosition, GameEntity _oPerformer)
    {
        // MaxValue when there are no opponents.
        float l_fMin = float.MaxValue;
        foreach (GameEntity l_oOther in CombatManager.Instance.getAllEntities())
        {
            if (l_oOther != null && getTeamTypeWith(_oPerformer, l_oOther) == eTeam.OPPONENT)
            {
                l_fMin = Mathf.Min(l_fMin, Vector2.Distance(_vPosition, l_oOther.getPosition(false)));
            }
        }
        return l_fMin;
    }

    // Opponents of the skill's owner, as seen from where the target places its performer
    private static GameEntity opponentsSide(GameEntity _oPerformer, Target _oTarget, Skill _oSkill)
    {
        return _oSkill != null && _oSkill.Owner != null ? _oSkill.Owner : (_oTarget != null && _oTarget.m_oPerformer != null ? _oTarget.m_oPerformer : _oPerformer);
    }

    public static List<Vector2> sortPositionsToFarthestOpponent(List<Vector2> _avPositions, GameEntity _oPerformer, Target _oTarget, Skill _oSkill)
    {
        GameEntity l_oSide = opponentsSide(_oPerformer, _oTarget, _oSkill);
        // Farthest from any opponent first, in a new list.
        return _avPositions.OrderByDescending(v => distanceToClosestOpponent(v, l_oSide)).ToList();
    }

    public static void sortPositionsToFarthestOpponent(List<ProbabilityPair<AIManager.AIScores>> _aoScores, GameEntity _oPerformer, Target _oTarget, Skill _oSkill)
    {
        GameEntity l_oSide = opponentsSide(_oPerformer, _oTarget, _oSkill);
        // Distances are worked out once per entry before sorting instead of inside the comparer;
        // List.Sort is not stable, so equal distances may swap.
        Dictionary<ProbabilityPair<AIManager.AIScores>, float> l_dDistances = new Dictionary<ProbabilityPair<AIManager.AIScores>, float>();
        foreach (ProbabilityPair<AIManager.AIScores> l_oScore in _aoScores)
        {
            l_dDistances[l_oScore] = distanceToClosestOpponent(l_oScore.value.m_vPos, l_oSide);
        }
        _aoScores.Sort((a, b) => l_dDistances[b].CompareTo(l_dDistances[a]));
    }

    public static void sortPositionsToCenteredToOriginWithEntityAngle(List<ProbabilityPair<AIManager.AIScores>> _aoScores, GameEntity _oPerformer)
    {
        Vector2 l_vOrigin = _oPerformer.getPosition(false);
        // Nearest to the performer's real position first.
        _aoScores.Sort((a, b) => Vector2.Distance(a.value.m_vPos, l_vOrigin).CompareTo(Vector2.Distance(b.value.m_vPos, l_vOrigin)));
    }

    public static void removeFarthestScoresPositionsFrom(List<ProbabilityPair<AIManager.AIScores>> _aoScores, Vector2 _vOrigin)
    {
        removeFarthestFrom(_aoScores, s => s.value.m_vPos, _vOrigin);
    }

    public static Vector2 sampleCircularNavMeshPoint(Vector2 _vCenter, List<GameEntity> _aoEntities, float _fRadius, float _fProximity, Vector2 _vOrigin)
    {
        Vector2 l_vBest = _vCenter;
        float l_fBest = float.MaxValue;
        // Tries 24 points on a circle of the proximity, at least 0.1, each snapped within 1 unit,
        // and keeps the free one closest to the origin.
        foreach (Vector2 l_vPoint in getCircularPoints(_vCenter, Mathf.Max(_fProximity, 0.1f), 0f, 1, 24))
        {
            Vector2 l_vCandidate = getPositionInNavmesh(l_vPoint, 1f, null);
            // Free means every given entity lies at least its radius plus _fRadius away; with none
            // free the unsnapped centre is returned.
            bool l_bFree = _aoEntities == null || _aoEntities.All(e => e == null || Vector2.Distance(e.getPosition(false), l_vCandidate) >= e.getRadius(false) + _fRadius);
            float l_fDistance = Vector2.Distance(l_vCandidate, _vOrigin);
            if (l_bFree && l_fDistance < l_fBest)
            {
                l_fBest = l_fDistance;
                l_vBest = l_vCandidate;
            }
        }
        return l_vBest;
    }
}
