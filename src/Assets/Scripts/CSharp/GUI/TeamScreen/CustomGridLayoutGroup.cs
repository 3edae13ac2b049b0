/*
 * Subclass of Unity's grid layout group that adds no members or behaviour.
 */
using UnityEngine.UI;

public class CustomGridLayoutGroup : GridLayoutGroup
{
}
