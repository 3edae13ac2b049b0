/*
 * Extension helpers for lists of TeamScreenCharacter that look up entries by a GameEntity. Plain
 * lookups compare the Entity reference, while leader and follower lookups compare InstanceID
 * through the saved follower lists. Each helper scans in list order and returns the first match,
 * or null or -1 when none is found.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class TeamScreenCharacterExtension
{
	/// <summary>
	/// Copies each wrapper's Entity in list order, keeping null Entities, so the result has the
	/// same count as the input.
	/// </summary>
	public static List<GameEntity> getGameEntities(this List<TeamScreenCharacter> _aoList)
	{
		List<GameEntity> list = new List<GameEntity>();
		using (List<TeamScreenCharacter>.Enumerator enumerator = _aoList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				TeamScreenCharacter teamScreenCharacter = enumerator.Current;
				list.Add(teamScreenCharacter.Entity);
			}
		}
		return list;
	}

	public static TeamScreenCharacter getCharacter(this List<TeamScreenCharacter> _aoList, GameEntity _oEntity)
	{
		foreach (TeamScreenCharacter teamScreenCharacter in _aoList)
		{
			if (teamScreenCharacter.Entity == _oEntity)
			{
				return teamScreenCharacter;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first list member whose saved followers include an entry with the same
	/// InstanceID as the given entity.
	/// </summary>
	public static TeamScreenCharacter getLeader(this List<TeamScreenCharacter> _aoList, GameEntity _oEntity)
	{
		foreach (TeamScreenCharacter teamScreenCharacter in _aoList)
		{
			for (int i = 0; i < teamScreenCharacter.Entity.m_oCharacter.m_aoSavedFollowers.Count; i++)
			{
				if (teamScreenCharacter.Entity.m_oCharacter.m_aoSavedFollowers[i].InstanceID == _oEntity.InstanceID)
				{
					return teamScreenCharacter;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Walks the given entity's saved followers in order and returns the list member matching the
	/// earliest follower present, so follower order decides the result.
	/// </summary>
	public static TeamScreenCharacter getFollower(this List<TeamScreenCharacter> _aoList, GameEntity _oEntity)
	{
		for (int i = 0; i < _oEntity.m_oCharacter.m_aoSavedFollowers.Count; i++)
		{
			string instanceID = _oEntity.m_oCharacter.m_aoSavedFollowers[i].InstanceID;
			foreach (TeamScreenCharacter teamScreenCharacter in _aoList)
			{
				if (teamScreenCharacter.Entity.InstanceID == instanceID)
				{
					return teamScreenCharacter;
				}
			}
		}
		return null;
	}

	public static int indexOf(this List<TeamScreenCharacter> _oList, GameEntity _oEntity)
	{
		for (int i = 0; i < _oList.Count; i++)
		{
			if (_oList[i].Entity == _oEntity)
			{
				return i;
			}
		}
		return -1;
	}

	public static bool contains(this List<TeamScreenCharacter> _aoList, GameEntity _oEntity)
	{
		foreach (TeamScreenCharacter teamScreenCharacter in _aoList)
		{
			if (teamScreenCharacter.Entity == _oEntity)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A wrapper with no Entity counts the same as a missing wrapper.
	/// </summary>
	public static bool isNull(this TeamScreenCharacter _o1)
	{
		return _o1 == null || _o1.Entity == null;
	}
}
