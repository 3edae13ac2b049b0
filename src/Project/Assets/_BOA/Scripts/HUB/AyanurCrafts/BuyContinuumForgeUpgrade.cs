/*
 * Holds two Inspector-assigned cursor targets; its update adds nothing beyond the base Behavior
 * update.
 */
using UnityEngine;

//--------------------------------------------------------------
public class BuyContinuumForgeUpgrade : Behavior
{
	/// <summary>
	/// Both fields stay null until set in the Inspector.
	/// </summary>
	[SerializeField] private CursorTarget m_oAcceptBuy	= null;
	[SerializeField] private CursorTarget m_oCancelBuy	= null;
	
	//--------------------------------------------------------------
	public override void	update()
	{
		base.update();
	}
}
