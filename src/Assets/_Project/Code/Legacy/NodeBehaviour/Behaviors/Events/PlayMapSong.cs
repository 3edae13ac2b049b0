/*
 * Timed event that runs the base play, then starts the map song.
 */
using UnityEngine;

public class PlayMapSong : TimedEvent 
{
    public override void play()
    {
		base.play();

		SceneSingleton<SoundManager>.Instance.playMapSong();
	}
}
