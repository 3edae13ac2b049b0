/*
 * Plays the intro cinematic group, handing it the next state, or goes straight to that state when
 * disabled. Skipping takes two steps: any key press shows the skip prompt, then holding a key
 * fills the load image over m_fTimeToSkip seconds. Releasing the key drains the fill at the same
 * rate. A full fill hides the prompt, changes to the next state and force-ends the current
 * cinematic.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateIntroCinematic : State
{
	[SerializeField]
	private State m_oNextState;
	[SerializeField]
	private bool m_bEnabled;
	[SerializeField]
	private float m_fTimeToSkip;
	private float m_fTime;
	[SerializeField]
	private GameObject m_oSkipGO;
	[SerializeField]
	private Image m_oLoadImage;

	public override void activate(bool _bActivateChildren = true)
	{
		base.activate(_bActivateChildren);

		m_oLoadImage.fillAmount = 0;
		m_oSkipGO.gameObject.SetActive(false);

		if (m_bEnabled)
		{
			SceneSingleton<CinematicManager>.Instance.play(m_oNextState, new IsInCinematicGroup(eCinematicGroup.Intro));
		}
		else{
			m_oNextState.changeToMe();
		}
	}

	public override void update()
	{
		base.update();

		SceneSingleton<CursorManager>.Instance.update();

		if(SceneSingleton<RewiredManager>.Instance.anyKeyPressed() && !m_oSkipGO.activeSelf)
		{
			GameUtils.setActive(m_oSkipGO, true, true, false);
		}

		// Until the prompt is visible, held keys add nothing toward the skip.
		if(!m_oSkipGO.activeSelf)
		{
			return;
		}

		if(SceneSingleton<RewiredManager>.Instance.anyKeyHeld())
		{
			m_fTime += Time.deltaTime;
			// Example: with m_fTimeToSkip 2 and 0.5 s held, fillAmount is 0.25. Min caps it at 1.
			m_oLoadImage.fillAmount = Mathf.Min(m_fTime / m_fTimeToSkip, 1);
			if(m_fTime >= m_fTimeToSkip)
			{
				m_oSkipGO.gameObject.SetActive(false);
				m_oNextState.changeToMe();
				SceneSingleton<CinematicManager>.Instance.getCurrentCinematic().forceEnd();
			}
		}
		else if (m_fTime > 0)
		{
			m_fTime -= Time.deltaTime;
			// Clamping at zero keeps repeated releases from building negative progress that later
			// holds would have to make up.
			if(m_fTime < 0){m_fTime = 0;}
			m_oLoadImage.fillAmount = Mathf.Min(m_fTime / m_fTimeToSkip, 1);
		}
	}
}
