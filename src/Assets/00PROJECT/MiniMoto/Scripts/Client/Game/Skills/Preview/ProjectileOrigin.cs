/*
 * A component with no members; attaching it adds only its presence on the GameObject.
 */
using UnityEngine;

public class ProjectileOrigin : MonoBehaviour
{
}
