/*
 * Declares another empty component, with no members or behaviour at all.
 */
using UnityEngine;

public class CombatToolEditCrystalSpecificSkillsUI : MonoBehaviour
{
}
