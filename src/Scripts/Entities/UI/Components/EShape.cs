/*
 * Holds the entity's shape and, on initialize, binds it to the entity and calculates it.
 */
using UnityEngine;
public class EShape : EComponent
{
	[SerializeReference]
	public Shape m_oShape;

	[System.NonSerialized]
	public bool m_bIsShapeValid = true;

	public override void initialize()
	{
		base.initialize();

		m_oShape.setGameEntity(GameEntity);
		m_oShape.calculateShape();
	}
}
