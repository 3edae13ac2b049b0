/*
 * A MonoBehaviour holding one public Transform, m_oContainer, and nothing else.
 */
using UnityEngine;

namespace Gameplay.Loot
{
    public class LootRow : MonoBehaviour
    {
        public Transform m_oContainer;
    }
}
