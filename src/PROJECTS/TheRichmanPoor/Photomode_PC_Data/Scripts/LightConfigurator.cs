/*
 * Holds the lighting setups for each time of day and switches the scene between them.
 * LightConfigurator reads the run's time of day and maps it to an index into m_aoLights. It
 * deactivates the previously chosen entry and calls activate on the new one. Activating an entry
 * turns on its GameObject, writes its ambient colours into RenderSettings, sets the lake
 * material's wave normal strength, applies the light values for the current weather, refreshes
 * emissive controllers and passes its Light to GameplayManager as the sun. After a switch,
 * TimeOfDayActivator components are re-evaluated so that time-dependent objects follow.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Sirenix.OdinInspector;

[System.Serializable]
public class LightConfiguration
{
	public string m_sName;
	public GameObject m_oGameObject;
	/// <summary>
	/// These base values are scaled by the matching weather entry's percentages. For example, an
	/// intensity of 2 with m_fLightPercent 0.5 gives a light intensity of 1.
	/// </summary>
	public float m_fBaseLightIntensity;
	public float m_fBaseLightShadowIntensity;

	/// <summary>
	/// In play mode the first entry whose weather matches the current weather is used. In the
	/// editor entry 0 is always used, so the list needs at least one entry there.
	/// </summary>
	public List<LightWeatherConfigurator> m_aoLightWeatherConfigurator = new List<LightWeatherConfigurator>();

	[System.Serializable]
	public class LightWeatherConfigurator
	{
		public eWeather m_eWeather;
		public float m_fLightPercent = 1;
		public float m_fShadowPercent = 1;
		public Color m_oLightColor = Color.white;

		public List<GameObject> m_aoLightPostProcessEffects = new List<GameObject>();
	}

	[ColorUsage(false,true)] public Color m_oSky;
	[ColorUsage(false,true)] public Color m_oEquator;
	[ColorUsage(false,true)] public Color m_oGround;

	public float m_fNormalStrengthShader = 1;
	public float m_fNormalStrengthWater;

	void activateThis()
	{
		deactivateAllButMe();
	}

	void deactivateAllButMe()
	{
		// Every configuration is cleared before this one is activated, so only one setup is on at
		// a time. Nothing happens if the scene has no LightConfigurator.
		LightConfigurator lightConfigurator = Object.FindAnyObjectByType<LightConfigurator>();
		if ( lightConfigurator != null )
		{
			lightConfigurator.deactivateAll();

			lightConfigurator.activateLight( this );
		}
	}

	public Light getLight()
	{
		// The search includes inactive children, so the Light is found even while this
		// configuration's GameObject is switched off.
		return m_oGameObject.GetComponentInChildren<Light>(includeInactive: true);
	}

	public void activate()
	{
		m_oGameObject.SetActive(true);

		RenderSettings.ambientSkyColor = m_oSky;
		RenderSettings.ambientEquatorColor = m_oEquator;
		RenderSettings.ambientGroundColor = m_oGround;
		setWaterShader();
		// Emissives are refreshed only after the weather values have been written to the light.
		setWeatherConfig();

		setEmissiveIntensity();

		GameplayManager.Instance.setSun(getLight());
	}

	public void deactivate()
	{
		m_oGameObject.SetActive(false);
	}

	void setWaterShader()
	{
		var lightConfigurator = Object.FindAnyObjectByType<LightConfigurator>();

		lightConfigurator.m_oWaterLakeMaterial.SetFloat("_Waves_Normal_Strength", m_fNormalStrengthWater);
	}

	public void setWeatherConfig()
	{
		if (Application.isPlaying)
		{
			for (int i = 0; i < m_aoLightWeatherConfigurator.Count; i++)
			{
				if (m_aoLightWeatherConfigurator[i].m_eWeather == WeatherManager.Instance.m_eWeather)
				{
					getLight().intensity = m_fBaseLightIntensity * m_aoLightWeatherConfigurator[i].m_fLightPercent;
					getLight().color = m_aoLightWeatherConfigurator[i].m_oLightColor;
					getLight().shadowStrength = m_fBaseLightShadowIntensity * m_aoLightWeatherConfigurator[i].m_fShadowPercent;
					activatePostProcess(m_aoLightWeatherConfigurator[i].m_aoLightPostProcessEffects);
					return;
				}
			}
		}
		else
		{
			// for editor
			{
				getLight().color = m_aoLightWeatherConfigurator[0].m_oLightColor;
				getLight().intensity = m_fBaseLightIntensity * m_aoLightWeatherConfigurator[0].m_fLightPercent;
				getLight().shadowStrength = m_fBaseLightShadowIntensity * m_aoLightWeatherConfigurator[0].m_fShadowPercent;
				activatePostProcess(m_aoLightWeatherConfigurator[0].m_aoLightPostProcessEffects);
			}
		}
	}

	void activatePostProcess(List<GameObject> objects)
	{
		// The effects of every weather entry are turned off, not just the previous entry's, so two
		// sets are never left active together. Only the given list is then enabled.
		for (int i = 0; i < m_aoLightWeatherConfigurator.Count; i++)
		{
			for (int j = 0; j < m_aoLightWeatherConfigurator[i].m_aoLightPostProcessEffects.Count; j++)
				m_aoLightWeatherConfigurator[i].m_aoLightPostProcessEffects[j].SetActive(false);
		}

		for (int i = 0; i < objects.Count; i++)
		{
			objects[i].SetActive(true);
		}
	}

	public void setEmissiveIntensity()
	{
		// sun light should affect the emissives immediatly.
		VisualEmissiveController[] visualEmissiveControllers = Object.FindObjectsByType<VisualEmissiveController>(FindObjectsSortMode.None);
		for (int i = 0; i < visualEmissiveControllers.Length; i++)
		{
			visualEmissiveControllers[i].applyEmissive();
		}
	}

	public void changeLightIntensity()
	{
		// This writes the unscaled base value and ignores the weather percentage that
		// setWeatherConfig applies.
		getLight().intensity = m_fBaseLightIntensity;
	}

	public void changeShadowIntensity()
	{
		getLight().shadowStrength = m_fBaseLightShadowIntensity;
	}
}

public class LightConfigurator : MonoBehaviour
{
	[SerializeReference] public List<LightConfiguration> m_aoLights = new List<LightConfiguration>();

	public TextMeshPro m_oLightName;

	/// <summary>
	/// Index into m_aoLights of the active setup, starting at 0. chooseLight deactivates this entry
	/// before it replaces it.
	/// </summary>
	int m_iCurrentLight;

	public Material m_oWaterLakeMaterial;

	public void initialize()
	{
		// All setups are switched off first so that only the chosen one ends up active. The name
		// label stays hidden during initialization.
		deactivateAll();

		chooseLight();

		if (m_oLightName != null)
			m_oLightName.gameObject.SetActive(false);

		TimeOfDayActivator.applyAll();
	}

	public void deactivateAll()
	{
		for (int i = 0; i < m_aoLights.Count; i++)
		{
			m_aoLights[i].deactivate();
		}
	}

	public void activateLight(LightConfiguration _oLight)
	{
		_oLight.activate();

		if (m_oLightName != null)
			m_oLightName.text = _oLight.m_sName;
	}

	public void updateLight()
	{
		chooseLight();

		setText();

		// After the switch, range UIs and time-of-day activators are refreshed to match the new
		// time.
		RangeUI[] rangeUIs = Object.FindObjectsByType<RangeUI>(FindObjectsSortMode.None);
		foreach (var rangeUI in rangeUIs)
		{
			rangeUI.setAlphaFromTime();
		}
		TimeOfDayActivator.applyAll();
	}

	private void setText()
	{
		if (m_oLightName != null)
		{
			m_oLightName.gameObject.SetActive(true);
			if (m_oLightName != null)
			{
				// An index beyond the list logs a warning instead of throwing.
				if (m_aoLights.Count > m_iCurrentLight)
					m_oLightName.text = m_aoLights[m_iCurrentLight].m_sName;
				else
					Deb.logWarning("Error in LightConfigurationTester");
			}
		}
	}

	public void chooseLight()
	{
		chooseLight( DataManager.SaveDataRun.m_eTimeOfDay );
	}

	private void chooseLight(eTimeOfDay _eTimeOfDay)
	{
		int current = 0;

		m_aoLights[m_iCurrentLight].deactivate();

		// The mapping is fixed: Morning is 0, Noon is 1, Evening is 2 and Night is 3. m_aoLights
		// must be ordered that way and hold four entries for Night to work. Any other value stays
		// at index 0.
		switch (_eTimeOfDay)
		{
			case eTimeOfDay.Morning:
				current = 0;
				break;
			case eTimeOfDay.Noon:
				current = 1;
				break;
			case eTimeOfDay.Evening:
				current = 2;
				break;
			case eTimeOfDay.Night:
				current = 3;
				break;
			case eTimeOfDay.Morning | eTimeOfDay.Noon:
				break;
		}

		m_iCurrentLight = current;

		activateLight(m_aoLights[current]);
	}
}
