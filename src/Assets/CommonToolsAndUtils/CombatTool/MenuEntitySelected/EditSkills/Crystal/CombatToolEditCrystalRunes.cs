/*
 * Declares CombatToolEditCrystalRunes, which adds nothing to the fields of
 * CombatToolEditCrystalCommon.
 */
using UnityEngine;

namespace Rift.CombatTool.MenuEntitySelected.EditSkills.Crystal
{
    public class CombatToolEditCrystalRunes: CombatToolEditCrystalCommon
    {
    }
}
