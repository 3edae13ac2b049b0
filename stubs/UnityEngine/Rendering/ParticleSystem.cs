// Stand-in for UnityEngine.ParticleSystem: play state and module settings only; no particles are simulated.
namespace UnityEngine
{
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, SingleSidedEdge = 12, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        private bool m_bPlaying;
        private bool m_bPaused;
        private readonly MainData m_oMain = new MainData();
        private readonly EmissionData m_oEmission = new EmissionData();
        private readonly ShapeData m_oShape = new ShapeData();

        internal class MainData
        {
            public int m_iMaxParticles = 1000;
            public float m_fDuration = 5f;
            public bool m_bLoop = true;
            public bool m_bPlayOnAwake = true;
            public float m_fSimulationSpeed = 1f;
            public float m_fStartLifetime = 5f;
            public float m_fStartSpeed = 5f;
            public float m_fStartSize = 1f;
            public Color m_oStartColor = Color.white;
        }

        internal class EmissionData
        {
            public bool m_bEnabled = true;
            public float m_fRateOverTime = 10f;
        }

        internal class ShapeData
        {
            public bool m_bEnabled = true;
            public ParticleSystemShapeType m_eShapeType = ParticleSystemShapeType.Cone;
            public float m_fRadius = 1f;
            public float m_fAngle = 25f;
            public Vector3 m_vScale = Vector3.one;
            public Vector3 m_vPosition;
            public Vector3 m_vRotation;
            public Mesh m_oMesh;
            public Texture2D m_oTexture;
            public Sprite m_oSprite;
            public SpriteRenderer m_oSpriteRenderer;
        }

        public struct MainModule
        {
            internal MainData m_oData;
            public int maxParticles { get => m_oData.m_iMaxParticles; set => m_oData.m_iMaxParticles = value; }
            public float duration { get => m_oData.m_fDuration; set => m_oData.m_fDuration = value; }
            public bool loop { get => m_oData.m_bLoop; set => m_oData.m_bLoop = value; }
            public bool playOnAwake { get => m_oData.m_bPlayOnAwake; set => m_oData.m_bPlayOnAwake = value; }
            public float simulationSpeed { get => m_oData.m_fSimulationSpeed; set => m_oData.m_fSimulationSpeed = value; }
            public float startLifetimeMultiplier { get => m_oData.m_fStartLifetime; set => m_oData.m_fStartLifetime = value; }
            public float startSpeedMultiplier { get => m_oData.m_fStartSpeed; set => m_oData.m_fStartSpeed = value; }
            public float startSizeMultiplier { get => m_oData.m_fStartSize; set => m_oData.m_fStartSize = value; }
            public Color startColor { get => m_oData.m_oStartColor; set => m_oData.m_oStartColor = value; }
        }

        public struct EmissionModule
        {
            internal EmissionData m_oData;
            public bool enabled { get => m_oData.m_bEnabled; set => m_oData.m_bEnabled = value; }
            public float rateOverTimeMultiplier { get => m_oData.m_fRateOverTime; set => m_oData.m_fRateOverTime = value; }
        }

        public struct ShapeModule
        {
            internal ShapeData m_oData;
            public bool enabled { get => m_oData.m_bEnabled; set => m_oData.m_bEnabled = value; }
            public ParticleSystemShapeType shapeType { get => m_oData.m_eShapeType; set => m_oData.m_eShapeType = value; }
            public float radius { get => m_oData.m_fRadius; set => m_oData.m_fRadius = value; }
            public float angle { get => m_oData.m_fAngle; set => m_oData.m_fAngle = value; }
            public Vector3 scale { get => m_oData.m_vScale; set => m_oData.m_vScale = value; }
            public Vector3 position { get => m_oData.m_vPosition; set => m_oData.m_vPosition = value; }
            public Vector3 rotation { get => m_oData.m_vRotation; set => m_oData.m_vRotation = value; }
            public Mesh mesh { get => m_oData.m_oMesh; set => m_oData.m_oMesh = value; }
            public Texture2D texture { get => m_oData.m_oTexture; set => m_oData.m_oTexture = value; }
            public Sprite sprite { get => m_oData.m_oSprite; set => m_oData.m_oSprite = value; }
            public SpriteRenderer spriteRenderer { get => m_oData.m_oSpriteRenderer; set => m_oData.m_oSpriteRenderer = value; }
        }

        public MainModule main => new MainModule { m_oData = m_oMain };
        public EmissionModule emission => new EmissionModule { m_oData = m_oEmission };
        public ShapeModule shape => new ShapeModule { m_oData = m_oShape };

        public bool isPlaying => m_bPlaying && !m_bPaused;
        public bool isPaused => m_bPaused;
        public bool isStopped => !m_bPlaying;
        public bool isEmitting => isPlaying && m_oEmission.m_bEnabled;
        public int particleCount { get; private set; }
        public float time { get; set; }

        public void Play(bool withChildren = true)
        {
            m_bPlaying = true;
            m_bPaused = false;
            forChildren(withChildren, l_o => l_o.Play(false));
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            m_bPlaying = false;
            m_bPaused = false;
            time = 0f;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) particleCount = 0;
            forChildren(withChildren, l_o => l_o.Stop(false, stopBehavior));
        }

        public void Pause(bool withChildren = true)
        {
            if (m_bPlaying) m_bPaused = true;
            forChildren(withChildren, l_o => l_o.Pause(false));
        }

        public void Clear(bool withChildren = true)
        {
            particleCount = 0;
            forChildren(withChildren, l_o => l_o.Clear(false));
        }

        public void Emit(int _iCount) { particleCount = Mathf.Min(particleCount + _iCount, m_oMain.m_iMaxParticles); }

        public void Simulate(float _fTime, bool withChildren = true, bool restart = true)
        {
            time = restart ? _fTime : time + _fTime;
            m_bPaused = true;
            m_bPlaying = true;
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
    public struct ParticleSystemJobData
    {
        public int count;
    }
}
