// Stand-in for Rewired.Integration.UnityUI.RewiredStandaloneInputModule (Rewired's UI input module): the project only names its namespace.
using UnityEngine;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : MonoBehaviour
    {
    }
}
