/// <summary>
/// gem class in GameData
/// </summary>
public class Gem : Item
{
	public eJewel m_eGem;
	public Gem()
	{
	}
}
