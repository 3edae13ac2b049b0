/*
 * Compares the scene named by a node info asset with the most recently loaded scene. m_bIsValid
 * chooses whether the condition is met when the names match or when they differ.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class IsInScene : Condition
{
    [SerializeField]
    private NodeInfoSO m_oInfo;
    [SerializeField]
    private bool m_bIsValid;
    public override bool isMet(ICondition iC = null)
    {
        // GetSceneAt(sceneCount - 1) is the last scene in the loaded list, so when scenes are
        // loaded additively only the newest one is compared.
        bool bCondition = m_oInfo.getSceneName() == SceneManager.GetSceneAt(SceneManager.sceneCount - 1).name;
        return m_bIsValid == bCondition;
    }

    public override object Clone()
    {
        var oReturn = new IsInScene();
        oReturn.m_oInfo = m_oInfo;
        oReturn.m_bIsValid = m_bIsValid;
        return oReturn;
    }
}
