/*
 * Static helpers for cinematic events. They reposition the party or a single entity onto the
 * navmesh, fade sprite alpha by elapsed time, turn one entity toward another, and resolve which
 * entities an event targets. The valid-position helpers feed repositionTargetTo. The GameObject
 * overload of getEntities converts its input before delegating.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CinematicEventUtils
{
    public static void repositionTargetTo(GameEntity _oEntity, Vector2 _vPosition)
    {
        // A null entity means the whole party, which is moved through team 0's shared parent.
        bool bIsPartyEntity = (_oEntity == null);
        float fTargetY = bIsPartyEntity ? StateMachineSingleton<CombatManager>.Instance.m_aoTeams[0].m_oEntitiesParent.position.y
            : _oEntity.transform.position.y;

        Vector3 vPositionToMoveTo = bIsPartyEntity ? getPartyValidPosition(_vPosition)
            : getEntityValidPosition(_oEntity, _vPosition);

        // The navmesh result is a Vector2 that becomes a Vector3 with z set to 0, and its y is
        // then replaced by the target's current height. For example, a result of (4, 7) with
        // parent y 1.5 gives (4, 1.5, 0).
        vPositionToMoveTo.y = fTargetY;

        if (bIsPartyEntity)
        {
            StateMachineSingleton<CombatManager>.Instance.m_aoTeams[0].m_oEntitiesParent.position = vPositionToMoveTo;

            GameEntity[] aoPartyMembers = StateMachineSingleton<CombatManager>.Instance.m_aoTeams[0].m_aoMembers.ToArray();
            // After the parent moves, each member is placed back at its formation position.
            for (int i = 0; i < aoPartyMembers.Length; i++)
            {
                GameEntity oMember = aoPartyMembers[i];
                oMember.setPosition(oMember.m_oCharacter.m_vFormationPosition, true, true);
            }
        }
        else
        {
            _oEntity.transform.position = vPositionToMoveTo;
        }
    }

    public static Vector2 getPartyValidPosition(Vector2 _vTargetPosition)
    {
        // The party passes a fixed 3 where the entity version passes the entity's radius. The
        // navmesh search range is 20 in both versions.
        SceneSingleton<PathfindingManager>.Instance.getAgent(3f, true);
        return GameUtils.getPositionInNavmesh(_vTargetPosition, 20f, null);
    }

    public static Vector2 getEntityValidPosition(GameEntity _oEntity, Vector2 _vTargetPosition)
    {
        SceneSingleton<PathfindingManager>.Instance.getAgent(_oEntity.getRadius(false), true);
        return GameUtils.getPositionInNavmesh(_vTargetPosition, 20f, null);
    }

    public static void updateFade(GameEntity _oEntity, float _fTimePassed, float _fDuration, bool _bToShow)
    {
        // Alpha is elapsed time over duration, clamped to 0..1, or 1 when the duration is 0.
        // _bToShow inverts it: 0.5 of 2 gives 0.25, or 0.75 when showing.
        float fAlpha = _fDuration != 0 ? Mathf.Clamp01(_fTimePassed / _fDuration) : 1.0f;

        if (_bToShow)
        {
            fAlpha = 1.0f - fAlpha;
        }

        _oEntity.m_oVisual.setSpritesAlphaTo(fAlpha);
    }

    public static void updateFade(List<GameEntity> _aoEntities, float _fTimePassed, float _fDuration, bool _bToShow)
    {
        float fAlpha = _fDuration != 0 ? Mathf.Clamp01(_fTimePassed / _fDuration) : 1.0f;

        if (_bToShow)
        {
            fAlpha = 1.0f - fAlpha;
        }

        for (int i = 0; i < _aoEntities.Count; i++)
        {
            _aoEntities[i].m_oVisual.setSpritesAlphaTo(fAlpha);
        }
    }

    public static void faceToEntity(GameEntity oEntity, GameEntity oEntityToFaceTo)
    {
        if (oEntity != oEntityToFaceTo)
        {
            // When the X positions are about equal, the entity copies the target's facing.
            // Otherwise it faces right when the target lies to its right; for example, an entity
            // at x 2 and a target at x 5 gives right.
            bool bSameX = Utils.approximately(Utils.posX(oEntityToFaceTo), Utils.posX(oEntity));
            bool bToRight = bSameX ? oEntityToFaceTo.m_oVisual.m_bFaceRightOrLeft : Utils.posX(oEntityToFaceTo) > Utils.posX(oEntity);
            GameUtils.setFacing(oEntity, bToRight, true);
        }
    }

    public static GameEntity[] getEntities(CinematicEvent.Event.eTarget _eTarget, IEnumerable<GameObject> _aoEntities, bool _bIncludeFollowers, bool _bIncludeCrystal)
    {
        return getEntities(_eTarget, convertGameObjectsToGameEntities(_aoEntities), _bIncludeFollowers, _bIncludeCrystal);
    }

    public static GameEntity[] getEntities(CinematicEvent.Event.eTarget _eTarget, IEnumerable<GameEntity> _aoEntities, bool _bIncludeFollowers, bool _bIncludeCrystal)
    {
        List<GameEntity> aoEntities = new List<GameEntity>();

        // Only Party uses the follower and crystal flags, and it starts from getAllAlliesAlive.
        // Allies and Enemies take the combat manager's full lists, Custom copies the given
        // entities, and any other value yields an empty array.
        switch (_eTarget)
        {
            case CinematicEvent.Event.eTarget.Party:
                aoEntities.AddRange(GameUtils.getEntitiesInParty(StateMachineSingleton<CombatManager>.Instance.getAllAlliesAlive(), _bIncludeFollowers, _bIncludeCrystal));
                break;
            case CinematicEvent.Event.eTarget.Allies:
                aoEntities.AddRange(StateMachineSingleton<CombatManager>.Instance.getAllAllies());
                break;

            case CinematicEvent.Event.eTarget.Enemies:
                aoEntities.AddRange(StateMachineSingleton<CombatManager>.Instance.getAllEnemies());
                break;

            case CinematicEvent.Event.eTarget.Custom:
                aoEntities.AddRange(_aoEntities);
                break;
        }
        return aoEntities.ToArray();
    }

    private static List<GameEntity> convertGameObjectsToGameEntities(IEnumerable<GameObject> _aoEntitiesObject)
    {
        // Null input gives an empty list, so the GameObject overload always hands Custom a list.
        // Null objects and objects without a GameEntity are skipped.
        if (_aoEntitiesObject == null) 
            return new List<GameEntity>();

        List<GameEntity> aoEntities = new List<GameEntity>();
        foreach (GameObject oEntityObject in _aoEntitiesObject)
        {
            if (oEntityObject == null || oEntityObject.GetComponent<GameEntity>() == null)
            {
                continue;
            }

            aoEntities.Add(oEntityObject.GetComponent<GameEntity>());
        }
        return aoEntities;
    }
}
