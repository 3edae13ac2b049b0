using System;
using UnityEngine;

#region TARGETING SCOPE.

/// <summary>
/// Class used to encpsulate a 'scope' to register an entity's target and the target's targeter.
/// </summary>
[System.Serializable]
public class TargetingScope
{
    #region VARIABLES.
    #region COMPONENTS.
    [SerializeField]
    private GameEntity m_oPerformer = null;
    [SerializeField]
    private GameEntity m_oTarget = null;
    [SerializeField]
    private GameEntity m_oPrevTargeted = null;
    [SerializeField]
    private GameEntity m_oPrevTargeter = null;
    #endregion
    #region CONDITIONS.    
    [SerializeField]
    private bool m_bDisposed = false;
    [SerializeField]
    private bool m_bToDispose = false;
    #endregion
    #endregion
    #region INIT METHODS.

    /// <summary>
    /// Encapsulates a targeting scope.
    /// </summary>
    /// <param name="performer">Entity targeting other entity.</param>
    /// <param name="target">Target of the targeting entity.</param>
    public TargetingScope(GameEntity performer, GameEntity target)
    {
        m_oPerformer = performer;
        m_oTarget = target ?? throw new ArgumentNullException(nameof(target));
        if (m_oPerformer != null)
        {
            // Swap with last one.
            m_oPrevTargeted = m_oPerformer.m_oLastTargeted;
            m_oPerformer.m_oLastTargeted = m_oTarget;
        }
        // Swap with last one.
        m_oPrevTargeter = m_oTarget.m_oLastTargeter;
        m_oTarget.m_oLastTargeter = m_oPerformer;
		m_bToDispose = true;
    }
    #endregion
    #region DISPOSE METHODS.
    /// <summary>
    /// Disposes elements in scope.
    /// </summary>
    public void Dispose()
    {
        if (m_bDisposed == false && m_bToDispose == true)
        {
            if (m_oPerformer != null)
            {
                m_oPerformer.m_oLastTargeted = m_oPrevTargeted;
            }
            m_oTarget.m_oLastTargeter = m_oPrevTargeter;
            m_bDisposed = true;
            m_bToDispose = false;
        }
    }
    #endregion
}
#endregion
