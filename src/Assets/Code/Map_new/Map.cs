/*
 * Switches act-specific scenery on and off for the map. Each actParts entry ties an act to three
 * GameObject groups: objects shown only in that act, objects shown from that act onward, and
 * objects hidden from that act onward. Map.init first returns every group to its default state and
 * then applies the chosen act, so the result depends only on the act passed in and not on earlier
 * calls. On Awake, every MapAsset found among the children has setBiome called on it.
 */
using System;
using System.Collections.Generic;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
struct actParts
{
    [SerializeField] eActs m_eAct;
    [SerializeField] GameObject[] m_aoExclusiveGO;
    [SerializeField] GameObject[] m_aoAdditiveGO;
    [SerializeField] GameObject[] m_aoDisableGO;

    /// <summary>
    /// Sets the default state: disable-group objects shown, additive and exclusive objects hidden.
    /// Map.init calls this on every part before any part's init.
    /// </summary>
    public void reset()
    {
        for (int i = 0; i < m_aoDisableGO.Length; i++)
        {
            m_aoDisableGO[i].SetActive(true);
        }

        for (int i = 0; i < m_aoAdditiveGO.Length; i++)
        {
            m_aoAdditiveGO[i].SetActive(false);
        }

        for (int i = 0; i < m_aoExclusiveGO.Length; i++)
        {
            m_aoExclusiveGO[i].SetActive(false);
        }
    }
    /// <summary>
    /// Example with current act Second: a Second part shows its exclusive and additive objects and
    /// hides its disable group; a First part shows only its additive objects and hides its disable
    /// group; a Third part returns early and stays in its reset state.
    /// </summary>
    public void init(eActs _eAct)
    {
        if (m_eAct == _eAct)
        {
            for (int i = 0; i < m_aoExclusiveGO.Length; i++)
            {
                m_aoExclusiveGO[i].SetActive(true);
            }
        }
        if (m_eAct <= _eAct)
        {
            for (int i = 0; i < m_aoAdditiveGO.Length; i++)
            {
                m_aoAdditiveGO[i].SetActive(true);
            }
        }

        // Parts for later acts stop here, so their disable group stays visible.
        if (m_eAct > _eAct)
            return;

        for (int i = 0; i < m_aoDisableGO.Length; i++)
        {
            m_aoDisableGO[i].SetActive(false);
        }
    }
}

public class Map : MonoBehaviour
{
    [SerializeField, HideInInspector] List<GameObject> m_aoMapAssets = new List<GameObject>();
    [SerializeField] Vector2Int m_vInitialNodesRange;
    [SerializeField] Vector2Int m_vMinMaxNodes = new Vector2Int(20, 50);
    [Min(0.1f)] public float m_fDistanceBetweenRows = 0.5f;
    [Min(0.1f)] public int m_iInitialStraightNodes = 1;
    [Min(0.1f)] public bool m_bOnlyConnectTutorialNodes = false;

    public Transform m_oTilesParent;
    public Transform m_oMapAssetParent;
    public Transform m_oAttrezoParent;
    [SerializeField] GameObject m_oTileParent;
    [SerializeField] Image m_oMaskTextureImage;
    [Header("Limits")]
    public Transform m_oLimitLeft;
    public Transform m_oLimitRight;
    public Transform m_oLimitUp;
    public Transform m_oLimitDown;

    [Space]
    [SerializeField] actParts[] m_aoActParts;
    public List<GameObject> MapAssets { get => m_aoMapAssets; set => m_aoMapAssets = value; }
    public Vector2 MinMaxNodes => m_vMinMaxNodes;
    public GameObject TileParent => m_oTileParent;
    public Image MaskTextureImage => m_oMaskTextureImage;
    public Vector2 InitialNodesRange => m_vInitialNodesRange;

    void Awake()
    {
        // GetComponentsInChildren also includes this object's own MapAsset, but by default it
        // skips inactive children.
        foreach (MapAsset asset in GetComponentsInChildren<MapAsset>())
        {
            asset.setBiome();
        }
    }

    public void init(eActs _eAct)
    {
        // Every part is reset before any part is applied. If a GameObject sits in the lists of two
        // parts, a later part's reset cannot undo what an earlier part's init set.
        for (int i = 0; i < m_aoActParts.Length; i++)
        {
            m_aoActParts[i].reset();
        }
        for (int i = 0; i < m_aoActParts.Length; i++)
        {
            m_aoActParts[i].init(_eAct);
        }
    }

    private void setAllObjectsTo(GameObject[] _aoObjects, bool _bIsActive)
    {
        for (int i = 0; i < _aoObjects.Length; i++)
        {
            _aoObjects[i].SetActive(_bIsActive);
        }
    }
}
