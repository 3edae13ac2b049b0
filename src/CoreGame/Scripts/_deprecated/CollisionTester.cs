/*
 * Debug toggle that, on each press of the V key, switches every GameEntity between showing its
 * collision points and showing its character.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CollisionTester : MonoBehaviour
{
    /// <summary>
    /// Filled once in Start, so entities created later are not toggled.
    /// </summary>
    GameEntity[] aoEntities;
    bool bVisual;


    void Start()
    {
        aoEntities = FindObjectsByType< GameEntity >(FindObjectsSortMode.None);
    }


    void Update()
    {
        if (Input.GetKeyDown(KeyCode.V))
        {
            // On the first press collision points are shown and characters hidden; bVisual then
            // flips, so the next press reverses both.
            for (int i = 0; i < aoEntities.Length; i++)
            {
                // Entities without a rotator object skip this step but still have their character
                // toggled.
                if (aoEntities[i].m_oCollidable.m_oCollisionPointsParentRotator)
                {
                    aoEntities[i].m_oCollidable.m_oCollisionPointsParentRotator.gameObject.SetActive(!bVisual);
                }

                aoEntities[i].showCharacter(bVisual);

            }

            bVisual = !bVisual;
        }
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            GameObject[] aoObjects = FindAnyObjectByType<SubScene>().m_oSceneAssetsTransform.GetComponentsInChildren<GameObject>();

            for (int i = 0; i < aoObjects.Length; i++)
            {
                aoObjects[i].transform.position += new Vector3(0.0f,0.2f,0.0f);
            }
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            GameObject[] aoObjects = FindAnyObjectByType<SubScene>().m_oSceneAssetsTransform.GetComponentsInChildren<GameObject>();

            for (int i = 0; i < aoObjects.Length; i++)
            {
                aoObjects[i].transform.position -= new Vector3(0.0f, 0.2f, 0.0f);
            }
        }
    }
}
