/*
 * Component holding one float value that other objects can read.
 */
using UnityEngine;

public class AddedFloat : MonoBehaviour
{
    public float value = 0f;
}
