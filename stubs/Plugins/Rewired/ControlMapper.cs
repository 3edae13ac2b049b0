// Stand-in for Rewired.UI.ControlMapper.ControlMapper (Rewired's rebinding screen): the project only names its namespace.
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
    }
}
