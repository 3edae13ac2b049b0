// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture and Graphics: textures hold real pixel arrays (no GPU).
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, BGRA32 = 14, RFloat = 18 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RFloat = 14, BGRA32 = 20, DefaultHDR = 9 }

    public class Texture : Object
    {
        internal Color[] m_aoPixels = new Color[0];
        internal int m_iWidth;
        internal int m_iHeight;

        public int width => m_iWidth;
        public int height => m_iHeight;
        public Vector2 texelSize => new Vector2(m_iWidth > 0 ? 1f / m_iWidth : 0f, m_iHeight > 0 ? 1f / m_iHeight : 0f);
        public virtual bool isReadable => true;

        internal void resize(int _iWidth, int _iHeight)
        {
            m_aoPixels = new Color[Math.Max(0, _iWidth) * Math.Max(0, _iHeight)];
            m_iWidth = _iWidth;
            m_iHeight = _iHeight;
        }

        internal static void copy(Texture _oSource, int _iSrcX, int _iSrcY, int _iWidth, int _iHeight, Texture _oDest, int _iDstX, int _iDstY)
        {
            for (int y = 0; y < _iHeight; y++)
            {
                for (int x = 0; x < _iWidth; x++)
                {
                    int l_iSx = _iSrcX + x, l_iSy = _iSrcY + y, l_iDx = _iDstX + x, l_iDy = _iDstY + y;
                    if (l_iSx < 0 || l_iSy < 0 || l_iSx >= _oSource.width || l_iSy >= _oSource.height) continue;
                    if (l_iDx < 0 || l_iDy < 0 || l_iDx >= _oDest.width || l_iDy >= _oDest.height) continue;
                    _oDest.m_aoPixels[l_iDy * _oDest.width + l_iDx] = _oSource.m_aoPixels[l_iSy * _oSource.width + l_iSx];
                }
            }
        }
    }

    public class Texture2D : Texture
    {
        private bool m_bReadable = true;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        public override bool isReadable => m_bReadable;

        public Texture2D(int _iWidth, int _iHeight)
        {
            resize(_iWidth, _iHeight);
        }

        public Texture2D(int _iWidth, int _iHeight, GraphicsFormat _eFormat, TextureCreationFlags _eFlags)
        {
            format = _eFormat == GraphicsFormat.R32_SFloat ? TextureFormat.RFloat : _eFormat == GraphicsFormat.B8G8R8A8_UNorm ? TextureFormat.BGRA32 : TextureFormat.RGBA32;
            resize(_iWidth, _iHeight);
        }

        /// <summary>
        /// Only clears readability when asked; Unity's Apply also uploads pixel changes to the GPU,
        /// which has no counterpart here since pixels live only in the array.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable) m_bReadable = false;
        }

        public void ReadPixels(Rect _oSource, int _iDestX, int _iDestY, bool _bRecalculateMipMaps = true)
        {
            // Does nothing when no render texture is active, whereas Unity then reads from the
            // screen.
            if (RenderTexture.active != null) copy(RenderTexture.active, (int)_oSource.x, (int)_oSource.y, (int)_oSource.width, (int)_oSource.height, this, _iDestX, _iDestY);
        }

        public void LoadRawTextureData(byte[] _abData)
        {
            // Loads only as many whole pixels as both the array and the data allow; Unity rejects
            // data that is too short for the texture.
            int l_iCount = Math.Min(m_aoPixels.Length, _abData.Length / 4);
            for (int i = 0; i < l_iCount; i++)
            {
                if (format == TextureFormat.RFloat)
                {
                    m_aoPixels[i] = new Color(BitConverter.ToSingle(_abData, i * 4), 0f, 0f, 1f);
                }
                else
                {
                    float l_fA = _abData[i * 4] / 255f, l_fB = _abData[i * 4 + 1] / 255f, l_fC = _abData[i * 4 + 2] / 255f, l_fD = _abData[i * 4 + 3] / 255f;
                    m_aoPixels[i] = format == TextureFormat.BGRA32 ? new Color(l_fC, l_fB, l_fA, l_fD) : new Color(l_fA, l_fB, l_fC, l_fD);
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        private static RenderTexture ms_oActive;
        public RenderTextureFormat format = RenderTextureFormat.ARGB32;

        public static RenderTexture active { get => ms_oActive; set => ms_oActive = value; }

        public RenderTexture(int _iWidth, int _iHeight, int _iDepth, GraphicsFormat _eFormat)
        {
            resize(_iWidth, _iHeight);
            format = GraphicsFormatUtility.GetRenderTextureFormat(_eFormat);
        }

        /// <summary>
        /// Makes a new texture on every call, whereas Unity reuses pooled textures;
        /// ReleaseTemporary here only clears RenderTexture.active.
        /// </summary>
        public static RenderTexture GetTemporary(int _iWidth, int _iHeight, int _iDepth, GraphicsFormat _eFormat) { return new RenderTexture(_iWidth, _iHeight, _iDepth, _eFormat); }
        public static void ReleaseTemporary(RenderTexture _oTexture) { if (_oTexture != null && ms_oActive == _oTexture) ms_oActive = null; }
    }

    public static class Graphics
    {
        /// <summary>
        /// Element and mip arguments are ignored; only the pixel region is copied.
        /// </summary>
        public static void CopyTexture(Texture _oSource, int _iSrcElement, int _iSrcMip, int _iSrcX, int _iSrcY, int _iSrcWidth, int _iSrcHeight, Texture _oDest, int _iDstElement, int _iDstMip, int _iDstX, int _iDstY)
        {
            Texture.copy(_oSource, _iSrcX, _iSrcY, _iSrcWidth, _iSrcHeight, _oDest, _iDstX, _iDstY);
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_SRGB = 8, R8G8B8A8_UNorm = 4, B8G8R8A8_SRGB = 56, B8G8R8A8_UNorm = 88, R32_SFloat = 49, R16G16B16A16_SFloat = 48 }

    [System.Flags]
    public enum TextureCreationFlags { None = 0, MipChain = 1, DontInitializePixels = 4, Crunch = 64, DontUploadUponCreate = 1024 }

    public static class GraphicsFormatUtility
    {
        public static GraphicsFormat GetGraphicsFormat(RenderTextureFormat _eFormat, bool _bIsSRGB)
        {
            switch (_eFormat)
            {
                case RenderTextureFormat.RFloat: return GraphicsFormat.R32_SFloat;
                case RenderTextureFormat.ARGBHalf: case RenderTextureFormat.DefaultHDR: return GraphicsFormat.R16G16B16A16_SFloat;
                case RenderTextureFormat.BGRA32: return _bIsSRGB ? GraphicsFormat.B8G8R8A8_SRGB : GraphicsFormat.B8G8R8A8_UNorm;
                default: return _bIsSRGB ? GraphicsFormat.R8G8B8A8_SRGB : GraphicsFormat.R8G8B8A8_UNorm;
            }
        }

        public static RenderTextureFormat GetRenderTextureFormat(GraphicsFormat _eFormat)
        {
            switch (_eFormat)
            {
                case GraphicsFormat.R32_SFloat: return RenderTextureFormat.RFloat;
                case GraphicsFormat.R16G16B16A16_SFloat: return RenderTextureFormat.ARGBHalf;
                case GraphicsFormat.B8G8R8A8_SRGB: case GraphicsFormat.B8G8R8A8_UNorm: return RenderTextureFormat.BGRA32;
                default: return RenderTextureFormat.ARGB32;
            }
        }
    }
}
