/*
 * Component that carries one weather value, set in the inspector or by code.
 */
using UnityEngine;

public class WeatherInfo : MonoBehaviour
{
    public eWeather m_eWeather;
}
