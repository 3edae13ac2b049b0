/*
 * Shows one item in the UI: its sprite, a tier frame for equipment, a "new" badge and an optional
 * portrait of the character using it. initialize is the entry point. It creates the popup
 * container once and stores the item and quantity. It hooks updateNewIcon to the
 * "item_visual_checked" event only for items found in the run inventory that are not basic
 * equipment. Each initialize unsubscribes before deciding whether to subscribe again, and
 * OnDisable unsubscribes as well.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemVisual : MonoBehaviour
{
   
    public CursorTarget m_oCursorTarget;

    [Header("Base")]
    public Image m_oImage;
    /// <summary>
    /// Stack size shown by the visual; the store decrements it by one per unit bought or sold.
    /// </summary>
    [NonSerialized] public int m_iQuantity = 1;

    [Header("Other Icons")]
    [SerializeField] GameObject m_oNewIcon;
    [SerializeField] public GameObject m_oHighlighted;

    [Header("Equipment")]
    public Image m_oDefaultFrame;
    
    /// <summary>
    /// Null means an empty slot: initialize then hides the image and skips the event and badge
    /// setup.
    /// </summary>
    [NonSerialized] public Item m_oItem;
    [SerializeField] GameObject m_oSelectionTarget;

    [Header("Portrait")]
    public Image m_oPortrait;
    public GameObject m_oPortraitContainer;

    public PopupContainers m_oPopupContainer;
    protected virtual void OnDisable()
    {
        // Skips unsubscribing when EventManager is gone, since setEvents reaches it through
        // EventManager.Instance.
        if (EventManager.isNull())
        {
            return;
        }

        setEvents(false);
    }

    public virtual void initialize(Item _oItem, int _iQuantity = 1)
    {
        if (m_oPopupContainer == null)
        {
            // Created on the first initialize only, parented to this visual, then reused by later
            // calls.
            m_oPopupContainer = Instantiate<PopupContainers>(PopUpManager.Instance.m_oPopupContainerTemplate, transform);
        }

        if (m_oSelectionTarget != null)
        {
            setSelectionTargetTo(false);
        }
        m_oItem = _oItem;
        m_iQuantity = _iQuantity;

        // Drops any listener left from a previous item before the checks below decide whether to
        // listen again.
        setEvents(false);

        if (m_oItem != null)
        {
            ItemData oData = GameCommon.Instance.getItemDataFromInventory(m_oItem.InstanceID);

            Equipment oE = m_oItem as Equipment;

            // Items absent from the inventory (oData null) and basic equipment get no event-driven
            // badge refresh; their badge is still set once by updateNewIcon below.
            if (oE == null || oE.m_bBasicEquipment == false)
            {
                if (oData != null)
                {
                    setEvents(true);
                };
            }
            

            if (m_oImage != null)
            {
                m_oImage.gameObject.SetActive(true);
                m_oImage.sprite = m_oItem.getSprite();
            }

            updateNewIcon();

            EquipmentVisual eq = this as EquipmentVisual;
            if (eq != null)
            {
                eq.updateUpgradeIcon();
            }
            
        }
        else
        {
            if (m_oImage != null)
            {
                m_oImage.gameObject.SetActive(false);
            }
        }

        // Also runs for a null item; setFrame then leaves the frame sprite as it was.
        setFrame();

        if (GetComponent<PopUpInfo>() != null)
        {
            GetComponent<PopUpInfo>().m_bEnabled = true;
        }
    }

    public void setFrame()
    {
        Equipment equipment = m_oItem as Equipment;
        if (equipment)
            m_oDefaultFrame.sprite = CommonStats.Instance.m_oItemTierInfo.getTierFrame(equipment.m_iTier);
    }

    public void setFrameInInventory()
    {
        // Unlike setFrame, non-equipment falls back to the Common tier frame, so an inventory slot
        // never keeps the tier frame of a previous equipment item.
        Equipment equipment = m_oItem as Equipment;
        if (equipment)
            m_oDefaultFrame.sprite = CommonStats.Instance.m_oItemTierInfo.getTierFrame(equipment.m_iTier);
        else
            m_oDefaultFrame.sprite = CommonStats.Instance.m_oItemTierInfo.getTierFrame(eEquipmentTier.Common);
    }

    public void setHighlighted(bool _bValue)
    {
        if (m_oHighlighted != null) m_oHighlighted.SetActive(_bValue);
    }

    public void updateNewIcon()
    {
        // The badge follows m_bNew on the inventory entry found by InstanceID, and a missing entry
        // hides it. A null or empty InstanceID leaves the badge unchanged.
        if (m_oItem != null && !Utils.isNullOrEmpty(m_oItem.InstanceID) && m_oNewIcon != null)
        {
            ItemData oData = GameCommon.Instance.getItemDataFromInventory(m_oItem.InstanceID);
            bool bValue = oData != null && oData.m_bNew;
            showNewIcon(bValue);
        }
    }
    public void showNewIcon(bool _bValue)
    {
        if (m_oNewIcon != null)
        {
            m_oNewIcon.SetActive(_bValue);
        }
    }

    public bool isNewItem()
	{
        // Reflects the badge's current visibility, which is the last value given to showNewIcon
        // rather than the inventory flag.
        return m_oNewIcon != null && m_oNewIcon.gameObject.activeSelf;
	}

    public void showIconEquipped(GameEntity _oE, PartyCharacterData _oChar)
    {
        if (m_oPortraitContainer != null)
        {
            // A null entity hides the portrait; otherwise the hero's portrait for _oChar is shown.
            if (_oE != null)
            {
                m_oPortrait.sprite = _oE.m_oHero.getPortraitImage(_oChar);
                m_oPortraitContainer.gameObject.SetActive(true);
            }
            else
            {
                m_oPortraitContainer.gameObject.SetActive(false);
            }
        }
    }

    public void hideIconEquipped()
    {
        if (m_oPortraitContainer != null)
        {
            m_oPortraitContainer.gameObject.SetActive(false);
        }
    }

    public void setSelectionTargetTo(bool _bValue)
    {
        m_oSelectionTarget.SetActive(_bValue);
    }

    protected virtual void setEvents(bool _bActivateOrNot)
    {
        if (_bActivateOrNot)
        {
            EventManager.Instance.StartListening("item_visual_checked", updateNewIcon);
        }
        else
        {
            EventManager.Instance.StopListening("item_visual_checked", updateNewIcon);
        }
    }
}
