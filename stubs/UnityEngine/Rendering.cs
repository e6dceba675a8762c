// Stand-in for the engine (UnityEngine): materials, renderers, meshes, textures, sprites, text meshes and gizmos that hold state (nothing is drawn), for running the game's scripts off the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        private int widthValue;
        private int heightValue;

        public virtual int width { get { return widthValue; } set { widthValue = value; } }
        public virtual int height { get { return heightValue; } set { heightValue = value; } }
    }

    public enum RenderTextureFormat
    {
        ARGB32,
        Depth,
        ARGBHalf,
        Shadowmap,
        RGB565,
        ARGB4444,
        ARGB1555,
        Default,
        ARGB2101010,
        DefaultHDR,
        ARGBFloat,
        RGFloat,
        RGHalf,
        RFloat,
        RHalf,
        R8,
    }

    public class RenderTexture : Texture
    {
        private bool created;

        public int depth;
        public RenderTextureFormat format;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public bool IsCreated() { return created; }

        public bool Create()
        {
            created = true;
            return true;
        }

        public void Release() { created = false; }
    }

    public class Sprite : Object
    {
    }

    // Named properties; color is "_Color" and mainTexture "_MainTex".
    public class Material : Object
    {
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material()
        {
        }

        public Material(Material source)
        {
            if (source != null)
            {
                name = source.name;
                colors = new Dictionary<string, Color>(source.colors);
                textures = new Dictionary<string, Texture>(source.textures);
                floats = new Dictionary<string, float>(source.floats);
            }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public bool HasProperty(string name) { return colors.ContainsKey(name) || textures.ContainsKey(name) || floats.ContainsKey(name); }

        public void SetColor(string name, Color value) { colors[name] = value; }

        // White when never set.
        public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : Color.white; }

        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return textures.TryGetValue(name, out t) ? t : null; }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float f; return floats.TryGetValue(name, out f) ? f : 0f; }
    }

    // material(s) are per-renderer copies of the shared materials, made on first read; from then on
    // the shared materials are those copies, as in the engine.
    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool instanced;

        public bool enabled = true;

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set
            {
                if (shared.Length == 0)
                {
                    shared = new Material[1];
                }
                shared[0] = value;
            }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return (Material[])shared.Clone();
            }
            set
            {
                sharedMaterials = value;
                instanced = true;
            }
        }

        public Material material
        {
            get
            {
                Instance();
                return shared.Length > 0 ? shared[0] : null;
            }
            set
            {
                sharedMaterial = value;
                instanced = true;
            }
        }

        private void Instance()
        {
            if (instanced)
            {
                return;
            }
            instanced = true;
            for (int i = 0; i < shared.Length; i++)
            {
                if (shared[i] != null)
                {
                    Material copy = new Material(shared[i]);
                    copy.name = shared[i].name + " (Instance)";
                    shared[i] = copy;
                }
            }
        }

        protected internal override void OnCloned(Component original)
        {
            base.OnCloned(original);
            shared = (Material[])shared.Clone();
            instanced = false;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    // Geometry holder; getters return copies, as in the engine.
    public class Mesh : Object
    {
        private Vector3[] verticesValue = new Vector3[0];
        private Vector3[] normalsValue = new Vector3[0];
        private Vector2[] uvValue = new Vector2[0];
        private Vector2[] uv2Value = new Vector2[0];
        private Color[] colorsValue = new Color[0];
        private List<int[]> submeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices { get { return (Vector3[])verticesValue.Clone(); } set { verticesValue = Copy(value); } }
        public Vector3[] normals { get { return (Vector3[])normalsValue.Clone(); } set { normalsValue = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])uvValue.Clone(); } set { uvValue = Copy(value); } }
        public Vector2[] uv2 { get { return (Vector2[])uv2Value.Clone(); } set { uv2Value = Copy(value); } }
        public Color[] colors { get { return (Color[])colorsValue.Clone(); } set { colorsValue = Copy(value); } }
        public int vertexCount { get { return verticesValue.Length; } }

        // Resizing keeps existing submeshes and adds empty ones.
        public int subMeshCount
        {
            get { return submeshes.Count; }
            set
            {
                while (submeshes.Count > Math.Max(value, 0))
                {
                    submeshes.RemoveAt(submeshes.Count - 1);
                }
                while (submeshes.Count < value)
                {
                    submeshes.Add(new int[0]);
                }
            }
        }

        // All submeshes' triangles together; setting makes one submesh.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] t in submeshes)
                {
                    all.AddRange(t);
                }
                return all.ToArray();
            }
            set
            {
                submeshes = new List<int[]> { Copy(value) };
            }
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            CheckSubmesh(submesh);
            submeshes[submesh] = Copy(triangles);
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            SetTriangles(triangles == null ? null : triangles.ToArray(), submesh);
        }

        public int[] GetTriangles(int submesh)
        {
            CheckSubmesh(submesh);
            return (int[])submeshes[submesh].Clone();
        }

        public void RecalculateBounds() { }
        public void RecalculateNormals() { }

        public void Clear()
        {
            verticesValue = new Vector3[0];
            normalsValue = new Vector3[0];
            uvValue = new Vector2[0];
            uv2Value = new Vector2[0];
            colorsValue = new Color[0];
            submeshes = new List<int[]> { new int[0] };
        }

        internal Mesh Copy()
        {
            Mesh m = new Mesh();
            m.name = name;
            m.verticesValue = (Vector3[])verticesValue.Clone();
            m.normalsValue = (Vector3[])normalsValue.Clone();
            m.uvValue = (Vector2[])uvValue.Clone();
            m.uv2Value = (Vector2[])uv2Value.Clone();
            m.colorsValue = (Color[])colorsValue.Clone();
            m.submeshes = new List<int[]>();
            foreach (int[] t in submeshes)
            {
                m.submeshes.Add((int[])t.Clone());
            }
            return m;
        }

        private void CheckSubmesh(int submesh)
        {
            if (submesh < 0 || submesh >= submeshes.Count)
            {
                throw new IndexOutOfRangeException("Submesh index " + submesh + " is out of bounds (subMeshCount " + submeshes.Count + ").");
            }
        }

        private static T[] Copy<T>(T[] source)
        {
            return source == null ? new T[0] : (T[])source.Clone();
        }
    }

    // mesh is a per-filter copy of sharedMesh made on first read (a new mesh when there is none).
    public class MeshFilter : Component
    {
        private bool instanced;
        private Mesh shared;

        public Mesh sharedMesh
        {
            get { return shared; }
            set
            {
                shared = value;
                instanced = false;
            }
        }

        public Mesh mesh
        {
            get
            {
                if (!instanced || shared == null)
                {
                    shared = shared != null ? shared.Copy() : new Mesh();
                    instanced = true;
                }
                return shared;
            }
            set
            {
                shared = value;
                instanced = true;
            }
        }

        protected internal override void OnCloned(Component original)
        {
            base.OnCloned(original);
            instanced = false;
        }
    }

    public class TextMesh : Component
    {
        public string text;
        public Color color = Color.white;
    }

    // Nothing is drawn; the colour is kept.
    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
