// Stand-in for Unity's rendering and audio types: Camera, Light, Renderer, Material, Shader, Mesh,
// textures, ParticleSystem, LineRenderer, RenderSettings, AudioSource, AudioMixer. They keep the
// values they are given and give them back; nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; } = 4;
        public int height { get; protected set; } = 4;
    }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32, Depth, Default }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        /// <summary>
        /// The format and mipmap arguments are ignored and pixels are always stored as Color,
        /// whereas Unity allocates the texture in the requested format and builds mipmaps when
        /// asked.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        /// <summary>
        /// Coordinates outside the texture are dropped here, while Unity clamps or repeats them
        /// according to the texture's wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public void Apply() { }
        public bool Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; return true; }
        /// <summary>A real PNG of the texture's pixels (RGBA, no compression).</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new List<byte>();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.Add(0);
                for (int x = 0; x < width; x++) { Color32 c = pixels[y * width + x]; raw.Add(c.r); raw.Add(c.g); raw.Add(c.b); raw.Add(c.a); }
            }
            var png = new List<byte> { 137, 80, 78, 71, 13, 10, 26, 10 };
            void Chunk(string type, byte[] data)
            {
                byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
                png.AddRange(BigEndian(data.Length)); png.AddRange(t); png.AddRange(data);
                png.AddRange(BigEndian((int)Crc(t.Concat(data).ToArray())));
            }
            var ihdr = new List<byte>(); ihdr.AddRange(BigEndian(width)); ihdr.AddRange(BigEndian(height)); ihdr.AddRange(new byte[] { 8, 6, 0, 0, 0 });
            Chunk("IHDR", ihdr.ToArray());
            using (var ms = new System.IO.MemoryStream())
            {
                using (var z = new System.IO.Compression.ZLibStream(ms, System.IO.Compression.CompressionLevel.Fastest, true)) z.Write(raw.ToArray());
                Chunk("IDAT", ms.ToArray());
            }
            Chunk("IEND", new byte[0]);
            return png.ToArray();
        }
        static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        static uint Crc(byte[] data)
        {
            uint c = 0xffffffff;
            foreach (byte b in data) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1; }
            return c ^ 0xffffffff;
        }
    }
    public class Cubemap : Texture { }
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        public static RenderTexture active { get; set; }
        public bool Create() => true;
        public void Release() { }
    }
    public class Sprite : Object
    {
        public Texture2D texture { get; set; } = new Texture2D(4, 4);
        public Rect rect => new Rect(0, 0, texture.width, texture.height);
        /// <summary>
        /// The rect and pivot are discarded, so rect afterwards always spans the whole texture;
        /// Unity's sprite keeps the rect it was created with.
        /// </summary>
        public static Sprite Create(Texture2D tex, Rect r, Vector2 pivot) => new Sprite { texture = tex };
    }
    public class Font : Object { }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static readonly Dictionary<int, Color> globalColors = new Dictionary<int, Color>();
        /// <summary>
        /// Any name yields a new Shader, whereas Unity returns null when no shader of that name
        /// exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
        public static void SetGlobalColor(int id, Color c) => globalColors[id] = c;
        public static void SetGlobalColor(string name, Color c) => SetGlobalColor(PropertyToID(name), c);
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader;
        public int renderQueue;
        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; foreach (var kv in source.props) props[kv.Key] = kv.Value; name = source.name; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        /// <summary>
        /// True only for names already set on this material, whereas Unity answers from the
        /// shader's declared properties regardless of what has been set.
        /// </summary>
        public bool HasProperty(string name) => props.ContainsKey(name);
        public void SetColor(string name, Color c) => props[name] = c;
        public Color GetColor(string name) => props.TryGetValue(name, out object v) && v is Color c ? c : Color.white;
        public void SetFloat(string name, float f) => props[name] = f;
        public float GetFloat(string name) => props.TryGetValue(name, out object v) && v is float f ? f : 0;
        public void SetInt(string name, int i) => props[name] = (float)i;
        public void SetVector(string name, Vector4 v) => props[name] = v;
        public Vector4 GetVector(string name) => props.TryGetValue(name, out object v) && v is Vector4 f ? f : Vector4.zero;
        public void SetTexture(string name, Texture t) => props[name] = t;
        public Texture GetTexture(string name) => props.TryGetValue(name, out object v) ? v as Texture : null;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public int vertexCount => vertices.Length;
        public Bounds bounds { get { if (vertices.Length == 0) return new Bounds(); var b = new Bounds(vertices[0], Vector3.zero); foreach (Vector3 v in vertices) b.Encapsulate(v); return b; } }
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; triangles = new int[0]; colors = new Color[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Returns the shared mesh itself, so edits reach every user of it; Unity's mesh getter
        /// first replaces it with a copy owned by this filter.
        /// </summary>
        public Mesh mesh { get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; } set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        [SerializeField] Material[] moreMaterials = new Material[0]; // the materials after the first
        public Material[] sharedMaterials
        {
            get => sharedMaterial != null ? new[] { sharedMaterial }.Concat(moreMaterials).ToArray() : new Material[0];
            set { sharedMaterial = value != null && value.Length > 0 ? value[0] : null; moreMaterials = value != null && value.Length > 1 ? value.Skip(1).ToArray() : new Material[0]; }
        }
        /// <summary>
        /// Returns and edits the shared material directly, whereas Unity clones it into an instance
        /// for this renderer on first access.
        /// </summary>
        public Material material { get { if (sharedMaterial == null) sharedMaterial = new Material(); return sharedMaterial; } set => sharedMaterial = value; }
        public Material[] materials { get => new[] { material }.Concat(moreMaterials).ToArray(); set => sharedMaterials = value; }
        public bool receiveShadows = true;
        public Rendering.ShadowCastingMode shadowCastingMode;
        public int sortingOrder;
        /// <summary>
        /// The box is the transform's position and lossy scale, not the drawn geometry, unlike
        /// Unity, which bounds the mesh in world space.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public Mesh sharedMesh;
        public void SetBlendShapeWeight(int index, float w) => weights[index] = w;
    }
    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        public Color startColor = Color.white, endColor = Color.white;
        public float startWidth = 1, endWidth = 1;
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, Math.Max(0, value)); }
        public void SetVertexCount(int n) => positionCount = n;
        public void SetPosition(int i, Vector3 p) { if (i >= 0 && i < positions.Length) positions[i] = p; }
        public void SetColors(Color a, Color b) { startColor = a; endColor = b; }
        public void SetWidth(float a, float b) { startWidth = a; endWidth = b; }
    }
    public class TrailRenderer : Renderer { public float time = 1; public void Clear() { } }

    public class TextMesh : Component { public string text = ""; public Color color = Color.white; }

    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public float emissionRate = 10, startLifetime = 1, startSize = 1, startSpeed = 1;
        public Color startColor = Color.white;
        public bool loop = true;
        public float duration = 1;
        bool playing = true;
        public bool isPlaying => playing;
        public void Play() => playing = true;
        public void Play(bool withChildren) => playing = true;
        public void Stop() => playing = false;
        public void Stop(bool withChildren) => playing = false;
        public void Pause() => playing = false;
        public void Clear() { }
        /// <summary>
        /// Emits nothing and no particle count exists; Unity spawns count particles immediately.
        /// </summary>
        public void Emit(int count) { }
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren, bool restart) { }
        /// <summary>
        /// Mirrors the playing flag only, so Stop makes it false at once; Unity stays alive while
        /// particles emitted earlier are still alive.
        /// </summary>
        public bool IsAlive() => playing;
        public bool IsAlive(bool withChildren) => playing;
        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.enableEmission; set => ps.enableEmission = value; }
            public float rateOverTimeMultiplier { get => ps.emissionRate; set => ps.emissionRate = value; }
        }
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float startLifetimeMultiplier { get => ps.startLifetime; set => ps.startLifetime = value; }
            public float startSizeMultiplier { get => ps.startSize; set => ps.startSize = value; }
        }
    }

    public enum LightShadows { None, Hard, Soft }
    public enum LightType { Spot, Directional, Point }
    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1, range = 10, spotAngle = 30, shadowStrength = 1, bounceIntensity = 1;
        public LightShadows shadows;
        public LightType type = LightType.Directional;
        public int cullingMask = -1;
    }
    public class LensFlare : Behaviour { public float brightness = 1; public Color color = Color.white; }
    public class Projector : Behaviour { public Material material; public float orthographicSize = 1; }
    public class Skybox : Behaviour { public Material material; }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    /// <summary>Camera with a simple perspective (or orthographic) projection for the point conversions.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, orthographicSize = 5, depth;
        public bool orthographic, useOcclusionCulling = true, allowHDR;
        public Color backgroundColor = Color.black;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0, 0, 1, 1);
        public Shader replacementShader;
        public string replacementTag;
        float aspectValue = -1;
        public float aspect { get => aspectValue > 0 ? aspectValue : (float)pixelWidth / pixelHeight; set => aspectValue = value; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public int renderCount;

        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
        /// <summary>
        /// Always the main camera here, while Unity gives the camera currently rendering and null
        /// outside rendering.
        /// </summary>
        public static Camera current => main;
        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>();

        public void Render() => renderCount++;
        public void RenderWithShader(Shader shader, string tag) => renderCount++;
        public void SetReplacementShader(Shader shader, string tag) { replacementShader = shader; replacementTag = tag; }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p);
            if (orthographic) return new Vector3(0.5f + l.x / (2 * orthographicSize * aspect), 0.5f + l.y / (2 * orthographicSize), l.z);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Math.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
            return new Vector3(0.5f + l.x / (z * t * aspect) * 0.5f, 0.5f + l.y / (z * t) * 0.5f, l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            if (orthographic) return transform.TransformPoint(new Vector3((v.x - 0.5f) * 2 * orthographicSize * aspect, (v.y - 0.5f) * 2 * orthographicSize, v.z));
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return transform.TransformPoint(new Vector3((v.x - 0.5f) * 2 * v.z * t * aspect, (v.y - 0.5f) * 2 * v.z * t, v.z));
        }
        public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 v = WorldToViewportPoint(p); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        public Ray ViewportPointToRay(Vector3 v) { Vector3 a = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane)); Vector3 b = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane + 1)); return new Ray(a, b - a); }
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = Color.grey;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.grey;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
    }

    public class AudioClip : Object
    {
        public float length = 1;
        public int samples => (int)(length * frequency);
        public int frequency = 44100;
    }
    public class AudioBehaviour : Behaviour { }
    public class AudioListener : AudioBehaviour
    {
        public static float volume { get; set; } = 1;
        public static bool pause { get; set; }
    }
    public class AudioSource : AudioBehaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1, spatialBlend, minDistance = 1, maxDistance = 500, time, panStereo;
        public bool loop, playOnAwake = true, mute;
        bool playing;
        /// <summary>
        /// Nothing ever clears playing when a clip would end, so a non-looping source reports
        /// playing until Stop or Pause; in Unity it turns false once the clip finishes.
        /// </summary>
        public bool isPlaying => playing && enabled && gameObject.activeInHierarchy;
        public void Play() => playing = true;
        public void Play(ulong delay) => playing = true;
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float v) { }
        public void Stop() => playing = false;
        public void Pause() => playing = false;
        internal override void EngineAwake() { if (playOnAwake && clip != null) playing = true; }
    }
    public class Avatar : Object { }
    public class Motion : Object { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Any name is accepted and stored with true returned, whereas Unity returns false for a
        /// name that is not an exposed mixer parameter.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine
{
    public static class ScreenCapture
    {
        /// <summary>Nothing is drawn: the capture is a blank image of the screen's size.</summary>
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            // The file is written immediately during the call, while Unity writes it later, at the
            // end of the current frame.
            System.IO.File.WriteAllBytes(filename, new Texture2D(Screen.width * System.Math.Max(1, superSize), Screen.height * System.Math.Max(1, superSize)).EncodeToPNG());
        }
    }
}
