// Stand-in for UnityEngine's rendering objects (not the real engine): sprites keep their texture,
// materials their shader, renderers hold materials, the camera projects points; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Texture2D : Object
    {
        /// <summary>
        /// Width and height are ignored in this stub; Unity allocates a texture of that size.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) { Debug.LogError("Sprite.Create: texture is null"); return null; }
            return new Sprite { texture = texture, name = texture.name };
        }
    }

    public partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            lock (s_shaders)
            {
                // An unknown name gives a new shader in this stub, while Unity's Shader.Find
                // returns null when no shader has that name.
                if (!s_shaders.TryGetValue(name, out var s) || !s) s_shaders[name] = s = new Shader { name = name };
                return s;
            }
        }
    }

    public partial class Material : Object
    {
        public Shader shader { get; set; }
    }

    public partial class Renderer : Component
    {
        private Material[] m_materials = new Material[0];
        public Material[] sharedMaterials { get => (Material[])m_materials.Clone(); set => m_materials = value != null ? (Material[])value.Clone() : new Material[0]; }
    }

    public partial class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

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
    }
}
