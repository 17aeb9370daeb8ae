// Stand-in for the Unity engine: everything drawn (Camera, Renderer, Material, Shader, textures, Mesh,
// ParticleSystem, GUI). Plain objects that hold what is set on them; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// Orthographic camera: a screen point maps onto the plane through the camera, orthographicSize
    /// world units from the middle to the top of the screen, looking along transform.forward.
    public class Camera : Behaviour
    {
        public Color backgroundColor;
        public RenderTexture targetTexture;
        public int cullingMask = -1;
        public float orthographicSize = 5f;
        float aspect => (float)Screen.width / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 p) => transform.position + transform.rotation *
            new Vector3((p.x / Screen.width * 2 - 1) * orthographicSize * aspect, (p.y / Screen.height * 2 - 1) * orthographicSize, p.z);
        public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0)), transform.forward);
        public void Render() { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        bool instanced;
        /// Like the engine: the first read gives this renderer its own copy of the shared material (a blank one when none is set).
        public Material material
        {
            get
            {
                if (!instanced) { sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material(); instanced = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }
        /// World box of the MeshFilter's mesh (an empty box at the position when there is none).
        public Bounds bounds
        {
            get
            {
                Mesh m = GetComponent<MeshFilter>()?.sharedMesh;
                if (m == null || m.vertexCount == 0) return new Bounds(transform.position, Vector3.zero);
                var b = new Bounds(transform.TransformPoint(m.vertices[0]), Vector3.zero);
                foreach (Vector3 v in m.vertices) b.Encapsulate(transform.TransformPoint(v));
                return b;
            }
        }
    }
    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        bool instanced;
        public Mesh mesh
        {
            get
            {
                if (!instanced) { sharedMesh = sharedMesh != null ? sharedMesh.Copy() : new Mesh(); instanced = true; }
                return sharedMesh;
            }
            set { sharedMesh = value; instanced = true; }
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public int vertexCount => vertices.Length;
        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return default;
                var b = new Bounds(vertices[0], Vector3.zero);
                foreach (Vector3 v in vertices) b.Encapsulate(v);
                return b;
            }
        }
        internal Mesh Copy()
        {
            var m = (Mesh)CloneAsset();
            m.vertices = (Vector3[])vertices.Clone(); m.triangles = (int[])triangles.Clone(); m.uv = (Vector2[])uv.Clone();
            m.normals = (Vector3[])normals.Clone(); m.colors = (Color[])colors.Clone(); m.tangents = (Vector4[])tangents.Clone();
            return m;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureOffset, mainTextureScale = Vector2.one;
        readonly Dictionary<string, object> props = new Dictionary<string, object>();

        internal Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source)
        {
            name = source.name; shader = source.shader; color = source.color; mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset; mainTextureScale = source.mainTextureScale;
            props = new Dictionary<string, object>(source.props);
        }
        public void SetFloat(string name, float value) => props[name] = value;
        public void SetVector(string name, Vector4 value) => props[name] = value;
    }

    public class Shader : Object
    {
        internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        /// <summary>
        /// Unity returns null when no shader has the given name, but this stub always returns a new
        /// Shader with that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;
        public static void SetGlobalFloat(string name, float value) => globals[name] = value;
        public static void SetGlobalColor(string name, Color value) => globals[name] = value;
        public static Color GetGlobalColor(string name) => globals.TryGetValue(name, out object v) && v is Color c ? c : default;
    }

    public class Texture : Object
    {
        public int width = 64, height = 64;
    }
    public class Texture2D : Texture
    {
        internal Texture2D() { }
    }
    public class RenderTexture : Texture
    {
        public int depth;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
    }

    /// A video: "plays" for its duration on unscaled time (a blank placeholder lasts 0 s).
    public class MovieTexture : Texture
    {
        public bool loop;
        public float duration;
        bool playing;
        float startedAt;
        public bool isPlaying => playing && (loop || Time.realtimeSinceStartup - startedAt < duration);
        public void Play() { if (!isPlaying) startedAt = Time.realtimeSinceStartup; playing = true; }
        public void Pause() => playing = false;
        public void Stop() => playing = false;
    }

    public class ParticleSystem : Component
    {
        public float startLifetime = 5f;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop is called; Unity's turns false on its own once a
        /// non-looping system has finished and its particles have died.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public static class GUI
    {
        /// <summary>
        /// Unity draws a button and returns true on the frame it is clicked, but this stub draws
        /// nothing and always returns false.
        /// </summary>
        public static bool Button(Rect position, string text) => false;
    }
}
