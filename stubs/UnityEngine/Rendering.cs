// Stand-in for Unity's rendering types: renderers, materials, meshes, cameras, textures and shader globals as plain holders; Texture2D keeps real pixels and writes PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0 }

    public class Material : Object
    {
        [SerializeField] Color m_Color = Color.white;

        public Material() { }
        public Material(Material source) { m_Color = source.m_Color; name = source.name; }

        public Color color { get { return m_Color; } set { m_Color = value; } }

        /// <summary>
        /// These setters keep nothing, so a property set here can't be read back, unlike Unity,
        /// where the material stores it.
        /// </summary>
        public void SetFloat(string name, float value) { }
        public void SetVector(string name, Vector4 value) { }
        public void SetColor(string name, Color value) { }
        public void SetTextureOffset(string name, Vector2 value) { }
    }

    public class Shader : Object
    {
        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        static readonly Dictionary<string, Vector4> s_Vectors = new Dictionary<string, Vector4>();

        public static void SetGlobalVector(string name, Vector4 value) { s_Vectors[name] = value; }
        public static Vector4 GetGlobalVector(string name) { s_Vectors.TryGetValue(name, out Vector4 v); return v; }
    }

    public class Font : Object { }

    public class Mesh : Object
    {
        /// <summary>
        /// The mesh stores no geometry: each of these calls drops its data, where Unity keeps it in
        /// the mesh.
        /// </summary>
        public void Clear() { }
        public void SetVertices(List<Vector3> inVertices) { }
        public void SetUVs(int channel, List<Vector2> uvs) { }
        public void SetColors(List<Color> inColors) { }
        public void SetTriangles(List<int> triangles, int submesh) { }
    }

    public class Sprite : Object
    {
        [SerializeField] Bounds m_Bounds;

        public Bounds bounds { get { return m_Bounds; } }

        // Unity's way to make a sprite: its bounds come from the rect, the pivot (0..1) and pixels per unit.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
            Vector3 center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f);
            return new Sprite { m_Bounds = new Bounds(center, size) };
        }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;

        // Unity hands out the renderer's own material, made on first use.
        public Material material { get { return m_Material ?? (m_Material = new Material()); } set { m_Material = value; } }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public void SetPosition(int index, Vector3 position) { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// Taken once from the screen when the camera is made, whereas Unity follows the screen's
        /// size unless aspect is set.
        /// </summary>
        public float aspect { get; set; } = (float)Screen.width / Screen.height;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        // Nothing is drawn; scripts on the camera get OnPostRender as after a real render.
        public void Render() { Animator.Send(gameObject, "OnPostRender", null); }

        // Unity renders every enabled camera after LateUpdate.
        void LateUpdate() { Render(); }

        // Orthographic, facing +z from the camera's position.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            return new Vector3(0.5f + d.x / (2f * orthographicSize * aspect), 0.5f + d.y / (2f * orthographicSize), d.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            int w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
            return new Vector3(v.x * w, v.y * h, v.z);
        }
    }

    public class Texture : Object
    {
        protected int m_Width, m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            // Makes a new texture on each call and ignores the format, where Unity hands out
            // pooled textures of that format.
            return new RenderTexture(width, height, depthBuffer);
        }
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height) { Resize(width, height); }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Resize(width, height); }

        void Resize(int w, int h) { m_Width = w; m_Height = h; m_Pixels = new Color[w * h]; }

        // Copies from the active render target, which is never drawn into here: the area becomes transparent.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int px = destX + x, py = destY + y;
                    if (px >= 0 && py >= 0 && px < m_Width && py < m_Height) m_Pixels[py * m_Width + px] = Color.clear;
                }
        }

        public void Apply() { }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(m_Pixels, (y + j) * m_Width + x, r, j * blockWidth, blockWidth);
            return r;
        }

        // Reads the size of a PNG (pixels are not decoded); other data fails as in Unity.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G') return false;
            // The resize resets every pixel to the default Color, where Unity fills the texture
            // with the decoded image.
            Resize(BigEndian(data, 16), BigEndian(data, 20));
            return true;
        }

        static int BigEndian(byte[] d, int i) { return d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]; }

        // 8-bit RGBA PNG; texture rows count from the bottom, PNG rows from the top.
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = m_Height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < m_Width; x++)
                    {
                        Color c = m_Pixels[y * m_Width + x];
                        z.WriteByte(ToByte(c.r)); z.WriteByte(ToByte(c.g)); z.WriteByte(ToByte(c.b)); z.WriteByte(ToByte(c.a));
                    }
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            byte[] header = new byte[13];
            PutBigEndian(header, 0, (uint)m_Width);
            PutBigEndian(header, 4, (uint)m_Height);
            header[8] = 8; header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte ToByte(float f) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f); }

        static void PutBigEndian(byte[] b, int i, uint v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] b = new byte[12 + data.Length];
            PutBigEndian(b, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            Array.Copy(data, 0, b, 8, data.Length);
            PutBigEndian(b, 8 + data.Length, Crc32(b, 4, 4 + data.Length));
            s.Write(b, 0, b.Length);
        }

        static uint[] s_CrcTable;

        internal static uint Crc32(byte[] b, int offset, int count)
        {
            if (s_CrcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                s_CrcTable = t;
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = offset; i < offset + count; i++) crc = s_CrcTable[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// A fixed tier here, where Unity reports the tier of the device it runs on.
        /// </summary>
        public static GraphicsTier activeTier { get { return GraphicsTier.Tier3; } }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class SystemInfo
    {
        // GAME_DEVICE_MODEL, else "Stand-in".
        public static string deviceModel
        {
            get
            {
                string model = Environment.GetEnvironmentVariable("GAME_DEVICE_MODEL");
                return string.IsNullOrEmpty(model) ? "Stand-in" : model;
            }
        }
    }

    public static class Handheld
    {
        /// <summary>
        /// Does nothing here, where Unity vibrates a phone.
        /// </summary>
        public static void Vibrate() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsTier { Tier1 = 0, Tier2 = 1, Tier3 = 2 }
}
