/*
 * Timed event that runs the base play, then shows the weather manager's icons.
 */
using UnityEngine;

public class ShowWeatherIcon : TimedEvent 
{
    public override void play()
    {
		base.play();

		SceneSingleton<WeatherManager>.Instance.showIcons();
	}
}
