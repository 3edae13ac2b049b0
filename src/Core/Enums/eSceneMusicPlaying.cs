public enum eSceneMusicPlaying
{
    COMBAT
}
