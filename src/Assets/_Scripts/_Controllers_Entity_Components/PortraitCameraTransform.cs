/*
 * Component with no members; it attaches no data or behaviour of its own.
 */
using UnityEngine;

public class PortraitCameraTransform : MonoBehaviour
{
}
