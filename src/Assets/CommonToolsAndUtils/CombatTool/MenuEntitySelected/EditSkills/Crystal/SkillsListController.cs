/*
 * Declares an empty component class that holds no fields or methods.
 */
using UnityEngine;

public class SkillsListController : MonoBehaviour
{
}
