/*
 * Extends the item visual with an upgrade star driven by the item's inventory data, with equip and
 * unequip mouse-over objects exposed to other code, and with HOC events played for an equipment
 * target. While events are on, the star refreshes each time "item_visual_checked" fires.
 */
using UnityEngine;

public class EquipmentVisual : ItemVisual {
	[SerializeField]
	private GameObject m_oIconUpgraded = null;

	[SerializeField]
	private GameObject m_oOnMouseOverWithItemEquip = null;
	public GameObject OnMouseOverWithItemEquip {get {return m_oOnMouseOverWithItemEquip;}}
	[SerializeField]
	private GameObject m_oOnMouseOverWithItemUnequip = null;
	public GameObject OnMouseOverWithItemUnequip {get {return m_oOnMouseOverWithItemUnequip;}}

	[SerializeField]
	private GameObject m_oOnEquipmentTarget = null;
	
	//-------------------------------------------------------------------------------
	public void updateUpgradeIcon(){
		// Does nothing without an item, an instance ID or a star object; otherwise the star shows
		// when the inventory entry's upgrade is above 0, so upgrade 2 shows it and 0 or no entry
		// hides it.
		if(m_oItem != null && !Utils.isNullOrEmpty(m_oItem.InstanceID) && m_oIconUpgraded != null) {
			ItemData pItemData = SceneSingleton<GameCommon>.Instance.getItemDataFromInventory(m_oItem.InstanceID);
			bool showUpgradeStar = pItemData != null && pItemData.m_iUpgrade > 0;
			m_oIconUpgraded.SetActive(showUpgradeStar);
		}
	}
	//-------------------------------------------------------------------------------
	protected override void setEvents(bool _bActivateOrNot) {
		base.setEvents(_bActivateOrNot);
		if(_bActivateOrNot) {
			// The same method is added and removed, so turning events off detaches the listener
			// that turning them on attached.
			Singleton<EventManager>.Instance.StartListening("item_visual_checked", updateUpgradeIcon);
		} else {
			Singleton<EventManager>.Instance.StopListening("item_visual_checked", updateUpgradeIcon);
		}
	}

	//-------------------------------------------------------------------------------
	public void playOnEquipmentTargetHocEvents() {
		HOCUtils.playHOCEvents(m_oOnEquipmentTarget);
	}

	//-------------------------------------------------------------------------------
	public Equipment getEquipment() { return m_oItem as Equipment; }
	//-------------------------------------------------------------------------------
	public bool isOfType(emItem _eType) { return m_oItem.m_iType == _eType; }
	//-------------------------------------------------------------------------------
	public bool isTarget(CursorTarget _oTarget) { return m_oCursorTarget == _oTarget; }
}
