/*********************************
* @description: Clase encargada de almacenar la info del icono de un mapInfo
*************************************/
using UnityEngine;
using TMPro;

/// <summary>
/// Plays HOC event groups when the icon appears or closes and fills a popup's title and description
/// from a MapInfo; it also exposes its data and cursor target.
/// </summary>
public class MapInfoIcon : MonoBehaviour
{
    //--------------------------------------
    // Variables
    //--------------------------------------
    [SerializeField] private CursorTarget m_oTarget;

    /// <summary>
    /// Played for every icon on appear, before any type-specific group.
    /// </summary>
    [SerializeField] private GameObject m_oOnAppear; 
    [SerializeField] private GameObject m_oOnClose;
    /// <summary>
    /// Type-specific appear groups chosen in playOnStartHOCEvents; types without a case, such as
    /// Quest, play only the generic group.
    /// </summary>
    [SerializeField] private GameObject m_oOnNodeInfo;
    [SerializeField] private GameObject m_oOnShortcut;
    [SerializeField] private GameObject m_oOnHiddenNode;
    [SerializeField] private GameObject m_oOnTreasureMap;
    [SerializeField] private GameObject m_oOnItemHint;

    [SerializeField] private GameObject m_oOnOpen;
    [SerializeField] private TextMeshProUGUI m_oTitle;
    [SerializeField] private TextMeshProUGUI m_oDescription;

    /// <summary>
    /// Only read and written through Data; this class never sets it itself.
    /// </summary>
    private MapInfoData m_oData;    // Info del mapa a la que hace referencia el menú

    //--------------------------------------
    // Public Methods
    //--------------------------------------
    public void playOnStartHOCEvents(eMapInfo _eType)
    {
        // Evento genérico
        HOCUtils.playHOCEvents(m_oOnAppear);

        // Evento específico de cada icono
        switch (_eType)
        {
            case eMapInfo.NodeInfo:
                HOCUtils.playHOCEvents(m_oOnNodeInfo);
                break;

            case eMapInfo.Shortcut:
                HOCUtils.playHOCEvents(m_oOnShortcut);
                break;

            case eMapInfo.HiddenNode:
                HOCUtils.playHOCEvents(m_oOnHiddenNode);
                break;

            case eMapInfo.TreasureMap:
                HOCUtils.playHOCEvents(m_oOnTreasureMap);
                break;

            case eMapInfo.ItemHint:
                HOCUtils.playHOCEvents(m_oOnItemHint);
                break;
        }
    }

    public void playOnEndHOCEvents()
    {
        HOCUtils.playHOCEvents(m_oOnClose);
    }

    public void setUpPopUp(MapInfo _oData)
    {
        // The description source depends on type. NodeInfo looks up node info by scene name. Quest
        // looks it up by the name of the quest's destination node asset. Every other type uses the
        // MapInfo's own description.
        setTitle(_oData.getName());
        setDescription(_oData.m_eType == eMapInfo.NodeInfo ?
            SceneSingleton<NodeInfoManager>.Instance.getNodeInfo(_oData.m_sSceneName).getDescription() :
            _oData.m_eType == eMapInfo.Quest ?
            SceneSingleton<NodeInfoManager>.Instance.getNodeInfo(_oData.m_oQuestInfo.DestinyNodeSO.name).getDescription() :
            _oData.getDescription()
            );
    }
    // Titulo
    private void setTitle(string _sTitle)
    {
        m_oTitle.text = _sTitle;
    }

    // Descripcion
    private void setDescription(string _sDescription)
    {
        m_oDescription.text = _sDescription;
    }

    public MapInfoData Data
    {
        get { return m_oData; }
        set { m_oData = value; }
    }

    public CursorTarget Target
    {
        // Read-only; the target is assigned through the serialized field.
        get { return m_oTarget; }
    }
}
