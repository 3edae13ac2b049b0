// Stand-in for TMPro.TMP_Dropdown: the game only names the type.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
    }
}
