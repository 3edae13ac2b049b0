/// <summary>
/// Music playing states, from COMBAT zero through NONE six.
/// </summary>
public enum eSceneMusicPlaying
{
    COMBAT,
    BOSS,
    SCENE,
    MAP,
    CAMPFIRE,
    MAIN_MENU,
    NONE
}
