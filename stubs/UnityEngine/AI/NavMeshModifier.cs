// Stand-in for Unity.AI.Navigation.NavMeshModifier: the game only names the type.
using UnityEngine;

namespace Unity.AI.Navigation
{
    public class NavMeshModifier : MonoBehaviour
    {
    }
}
