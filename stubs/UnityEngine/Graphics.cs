// Stand-in for UnityEngine's rendering objects (not the real engine): textures, sprites and materials hold their
// settings, renderers hold materials, the camera projects points; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public partial class Texture2D : Texture
    {
        private Color[] m_pixels;
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = Math.Max(1, width);
            this.height = Math.Max(1, height);
            format = textureFormat;
            m_pixels = new Color[this.width * this.height];
        }
        public Color GetPixel(int x, int y) => m_pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = color; }
        public Color[] GetPixels() => (Color[])m_pixels.Clone();
        public void SetPixels(Color[] colors) { if (colors.Length == m_pixels.Length) Array.Copy(colors, m_pixels, colors.Length); }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) { Debug.LogError("Sprite.Create: texture is null"); return null; }
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
    }

    public partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            lock (s_shaders)
            {
                if (!s_shaders.TryGetValue(name, out var s) || !s) s_shaders[name] = s = new Shader { name = name };
                return s;
            }
        }
    }

    public partial class Material : Object
    {
        private readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { foreach (var kv in source.m_props) m_props[kv.Key] = kv.Value; shader = source.shader; name = source.name; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public bool HasProperty(string name) => m_props.ContainsKey(name);
        private T Get<T>(string n, T fallback) => m_props.TryGetValue(n, out var v) && v is T t ? t : fallback;
        public void SetColor(string name, Color value) => m_props[name] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetFloat(string name, float value) => m_props[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetTexture(string name, Texture value) => m_props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
    }

    public partial class Mesh : Object { }

    public partial class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public partial class Renderer : Component
    {
        private Material[] m_materials = new Material[0];
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => m_materials.Length > 0 ? m_materials[0] : null; set => m_materials = value != null ? new[] { value } : new Material[0]; }
        public Material[] sharedMaterials { get => (Material[])m_materials.Clone(); set => m_materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
    }

    public partial class MeshRenderer : Renderer { }
    public partial class SkinnedMeshRenderer : Renderer { }

    public partial class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        // The enabled camera tagged MainCamera, else the first enabled camera of the scene.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera cam in Host.FindObjects(typeof(Camera), false, false))
                {
                    if (!cam.enabled) continue;
                    if (cam.CompareTag("MainCamera")) return cam;
                    first = first ?? cam;
                }
                return first;
            }
        }

        private float FocalPixels => pixelHeight * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = Math.Abs(p.z) < 1E-06f ? 1E-06f : p.z;
            return new Vector3(pixelWidth * 0.5f + p.x / z * FocalPixels, pixelHeight * 0.5f + p.y / z * FocalPixels, p.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var local = new Vector3((position.x - pixelWidth * 0.5f) / FocalPixels * position.z, (position.y - pixelHeight * 0.5f) / FocalPixels * position.z, position.z);
            return transform.position + transform.rotation * local;
        }
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var dir = transform.rotation * new Vector3((pos.x - pixelWidth * 0.5f) / FocalPixels, (pos.y - pixelHeight * 0.5f) / FocalPixels, 1f);
            return new Ray(transform.position, dir);
        }
    }
}
