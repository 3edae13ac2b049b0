/*
 * debugEndRunScreen hides the listed objects and switches to this object's own State; deactivating
 * this behavior sets the same objects active again.
 */
using UnityEngine;

public class DebugEndRun : Behavior
{

	[SerializeField] GameObject[] m_aoObjectsToDeactivate;

	public override void deactivate()
	{
		base.deactivate();

		foreach(GameObject oGO in m_aoObjectsToDeactivate)
		{
			oGO.SetActive(true);
		}
	}

	private void debugEndRunScreen()
	{
		foreach(GameObject oGO in m_aoObjectsToDeactivate)
		{
			oGO.SetActive(false);
		}
		GetComponent<State>().changeToMe();
	}

}
