/*
 * Timed event that runs the base play, then starts the main menu song.
 */
using UnityEngine;

public class PlayMainMenuSong : TimedEvent 
{
    public override void play()
    {
		base.play();

		SceneSingleton<SoundManager>.Instance.playMainMenuSong();
	}
}
