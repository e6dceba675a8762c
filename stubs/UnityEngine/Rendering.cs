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
        ARGBHalf,
        RGB565,
        Default,
    }

    public class RenderTexture : Texture
    {
        public RenderTextureFormat format;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        // Nothing creates a texture here.
        public bool IsCreated() { return false; }

        /// <summary>
        /// Empty body here, while Unity's Release frees the texture's hardware resources.
        /// </summary>
        public void Release() { }
    }

    public class Sprite : Object
    {
    }

    // Named properties; color is "_Color".
    public class Material : Object
    {
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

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
            }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string name, Color value) { colors[name] = value; }

        // White when never set.
        public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : Color.white; }

        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return textures.TryGetValue(name, out t) ? t : null; }
    }

    // material(s) are per-renderer copies of the shared materials, made on first read; from then on
    // the shared materials are those copies, as in the engine.
    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool instanced;

        /// <summary>
        /// Getter only here; in Unity, sharedMaterials, materials and material can also be
        /// assigned.
        /// </summary>
        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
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
        }

        public Material material
        {
            get
            {
                Instance();
                return shared.Length > 0 ? shared[0] : null;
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
        private Vector2[] uvValue = new Vector2[0];
        private Color[] colorsValue = new Color[0];
        private List<int[]> submeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices { get { return (Vector3[])verticesValue.Clone(); } set { verticesValue = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])uvValue.Clone(); } set { uvValue = Copy(value); } }
        public Color[] colors { get { return (Color[])colorsValue.Clone(); } set { colorsValue = Copy(value); } }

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

        public void SetTriangles(int[] triangles, int submesh)
        {
            CheckSubmesh(submesh);
            submeshes[submesh] = Copy(triangles);
        }

        public int[] GetTriangles(int submesh)
        {
            CheckSubmesh(submesh);
            return (int[])submeshes[submesh].Clone();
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

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class TextMesh : Component
    {
        public string text;
    }

    // Nothing is drawn; the colour is kept.
    public static class Gizmos
    {
        public static Color color = Color.white;

        /// <summary>
        /// Empty body here, while Unity draws the line in the Scene view when gizmos are drawn.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
