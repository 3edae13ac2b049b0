/*
 * Makes the object wobble randomly around its starting position while its lights' intensity and
 * range pulse in step with it. apply records the start position and each light's intensity and
 * range, then draws a random oscillation. Update drives position, intensity and range from a
 * single curve value each frame and draws a new oscillation whenever a period ends. reset writes
 * the recorded intensity and range back.
 */
using UnityEngine;

/**
* A simple oscillation movement.
* */
public class LightTrembling : MonoBehaviour
{
	public Light[] m_aoLights = new Light[0];

	public Vector2 m_vDisplacement;
	public Vector2 m_vFrequency;
	public Vector2 m_vAddedIntensity;
	public Vector2 m_vAddedRange;

	Vector3 m_vInitialPosition;
	float[] m_afInitialIntensities;
	float[] m_afInitialRanges;

	/// <summary>
	/// The curve is sampled with the normalized time of the current period. Its output scales the
	/// displacement, the added intensity and the added range together.
	/// </summary>
	public AnimationCurve m_oDisplacement100OverTime100;

	// Current Oscillation
	float m_fCurrentDisplacement;
	float m_fCurrentPeriod;
	float m_fCurrentAddedIntensity;
	float m_fCurrentAddedRange;

	// Time Counting
	float m_fOscillationTimer;

	// Direction
	Vector3 m_vOscillationDirection;

	void Start()
	{
		apply();
	}

	public void reset()
	{
		// If apply has not run yet, the current values are captured first, so the restore that
		// follows simply writes them back.
		if ( Utils.isNullOrEmpty( m_afInitialIntensities ) )
		{
			apply();
		}

		for (int i = 0; i < m_aoLights.Length; i++)
		{
			m_aoLights[i].intensity = m_afInitialIntensities[i];
		}
		for (int i = 0; i < m_aoLights.Length; i++)
		{
			m_aoLights[i].range = m_afInitialRanges[i];
		}
	}

	public void apply()
	{
		m_vInitialPosition = transform.position;

		newOscillation();

		m_afInitialIntensities = new float[m_aoLights.Length];
		for (int i = 0; i < m_aoLights.Length; i++)
		{
			m_afInitialIntensities[i] = m_aoLights[i].intensity;
		}
		m_afInitialRanges = new float[m_aoLights.Length];
		for (int i = 0; i < m_aoLights.Length; i++)
		{
			m_afInitialRanges[i] = m_aoLights[i].range;
		}
	}

	void Update()
	{
		m_fOscillationTimer += Time.deltaTime;

		float fOscillationNormalized = m_fOscillationTimer / m_fCurrentPeriod;

		if (fOscillationNormalized > 1)
		{
			newOscillation();
			// The overshoot carries into the next period. For example, a period of 0.5 s and a
			// timer of 0.6 s give 1.2, so after a new period is drawn the timer starts at 0.2
			// times that new period.
			m_fOscillationTimer = (fOscillationNormalized - 1)*m_fCurrentPeriod;
		}

		float fAmount = m_oDisplacement100OverTime100.Evaluate(fOscillationNormalized);
		transform.position = m_vInitialPosition + fAmount * m_vOscillationDirection * m_fCurrentDisplacement;
 
		for (int i = 0; i < m_aoLights.Length; i++)
		{
			m_aoLights[i].intensity = m_afInitialIntensities[i] + m_fCurrentAddedIntensity * fAmount;
		}
		for (int i = 0; i < m_aoLights.Length; i++)
		{
			m_aoLights[i].range = m_afInitialRanges[i] + m_fCurrentAddedRange * fAmount;
		}
	}

	void newOscillation()
	{
		m_fCurrentDisplacement	= RandomUtils.range( m_vDisplacement );
		// A frequency in cycles per second becomes a period in seconds. For example, a frequency
		// of 2 gives 0.5 s.
		m_fCurrentPeriod		= 1f / RandomUtils.range( m_vFrequency );
		m_fCurrentAddedIntensity   = RandomUtils.range( m_vAddedIntensity );
		m_fCurrentAddedRange   = RandomUtils.range( m_vAddedRange );

		m_vOscillationDirection = RandomUtils.insideUnitSphere().normalized;
	}

	public void OnDrawGizmos()
	{
	}
}
