// Stand-in for UnityEngine.ParticleSystem: play state and module settings only; no particles are simulated.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool m_bPlaying;
        private readonly MainData m_oMain = new MainData();
        private readonly ShapeData m_oShape = new ShapeData();

        internal class MainData
        {
            public int m_iMaxParticles = 1000;
        }

        internal class ShapeData
        {
            public float m_fRadius = 1f;
            public Vector3 m_vScale = Vector3.one;
            public Mesh m_oMesh;
            public Texture2D m_oTexture;
        }

        public struct MainModule
        {
            internal MainData m_oData;
            public int maxParticles { get => m_oData.m_iMaxParticles; set => m_oData.m_iMaxParticles = value; }
        }

        public struct ShapeModule
        {
            internal ShapeData m_oData;
            public float radius { get => m_oData.m_fRadius; set => m_oData.m_fRadius = value; }
            public Vector3 scale { get => m_oData.m_vScale; set => m_oData.m_vScale = value; }
            public Mesh mesh { get => m_oData.m_oMesh; set => m_oData.m_oMesh = value; }
            public Texture2D texture { get => m_oData.m_oTexture; set => m_oData.m_oTexture = value; }
        }

        public MainModule main => new MainModule { m_oData = m_oMain };
        public ShapeModule shape => new ShapeModule { m_oData = m_oShape };

        /// <summary>
        /// This is only the flag that Play and Stop set. Unity also turns isPlaying false by itself
        /// once a non-looping system has finished.
        /// </summary>
        public bool isPlaying => m_bPlaying;

        public void Play(bool withChildren = true)
        {
            m_bPlaying = true;
            forChildren(withChildren, l_o => l_o.Play(false));
        }

        public void Stop(bool withChildren = true)
        {
            m_bPlaying = false;
            forChildren(withChildren, l_o => l_o.Stop(false));
        }

        private void forChildren(bool _bWithChildren, System.Action<ParticleSystem> _oAction)
        {
            if (!_bWithChildren) return;
            foreach (ParticleSystem l_oChild in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (l_oChild != this) _oAction(l_oChild);
            }
        }
    }
}

namespace UnityEngine.ParticleSystemJobs
{
    /// <summary>
    /// This struct is empty in this stub. Unity's version carries the particle count and the
    /// particle arrays that a job reads.
    /// </summary>
    public struct ParticleSystemJobData
    {
    }
}
