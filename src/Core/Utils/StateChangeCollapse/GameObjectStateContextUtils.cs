/*
 * Kind numbers that pair with a target to key pending changes in StateChangeCollapseContext, plus
 * a delayed SetActive routed through it.
 */
using UnityEngine;

namespace StateChangeCollapse
{
    public static class GameObjectStateContextUtils
    {
        public const int ACTIVE = 0;
        public const int TEXT = 1;
        public const int VALUE = 2;
        public const int COLOR = 3;

        public static void setActiveDelayed(GameObject _oObject, bool _bActive)
        {
            if (_oObject != null)
            {
                // The object is checked again when the change runs, because it may be destroyed
                // before a later flush.
                StateChangeCollapseContext.push(_oObject, ACTIVE, () => { if (_oObject != null) _oObject.SetActive(_bActive); });
            }
        }
    }
}
