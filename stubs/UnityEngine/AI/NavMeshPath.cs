// Stand-in for UnityEngine.AI.NavMeshPath and NavMeshPathStatus: the corners of a computed path.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public class NavMeshPath
    {
        private Vector3[] m_avCorners = new Vector3[0];

        public Vector3[] corners => (Vector3[])m_avCorners.Clone();
        public NavMeshPathStatus status { get; private set; } = NavMeshPathStatus.PathInvalid;

        internal void setStraight(Vector3 _vFrom, Vector3 _vTo)
        {
            // Gives only the two ends, or one when they match, where Unity's paths bend around
            // obstacles.
            m_avCorners = _vFrom == _vTo ? new[] { _vFrom } : new[] { _vFrom, _vTo };
            status = NavMeshPathStatus.PathComplete;
        }
    }
}
