/*
 * Counts, for each combination of arc, act and trigger event, how many times that event has been
 * recorded, keeping the counts in a serializable list. addArcTrigger records under the act
 * currently saved in the progression data and creates the entry on first use. The query methods
 * take the act as a parameter. Additions made through addArcTrigger reuse a matching entry instead
 * of adding a duplicate.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ArcTriggers
{
    [Serializable]
    public class ArcTrigger
    {
        public eArc m_eArc;
        public eActs m_eAct;
        public eArcTriggerEvent m_eEvent;
        public int m_iTimes;
    }

    public List<ArcTrigger> m_aoTriggers = new List<ArcTrigger>();

    private ArcTrigger find(eArc _eArc, eActs _eAct, eArcTriggerEvent _eEvent)
    {
        return m_aoTriggers.Find(t => t.m_eArc == _eArc && t.m_eAct == _eAct && t.m_eEvent == _eEvent);
    }

    public void addArcTrigger(eArc _eArc, eArcTriggerEvent _eEvent, int _iTimes = 1)
    {
        eActs l_eAct = DataManager.SaveDataProgression.m_eCurrentAct;
        ArcTrigger l_oTrigger = find(_eArc, l_eAct, _eEvent);
        if (l_oTrigger == null)
        {
            l_oTrigger = new ArcTrigger { m_eArc = _eArc, m_eAct = l_eAct, m_eEvent = _eEvent };
            m_aoTriggers.Add(l_oTrigger);
        }
        // _iTimes defaults to 1; a negative value lowers the count.
        l_oTrigger.m_iTimes += _iTimes;
    }

    public bool hasArcTriggered(eArc _eArc, eActs _eAct)
    {
        // An arc counts as triggered in an act if any of its events there has a count above zero.
        return m_aoTriggers.Exists(t => t.m_eArc == _eArc && t.m_eAct == _eAct && t.m_iTimes > 0);
    }

    public int getArcEventTriggeredTimes(eArc _eArc, eActs _eAct, eArcTriggerEvent _eEvent)
    {
        ArcTrigger l_oTrigger = find(_eArc, _eAct, _eEvent);
        // An event that was never recorded reports 0.
        return l_oTrigger != null ? l_oTrigger.m_iTimes : 0;
    }
}
