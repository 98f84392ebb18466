// Part of the engine stand-in (not Unity): cameras, lights, renderers, materials, shaders, textures,
// gizmos, the Animator and the render pipeline's Volume. They hold state; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        float? _aspect;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect { get => _aspect ?? (float)Screen.width / Screen.height; set => _aspect = value; }
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }

        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None)
            .FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>
        /// The ray starts at the camera's position, while Unity starts it on the near clip plane;
        /// its size always comes from Screen, even when a targetTexture is set.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (2f * pos.x / Screen.width - 1f) * t * aspect, y = (2f * pos.y / Screen.height - 1f) * t;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; } = LightShadows.None;
    }

    public class Renderer : Component
    {
        Material[] _materials = new Material[0];
        public bool enabled { get; set; } = true;
        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; }
        }
        // Like Unity, the first get gives this renderer its own copy of the material.
        public Material material
        {
            get { if (_materials.Length == 0) _materials = new Material[1]; return _materials[0] = Own(_materials[0]); }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { for (int i = 0; i < _materials.Length; i++) _materials[i] = Own(_materials[i]); return (Material[])_materials.Clone(); }
            set => _materials = (Material[])(value ?? new Material[0]).Clone();
        }
        Material Own(Material m)
        {
            if (m != null && m._owner == this) return m;
            var copy = m != null ? new Material(m) { name = m.name + " (Instance)" } : new Material(Shader.Find("Standard")) { name = "Default-Material (Instance)" };
            copy._owner = this;
            return copy;
        }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];
        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount { get => _positions.Length; set => Array.Resize(ref _positions, Math.Max(0, value)); }
        public Vector3 GetPosition(int index) => _positions[index];
        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < _positions.Length; i++) _positions[i] = positions[i];
        }
    }

    /// <summary>
    /// Find never gives null for a non-null name here, while Unity's Shader.Find returns null when
    /// no shader has that name.
    /// </summary>
    public class Shader : Object
    {
        internal readonly HashSet<string> _properties;
        static readonly string[] Lit = { "_Color", "_MainTex", "_BaseColor", "_BaseMap", "_EmissionColor", "_Metallic", "_Glossiness", "_Smoothness", "_Cutoff" };
        static readonly string[] Unlit = { "_Color", "_MainTex", "_BaseColor", "_BaseMap" };
        Shader(string name, IEnumerable<string> properties) { this.name = name; _properties = new HashSet<string>(properties); }
        // Any name gives a shader; a name with "Unlit" or "Sprites" has no emission, like the real ones.
        public static Shader Find(string name) => name == null ? null
            : new Shader(name, name.Contains("Unlit") || name.Contains("Sprites") || name.Contains("UI/") ? Unlit : Lit);
    }

    [Flags] public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, AnyEmissive = 3, EmissiveIsBlack = 4 }

    public class Material : Object
    {
        internal Renderer _owner;
        readonly Dictionary<string, Color> _colors = new();
        readonly Dictionary<string, float> _floats = new();
        readonly HashSet<string> _keywords = new();
        public Shader shader { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            _colors = new(source._colors); _floats = new(source._floats);
            _keywords = new(source._keywords);
            globalIlluminationFlags = source.globalIlluminationFlags;
        }

        /// <summary>
        /// This also counts names that were only set through SetColor or SetFloat, while Unity's
        /// HasProperty asks the shader alone.
        /// </summary>
        public bool HasProperty(string name) => (shader != null && shader._properties.Contains(name))
            || _colors.ContainsKey(name) || _floats.ContainsKey(name);
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => _colors[name] = value;
        public Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : (name == "_Color" || name == "_BaseColor" ? Color.white : Color.clear);
        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var f) ? f : 0f;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAFloat = 20 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;
        public TextureFormat format { get; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat;
            _pixels = new Color[width * height];
        }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color; }
        /// <summary>
        /// Coordinates outside the texture are always clamped here, whatever wrapMode says; Unity
        /// repeats or clamps them according to the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != _pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, _pixels, colors.Length);
        }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public struct AnimatorStateInfo
    {
        internal int _hash;
        public int shortNameHash => _hash;
        public bool IsName(string name) => Animator.StringToHash(name) == _hash;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> _floats = new();
        readonly Dictionary<int, bool> _bools = new();
        readonly HashSet<int> _triggers = new();
        readonly Dictionary<int, AnimatorStateInfo> _states = new();
        public float speed { get; set; } = 1f;

        // FNV-1a of the name: stable between runs, the same for by-name and by-hash calls.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        public void SetFloat(int id, float value) => _floats[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        // Damped: moves toward the value, closing 1 - e^(-deltaTime/dampTime) of the gap each call.
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float cur = GetFloat(id);
            _floats[id] = dampTime <= 0f ? value : cur + (value - cur) * (1f - MathF.Exp(-deltaTime / dampTime));
        }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(StringToHash(name), value, dampTime, deltaTime);
        public float GetFloat(int id) => _floats.TryGetValue(id, out var v) ? v : 0f;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public void SetBool(int id, bool value) => _bools[id] = value;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public bool GetBool(int id) => _bools.TryGetValue(id, out var v) && v;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public void SetTrigger(int id) => _triggers.Add(id);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        /// <summary>
        /// The state changes at once and layer -1 becomes layer 0. In Unity,
        /// GetCurrentAnimatorStateInfo shows the new state only after the Animator has updated.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => _states[Math.Max(layer, 0)] = new AnimatorStateInfo { _hash = stateNameHash };
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => _states.TryGetValue(layerIndex, out var s) ? s : default;
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public float weight { get; set; } = 1f;
        public float priority { get; set; }
    }
}
