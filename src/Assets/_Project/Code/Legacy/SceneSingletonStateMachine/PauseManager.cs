/*
 * Tracks whether pausing is allowed and whether the game is paused, and performs the pause and
 * resume side effects. Pausing freezes time through Utils, pauses timers, resets cursor targets,
 * hides the pop-up and shows the pause screen. Resuming reverses these and returns the game state
 * to playing. The per-frame update never calls pauseGame itself; it only switches the game state
 * manager to its paused state.
 */
using UnityEngine;

public class PauseManager : StateMachineSingleton<PauseManager>
{
	/// <summary>
	/// Starts false, so pausing stays blocked until enablePause is called.
	/// </summary>
	private bool m_bCanGameBePaused;
	private bool m_bIsGamePaused;

	public void pauseGame()
	{
		Utils.pause();

		SceneSingleton<TimerManager>.Instance.pause();
		SceneSingleton<CursorManager>.Instance.resetTargets();

		SceneSingleton<PopUpManager>.Instance.hidePopUp();
		SceneSingleton<ManagementUI>.Instance.m_oPauseScreen.SetActive(true);

		m_bIsGamePaused = true;
	}

	public void unPauseGame()
	{
		Utils.unpause();

		StateMachineSingleton<GameStateManager>.Instance.toPlaying();

		SceneSingleton<TimerManager>.Instance.unpause();
		SceneSingleton<ManagementUI>.Instance.m_oPauseScreen.SetActive(false);
		
		m_bIsGamePaused = false;
	}

	public override void update()
	{
		base.update();

		// A press needs pausing enabled, the playing state and a hidden pause screen. The screen
		// check in canPause stops a second request while the screen is already up.
		if (GameUtils.pauseButton() && canPause() && StateMachineSingleton<GameStateManager>.Instance.isPlaying)
		{
			StateMachineSingleton<GameStateManager>.Instance.m_oPausedState.changeToMe();
		}
	}

	public void enablePause()
	{
		m_bCanGameBePaused = true;
	}

	public void disablePause()
	{
		m_bCanGameBePaused = false;
	}

	public bool canPause()
	{
		return m_bCanGameBePaused && !SceneSingleton<ManagementUI>.Instance.m_oPauseScreen.activeSelf;
	}

	public bool isGamePaused()
	{
		return m_bIsGamePaused;
	}
}
