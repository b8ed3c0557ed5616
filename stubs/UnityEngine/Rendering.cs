// Stand-in for the Unity engine (not Unity): rendering objects keep their values; nothing is drawn.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Instance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        // The renderer's own copy, made on first use.
        public Material material
        {
            get
            {
                if (sharedMaterial == null)
                    return null;
                // The copy keeps the source's name here; Unity's instance has " (Instance)"
                // appended.
                if (sharedMaterial != m_Instance)
                    sharedMaterial = m_Instance = new Material(sharedMaterial);
                return m_Instance;
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        public float startWidth { get; set; }
        public float endWidth { get; set; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
            m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
        }

        public Texture mainTexture
        {
            get { return m_Textures.TryGetValue("_MainTex", out var t) ? t : null; }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return m_Offsets.TryGetValue("_MainTex", out var v) ? v : Vector2.zero; }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return m_Scales.TryGetValue("_MainTex", out var v) ? v : Vector2.one; }
            set { SetTextureScale("_MainTex", value); }
        }

        public void SetTexture(string name, Texture texture) => m_Textures[name] = texture;
        public void SetTextureOffset(string name, Vector2 value) => m_Offsets[name] = value;
        public void SetTextureScale(string name, Vector2 value) => m_Scales[name] = value;
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
    }

    public enum TextureFormat
    {
        ARGB32 = 5,
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Format and mipChain are ignored here; Unity uses both for the texture's storage.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        // Only the size is read: a PNG's IHDR holds it big-endian at bytes 16 and 20.
        public bool LoadImage(byte[] data)
        {
            // Only PNG passes here and no pixels are read; Unity's LoadImage also takes JPG and
            // decodes the image.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // Rect and pivot are dropped here; Unity keeps both in the sprite.
            return new Sprite { texture = texture };
        }
    }

    public class Shader : Object
    {
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public byte[] bytes => Encoding.UTF8.GetBytes(text);
    }

    public enum CameraClearFlags
    {
        Color = 2,
    }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public float depth { get; set; }
        public float orthographicSize { get; set; }

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var go in StandIn.s_Objects)
                {
                    var cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled && go.activeInHierarchy && go.tag == "MainCamera")
                        return cam;
                }
                return null;
            }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        /// <summary>
        /// Recorded in StandIn's list here; Unity draws gizmos in the editor's views.
        /// </summary>
        public static void DrawCube(Vector3 center, Vector3 size) => StandIn.Gizmos.Add(new StandIn.Gizmo("Cube", color, center, size));
        public static void DrawWireCube(Vector3 center, Vector3 size) => StandIn.Gizmos.Add(new StandIn.Gizmo("WireCube", color, center, size));
        public static void DrawLine(Vector3 from, Vector3 to) => StandIn.Gizmos.Add(new StandIn.Gizmo("Line", color, from, to));
    }
}
