// Stand-in for Unity.AI.Navigation.NavMeshSurface: "building" makes a NavMeshData handle and loads it into the NavMesh state; no geometry is baked.
using UnityEngine;
using UnityEngine.AI;

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : MonoBehaviour
    {
        private NavMeshDataInstance m_oInstance;

        public int agentTypeID { get; set; }
        public NavMeshData navMeshData { get; set; }

        private void OnEnable() => AddData();

        private void OnDisable() => RemoveData();

        public void BuildNavMesh()
        {
            RemoveData();
            navMeshData = new NavMeshData(agentTypeID) { name = gameObject.name, position = transform.position, rotation = transform.rotation };
            AddData();
        }

        public void AddData()
        {
            if (navMeshData == null || m_oInstance.valid) return;
            m_oInstance = NavMesh.AddNavMeshData(navMeshData);
            m_oInstance.owner = this;
        }

        public void RemoveData()
        {
            m_oInstance.Remove();
            m_oInstance = default;
        }
    }
}
