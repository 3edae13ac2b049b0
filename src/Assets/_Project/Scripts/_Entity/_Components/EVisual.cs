/*
 * Drives everything a game entity shows on screen: it finds the character's animator, visual
 * entity and avatar, collects their renderers into lists, and writes shader parameters for fade
 * and state flags into those renderers' materials. On initialization, changeVisualType builds or
 * restores the visual and then calls findRenders, which records each GameObject's current layer as
 * its base layer. updateVisualLayer restores every recorded base layer and then applies whichever
 * state wins in m_aoVisualState: x-ray, hidden, or none. Facing flips, a freeze timer, animation
 * playback with priority locks, and a queue of curve-driven position nudges share the same entity.
 * The nudges only advance when the owner calls updateFreeze, updateAnimationEvents and
 * updateAnimator each frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using SpriteMerger;

public class EVisual : EComponent
{
    [System.NonSerialized]
    public Avatar m_oAvatar;
    [System.NonSerialized]
    public VisualEntity m_oVisualEntity;
    [System.NonSerialized]
    public Animator m_oAnimator;
    /// <summary>
    /// Mirrors whether this entity is registered with the Raycast singleton;
    /// changeMaterialLayersToFront also reads it to decide whether x-ray may be switched on.
    /// </summary>
    private bool m_bCheckRaycast;
    //Rendering
    private List<SpriteRenderer> m_aoSpriteRenderers = new List<SpriteRenderer>();
    private List<SpriteRenderer> m_aoAvatarSpriteRenderers = new List<SpriteRenderer>();
    /// <summary>
    /// Holds every MeshRenderer found under the avatar. Fade and rendering-layer changes touch all
    /// materials of these renderers.
    /// </summary>
    private List<MeshRenderer> m_aoShadowsMeshRenderers = new List<MeshRenderer>();
    /// <summary>
    /// The UI lists below are filled in pairs: each renderer is added together with the material it
    /// had at registration, so each renderer list and its material list grow in step.
    /// </summary>
    private List<SpriteRenderer> m_aoSpriteRenderersUI = new List<SpriteRenderer>();
    private List<Material> m_aoSpriteRenderersUIMat = new List<Material>();
    private List<UnityEngine.UI.Image> m_aoImagesUI = new List<UnityEngine.UI.Image>();
    private List<Material> m_aoImagesUIMat = new List<Material>();
    private List<LineRenderer> m_aoLineRenderers = new List<LineRenderer>();
    private List<Material> m_aoLineRenderersMat = new List<Material>();
    /// <summary>
    /// Maps each registered GameObject to the layer it had when it was recorded. setBaseLayer
    /// writes these values back before any x-ray or hidden layer is applied.
    /// </summary>
    private Dictionary<GameObject, int> m_aoLayersAndObjects = new Dictionary<GameObject, int>();
    /// <summary>
    /// Exception roots for the hidden and x-ray layer swaps. findRenders rebuilds these lists from
    /// the two inspector lists, which drops any roots added at runtime.
    /// </summary>
    private List<GameObject> m_aoDontChangeToHiddenLayer = new List<GameObject>();
    private List<GameObject> m_aoDontChangeToXrayLayer = new List<GameObject>();
    [SerializeField]
    private bool m_bFixedFacing = false;
    [System.NonSerialized]
    public bool m_bTemporalFixedFacing = false;

    //Client Side
    [System.NonSerialized]
    public Vector3[] m_aoRayCastPositions = new Vector3[5];
    public List<GameObject> m_oNeverXray = new List<GameObject>();
    public List<GameObject> m_aoDontChangeMat = new List<GameObject>();
    [SerializeField]
    private List<eVisualState> m_aoVisualState = new List<eVisualState>();
    [SerializeField]
    public List<string> m_asPriorityAnimations = new List<string>();
    /// <summary>
    /// An empty string means no animation is recorded, so no priority lock can apply.
    /// </summary>
    private string m_sCurrentAnimationPlaying = "";
    /// <summary>
    /// Unpaused timestamp taken when freeze starts; unfreeze rewrites queued events' start times
    /// with it.
    /// </summary>
    private float m_fFrozenTime;
    private float m_fFrozenTimer;

    //Facing
    public bool m_bFaceRightOrLeft = true;
    /// <summary>
    /// The root that is rotated to 0 or 180 degrees around Y to face right or left.
    /// </summary>
    public Transform m_oFlipRoot;

    //Render Activation and Deactivation
    private float m_fRenderersAlpha = 1f;

    //Shake content effects
    public Transform m_oShakeTransform;
    public SortingGroup m_oSortingGroup;
    public AnimationCurve m_oForwardCurve;
    public float m_fForwardDuration;
    public float m_fForwardAmount;
    public AnimationCurve m_oRecoilCurve;
    public float m_fRecoilDuration;
    public float m_fRecoilAmount;
    public AnimationCurve m_oImpactCurve;
    public float m_fImpactDuration;
    public float m_fImpactAmount;
    public AnimationCurve m_oReturningCurve;
    /// <summary>
    /// A FIFO queue of position nudges; only the head entry is evaluated each update.
    /// </summary>
    private List<EntityVisualMoveEvent> m_aoEvents = new List<EntityVisualMoveEvent>();

    //Animation
    public string m_sAnimationIdle = "idle";
    public string m_sAnimationPathfinding = "move";
    public string m_sAnimationReceiveHit = "receiveHit";
    public string m_sAnimationGrabbed = "grabbed";
    [System.NonSerialized]
    public string m_sAnimationMultiturn = "-1";
    public string m_sAnimationGrabbing = "grabbing";
    public string m_sAnimationDeath = "die";

    public string m_sStone = "toStone";
    public string m_sStoneInstant = "toStoneInstant";
    public string m_sUnstone = "outFromStone";


    private void flipFromEditor()
    {
        setFacingRightOrLeft(m_bFaceRightOrLeft);
    }

    /// <summary>
    /// A permanent serialized flag or a temporary runtime flag blocks both canFace and
    /// updateFacing.
    /// </summary>
    public bool isFixedFacing()
    {
        return m_bFixedFacing || m_bTemporalFixedFacing;
    }

    public override void initialize()
    {
        base.initialize();

        // The searches below include inactive children, and any of the three results can be null.
        Transform oVisualPrefab = this.GameEntity.m_oCharacterVisual;
        m_oAnimator = oVisualPrefab.GetComponentInChildren<Animator>(true);
        m_oVisualEntity = oVisualPrefab.GetComponentInChildren<VisualEntity>(true);
        m_oAvatar = oVisualPrefab.GetComponentInChildren<Avatar>(true);
    }

    public override void afterInitialized()
    {
        base.afterInitialized();
        // The visual is built first, because the raycast offsets that follow only need the
        // entity's radius and heights.
        changeVisualType();
        setPositionsRaycast(this.GameEntity.getRadius(false), this.GameEntity.m_fCharacterHeight, this.GameEntity.m_fCharacterHeightBase);
    }

    /// <summary>
    /// Chooses the visual type from the class key and the primary-hero flag. When there is no
    /// character, no saved avatar data, or _bForce is set, the visual is generated anew and its
    /// result is written into the save data, so later calls restore that look instead of generating
    /// it again. The renderers are then re-collected, because the generated visual may have
    /// different parts.
    /// </summary>
    public void changeVisualType(bool _bForce = false)
    {
        eVisualType visualType;

        if (this.GameEntity.m_sClassKey == "xander")
        {
            visualType = eVisualType.Xander;
        }
        else
        {
            visualType = this.GameEntity.getIsPrimaryHero() ? eVisualType.Hero : eVisualType.Monster;
        }

        if ((this.GameEntity.m_oCharacter == null || this.GameEntity.m_oCharacter.m_oAvatarSaveData == null) || _bForce)
        {
            m_oVisualEntity?.calculate(visualType);
            if(this.GameEntity.m_oCharacter != null)
            {
                this.GameEntity.m_oCharacter.m_oAvatarSaveData = m_oVisualEntity.m_oLastVisualSaveData;
            }
        }
        else
        {
            m_oVisualEntity.setData(this.GameEntity.m_oCharacter.m_oAvatarSaveData);
        }

        // findRenders runs after the visual is set up, so the renderer lists reflect the new
        // parts.
        findRenders();
        m_oVisualEntity?.updateFacing(m_bFaceRightOrLeft);
    }

    /// <summary>
    /// _fValue is a transparency amount, clamped to 0..1 and inverted. For example, 0.25 gives an
    /// alpha of 0.75. That alpha goes to the sprites and shadows as _FADE_AMOUNT, to the merged
    /// avatar sprite as _Transparency, and to the entity UI.
    /// </summary>
    public void setSpritesAlphaTo(float _fValue)
    {
        float fValue = Mathf.Clamp01(_fValue);

        m_fRenderersAlpha = 1.0f - fValue;

        setSpriteRenderersAlphaTo(m_fRenderersAlpha);
        setAvatarSpriteRenderersTo(m_fRenderersAlpha);
        setShadowsTo(m_fRenderersAlpha);

        this.GameEntityUI.setFadeAmount(m_fRenderersAlpha);
    }

    /// <summary>
    /// The hidden flag is cleared before showing and set only after hiding, so m_bVisualHided reads
    /// false while showCharacterAndLifeAndMarkers runs in both cases.
    /// </summary>
    public void showOrHideAllCharacter(bool _bShow)
    {
        if (_bShow)
        {
            this.GameEntity.m_bVisualHided = false;
        }

        this.GameEntity.showCharacterAndLifeAndMarkers(_bShow);
        this.GameEntity.m_oSelectable?.enableCursorTarget(_bShow);

        if (!_bShow)
        {
            this.GameEntity.m_bVisualHided = true;
        }
    }

    private void setSpriteRenderersAlphaTo(float _fValue)
    {
        for (int i = 0; i < m_aoSpriteRenderers.Count; i++)
        {
            if (m_aoSpriteRenderers[i] != null)
            {
                // Reading .material gives the renderer its own material instance, so the fade
                // value affects only this renderer.
                Material oMat = m_aoSpriteRenderers[i].material;
                if (oMat != null)
                {
                    oMat.SetFloat("_FADE_AMOUNT", _fValue);
                }
            }
        }
    }

    /// <summary>
    /// Returns the merged sprite only when the avatar has a SpriteMerger with Merge enabled.
    /// ReferenceEquals checks for a true null reference rather than Unity's overloaded equality.
    /// </summary>
    private SpriteRenderer MergedAvatarSprite
    {
        get
        {
            SpriteMerger.SpriteMerger oMerger = m_oAvatar != null ? m_oAvatar.GetComponent<SpriteMerger.SpriteMerger>() : null;
            if (ReferenceEquals(oMerger, null) || !oMerger.Merge)
            {
                return null;
            }

            return oMerger.MergedSprite;
        }
    }

    private void setAvatarSpriteRenderersTo(float _fValue)
    {
        // When a merged sprite exists, its single material takes the value. Otherwise each enabled
        // part gets it, and disabled parts are skipped.
        SpriteRenderer mergedSprite = MergedAvatarSprite;
        if (!ReferenceEquals(mergedSprite, null))
        {
            Material mat = mergedSprite.material;
            if (mat != null)
            {
                mat.SetFloat("_Transparency", _fValue);
            }
        }
        else
        {
            for (int i = 0; i < m_aoAvatarSpriteRenderers.Count; i++)
            {
                SpriteRenderer r = m_aoAvatarSpriteRenderers[i];
                if (r != null && r.enabled)
                {
                    Material oMat = m_aoAvatarSpriteRenderers[i].material;
                    if (oMat != null)
                    {
                        oMat.SetFloat("_FADE_AMOUNT", _fValue);
                    }
                }
            }
        }
    }
    
    private void setShadowsTo(float _fValue)
    {
        for (int i = 0; i < m_aoShadowsMeshRenderers.Count; i++)
        {
            if (m_aoShadowsMeshRenderers[i] != null)
            {
                // Every material on the mesh renderer is faded, not only the first one.
                Material[] oMaterials = m_aoShadowsMeshRenderers[i].materials;
                foreach (Material oMat in oMaterials)
                {
                    if (oMat != null)
                    {
                        oMat.SetFloat("_FADE_AMOUNT", _fValue);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps the flag onto the fade value: true gives 1 (fully shown) and false gives 0.
    /// </summary>
    public void setShadowsTo(bool _bAreEnabled)
    {
        float enabled = _bAreEnabled ? 1 : 0;
        setShadowsTo(enabled);
    }

    /// <summary>
    /// Only the merged avatar sprite and the shadow meshes get the new rendering layer mask; the
    /// other sprite renderers keep theirs.
    /// </summary>
    public void setEntitySpecificVisualsToLayer(RenderingLayerMask _oLayer)
    {
        m_oVisualEntity.setMergedSpriteToLayer(_oLayer);

        foreach (MeshRenderer r in m_aoShadowsMeshRenderers)
        {
            r.renderingLayerMask = (uint)_oLayer;
        }
    }

    /// <summary>
    /// Rebuilds only the avatar lists. For each avatar sprite, addAvatarSpriteRenderers also calls
    /// remove on the general sprite list.
    /// </summary>
    public void updateAvatarRenderers()
    {
        m_aoAvatarSpriteRenderers.Clear();
        m_aoShadowsMeshRenderers.Clear();
        addAvatarSpriteRenderers();
        addAvatarMeshRenderers();
    }

    public void enableRaycast(bool _bActive)
    {
        m_bCheckRaycast = _bActive;

        if (_bActive)
        {
            Raycast.Instance.addEntityToRaycast(this.GameEntity);
            return;
        }

        Raycast.Instance.removeFromRayCast(this.GameEntity);
    }

    public bool isRaycastActive()
    {
        return m_bCheckRaycast;
    }

    /// <summary>
    /// Restoring base layers first matters: the dictionary is rebuilt from the objects' current
    /// layers. With _bSetBaseLayer false, an object still sitting in an x-ray or hidden layer would
    /// be recorded with that layer as its base.
    /// </summary>
    public void findRenders(bool _bSetBaseLayer = true)
    {
        if(_bSetBaseLayer) setBaseLayer();
        m_aoSpriteRenderers.Clear();
        m_aoAvatarSpriteRenderers.Clear();
        m_aoShadowsMeshRenderers.Clear();
        m_aoSpriteRenderersUI.Clear();
        m_aoImagesUI.Clear();
        m_aoLineRenderers.Clear();
        m_aoLayersAndObjects.Clear();

        m_aoSpriteRenderersUIMat.Clear();
        m_aoLineRenderersMat.Clear();
        m_aoImagesUIMat.Clear();

        m_aoDontChangeToHiddenLayer.Clear();
        // The exception lists restart from the inspector lists, so any roots added through
        // addGameObject or addExceptGameobject are dropped here.
        m_aoDontChangeToHiddenLayer.AddRange(m_aoDontChangeMat);
        m_aoDontChangeToXrayLayer.Clear();
        m_aoDontChangeToXrayLayer.AddRange(m_oNeverXray);

        // Any renderer or Image under either inspector list is excluded from the renderer lists,
        // whatever the list is named.
        List<Component> aoCExceptionsXRay = new List<Component>();

        for (int i = 0; i < m_aoDontChangeMat.Count; i++)
        {
            if (m_aoDontChangeMat[i] != null)
            {
                aoCExceptionsXRay.AddRange(m_aoDontChangeMat[i].GetComponentsInChildren<SpriteRenderer>(true));
                aoCExceptionsXRay.AddRange(m_aoDontChangeMat[i].GetComponentsInChildren<LineRenderer>(true));
                aoCExceptionsXRay.AddRange(m_aoDontChangeMat[i].GetComponentsInChildren<UnityEngine.UI.Image>(true));
            }
        }

        for (int i = 0; i < m_oNeverXray.Count; i++)
        {
            if (m_oNeverXray[i] != null)
            {
                aoCExceptionsXRay.AddRange(m_oNeverXray[i].GetComponentsInChildren<SpriteRenderer>(true));
                aoCExceptionsXRay.AddRange(m_oNeverXray[i].GetComponentsInChildren<LineRenderer>(true));
                aoCExceptionsXRay.AddRange(m_oNeverXray[i].GetComponentsInChildren<UnityEngine.UI.Image>(true));
            }
        }

        List<Component> aoComponents = new List<Component>();

        #region Character
        // Character sprites are collected first, including inactive ones, and are treated as
        // non-UI.
        aoComponents.AddRange(this.GameEntity.m_oCharacterVisual.GetComponentsInChildren<SpriteRenderer>(true));
        for (int i = 0; i < aoComponents.Count; i++)
        {
            addRenderer(aoComponents[i], false, aoCExceptionsXRay);
        }

        addObjectsLayer(this.GameEntity.m_oCharacterVisual.gameObject, m_aoLayersAndObjects);
        #endregion

        #region UI
        aoComponents.Clear();
        // UI sprites, line renderers and Images are registered with the UI flag set.
        aoComponents.AddRange(this.GameEntityUI.GetComponentsInChildren<SpriteRenderer>(true));
        aoComponents.AddRange(this.GameEntityUI.GetComponentsInChildren<LineRenderer>(true));
        aoComponents.AddRange(this.GameEntityUI.GetComponentsInChildren<UnityEngine.UI.Image>(true));
        for (int i = 0; i < aoComponents.Count; i++)
        {
            addRenderer(aoComponents[i], true, aoCExceptionsXRay);
        }

        addObjectsLayer(this.GameEntityUI.gameObject, m_aoLayersAndObjects);
        #endregion

        #region Avatar
        // Runs last, so avatar sprites collected with the character are moved out of the general
        // list.
        addAvatarSpriteRenderers();

        addAvatarMeshRenderers();
        #endregion
    }

    /// <summary>
    /// GetComponentsInChildren is called without includeInactive here, so only active avatar
    /// sprites are collected.
    /// </summary>
    private void addAvatarSpriteRenderers()
    {
        SpriteRenderer[] renderers = m_oAvatar?.GetComponentsInChildren<SpriteRenderer>();
        if (renderers != null)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                m_aoAvatarSpriteRenderers.Add(renderers[i]);
                m_aoSpriteRenderers.remove(renderers[i]);
            }
        }
    }

    private void addAvatarMeshRenderers()
    {
        // Only active mesh renderers under the avatar are collected, because includeInactive is
        // not passed.
        MeshRenderer[] renderers = m_oAvatar?.GetComponentsInChildren<MeshRenderer>();
        if (renderers != null)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                m_aoShadowsMeshRenderers.Add(renderers[i]);
            }
        }
    }

    /// <summary>
    /// The type checks are independent, so a component is filed under each type it matches.
    /// Exceptions are compared by reference. _bIsUI only splits sprite renderers; line renderers
    /// and Images go to their single lists either way.
    /// </summary>
    private void addRenderer(Component _oC, bool _bIsUI, List<Component> _aoExcept = null)
    {
        if (_oC is SpriteRenderer && (_aoExcept == null || !_aoExcept.Contains(_oC)))
        {
            if (_bIsUI)
            {
                m_aoSpriteRenderersUI.Add((SpriteRenderer)_oC);
                m_aoSpriteRenderersUIMat.Add(((SpriteRenderer)_oC).sharedMaterial);
            }
            else
            {
                m_aoSpriteRenderers.Add((SpriteRenderer)_oC);
            }
        }

        if (_oC is LineRenderer && (_aoExcept == null || !_aoExcept.Contains(_oC)))
        {
            m_aoLineRenderers.Add((LineRenderer)_oC);
            m_aoLineRenderersMat.Add(((LineRenderer)_oC).sharedMaterial);
        }

        if (_oC is UnityEngine.UI.Image && (_aoExcept == null || !_aoExcept.Contains(_oC)))
        {
            m_aoImagesUI.Add((UnityEngine.UI.Image)_oC);
            m_aoImagesUIMat.Add(((UnityEngine.UI.Image)_oC).defaultMaterial);
        }
    }

    /// <summary>
    /// Mirrors addRenderer. Each material list loses one matching entry per renderer, and
    /// List.Remove takes the first match, so a shared material loses only one of its copies.
    /// </summary>
    private void removeRenderer(Component _oC, bool _bIsUI, List<Component> _aoExcept = null)
    {
        if (_oC is SpriteRenderer && (_aoExcept == null || !_aoExcept.Contains(_oC)))
        {
            if (_bIsUI)
            {
                m_aoSpriteRenderersUI.Remove((SpriteRenderer)_oC);
                m_aoSpriteRenderersUIMat.Remove(((SpriteRenderer)_oC).sharedMaterial);
            }
            else
            {
                m_aoSpriteRenderers.Remove((SpriteRenderer)_oC);
            }
        }

        if (_oC is LineRenderer && (_aoExcept == null || !_aoExcept.Contains(_oC)))
        {
            m_aoLineRenderers.Remove((LineRenderer)_oC);
            m_aoLineRenderersMat.Remove(((LineRenderer)_oC).sharedMaterial);
        }

        if (_oC is UnityEngine.UI.Image && (_aoExcept == null || !_aoExcept.Contains(_oC)))
        {
            m_aoImagesUI.Remove((UnityEngine.UI.Image)_oC);
            m_aoImagesUIMat.Remove(((UnityEngine.UI.Image)_oC).material);
        }
    }

    /// <summary>
    /// Walks the hierarchy recursively over the transforms that Utils.getFirstComponentsInChildren
    /// returns. A child already recorded is skipped. An object on the dont_overlap layer is skipped
    /// along with its whole subtree, so its layer is never overwritten.
    /// </summary>
    private void addObjectsLayer(GameObject _oGo, Dictionary<GameObject, int> _aoObjects)
    {
        if (_aoObjects.ContainsKey(_oGo))
        {
            return;
        }

        if (_oGo.layer == Layers.ms_iLayerUI_dont_overlap)
        {
            return;
        }

        // Records the object's layer at this moment; this value is what setBaseLayer later
        // restores.
        _aoObjects.Add(_oGo, _oGo.layer);
        List<Transform> tt = Utils.getFirstComponentsInChildren<Transform>(_oGo.transform);
        for (int i = 0; i < tt.Count; i++)
        {
            addObjectsLayer(tt[i].gameObject, _aoObjects);
        }
    }

    /// <summary>
    /// Removes entries using the same pruning rules as addObjectsLayer. The object itself keeps
    /// whatever layer it currently has.
    /// </summary>
    private void removeObjectsLayer(GameObject _oGo, Dictionary<GameObject, int> _aoObjects)
    {
        if (!_aoObjects.ContainsKey(_oGo))
        {
            return;
        }

        if (_oGo.layer == Layers.ms_iLayerUI_dont_overlap)
        {
            return;
        }

        _aoObjects.Remove(_oGo);
        List<Transform> tt = Utils.getFirstComponentsInChildren<Transform>(_oGo.transform);
        for (int i = 0; i < tt.Count; i++)
        {
            removeObjectsLayer(tt[i].gameObject, _aoObjects);
        }
    }

    private bool isInXrayLayer(int _i)
    {
        return _i == Layers.ms_iLayerXRayUI || _i == Layers.ms_iLayerXRay;
    }

    /// <summary>
    /// Used for both x-ray and hidden swaps. It refuses dont_overlap objects, objects whose current
    /// layer is already an x-ray layer, and anything at or below an x-ray exception root.
    /// </summary>
    private bool canChangeLayerXray(GameObject _oObj)
    {
        if (_oObj.layer == Layers.ms_iLayerUI_dont_overlap)
        {
            return false;
        }

        if (isInXrayLayer(_oObj.layer))
        {
            return false;
        }

        for (int i = 0; i < m_aoDontChangeToXrayLayer.Count; i++)
        {
            if(m_aoDontChangeToXrayLayer[i] == null)
            {
                continue;
            }

            if (_oObj == m_aoDontChangeToXrayLayer[i] || _oObj.transform.IsChildOf(m_aoDontChangeToXrayLayer[i].transform))
            {
                return false;
            }
        }

        return true;
    }

    public void activateXRay()
    {
        m_aoVisualState.Add(eVisualState.XRAY);
        updateVisualLayer();
    }

    public void activateNormal()
    {
        m_aoVisualState.Add(eVisualState.Normal);
        updateVisualLayer();
    }

    public void activateHidden()
    {
        m_aoVisualState.Add(eVisualState.Hidden);
        updateVisualLayer();
    }

    /// <summary>
    /// Removing a state that is not present changes nothing, but the layers are still re-evaluated.
    /// </summary>
    public void disableXRAY()
    {
        m_aoVisualState.Remove(eVisualState.XRAY);
        updateVisualLayer();
    }

    public void disableHidden()
    {
        m_aoVisualState.Remove(eVisualState.Hidden);
        updateVisualLayer();
    }

    public void disableNormal()
    {
        m_aoVisualState.Remove(eVisualState.Normal);
        updateVisualLayer();
    }

    /// <summary>
    /// Starts from a clean slate: it clears the hidden shader flag and restores every base layer,
    /// then applies the winning state.
    /// </summary>
    private void updateVisualLayer()
    {
        showHidden(false);
        setBaseLayer();

        eVisualState eState;
        // XRAY wins whenever it is anywhere in the list. Otherwise the most recently added state
        // wins, and an empty list casts 0 to the enum. For example, [Hidden, Normal] resolves to
        // Normal and leaves the base layers, while [Normal, XRAY, Hidden] resolves to XRAY.
        if (m_aoVisualState.Contains(eVisualState.XRAY))
        {
            eState = eVisualState.XRAY;
        }
        else
        {
            eState = m_aoVisualState.Count > 0 ? m_aoVisualState[m_aoVisualState.Count - 1] : 0;
        }

        if (eState == eVisualState.XRAY)
        {
            foreach (KeyValuePair<GameObject, int> o in m_aoLayersAndObjects)
            {
                if (o.Key != null && canChangeLayerXray(o.Key))
                {
                    // Objects whose recorded base layer is UI go to the UI x-ray layer; everything
                    // else goes to the general x-ray layer.
                    if (o.Value == Layers.ms_iLayerUI)
                    {
                        o.Key.layer = Layers.ms_iLayerXRayUI;
                    }
                    else
                    {
                        o.Key.layer = Layers.ms_iLayerXRay;
                    }
                }
            }
        }
        else if (eState == eVisualState.Hidden)
        {
            showHidden(true);
            foreach (KeyValuePair<GameObject, int> o in m_aoLayersAndObjects)
            {
                // Hidden uses both the x-ray rules and the hidden exception roots, so an object is
                // moved only if it is excluded by neither.
                if (o.Key != null && canChangeLayerXray(o.Key) && !m_aoDontChangeToHiddenLayer.Exists(x => x != null && (o.Key == x || o.Key.transform.IsChildOf(x.transform))))
                {
                    o.Key.layer = Layers.ms_iHidden;
                }
            }
        }
    }

    private void setBaseLayer()
    {
        foreach (KeyValuePair<GameObject, int> o in m_aoLayersAndObjects)
        {
            if (o.Key != null)
            {
                o.Key.layer = o.Value;
            }
        }
    }

    /// <summary>
    /// Registers an object at runtime, including its inactive children. No exception list is
    /// applied to its renderers. The flags add the object as an exception root for the x-ray or
    /// hidden swap, and the current state is re-applied so that the new object matches it straight
    /// away.
    /// </summary>
    public void addGameObject(GameObject _o, bool _bIsUI, bool _bShowInRayCast = true, bool _bShowInHidden = true)
    {
        Component[] aoCs = _o.GetComponentsInChildren<Component>(true);

        for (int i = 0; i < aoCs.Length; i++)
        {
            addRenderer(aoCs[i], _bIsUI);
        }

        addObjectsLayer(_o, m_aoLayersAndObjects);

        if (!_bShowInRayCast)
        {
            m_aoDontChangeToXrayLayer.Add(_o);
        }

        if (!_bShowInHidden)
        {
            m_aoDontChangeToHiddenLayer.Add(_o);
        }

        updateVisualLayer();
    }

    /// <summary>
    /// Only extends the exception lists, with no re-evaluation. The change takes effect at the next
    /// updateVisualLayer, and findRenders will drop it.
    /// </summary>
    public void addExceptGameobject(GameObject _o)
    {
        m_aoDontChangeToXrayLayer.Add(_o);
        m_aoDontChangeToHiddenLayer.Add(_o);
    }

    public void removeGameObject(GameObject _o, bool _bIsUI)
    {
        // GetComponentsInChildren is called without includeInactive, so only active children are
        // passed to removeRenderer.
        Component[] aoCs = _o.GetComponentsInChildren<Component>();

        for (int i = 0; i < aoCs.Length; i++)
        {
            removeRenderer(aoCs[i], _bIsUI);
        }

        removeObjectsLayer(_o, m_aoLayersAndObjects);

        m_aoDontChangeToHiddenLayer.remove(_o);
        m_aoDontChangeToXrayLayer.remove(_o);
    }

    /// <summary>
    /// Two points sit at the base height at half the radius, two at mid-height at the full radius,
    /// and one at the top. For example, radius 1, height 2 and base 0.5 give (±0.5, 0.5, 0), (±1,
    /// 1.5, 0) and (0, 2.5, 0).
    /// </summary>
    private void setPositionsRaycast(float _fRadius, float _fHeight, float _fBaseHeight)
    {
        m_aoRayCastPositions[0] = new Vector3(_fRadius / 2f, _fBaseHeight, 0f);
        m_aoRayCastPositions[1] = new Vector3(-_fRadius / 2f, _fBaseHeight, 0f);
        m_aoRayCastPositions[2] = new Vector3(_fRadius, _fBaseHeight + _fHeight / 2f, 0f);
        m_aoRayCastPositions[3] = new Vector3(-_fRadius, _fBaseHeight + _fHeight / 2f, 0f);
        m_aoRayCastPositions[4] = new Vector3(0f, _fBaseHeight + _fHeight, 0f);
    }

    public void turnStatue(bool _bStatue)
    {
        setMaterialState("_Stone_State", _bStatue);
    }

    public void conceal(bool _bActive)
    {
        setMaterialState("_Concealed_State", _bActive);
    }

    public void showHidden(bool _bActive)
    {
        setMaterialState("_Hidden_State", _bActive);
    }

    public void showLocked(bool _bActive)
    {
        setMaterialState("_Locked_State", _bActive);
    }

    /// <summary>
    /// Besides the shader flag, this pushes or pops a Normal state. Normal wins only when it is the
    /// last entry and no XRAY is present, so targeting an entity on top of Hidden brings it back to
    /// its base layers until the target is released.
    /// </summary>
    public void showTarget(bool _bActive)
    {
        setMaterialState("_Target_State", _bActive);
        if (_bActive)
        {
            activateNormal();
        }
        else
        {
            disableNormal();
        }
    }

    public void showMouseOver(bool _bActive)
    {
        setMaterialState("_Over_Mouse_State", _bActive);
    }

    public void showAvailable(bool _bActive)
    {
        setMaterialState("_Available_State", _bActive);
    }

    public void showSelected(bool _bActive)
    {
        setMaterialState("_Selected_State", _bActive);
    }

    public void showTainted(bool _bActive)
    {
        setMaterialState("_Tainted_State", _bActive);
    }

    public void showBlighted(bool _bActive)
    {
        setMaterialState("_Blighted", _bActive);
    }

    public void showDemonic(bool _bActive)
    {
        setMaterialState("_Demonic", _bActive);
    }

    public void showDeranged(bool _bActive)
    {
        setMaterialState("_Deranged", _bActive);
    }

    public void showFractured(bool _bActive)
    {
        setMaterialState("_Fractured", _bActive);
    }

    /// <summary>
    /// Writes the flag as an int, 1 or 0, into the character sprites and into either the merged
    /// avatar sprite or each enabled avatar part. Shadows and UI are left untouched.
    /// </summary>
    private void setMaterialState(string _sStateName, bool _bActive)
    {
        int i = _bActive ? 1 : 0;
        for (int j = 0; j < m_aoSpriteRenderers.Count; j++)
        {
            if (m_aoSpriteRenderers[j] != null)
            {
                m_aoSpriteRenderers[j].material.SetInt(_sStateName, i);
            }
        }

        SpriteRenderer oMergedSprite = MergedAvatarSprite;
        if (!ReferenceEquals(oMergedSprite, null))
        {
            oMergedSprite.material.SetInt(_sStateName, i);
        }
        else
        {
            for (int j = 0; j < m_aoAvatarSpriteRenderers.Count; j++)
            {
                SpriteRenderer r = m_aoAvatarSpriteRenderers[j];
                if (r != null && r.enabled)
                {
                    r.material.SetInt(_sStateName, i);
                }
            }
        }
    }
    
    /// <summary>
    /// Does nothing unless raycasting is enabled or _bForce is set. Each successful call pushes
    /// another XRAY, so each one needs a matching changeMaterialLayersToNormal.
    /// </summary>
    public void changeMaterialLayersToFront(bool _bForce = false)
    {
        if (!m_bCheckRaycast && !_bForce)
        {
            return;
        }

        activateXRay();
    }

    public void changeMaterialLayersToNormal()
    {
        disableXRAY();
    }

    public bool isFacingRight()
    {
        return m_bFaceRightOrLeft;
    }

    public void flip()
    {
        setFacingRightOrLeft(!m_bFaceRightOrLeft);
    }

    /// <summary>
    /// Fixed facing overrides _bForce. _bForce skips only the grab check, and entities without
    /// combat can always turn.
    /// </summary>
    public bool canFace(bool _bForce)
    {
        if (isFixedFacing())
        {
            return false;
        }

        if (_bForce || !this.GameEntity.hasCombat())
        {
            return true;
        }

        return !this.GameEntity.m_oCombat.isGrabbingOrGrabbed();
    }

    /// <summary>
    /// Setting the current value again does nothing. Facing right sets the Y rotation to 0 and
    /// facing left sets it to 180, on both the flip root and the avatar's unflip root. The particle
    /// shape X scale and the FX root's global X scale are negated on each change, so two flips
    /// restore them.
    /// </summary>
    public void setFacingRightOrLeft(bool _bValue)
    {
        if (_bValue != m_bFaceRightOrLeft)
        {
            m_bFaceRightOrLeft = _bValue;

            if (m_oFlipRoot != null)
            {
                if (m_bFaceRightOrLeft)
                {
                    m_oFlipRoot.localEulerAngles = new Vector3(m_oFlipRoot.localEulerAngles.x, 0f, m_oFlipRoot.localEulerAngles.z);
                    if(m_oAvatar != null && m_oAvatar.m_oUnflipRoot != null)
                    {
                        m_oAvatar.m_oUnflipRoot.localEulerAngles = new Vector3(m_oAvatar.m_oUnflipRoot.localEulerAngles.x, 0f, m_oAvatar.m_oUnflipRoot.localEulerAngles.z);
                    }
                }
                else
                {
                    m_oFlipRoot.localEulerAngles = new Vector3(m_oFlipRoot.localEulerAngles.x, 180f, m_oFlipRoot.localEulerAngles.z);
                    if (m_oAvatar != null && m_oAvatar.m_oUnflipRoot != null)
                    {
                        m_oAvatar.m_oUnflipRoot.localEulerAngles = new Vector3(m_oAvatar.m_oUnflipRoot.localEulerAngles.x, 180f, m_oAvatar.m_oUnflipRoot.localEulerAngles.z);
                    }
                }
            }

            if(m_oAvatar != null)
            {
                m_oAvatar.updateFacing(m_bFaceRightOrLeft);

                if(m_oAvatar.m_oEmitterSprite != null)
                {
                    ParticleSystem[] aoParticles = m_oAvatar.m_oEmitterSprite.GetComponentsInChildren<ParticleSystem>();
                    for (int i = 0; i < aoParticles.Length; i++)
                    {
                        ParticleSystem.ShapeModule shapeModule = aoParticles[i].shape;
                        shapeModule.scale = new Vector3(aoParticles[i].shape.scale.x * -1, aoParticles[i].shape.scale.y, aoParticles[i].shape.scale.z);
                    }
                }
            }

            if(this.GameEntity.m_oVisual != null && this.GameEntity.m_oVisual.m_oAvatar != null && this.GameEntity.m_oVisual.m_oAvatar.m_oFXsWithMovementRoot != null)
            {
                Utils.setGlobalScale(this.GameEntity.m_oVisual.m_oAvatar.m_oFXsWithMovementRoot, new Vector3(this.GameEntity.m_oVisual.m_oAvatar.m_oFXsWithMovementRoot.lossyScale.x * -1, this.GameEntity.m_oVisual.m_oAvatar.m_oFXsWithMovementRoot.lossyScale.y, this.GameEntity.m_oVisual.m_oAvatar.m_oFXsWithMovementRoot.lossyScale.z));
            }
        }
    }

    /// <summary>
    /// Re-sends the current facing to the avatar without flipping anything, unless facing is fixed.
    /// </summary>
    public void updateFacing()
    {
        if (isFixedFacing())
        {
            return;
        }

        m_oAvatar.updateFacing(m_bFaceRightOrLeft);
    }

    public void tryMergeSprite(GameEntity _oGameEntity = null, bool _bMergeEvenIfDisabled = false, bool _bReactivateDisabledPartsRenderers = false)
    {
        if (m_oAvatar != null)
        {
            m_oAvatar.tryMergeSprite(_oGameEntity, _bMergeEvenIfDisabled, _bReactivateDisabledPartsRenderers);
        }
    }

    public void updateMergedSprite()
    {
        if (m_oAvatar != null)
        {
            m_oAvatar.updateMergedSprite(this.GameEntity);
        }
    }

    //Freeze
    public bool isFrozen()
    {
        return m_fFrozenTimer > 0f;
    }

    //Freeze
    public void updateFreeze()
    {
        if (m_fFrozenTimer > 0f)
        {
            m_fFrozenTimer -= Time.deltaTime;
            if (m_fFrozenTimer <= 0f)
            {
                unfreeze();
            }
        }
    }

    //Freeze
    public void freeze(float _fTime)
    {
        if (_fTime > 0f)
        {
            setAnimatorsSpeed(0f);
            m_fFrozenTimer = _fTime;
            m_fFrozenTime = TimerManager.Instance.UnpauseTimeSinceStartup;
        }
    }

    //Freeze
    public void unfreeze()
    {
        setAnimatorsSpeed(1f);
        m_fFrozenTimer = 0f;
        if (m_fFrozenTime != 0f)
        {
            for (int i = 0; i < m_aoEvents.Count; i++)
            {
                // The arithmetic sets each start time equal to the freeze timestamp. For example,
                // an event started at 10 with a freeze at 12 ends up with a start time of 12.
                m_aoEvents[i].m_fEventStartTime += m_fFrozenTime - m_aoEvents[i].m_fEventStartTime;
            }
        }

        m_fFrozenTime = 0f;
    }

    public void enableAnimator(bool _bEnable)
    {
        m_oAnimator.enabled = _bEnable;
    }

    /// <summary>
    /// When a priority animation is current, the request is dropped entirely. The third argument to
    /// Utils.play is true only when the same name is requested with _bDontPlayIfAlreadyPlaying set.
    /// The name is recorded as current either way.
    /// </summary>
    public void playAnimation(string _sAnimation, bool _bDontPlayIfAlreadyPlaying = false)
    {
        for (int i = 0; i < m_asPriorityAnimations.Count; i++)
        {
            if (m_sCurrentAnimationPlaying.Equals(m_asPriorityAnimations[i]))
            {
                return;
            }
        }

        Utils.play(m_oAnimator, _sAnimation, (m_sCurrentAnimationPlaying == _sAnimation) & _bDontPlayIfAlreadyPlaying, 0, 0f);
        m_sCurrentAnimationPlaying = _sAnimation;
    }

    /// <summary>
    /// Applies to every Animator under this component's GameObject, inactive ones included, not
    /// only m_oAnimator.
    /// </summary>
    public void setAnimatorsSpeed(float _fSpeed)
    {
        Animator[] tt = gameObject.GetComponentsInChildren<Animator>(true);
        foreach (Animator a in tt)
        {
            a.speed = _fSpeed;
        }
    }

    /// <summary>
    /// A positive delay hands the switch to CombatManager. Otherwise the bool overload runs at
    /// once, and a bool argument cannot bind to the float parameter.
    /// </summary>
    public void playAnimationIdle(float _fDelay = 0, bool _bForce = false)
    {
        if (_fDelay > 0)
        {
            CombatManager.Instance.toIdle(this.GameEntity, _fDelay, _bForce);
        }
        else
        {
            playAnimationIdle(_bForce);
        }
    }

    /// <summary>
    /// Runs only when an animator exists and the entity is alive or _bForce is set. It checks
    /// grabbing, then grabbed, then multiturn, then plain idle; the first three are not restarted
    /// if already playing. Footsteps stop whenever an animator exists.
    /// </summary>
    private void playAnimationIdle(bool _bForce = false)
    {
        if (m_oAnimator != null)
        {
            if ((this.GameEntity.m_oCombat?.isAlive() ?? false) || _bForce)
            {
                if (this.GameEntity.m_oCombat?.isGrabbing() ?? false)
                {
                    setGrabbedPosition();
                    playAnimation(m_sAnimationGrabbing, true);
                }
                else if (this.GameEntity.m_oCombat?.isGrabbed() ?? false)
                {
                    setGrabbedPosition();
                    playAnimation(m_sAnimationGrabbed, true);
                }
                else if(this.GameEntity.m_oSkills?.inMultiturn() ?? false)
                {
                    playAnimation(m_sAnimationMultiturn, true);
                }
                else
                {
                    playAnimation(m_sAnimationIdle);
                }
            }

            this.GameEntity.m_oPathfinding?.stopFootstep();
        }
    }

    private void setGrabbedPosition()
    {
        // Uses the last value of the grab-target dictionary, in the dictionary's enumeration
        // order.
        GameEntity actionGrabTarget = this.GameEntity.m_oCombat?.m_aoGrabActionTargets.Values.LastOrDefault();
        if (actionGrabTarget != null)
        {
            Vector3 distanceToGrabbed = actionGrabTarget.transform.position - transform.position;
            // Shifts the visual toward the target by half the radius. For example, a target 4
            // units along +x with radius 1 gives a local position of (0.5, 0, 0).
            this.GameEntity.m_oCharacterVisual.transform.localPosition = distanceToGrabbed.normalized * this.GameEntity.getRadius(false) * 0.5f;
            this.GameEntity.m_vFacingTo = actionGrabTarget.getPosition(false);
            GameUtils.setCalculatedFacing(this.GameEntity, false);
        }
    }

    /// <summary>
    /// Only the head event moves the visual, and its local position is set absolutely rather than
    /// added. Progress is elapsed unpaused time divided by duration: with a duration of 0.2 and 0.1
    /// elapsed, progress is 0.5. If the curve gives 1 there and the amount is 0.3, the visual sits
    /// 0.3 along the direction.
    /// </summary>
    public void updateAnimationEvents()
    {
        // Shake updates position
        if (m_aoEvents.Count > 0)
        {
            float fTimePerc = (TimerManager.Instance.UnpauseTimeSinceStartup - m_aoEvents[0].m_fEventStartTime) / m_aoEvents[0].m_fCurrentDuration;
            this.GameEntity.m_oCharacterVisual.localPosition = m_aoEvents[0].m_oCurrentCurve.Evaluate(fTimePerc) * m_aoEvents[0].m_fCurrentAmount * Utils.toVector3xz(m_aoEvents[0].m_vEventDirection);
            // The final frame's position is applied before the event is dropped. The next event's
            // clock started when it was queued, so it may already be partway through.
            if (fTimePerc >= 1f)
            {
                if (m_aoEvents[0].m_bResetPos)
                {
                    this.GameEntity.m_oCharacterVisual.localPosition = Vector3.zero;
                }

                m_aoEvents.RemoveAt(0);
            }
        }
    }

    public void updateAnimator()
    {
        if (m_oAnimator == null)
            return;

        // When this check passes, the current name is cleared, which also lifts any priority lock.
        if (Utils.isThisAnimationPlayingOrQueued(m_oAnimator, m_sCurrentAnimationPlaying, true))
        {
            resetCurrentAnimation();
        }
    }

    public void resetCurrentAnimation()
    {
        m_sCurrentAnimationPlaying = "";
    }

    public void recoilAnimation(Vector2 _vDirection)
    {
        startEvent(m_oRecoilCurve, m_fRecoilDuration, m_fRecoilAmount, _vDirection);
    }

    public void impactAnimation(Vector2 _vDirection)
    {
        // Skipped while grabbing or grabbed, so the grab offset from setGrabbedPosition is not
        // overwritten.
        if (!this.GameEntity.m_oCombat.isGrabbingOrGrabbed())
        {
            startEvent(m_oImpactCurve, m_fImpactDuration, m_fImpactAmount, _vDirection);
        }
    }

    public void forwardAnimation(Vector2 _vDirection, float _fAmount, bool _bResetPos = true)
    {
        startEvent(m_oForwardCurve, m_fForwardDuration, _fAmount, _vDirection, _bResetPos);
    }

    public void returnAnimation(float _fDuration)
    {
        // The direction is the negated current offset with an amount of 1. Since the direction is
        // normalized, an offset of (0.3, 0, 0.4) becomes (-0.6, -0.8), scaled by the curve value.
        startEvent(m_oReturningCurve, _fDuration, 1f, new Vector2(-this.GameEntity.m_oCharacterVisual.localPosition.x, -this.GameEntity.m_oCharacterVisual.localPosition.z));
    }

    /// <summary>
    /// Stamps the current unpaused time as the start. Events queued behind others therefore start
    /// their clocks immediately, not when they reach the head of the queue.
    /// </summary>
    public void startEvent(AnimationCurve _oCurve, float _fDuration, float _fAmount, Vector2 _vDirection, bool _bResetPos = true)
    {
        m_aoEvents.Add(new EntityVisualMoveEvent(_oCurve, _fDuration, _fAmount, TimerManager.Instance.UnpauseTimeSinceStartup, _vDirection, _bResetPos));
    }

    /// <summary>
    /// True only when the last setSpritesAlphaTo received 0 or less, or when it was never called.
    /// </summary>
    public bool areRenderersFullyVisible()
    {
        return m_fRenderersAlpha == 1f;
    }

    private class EntityVisualMoveEvent
    {
        public AnimationCurve m_oCurrentCurve;
        public float m_fCurrentDuration;
        public float m_fCurrentAmount;
        public float m_fEventStartTime;
        public Vector2 m_vEventDirection;
        public bool m_bResetPos;

        public EntityVisualMoveEvent(AnimationCurve oCurrentCurve, float fCurrentDuration, float fCurrentAmount, float fEventStartTime, Vector2 vEventDirection, bool bResetPos)
        {
            m_oCurrentCurve = oCurrentCurve;
            m_fCurrentDuration = fCurrentDuration;
            m_fCurrentAmount = fCurrentAmount;
            m_fEventStartTime = fEventStartTime;
            // The direction is normalized here, so _fAmount alone sets the distance of the nudge.
            m_vEventDirection = vEventDirection.normalized;
            m_bResetPos = bResetPos;
        }
    }
}
