/*
 * Extends an equipment visual with three inspector-set objects that other code reads through
 * read-only properties.
 */
using UnityEngine;

public class InventoryItemVisual : EquipmentVisual {
	[SerializeField]
	private GameObject m_oOnResetMouseOverWithItem = null;
	public GameObject OnResetMouseOverWithItem {get {return m_oOnResetMouseOverWithItem;}}

	[SerializeField]
	private GameObject m_oOnAvailableToCharacter = null;
	public GameObject OnAvailableToCharacter {get {return m_oOnAvailableToCharacter;}}
	
	[SerializeField]
	private GameObject m_oOnUnavailableToCharacter = null;
	public GameObject OnUnavailableToCharacter {get {return m_oOnUnavailableToCharacter;}}
}
