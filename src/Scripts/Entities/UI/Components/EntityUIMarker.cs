/*
 * Holds one public Transform and a public list of further Transforms, both serialized.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntityUIMarker : MonoBehaviour
{
    public Transform m_oScalator;
    public List<Transform> m_aoDontScalate = new List<Transform>();
}
