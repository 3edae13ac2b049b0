/*
 * Tracks kill-count achievements. Each kill is added to the run save data when one exists. Then
 * every configured goal whose entity ID matches the killed entity is checked against the
 * progression kill count, and a goal that is reached is marked unlocked. Unlocks live only in a
 * list held by this object and are looked up by achievement ID.
 */
using System;
using System.Collections.Generic;

public class AchievementsManager : StateMachineSingleton<AchievementsManager>
{
    [Serializable]
    public class KillAchievement
    {
        public string m_sAchievementID;
        public string m_sEntityID;
        public int m_iKills = 1;
    }

    public List<KillAchievement> m_aoKillAchievements = new List<KillAchievement>();
    private readonly List<string> m_asUnlocked = new List<string>();

    public bool isUnlocked(string _sAchievementID)
    {
        return m_asUnlocked.Contains(_sAchievementID);
    }

    public void enemyKilled(GameEntity _oEntity)
    {
        if (_oEntity == null)
        {
            return;
        }
        if (DataManager.SaveDataRun != null)
        {
            DataManager.SaveDataRun.addEnemyKilled(_oEntity);
        }
        for (int i = 0; i < m_aoKillAchievements.Count; ++i)
        {
            KillAchievement l_oAchievement = m_aoKillAchievements[i];
            // Uses the progression count, called with its second argument true, and not the run
            // count. An achievement that is already unlocked is skipped, so its ID is never added
            // twice.
            if (l_oAchievement.m_sEntityID == _oEntity.ID && !isUnlocked(l_oAchievement.m_sAchievementID)
                && DataManager.SaveDataProgression.getNumberOfEnemyKilled(_oEntity, true) >= l_oAchievement.m_iKills)
            {
                m_asUnlocked.Add(l_oAchievement.m_sAchievementID);
            }
        }
    }
}
