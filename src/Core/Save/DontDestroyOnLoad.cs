/*
 * Keeps the GameObject this component sits on alive across scene loads.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
    private void Awake()
    {
        Object.DontDestroyOnLoad(gameObject);
    }
}
