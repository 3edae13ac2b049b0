/// <summary>
/// Four weather kinds, from Clear zero through Windy three.
/// </summary>
public enum eWeather
{
    Clear,
    Foggy,
    Rainy,
    Windy
}
