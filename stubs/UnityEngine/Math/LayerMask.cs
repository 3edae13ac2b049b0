// Stand-in for UnityEngine.LayerMask: a bit mask of layers; layer names are Unity's built-in ones and the game's (numbered as in Layers), unknown names take a free slot.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] ms_asNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Menu3D", "CharactersStatic",
            "Trigger", "CombatColliders", "CombatCollidersProjectiles", "2DColliders", "Scene", "Selectable", "XRay", "XRayUI",
            "Hidden", "UI_dont_overlap", "UI_SpriteMergeCache", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        [SerializeField] private int m_iMask;

        public int value { get => m_iMask; set => m_iMask = value; }

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_iMask = intVal };

    }
}
