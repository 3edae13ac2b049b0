// Stand-in for UnityEngine.LineRenderer: keeps its points, widths and colours; bounds from the points.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Ничего
    /// </summary>
    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> m_avPositions = new List<Vector3>();
        public bool useWorldSpace = true;
        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        public int positionCount
        {
            get => m_avPositions.Count;
            set
            {
                while (m_avPositions.Count > value) m_avPositions.RemoveAt(m_avPositions.Count - 1);
                while (m_avPositions.Count < value) m_avPositions.Add(Vector3.zero);
            }
        }

        public void SetPosition(int _iIndex, Vector3 _vPosition) { m_avPositions[_iIndex] = _vPosition; }

        public void SetPositions(Vector3[] _avPositions)
        {
            for (int i = 0; i < _avPositions.Length && i < m_avPositions.Count; i++) m_avPositions[i] = _avPositions[i];
        }

        /// <summary>
        /// Bounds here enclose only the points, with widths ignored. Unity's LineRenderer bounds
        /// also widen by the line width.
        /// </summary>
        protected override Bounds getLocalBounds()
        {
            if (m_avPositions.Count == 0) return base.getLocalBounds();
            Vector3 l_vFirst = useWorldSpace ? transform.InverseTransformPoint(m_avPositions[0]) : m_avPositions[0];
            Bounds l_oBounds = new Bounds(l_vFirst, Vector3.zero);
            foreach (Vector3 l_v in m_avPositions) l_oBounds.Encapsulate(useWorldSpace ? transform.InverseTransformPoint(l_v) : l_v);
            return l_oBounds;
        }
    }
}
