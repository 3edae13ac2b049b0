/*
 * On wake, points the Canvas on this object at the gameplay manager's management camera, so a
 * Canvas component must be present.
 */
using UnityEngine;

public class SetCanvasCamera : MonoBehaviour
{
    void Awake()
    {
        GetComponent<Canvas>().worldCamera = SceneSingleton<GameplayManager>.Instance.m_oManagementCamera;
    }
}
