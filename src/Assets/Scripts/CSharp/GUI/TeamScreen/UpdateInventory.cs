/*
 * An empty MonoBehaviour component with no fields or behaviour.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class UpdateInventory : MonoBehaviour
{
}
