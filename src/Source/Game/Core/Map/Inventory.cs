/*
 * Builds a panel of item buttons from the current run's unequipped equipment, optionally preceded
 * by a null-item slot and the character's starting gear. It then tracks which button the cursor is
 * on and closes on a click or on cancel. showInventory fills m_aoItemButtons through showItem and
 * activates the panel. The owner then calls update, which stores a clicked button in
 * m_oClickedItemVisual before exit hides the panel and destroys every button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;


public class Inventory : MonoBehaviour
{
    public Transform m_oItemsParent;                            // Items: Container of Items buttons
    public GameObject m_oItemVisual;                            // Items: Item button
    /// <summary>
    /// Cleared at the start of showInventory, so null means nothing was clicked during the current
    /// showing.
    /// </summary>
    [System.NonSerialized] public ItemVisual m_oClickedItemVisual;   // Items: Item button pressed
    /// <summary>
    /// Recomputed on every update call. It is null unless the cursor is over a button, and also
    /// null when that button holds no item.
    /// </summary>
    [System.NonSerialized] public Item m_oFocusItem;            // Items: Item button in focus
    /// <summary>
    /// Kept in creation order, so Last() in showInventory is the button showItem just added.
    /// </summary>
    private List<ItemVisual> m_aoItemButtons = new List<ItemVisual>();  // Items: Item buttons


    public void showInventory(GameEntity _oGameEntity, Item _oCurrentItem = null, emItem _iEquipmentFilter = emItem.None, eAdventurerClass _iAdventurerFilter = eAdventurerClass.None)
    {
        m_oClickedItemVisual = null;

        // Ensures only the first listed item whose InstanceID matches _oCurrentItem is
        // highlighted; later items with that ID get setHighlighted(false).
        bool bHighlightNext = false;
        if (_iEquipmentFilter == emItem.Artifact)
        {
            // A filter of exactly Artifact starts the list with a button initialized with a null
            // item.
            showItem(null);
        }
        if (_iEquipmentFilter.contains(emItem.Weapon) && _oGameEntity.m_oCharacter.m_oInitialWeapon != null)
        {
            showItem(_oGameEntity.m_oCharacter.m_oInitialWeapon.Item);
        }
        if (_iEquipmentFilter.contains(emItem.Robes) && _oGameEntity.m_oCharacter.m_oInitialRobes != null)
        {
            showItem(_oGameEntity.m_oCharacter.m_oInitialRobes.Item);
        }
        if (_iEquipmentFilter.contains(emItem.Artifact) && _oGameEntity.m_oCharacter.m_oInitialArtifact != null)
        {
            showItem(_oGameEntity.m_oCharacter.m_oInitialArtifact.Item);
        }

        List<Item> aoItems = GameCommon.CurrentRun.getUnequippedItems(_oCurrentItem);
        for (int i = 0; i < aoItems.Count; ++i)
        {
            Item oItem = aoItems[i];

            bool bShowItem = oItem is Equipment;
            if (bShowItem)
            {
                Equipment oEquipment = oItem as Equipment;
                // A filter of None accepts every equipment type; otherwise the item's type must be
                // one of the filter's flags.
                bShowItem = _iEquipmentFilter == emItem.None ||
                                    _iEquipmentFilter.HasFlag(oEquipment.m_iType);
                if (bShowItem)
                {
                    // An item with no class restriction passes any class filter; otherwise its
                    // restriction flags must include the requested class.
                    bShowItem = _iAdventurerFilter == eAdventurerClass.None ||
                                        oEquipment.m_iRestriction == eAdventurerClass.None ||
                                        oEquipment.m_iRestriction.HasFlag(_iAdventurerFilter);
                }
            }
            if (bShowItem)
            {
                showItem(oItem);
                bool bHighlight = !bHighlightNext &&
                                    _oCurrentItem != null &&
                                    oItem.InstanceID.Equals(_oCurrentItem.InstanceID);
                m_aoItemButtons.Last().setHighlighted(bHighlight);
                if (!bHighlightNext &&
                    bHighlight)
                {
                    bHighlightNext = true;
                }
            }
        }

        gameObject.SetActive(true);
    }

    public void showItem(Item _oItem)
    {
        ItemVisual oItemButton = Utils.clone(m_oItemVisual,
                                                m_oItemsParent,
                                                true).GetComponent<ItemVisual>();
        oItemButton.initialize(_oItem);
        m_aoItemButtons.Add(oItemButton);
    }

    public void update()
    {
        m_oFocusItem = null;
        CursorTarget pCursor = CursorManager.TargetCurrent;
        if(pCursor != null)
        {
            for (int i = 0; i < m_aoItemButtons.Count; ++i)
            {
                if (pCursor == m_aoItemButtons[i].m_oCursorTarget)
                {
                    m_oFocusItem = m_aoItemButtons[i].m_oItem;
                    if (m_oFocusItem != null)
                    {
                        SceneSingleton<GameCommon>.Instance.removeNewItem(m_oFocusItem.InstanceID);
                    }
                    // A click also calls exit, which clears m_aoItemButtons and so ends this loop.
                    if (CursorManager.TargetClicked == pCursor)
                    {
                        m_oClickedItemVisual = m_aoItemButtons[i];
                        exit();
                    }
                }
            }
        }

        if(GameUtils.cancelButton())
        {
            exit();
        }
    }

    public void exit()
    {
        gameObject.SetActive(false);
        // Destroy takes effect at the end of the frame, so childCount does not shrink while
        // looping. Every child of m_oItemsParent is removed, not only the listed buttons.
        for (int i = m_oItemsParent.childCount - 1; i >= 0; --i)
        {
            Destroy(m_oItemsParent.GetChild(i).gameObject);
        }
        m_aoItemButtons.Clear();
    }
}
