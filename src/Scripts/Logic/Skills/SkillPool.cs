/*
 * Extends pool filling so that only objects newly created by the base fill get their Skill bound
 * to this pool's performer and owner. A snapshot taken before filling identifies those objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillPool : Pool
{
    public GameEntity m_oOwner;
    public GameEntity m_oPerformer;
    public override void fillPool()
    {
        List<PooledObject> aoTmpPool = new List<PooledObject>();

        aoTmpPool.AddRange(m_aoPool);
        base.fillPool();

        for (int i = 0; i < m_aoPool.Count; i++)
        {
            if (!aoTmpPool.Contains(m_aoPool[i]))
            {
                m_aoPool[i].GetComponent<Skill>().setSkillOwner(m_oPerformer, m_oOwner, true);
            }
        }
    }
}
