/*
 * MonoBehaviour holding one TextMeshPro reference for an order number.
 */
using UnityEngine;
using TMPro;

public class UIOrder : MonoBehaviour {

    public TextMeshPro m_oOrderNumber;
}
