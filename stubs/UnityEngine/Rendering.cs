// Stand-in for Unity's cameras, renderers, materials, meshes, textures and GUI/Gizmos drawing; nothing is rendered, draw calls are recorded for the host to read.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        /// <summary>
        /// Always the full screen size. Unity scales these by the camera's viewport rect.
        /// </summary>
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        /// <summary>
        /// The first enabled camera tagged MainCamera in the world.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (var go in EngineLoop.LiveObjects())
                {
                    if (!go.activeInHierarchy || !go.CompareTag("MainCamera")) continue;
                    var cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }

        // half extents of the view at distance one (perspective) or in units (orthographic)
        Vector2 _HalfExtents()
        {
            float h = m_Orthographic ? m_OrthographicSize : Mathf.Sin(m_FieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        /// <summary>
        /// x and y in 0..1 across the view, z the distance along the camera's forward.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var tr = transform;
            var local = Quaternion.Inverse(tr.rotation) * (position - tr.position);
            var half = _HalfExtents();
            float d = m_Orthographic ? 1f : local.z;
            return new Vector3(0.5f + local.x / (d * half.x) * 0.5f, 0.5f + local.y / (d * half.y) * 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var half = _HalfExtents();
            float d = m_Orthographic ? 1f : position.z;
            var local = new Vector3((position.x - 0.5f) * 2f * d * half.x, (position.y - 0.5f) * 2f * d * half.y, position.z);
            var tr = transform;
            return tr.position + tr.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
        /// <summary>
        /// Copies only the name. Unity's copy constructor also takes over the source's shader and
        /// property values.
        /// </summary>
        public Material(Material source) { name = source.name; }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

        public bool isEmpty { get { return m_floats.Count == 0; } }
        public void SetFloat(string name, float value) { m_floats[name] = value; }
        public void Clear() { m_floats.Clear(); }
    }

    /// <summary>
    /// A Component with its own enabled flag; material gives this renderer's own copy, as Unity does.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials;
        readonly HashSet<Material> m_instances = new HashSet<Material>();

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { _SetFirst(value); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); }
        }

        public Material material
        {
            get { return m_Materials.Length > 0 ? _Instance(0) : null; }
            set { _SetFirst(value); }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; ++i) _Instance(i);
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = (Material[])value.Clone(); }
        }

        void _SetFirst(Material m)
        {
            if (m_Materials.Length == 0) m_Materials = new Material[1];
            m_Materials[0] = m;
        }

        Material _Instance(int i)
        {
            var m = m_Materials[i];
            if (m != null && !m_instances.Contains(m))
            {
                m = new Material(m) { name = m.name + " (Instance)" };
                m_instances.Add(m);
                m_Materials[i] = m;
            }
            return m;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Both sizes are ignored and no pixel data is held. Unity creates a texture of that width
        /// and height.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }

        public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }
        public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
    }

    public class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0], m_normals = new Vector3[0];
        int[] m_triangles = new int[0];

        public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_normals.Clone(); } set { m_normals = (Vector3[])value.Clone(); } }
        /// <summary>
        /// No check that each index refers to an existing vertex. Unity logs an error and rejects
        /// triangles with out-of-range indices.
        /// </summary>
        public int[] triangles { get { return (int[])m_triangles.Clone(); } set { m_triangles = (int[])value.Clone(); } }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    /// <summary>
    /// Records what OnGUI asked to draw in the current pass.
    /// </summary>
    public static class GUI
    {
        public struct Call
        {
            public string kind;
            public Rect rect;
            public string text;
            public Texture texture;
            public Color color;
        }

        public static readonly List<Call> drawn = new List<Call>();
        public static Color color = Color.white;

        public static void Label(Rect position, string text) { drawn.Add(new Call { kind = "Label", rect = position, text = text, color = color }); }

        /// <summary>
        /// scaleMode and alphaBlend are ignored. The call records only the rect, image and color.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
        {
            drawn.Add(new Call { kind = "DrawTexture", rect = position, texture = image, color = color });
        }
    }

    public static class GUILayout
    {
        static readonly Stack<Rect> s_areas = new Stack<Rect>();

        public static void BeginArea(Rect screenRect) { s_areas.Push(screenRect); }
        public static void EndArea() { s_areas.Pop(); }

        public static void Label(string text)
        {
            // Each label gets the whole current area rect, or an empty rect outside any area.
            // Unity places layout labels one after another inside the area.
            GUI.drawn.Add(new GUI.Call { kind = "Label", rect = s_areas.Count > 0 ? s_areas.Peek() : new Rect(), text = text, color = GUI.color });
        }
    }

    /// <summary>
    /// Records what the gizmo pass asked to draw.
    /// </summary>
    public static class Gizmos
    {
        public struct Call
        {
            public string kind;
            public Vector3 a, b;
            public Color color;
        }

        public static readonly List<Call> drawn = new List<Call>();
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { drawn.Add(new Call { kind = "Line", a = from, b = to, color = color }); }
        public static void DrawCube(Vector3 center, Vector3 size) { drawn.Add(new Call { kind = "Cube", a = center, b = size, color = color }); }
        public static void DrawSphere(Vector3 center, float radius) { drawn.Add(new Call { kind = "Sphere", a = center, b = new Vector3(radius, radius, radius), color = color }); }
    }
}
