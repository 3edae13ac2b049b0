/*
 * Holds the two transforms a pop-up uses for its main and extra information.
 */
using UnityEngine;

public class PopUpFather : MonoBehaviour
{
	public Transform m_oMainInfoTransform;
	public Transform m_oExtraInfoTransform;
}
