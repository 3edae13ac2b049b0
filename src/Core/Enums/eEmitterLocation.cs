/// <summary>
/// One emitter location, HalfCharacterHeight, which equals 0.
/// </summary>
public enum eEmitterLocation
{
    HalfCharacterHeight
}
