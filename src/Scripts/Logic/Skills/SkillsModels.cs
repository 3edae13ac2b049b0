/*
 * Groups the enumerations skills use for spawn location, target direction, orientation, parent
 * transform and height. In eLocation no member has the value 2, because COLLISION_POINT is fixed
 * to 3 and the entries after it continue from there.
 */
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using static SkillEventActivate;
using static SkillEventAffect;

public class SkillsEnums
{
    [Serializable]
    public enum eLocation { ENTITY_BASE, ENTITY_EDGE_POINT_FROM_DIRECTION, COLLISION_POINT = 3, CURSOR, ENTITY_HALF_CHARACTER_HEIGHT, ENTITY_MAX_CHARACTER_HEIGHT }
    public enum eTargetDirection { LEFT, DOWN, RIGHT, UP, DESTINY, FACING, FACING_REVERSE, DESTINY_REVERSE }
    public enum eOrientation { ZERO, TARGET_DIRECTION }
    public enum eParentTransform { LOCAL, WORLD, CUSTOM, TRACE }

    [Serializable]
    public enum eHeight { FLOOR, LOW_OBSTACLE, SIGHT, HIGHER }

}
