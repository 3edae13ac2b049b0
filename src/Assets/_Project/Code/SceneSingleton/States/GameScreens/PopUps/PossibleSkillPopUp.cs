/*
 * Holds a single public Skill reference on a GameObject and has no behaviour of its own.
 */
using UnityEngine;

public class PossibleSkillPopUp : MonoBehaviour
{
	public Skill m_oSkill;
}
