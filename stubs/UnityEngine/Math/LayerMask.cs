// Stand-in for UnityEngine.LayerMask: a bit mask of layers.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_iMask;

        public int value { get => m_iMask; set => m_iMask = value; }

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_iMask = intVal };
    }
}
