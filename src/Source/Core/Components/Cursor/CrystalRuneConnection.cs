/*
 * Tracks whether a rune connection between mirror items is filled and plays the configured event
 * object on equip, unequip or default. Each play method fires its events through HOCUtils before
 * updating the state. The set methods change the state without playing anything.
 */
using UnityEngine;

public class CrystalRuneConnection : MonoBehaviour
{
	/// <summary>
	/// Holds the enum's default value until a set or play method runs.
	/// </summary>
	private eCrystalConnectionState m_eState;
	[SerializeField] private MirrorOfNightItem m_oOwner;
	[SerializeField] private MirrorOfNightItem m_oComesFrom;
	[SerializeField] private GameObject m_oOnEquipEvent;
    [SerializeField] private GameObject m_oOnUnEquipEvent;
    [SerializeField] private GameObject m_oOnDefaultEvent;
	
    public GameObject OnEquipEvent { get
    {
        return m_oOnEquipEvent;
    }
    }
    public GameObject OnUnequipEvent { get
    {
        return m_oOnUnEquipEvent;
    }
    }

    public void setStateToFilled()
    {
        m_eState = eCrystalConnectionState.Filled;
    }
    
    
    public void setStateToUnfilled()
    {
        m_eState= eCrystalConnectionState.Unfilled;
    }
    
    public void playOnEquipEvents()
	{
		HOCUtils.playHOCEvents(m_oOnEquipEvent);
		m_eState = eCrystalConnectionState.Filled;
	}

	public void playOnUnequipEvents()
	{
		HOCUtils.playHOCEvents(m_oOnUnEquipEvent);
		m_eState = eCrystalConnectionState.Unfilled;
	}
	

	/// <summary>
	/// Like unequip, this leaves the connection Unfilled.
	/// </summary>
	public void playOnDefaultEvents()
	{
		HOCUtils.playHOCEvents(m_oOnDefaultEvent);
		m_eState = eCrystalConnectionState.Unfilled;
	}

	public eCrystalConnectionState State
	{
		get { return m_eState; }
	}

	public MirrorOfNightItem RuneComesFrom
	{
		get { return m_oComesFrom; }
	}
	public MirrorOfNightItem Owner
	{
		get { return m_oOwner; }
	}
}
