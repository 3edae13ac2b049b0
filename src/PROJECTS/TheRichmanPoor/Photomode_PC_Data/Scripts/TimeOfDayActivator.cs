/*
 * Turns a set of GameObjects on or off based on the saved time of day and, optionally, the current
 * weather. applyAll re-evaluates every such component found in the scene.
 */
using System.Collections.Generic;
using UnityEngine;

/**
* Simple modification according to time of day or Weather
* */
public class TimeOfDayActivator : MonoBehaviour
{
	/// <summary>
	/// When true, a match on either the time or the weather is enough; when false, both must match.
	/// The flag is ignored if the weather list is empty.
	/// </summary>
	public bool m_bOneOrTwoConditionsMet;
    public List<eWeather> m_aeWeathers = new List<eWeather>( new [] { eWeather.Clear, eWeather.Foggy, eWeather.Windy } );
    public eTimeOfDay m_aeTimes;
	public GameObject[] m_aoObjects;

	void enable()
	{
		Utils.activateAll( m_aoObjects, true );
	}

	void disable()
	{
		Utils.activateAll( m_aoObjects, false );
	}

    public void apply()
    {
        bool bActivate;

        if ( m_aeWeathers.Count > 0 )
        {
            if (m_bOneOrTwoConditionsMet)
                bActivate = Utils.contains( m_aeTimes, DataManager.SaveDataRun.m_eTimeOfDay ) || m_aeWeathers.Contains( WeatherManager.Instance.m_eWeather );
            else
                bActivate = Utils.contains( m_aeTimes, DataManager.SaveDataRun.m_eTimeOfDay ) && m_aeWeathers.Contains( WeatherManager.Instance.m_eWeather );
        }
        else
            bActivate = Utils.contains( m_aeTimes, DataManager.SaveDataRun.m_eTimeOfDay );

        Utils.activateAll(m_aoObjects, bActivate); 
    }

    public static void applyAll()
    {
        // FindObjectsByType is called without including inactive objects, so activators on
        // disabled GameObjects are not re-evaluated.
        TimeOfDayActivator[] activators = FindObjectsByType<TimeOfDayActivator>(FindObjectsSortMode.None);
        foreach (TimeOfDayActivator activator in activators)
        {
            activator.apply();
        }
    }
}
