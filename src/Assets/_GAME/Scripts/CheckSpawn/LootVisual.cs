/*
 * Shows one looted item as a UI entry: its sprite, an optional "xN" quantity label and, for
 * equipment, a tier frame. After initializeJustVisual fills it in, setUpAnimation staggers when it
 * appears by its place in a queue. Update then counts down until onAppear plays the appear events
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LootVisual : MonoBehaviour
{
    public Image m_oImage;
    public TMP_Text m_oQuantity;
    /// <summary>
    /// Stored apart from the label text, so Quantity still reports the amount when the label is
    /// left blank.
    /// </summary>
    private int m_iQuantity;
    public Item m_oItem;

    [Header("Equipment")]
    public Image m_oDefaultFrame;
    public GameEntity[] m_aoGameEntities;
    [SerializeField]
    private CharacterInUI m_oCharacterInUI;

    [SerializeField]
    private float m_fTimeToAppear = 0.5f;

    [SerializeField]
    private GameObject m_oOnAppearEvent;


    /// <summary>
    /// Starts below zero, so if setUpAnimation is never called, the first Update already triggers
    /// onAppear.
    /// </summary>
    private float m_fTimeLeftToAppear = -1;
    private bool m_bAppeared;
    private Animator m_oAnimator;
    public PopupContainers m_oPopupContainer;

    private void Awake()
    {
        // The true argument also searches inactive children.
        this.m_oAnimator = GetComponentInChildren<Animator>(true);
    }

    public virtual void initializeJustVisual(Item _oItem, int _iQuantity, bool _bSpecial)
    {
        // The popup container is created once per object, under this transform, and reused on
        // later calls.
        if (this.m_oPopupContainer == null)
            this.m_oPopupContainer = Instantiate(SceneSingleton<PopUpManager>.Instance.m_oPopupContainerTemplate, transform);

        this.m_oItem = _oItem;
        this.m_oImage.sprite = _oItem.getSprite();
        this.m_iQuantity = _iQuantity;

        if (this.m_oQuantity != null)
        {
            // The label is cleared and shown first, so special or zero-quantity loot keeps an
            // empty visible label. For example, a normal item with 5 reads "x5".
            this.m_oQuantity.text = "";
            this.m_oQuantity.gameObject.SetActive(true);
            if (!_bSpecial && _iQuantity > 0)
            {
                this.m_oQuantity.text = "x" + _iQuantity.ToString();
            }
        }

        gameObject.SetActive(true);

        setFrame();
    }

    public void setFrame()
    {
        Equipment oEquipment = this.m_oItem as Equipment;
        // The frame changes only when the item is Equipment; other items keep the frame's current
        // sprite.
        if (oEquipment)
        {
            m_oDefaultFrame.sprite = SceneSingleton<CommonStats>.Instance.m_oItemTierInfo.getTierFrame(oEquipment.m_iTier);
        }
    }

    private void Update()
    {
        if (this.m_bAppeared)
            return;

        this.m_fTimeLeftToAppear -= Time.deltaTime;
        if (this.m_fTimeLeftToAppear <= 0.0f)
        {
            onAppear();
        }
    }

    public void setUpAnimation(int _iPositionInQueue)
    {
        if (_iPositionInQueue == 0)
        {
            onAppear();
            return;
        }

        // The delay grows with queue position: position 3 with the default 0.5 gives 1.5 seconds.
        this.m_fTimeLeftToAppear = _iPositionInQueue * this.m_fTimeToAppear;
        this.m_bAppeared = false;
    }

    public void onAppear()
    {
        this.m_bAppeared = true;
        HOCUtils.playHOCEvents(this.m_oOnAppearEvent, false);
    }

    public int Quantity
    {
        get { return this.m_iQuantity; }
    }

    public float AppearTime
    {
        get { return this.m_fTimeToAppear; }
    }
}
