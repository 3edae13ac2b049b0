using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// Attaches this MonoBehaviour to the level/prop prefab.
/// It will show/hide the configured obstacle when the current team matches the team that owns this builder.
/// Updates on turn change, enabling the build and hidden when it's not our team's turn.
/// </summary>
public class ObstacleLevel : MonoBehaviour
{
    private Team m_oOwnerTeam;
    public GameObject m_oObstacle;
    public bool m_bActiveIfEnemyTeam;

    /// <summary>
    /// Call right after the level object is created so we know which team owns the builder.
    /// </summary>
    public void initialize(Team _oEntityTeam)
    {
        m_oOwnerTeam = _oEntityTeam;
        updateObstacleState();
    }

    private void OnEnable()
    {
        updateObstacleState();
    }

    public void updateObstacleState(bool _bEndTurn = false)
    {
        if (m_oObstacle == null)
        {
            Deb.logWarning($"ObstacleLevel on '{name}' has no obstacle assigned.");
            return;
        }

        // Grab the current team from the combat system. If combat isn't ready, just skip without warnings.
        var lCombatManager = StateMachineSingleton<CombatManager>.Instance;
        if (lCombatManager == null)
            return;

        var lCurrentTeam = lCombatManager.getCurrentTeam();
        // Until initialize has run the owner is null, so OnEnable leaves the obstacle as it is.
        if (lCurrentTeam == null || m_oOwnerTeam == null)
            return;

        var bIsOurTurn = lCurrentTeam == m_oOwnerTeam;
        // With m_bActiveIfEnemyTeam false the obstacle is shown only on the owner's turn, and true
        // inverts that. A true _bEndTurn flips the result once more, so the state matches the turn
        // that comes next.
        var lActive = m_bActiveIfEnemyTeam ? !bIsOurTurn : bIsOurTurn; 
        lActive = _bEndTurn ? !lActive : lActive;
        m_oObstacle.SetActive(lActive);
    }
}
