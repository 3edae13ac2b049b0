// Stand-in for UnityEngine.Sprite and SpriteRenderer: sprite geometry from its rect, pivot and pixels per unit.
namespace UnityEngine
{
    public enum SpriteMeshType { FullRect, Tight }

    public struct SecondarySpriteTexture
    {
        public string name;
        public Texture2D texture;
    }

    public class Sprite : Object
    {
        private SecondarySpriteTexture[] m_aoSecondary = new SecondarySpriteTexture[0];
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public Bounds bounds
        {
            get
            {
                Vector2 l_vSize = rect.size / pixelsPerUnit;
                Vector2 l_vCenter = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(new Vector3(l_vCenter.x, l_vCenter.y, 0f), new Vector3(l_vSize.x, l_vSize.y, 0f));
            }
        }

        /// <summary>
        /// Extrude and mesh type are ignored; in Unity they shape the generated sprite mesh.
        /// </summary>
        public static Sprite Create(Texture2D _oTexture, Rect _oRect, Vector2 _vPivot, float _fPixelsPerUnit = 100f, uint _uExtrude = 0, SpriteMeshType _eMeshType = SpriteMeshType.Tight)
        {
            Sprite l_oSprite = new Sprite();
            l_oSprite.texture = _oTexture;
            l_oSprite.rect = _oRect;
            l_oSprite.pivot = new Vector2(_vPivot.x * _oRect.width, _vPivot.y * _oRect.height);
            l_oSprite.pixelsPerUnit = _fPixelsPerUnit;
            l_oSprite.name = _oTexture != null ? _oTexture.name : "";
            return l_oSprite;
        }

        /// <summary>
        /// No secondary textures are ever set here, so this copies nothing and returns 0.
        /// </summary>
        public int GetSecondaryTextures(SecondarySpriteTexture[] _aoTextures)
        {
            int l_iCount = System.Math.Min(_aoTextures.Length, m_aoSecondary.Length);
            System.Array.Copy(m_aoSecondary, _aoTextures, l_iCount);
            return l_iCount;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;

        protected override Bounds getLocalBounds()
        {
            return sprite != null ? sprite.bounds : base.getLocalBounds();
        }
    }
}
