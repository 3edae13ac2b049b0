/*
 * Declares a MonoBehaviour with no members.
 */
using UnityEngine;

public class MapVisualGenerator : MonoBehaviour
{
}
