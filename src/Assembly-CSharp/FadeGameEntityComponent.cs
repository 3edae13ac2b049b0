/*
 * Shows entities and their added followers, then fades their sprite alpha in or out over
 * m_fDuration seconds. play turns every entity and follower on and resets m_fFadeTime. If the
 * duration is zero, the final alpha is applied at once; otherwise the updateFade coroutine
 * advances m_fFadeTime by one frame's time per step and calls setAlpha with the clamped ratio.
 * setAlpha inverts that ratio when m_bTrueOrFalse is set, which turns the fade in into a fade out.
 */
using System.Collections;
using UnityEngine;

public class FadeGameEntityComponent : TimedEvent
{
	[SerializeReference]
	private IGameEntity m_oEntity;

	[SerializeField]
	private bool m_bDisabledOnDissapear;

	[SerializeField]
	private bool m_bTrueOrFalse;

	[SerializeField]
	private float m_fDuration;

	private float m_fFadeTime;

	private IEnumerator updateFade()
	{
		GameEntity[] aoEntities = m_oEntity.getGameEntities();
		while (m_fFadeTime < m_fDuration)
		{
			m_fFadeTime += Time.deltaTime;
			// For a 0.5 second fade, a 0.1 second frame gives alpha 0.2. Clamping keeps overshoot
			// such as 0.52 / 0.5 = 1.04 at 1.
			float fAlpha = Mathf.Clamp01(m_fFadeTime / m_fDuration);
			setAlpha(aoEntities, fAlpha);
			yield return null;
		}
		// At the end, when both conditions hold, every entity and follower is switched off and set
		// to full alpha.
		if (m_bDisabledOnDissapear && !m_bTrueOrFalse)
		{
			float _fAlpha = (m_bTrueOrFalse ? 0 : 1);
			for (int j = 0; j < aoEntities.Length; j++)
			{
				GameEntity oEntity = aoEntities[j];
				oEntity.gameObject.SetActive(value: false);
				oEntity.m_oVisual.setSpritesAlphaTo(_fAlpha);
				for (int i = 0; i < oEntity.m_aoCurrentFollowersAdded.Count; i++)
				{
					GameEntity oFollower = oEntity.m_aoCurrentFollowersAdded[i];
					oFollower.gameObject.SetActive(value: false);
					oFollower.m_oVisual.setSpritesAlphaTo(_fAlpha);
				}
			}
		}
	}

	public override void play()
	{
		base.play();
		m_fFadeTime = 0f;
		GameEntity[] aoEntities = m_oEntity.getGameEntities();
		for (int i = 0; i < aoEntities.Length; i++)
		{
			GameEntity oEntity = aoEntities[i];
			oEntity.gameObject.SetActive(value: true);
			for (int j = 0; j < oEntity.m_aoCurrentFollowersAdded.Count; j++)
			{
				oEntity.m_aoCurrentFollowersAdded[j].gameObject.SetActive(value: true);
			}
		}
		// A zero duration skips the coroutine and applies the end alpha right away, which is 1, or
		// 0 when inverted.
		if (m_fDuration == 0f)
		{
			setAlpha(aoEntities, 1f);
		}
		else
		{
			StartCoroutine(updateFade());
		}
	}

	private void setAlpha(GameEntity[] aoEntities, float _fAlpha)
	{
		if (m_bTrueOrFalse)
		{
			// When inverted, a ratio of 0.2 becomes alpha 0.8, so the sprites go from opaque to
			// invisible.
			_fAlpha = 1f - _fAlpha;
		}
		for (int i = 0; i < aoEntities.Length; i++)
		{
			GameEntity oEntity = aoEntities[i];
			oEntity.m_oVisual.setSpritesAlphaTo(_fAlpha);
			for (int j = 0; j < oEntity.m_aoCurrentFollowersAdded.Count; j++)
			{
				oEntity.m_aoCurrentFollowersAdded[j].m_oVisual.setSpritesAlphaTo(_fAlpha);
			}
		}
	}
}
