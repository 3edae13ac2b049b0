/*
 * True when the scene's WeatherManager reports the weather in m_eWeather. The text is the
 * lowercased enum name after "is ".
 */
using System;
using UnityEngine;

public class WeatherCondition : Condition
{
    public eWeather m_eWeather;

    public override bool isMet(ICondition iC = null)
    {
        return SceneSingleton<WeatherManager>.Instance.m_eWeather == m_eWeather;
    }
    public override string getConditionText()
    {
        return "is " + m_eWeather.ToString().ToLower();
    }

    public override object Clone()
    {
        return new WeatherCondition()
        {
            m_eWeather = m_eWeather,
        };
    }
}
