/*
 * Timed event that runs the base play, then plays the win sound, or the defeat sound when the
 * serialized flag is cleared.
 */
using UnityEngine;

public class PlayWinOrDefeatSound : TimedEvent 
{
	[SerializeField]
	private bool m_bWinOrDefeatSound = true;

    public override void play()
    {
		base.play();

		if(m_bWinOrDefeatSound)
		{
			SceneSingleton<SoundManager>.Instance.playWinSound();
		}
		else
		{
			SceneSingleton<SoundManager>.Instance.playDefeatSound();
		}
	}
}
