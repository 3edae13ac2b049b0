/*
 * Generates the map part chosen in the inspector if the map manager allows it, then switches to
 * the generated or not-generated state. The first part calls generateMap(true). The second and
 * third parts both call generateNextMap and differ only in which can-generate check gates them. A
 * failed check leads to the not-generated state.
 */
using UnityEngine;

public class GenerateNewMapSequential : Behavior
{
	[SerializeField]
	private eMapPart m_eMapPartToCheck;
	[SerializeField]
	private State m_oOnMapGenerated = null;
	[SerializeField]
	private State m_oOnMapNotGenerated = null;
	
	public override void activate()
	{
		bool mapGenerated = false;
		if (m_eMapPartToCheck == eMapPart.First && StateMachineSingleton<MapManager>.Instance.canGenerateFirstMap())
		{
			StateMachineSingleton<MapManager>.Instance.generateMap(true);
			mapGenerated = true;
		}
		else if (m_eMapPartToCheck == eMapPart.Second && StateMachineSingleton<MapManager>.Instance.canGenerateSecondMap())
		{
			StateMachineSingleton<MapManager>.Instance.generateNextMap();
			mapGenerated = true;
		}
		else if (m_eMapPartToCheck == eMapPart.Third && StateMachineSingleton<MapManager>.Instance.canGenerateThirdMap())
		{
			StateMachineSingleton<MapManager>.Instance.generateNextMap();
			mapGenerated = true;
		}

		if (mapGenerated)
		{
			m_oOnMapGenerated.changeToMe(false);
		}
		else
		{
			m_oOnMapNotGenerated.changeToMe(false);
		}
	}

}
