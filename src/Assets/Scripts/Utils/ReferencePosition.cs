/*
 * Resolves a world position from an inspector-chosen source: a Transform, the first entity of an
 * IGameEntity component, or the combat crystal.
 */
using UnityEngine;

[System.Serializable]
public struct ReferencePosition
{
	public enum ePosition
	{
		Reference,
		Crystal,
		GameEntity
	}

	[SerializeField] private ePosition m_ePositionType;

	[SerializeField] private Transform m_oPosition;

	[SerializeField] private MonoBehaviour m_oEntity;

	/// <summary>
	/// Devuelve la posición en función del tipo seleccionado.
	/// </summary>
	public Vector3 getPosition()
	{
		if (m_ePositionType == ePosition.Reference)
			return m_oPosition.position;

		if (m_ePositionType == ePosition.GameEntity)
		{
			if (m_oEntity is IGameEntity gameEntity)
				return gameEntity.getGameEntities()[0].transform.position;

			// A null or non-IGameEntity component logs a warning and yields the origin.
			Deb.logWarning("m_oEntity does not implement IGameEntity or is null.");
			return Vector3.zero;
		}

		// Crystal, and any other value, falls through to the combat manager's crystal.
		return StateMachineSingleton<CombatManager>.Instance.getCrystal().transform.position;
	}
	public ePosition PositionType => m_ePositionType;
}
