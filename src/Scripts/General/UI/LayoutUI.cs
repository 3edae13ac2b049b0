using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

/// <summary>
/// Child del LayoutUI:
/// </summary>
public class LayoutChild : MonoBehaviour, IComparable<LayoutChild> {
    /// <summary>
    /// Prioridades:
    ///  - 0: Pergamino                 -> Space in between is 0
    ///  - 10: Rareza                   -> Space in between is 20     
    ///  - 20: Border                   -> Space in between is 25     
    /// </summary>
    public int m_iPriority = 10;

    [System.NonSerialized] private RectTransform m_oRectTransform;

    void Awake() {
        // Clears the cache so getRect fetches the RectTransform lazily on first use.
        m_oRectTransform = null;

        // Passing true also finds a LayoutUI on an inactive ancestor. A child registers only once
        // it runs Awake, so a child that never wakes is not laid out.
        LayoutUI layout = this.GetComponentInParent<LayoutUI>(true);
        if (layout != null) {
            layout.addLayoutUI(this);
        }
    }

    /// <summary>
    /// Funcion para obtener el tamaño del child
    /// </summary>
    public float getSize(bool _bXorY) {
        return (_bXorY) ? this.getRect().rect.width : this.getRect().rect.height;
    }

    /// <summary>
    /// Obetenr info del componente
    /// </summary>
    private RectTransform getRect() {
        if (m_oRectTransform == null) {
            m_oRectTransform = this.GetComponent<RectTransform>();
        }
        return m_oRectTransform;
    }

    //-------------------------------------------------------------
    // Interfaces
    //-------------------------------------------------------------
    public int CompareTo(LayoutChild other) {
        // Sorts by descending priority, so a higher m_iPriority comes earlier in the list and is
        // placed first by the layout.
        if (m_iPriority > other.m_iPriority) {
            return -1;
        } else if (m_iPriority < other.m_iPriority) {
            return 1;
        }

        return 0;
    }
}


/// <summary>
/// Padre del Layout UI. Su objetivo es organizar los objetos debajo de el respecto de sus tamaños, empezando con una posicion inicial y acabando con un tamaño final. 
/// </summary>
public class LayoutUI : MonoBehaviour {
    //-------------------------------------------------------------
    // Variables
    //-------------------------------------------------------------
    public bool m_bLayoutInXOrY = true; // X True, Y False
    public float m_fInitialOffset = 0;
    public float m_fOffset = 0;
    public bool m_bDontMoveLayoutChilds = false;
    public List<LayoutChild> m_aoLayoutChilds = new List<LayoutChild>(5);
    protected RectTransform m_oRectTransform;

    private void calculate() {
        // Fetches the RectTransform first so update does not depend on Awake having already run.
        this.Awake();
        this.update();
    }

    private void Awake() {
        m_oRectTransform = this.GetComponent<RectTransform>();
    }

    private void LateUpdate() {

        // Runs in LateUpdate so sizes changed during Update are used in the same frame. It only
        // runs while the game is playing.
        if (StateMachineSingleton<GameStateManager>.Instance.isPlaying) {
            this.update();
        }
    }

    /// <summary>
    /// Calcula el tamaño del layout, en cuestion de la medida a la que cambia
    /// </summary>
    protected virtual void update() {
        // Worked example: initial offset 5, offset 2, active children 10 and 20 wide give
        // positions 5 and 17 and a final size of 37.
        float fPrevPos = m_fInitialOffset; // la posicion inicial no tiene offset
        for (int i = 0; i < m_aoLayoutChilds.Count; i++) {

            if (m_aoLayoutChilds[i] == null || m_aoLayoutChilds[i].gameObject.activeSelf == false) {
                continue;
            }

            // The spacing goes before every list entry except index 0. It is keyed on the list
            // index, not on the first active child.
            if (i != 0) { // a la segunda posicion es la primera que recibe el offset
                fPrevPos += m_fOffset;
            }

            if (m_bDontMoveLayoutChilds == false) {
                if (m_bLayoutInXOrY) {
                    m_aoLayoutChilds[i].transform.setLocalPositionX(fPrevPos);
                }
                else {
                    m_aoLayoutChilds[i].transform.setLocalPositionY(fPrevPos);
                }
            }

            // Advances by the child's own rect width or height along the layout axis, so children
            // are packed edge to edge plus the offset.
            fPrevPos += m_aoLayoutChilds[i].getSize(m_bLayoutInXOrY);
        }

        // Only the sizeDelta component on the layout axis changes, and the other axis keeps its
        // current value.
        if (m_bLayoutInXOrY) {
            m_oRectTransform.sizeDelta = new Vector2(fPrevPos, m_oRectTransform.sizeDelta.y);
        }
        else {
            m_oRectTransform.sizeDelta = new Vector2(m_oRectTransform.sizeDelta.x, fPrevPos);
        }
    }

    public void addLayoutUI(LayoutChild _oLayout) {
        m_aoLayoutChilds.addIfNotContains(_oLayout);

        // Re-sorts after every registration so the layout order always follows priority, not the
        // order in which children woke up.
        m_aoLayoutChilds.Sort();
    }
}

/*********************************
* @description: Clase encargada de almacenar la info de un toast 
*************************************/
public class MapInfoBark : MonoBehaviour
{
    //--------------------------------------
    // Variables
    //--------------------------------------
    [SerializeField] private float m_fOffsetY;

    [SerializeField] private TextMeshProUGUI m_oTitle;
    [SerializeField] private TextMeshProUGUI m_oDescription;
    [SerializeField] private Transform m_oRewardsParent;
    [SerializeField] private Image[] m_aoRewardsImages;

    [SerializeField]
    [Header("Events")]
    private GameObject m_oOnInit;
    [SerializeField] private GameObject m_oOnDeactivate;
    [SerializeField] private GameObject m_oOnShowMapInfo;
    [SerializeField] private GameObject m_oOnSelect;

    private MapInfoData m_oData;              // Mapa propietario del MapInfo
    private bool m_bShowGeneric;              // Indica si el bocadillo mostrará información genérica o información concreta
    private bool m_bIsDeactivating;
    //--------------------------------------
    // Unity Methods
    //--------------------------------------
    private void Awake()
    {
        // Replaces the serialized array with every Image under the rewards parent, inactive ones
        // included, and the parent's own Image if it has one.
        m_aoRewardsImages = m_oRewardsParent.GetComponentsInChildren<Image>(true);
    }

    //--------------------------------------
    // Public Methods
    //--------------------------------------
    /// <summary>
    /// Inicializar bocadillo de texto con información genérica
    /// </summary>
    public void init(MapInfoData _oData, MapNode _oNode)
    {
        m_bIsDeactivating = false;
        // Generic mode only sets the title, so the description and reward icons keep whatever they
        // held before.
        m_bShowGeneric = true;
        m_oData = _oData;

        transform.position = _oNode.transform.position + m_fOffsetY * Vector3.up;

        playOnInitEvents();
        updateTranslation();
    }
    /// <summary>
    /// Inicializar bocadillo de texto con información detallada
    /// </summary>
    public void init(MapInfoData _oData)
    {
        m_bIsDeactivating = false;
        m_bShowGeneric = false;
        m_oData = _oData;
        setPosition();

        playOnInitEvents();
        playOnShowEvents();
        updateTranslation();

        // Rewards
        setRewardsIcons();
    }

    private void OnEnable()
    {
        LocalizationManager.OnLocalizeEvent += updateTranslation;
    }

    private void OnDisable()
    {
        LocalizationManager.OnLocalizeEvent -= updateTranslation;
    }

    private void OnDestroy()
    {
        // Removing a handler that is not subscribed does nothing, so the extra removal after
        // OnDisable has no effect.
        LocalizationManager.OnLocalizeEvent -= updateTranslation;
    }

    private void updateTranslation()
    {
        if (m_bShowGeneric)
        {
            m_oTitle.text = Utils.getTranslation("mapInfo_title", "items");
        }
        else
        {
            MapInfo oInfo = StateMachineSingleton<MapManager>.Instance.MapInfoController.getMapInfo(m_oData.m_eMapInfo);
            m_oTitle.text = oInfo.getName();
            m_oDescription.text = oInfo.getDescription();
        }
    }

    public void playOnInitEvents()
    {
        HOCUtils.playHOCEvents(m_oOnInit);
    }

    public void playOnDeactivateEvents() {
        // Deactivate events play at most once until init resets the flag.
        if(!m_bIsDeactivating) {
            m_bIsDeactivating = true;
            HOCUtils.playHOCEvents(m_oOnDeactivate);
        }
    }

    public void playOnSelectEvents()
    {
        // Moving the object to last sibling makes it render above its UI siblings.
        transform.SetAsLastSibling();
        HOCUtils.playHOCEvents(m_oOnSelect);
    }

    public void playOnShowEvents()
    {
        transform.SetAsLastSibling();
        HOCUtils.playHOCEvents(m_oOnShowMapInfo);
    }

    //--------------------------------------
    // Special Methods
    //--------------------------------------
    private void setPosition()
    {
        // Map info types not listed below stay at zero, so only the vertical offset applies.
        Vector3 oPosition = Vector3.zero;

        switch (m_oData.m_eMapInfo)
        {
            case eMapInfo.NodeInfo:
            case eMapInfo.HiddenNode:
            case eMapInfo.Quest:
                oPosition = getMapNode().transform.position;
                break;

            case eMapInfo.Shortcut:
            case eMapInfo.TreasureMap:

                // Obtener nodo destino y origen
                Vector3 oTargetPosition = StateMachineSingleton<MapManager>.Instance.getNode(m_oData.m_iNodeID).transform.position;                 // Nodo destino
                Vector3 oOriginPosition = StateMachineSingleton<MapManager>.Instance.getNode(m_oData.m_iPreviousNodeID).transform.position;            // Nodo origen

                // Calcular posición intermedia
                oPosition = oOriginPosition + 0.5f * (oTargetPosition - oOriginPosition);

                break;
        }
            

        transform.position = oPosition + m_fOffsetY * Vector3.up;
    }
    
    private MapNode getMapNode()
    {
        return StateMachineSingleton<MapManager>.Instance.getNode(m_oData.m_iNodeID);
    }

    /// <summary>
    /// Actualizar iconos de recompensas del nodo referenciado
    /// </summary>
    private void setRewardsIcons()
    {
        // Determinar si es necesario mostrar recompensas
        bool bShowRewardIcons = StateMachineSingleton<MapManager>.Instance.MapInfoController.showNodeRewards(m_oData);

        // Activar / desactivar contenedor de iconos de recompensas
        m_oRewardsParent.gameObject.SetActive(bShowRewardIcons);

        if (!bShowRewardIcons)
            return;

        // Obtener nodo propietario asociado al menú de info
        MapNode oMapNode = getMapNode();

        // Obtener el icono de la recompensa
        Sprite oRewardSprite = null;

        switch (m_oData.m_eMapInfo)
        {
            // Información de nodo: Obtener icono de recompensa correspondiente al nodo
            case eMapInfo.NodeInfo:
                eNodePrize[] aoPrizes = SceneSingleton<LootManager>.Instance.getNodePrizeType(oMapNode);
                // Uses the last prize type in the returned array for the icon.
                oRewardSprite = SceneSingleton<LootManager>.Instance.getNodePrizeIcon(aoPrizes[aoPrizes.Length - 1], eSize.Big);
                break;

            // Mapa del tesoro: Obtener icono del mapa que da acceso
            case eMapInfo.TreasureMap:
            // Any other type also takes the item lookup. The sprite stays null if the item is not
            // a MapInfo.
            default:
                MapInfo oMap = SceneSingleton<ContentManager>.Instance.getItem(m_oData.m_sItemID) as MapInfo;
                if (oMap != null)
                    oRewardSprite = oMap.m_oIconMap;
                break;
        }

        // Activar el primer icono de recompensas y asociarle su sprite
        m_aoRewardsImages[0].sprite = oRewardSprite;
        // This needs at least one Image under the rewards parent. Only the first one shows the
        // sprite.
        m_aoRewardsImages[0].gameObject.SetActive(true);

        // Desactivar el resto de iconos de recompensas
        for (int i = 1; i < m_aoRewardsImages.Length; i++)
        {
            m_aoRewardsImages[i].gameObject.SetActive(false);
        }
    }

    public MapInfoData getMapInfoData()
    {
        return m_oData;
    }

    public bool getIsDeactivating() {
        return m_bIsDeactivating;
    }

    public bool isShowingSpecialRewardIcon()
    {
        // Only the detailed NodeInfo variant shows a node prize icon.
        return (!m_bShowGeneric && m_oData.m_eMapInfo == eMapInfo.NodeInfo);
    }

   
  

    
}
