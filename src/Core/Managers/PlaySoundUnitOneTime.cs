/*
 * Plays only the first time; later plays do nothing until m_bPlaySFX is set true again.
 */
using System;

public class PlaySoundUnitOneTime : PlaySoundUnit
{
    [NonSerialized] public bool m_bPlaySFX = true;

    public override void play()
    {
        if (!m_bPlaySFX)
        {
            return;
        }
        m_bPlaySFX = false;
        base.play();
    }
}
