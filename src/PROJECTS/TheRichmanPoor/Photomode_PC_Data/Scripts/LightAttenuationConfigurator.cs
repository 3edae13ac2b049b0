/*
 * Builds a one-row float texture from an animation curve and publishes it, along with the chosen
 * attenuation mode, as global shader values. OnEnable first creates the texture (only in a curve
 * mode with a curve assigned) and then sets the globals. OnDisable and OnDestroy destroy the
 * texture and set the use flag back to 0. The mode integer is published even when no texture
 * exists, but the use flag is raised only when one does.
 */
using UnityEngine;

/**
 * Set parameters for the light attenuation texture.
* */
public class LightAttenuationConfigurator : MonoBehaviour
{
	/// <summary>
	/// Cast to int and sent as _LightAttenuationMode, so the declaration order fixes the values:
	/// Original 0, Curve 1, CurveBySquareDistance 2.
	/// </summary>
	private enum AttenuationType
	{
		Original,
		Curve,
		CurveBySquareDistance,
	}

	[SerializeField] private AttenuationType m_eAttenuationType;
	[SerializeField] private AnimationCurve m_oLightAttenuationCurve;
	[SerializeField] private float m_fMaxLightIntensity = 1.0f;
	[SerializeField] private int m_iLightAttenuationTextureWidth = 64;
	[SerializeField] private bool m_bInfiniteIntensityAtDistanceZero;
	[SerializeField] private bool m_bIsBeforeSquareDistanceDivision;

	Texture2D m_oLightAttenuationTexture;

	bool UseLightAttenuationCurve => m_eAttenuationType != AttenuationType.Original;

	private void OnEnable()
	{
		tryInitializeAttenuationTexture();
		applyAttenuationTexture();
	}

	private void OnDisable()
	{
		destroyAttenuationTexture();
	}

	private void OnDestroy()
	{
		destroyAttenuationTexture();
	}

	private void tryInitializeAttenuationTexture()
	{
		// OnDisable clears the field, so each enable rebuilds the texture from the current
		// settings.
		if ( UseLightAttenuationCurve && (m_oLightAttenuationCurve != null) && m_oLightAttenuationTexture == null )
		{
			m_oLightAttenuationTexture = new Texture2D(m_iLightAttenuationTextureWidth, 1, UnityEngine.Experimental.Rendering.GraphicsFormatUtility.GetGraphicsFormat(RenderTextureFormat.RFloat, false), UnityEngine.Experimental.Rendering.TextureCreationFlags.DontInitializePixels | UnityEngine.Experimental.Rendering.TextureCreationFlags.DontUploadUponCreate);
			m_oLightAttenuationTexture.hideFlags = HideFlags.HideAndDontSave;
			m_oLightAttenuationTexture.LoadRawTextureData(getLightAttenuationTextureDataFromCurve());
			// Passing true as the second argument drops the CPU copy, so the texels cannot be read
			// back afterwards.
			m_oLightAttenuationTexture.Apply(true, true);
		}
	}

	private float[] getLightAttenuationDataFromCurve()
	{
		float[] aDistanceDivisionCurveData = new float[m_iLightAttenuationTextureWidth];

		for (int iWidthIndex = 0; iWidthIndex < m_iLightAttenuationTextureWidth; iWidthIndex++)
		{
			// Maps texels onto 0..1 across the curve; with width 64, index 63 gives 1.0 and index
			// 32 gives about 0.508.
			float fNormalizedWidthIndex = (float)iWidthIndex / (m_iLightAttenuationTextureWidth - 1);

			float fSquareDistance;
			// The multiplier is t² only in CurveBySquareDistance without the before-division flag;
			// t = 0.5 scales the curve value by 0.25.
			if ( m_eAttenuationType != AttenuationType.CurveBySquareDistance || m_bIsBeforeSquareDistanceDivision )
				fSquareDistance = 1;
			else
			{
				fSquareDistance = fNormalizedWidthIndex * fNormalizedWidthIndex;
			}

			// Pins the first texel to 1 rather than the scaled curve value.
			if ( m_eAttenuationType == AttenuationType.CurveBySquareDistance && m_bInfiniteIntensityAtDistanceZero && iWidthIndex == 0 )
				aDistanceDivisionCurveData[iWidthIndex] = 1;
			else
				aDistanceDivisionCurveData[iWidthIndex] = m_fMaxLightIntensity * m_oLightAttenuationCurve.Evaluate(fNormalizedWidthIndex) * fSquareDistance;
		}

		return aDistanceDivisionCurveData;
	}

	private byte[] getLightAttenuationTextureDataFromCurve()
	{
		float[] aDistanceDivisionCurveData = getLightAttenuationDataFromCurve();

		// Convert the float data to bytes.
		byte[] aDistanceDivisionCurveDataByteArray = new byte[m_iLightAttenuationTextureWidth * sizeof(float)];
		// Copies raw float bytes in native order, 4 per texel, matching the single-channel RFloat
		// layout; width 64 gives 256 bytes.
		System.Buffer.BlockCopy(aDistanceDivisionCurveData, 0, aDistanceDivisionCurveDataByteArray, 0, m_iLightAttenuationTextureWidth * sizeof(float));
		return aDistanceDivisionCurveDataByteArray;
	}

	private void destroyAttenuationTexture()
	{
		Destroy( m_oLightAttenuationTexture );
		m_oLightAttenuationTexture = null;

		// Invalidate texture setting.
		Shader.SetGlobalInteger("_UseLightAttenuationTexture", 0);
	}

	private void applyAttenuationTexture()
	{
		// Set the parameters
		{
			Shader.SetGlobalInteger("_LightAttenuationMode", (int)m_eAttenuationType);

			// The Unity object test is false for both null and destroyed textures.
			if ( UseLightAttenuationCurve && m_oLightAttenuationTexture )
			{
				Shader.SetGlobalTexture( "_LightAttenuationTexture", m_oLightAttenuationTexture );
				Shader.SetGlobalInteger("_UseLightAttenuationTexture", 1);
			}
		}
	}
}
