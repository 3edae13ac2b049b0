using UnityEngine;


/// <summary>
/// Interface class for map prefabs. This will allow us to have pretty map sections that we can design in the Unity editor to break up the monotony of the same-y looking maps that are 
/// uniformly procedurally generated! 
/// </summary>
public class MapAsset : MonoBehaviour
{
	public Transform m_oSpritesTransform = null;
	public eBiome m_oBiome;

	public bool m_bAllowReposition = false;

	/**
	 * @brief Set the biome material to the polygons
	 */
	public void setBiome()
	{
		var oPolygons = this.GetComponentsInChildren<PolygonCollider2D>(true);
		foreach (var oPoly in oPolygons)
			oPoly.sharedMaterial = StateMachineSingleton<MapManager>.Instance.getMaterial(m_oBiome);
	}
}
