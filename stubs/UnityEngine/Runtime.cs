// Part of the engine stand-in (not Unity): time, legacy input, log, application, cursor, screen,
// PlayerPrefs (saved to a file), JsonUtility, scene management and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        /// <summary>
        /// This advances only through Advance, so it counts simulated frames. Unity's
        /// realtimeSinceStartup keeps counting wall-clock time between frames.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount => Engine.Frame;
        public static float timeScale { get; set; } = 1f;
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt; deltaTime = dt * timeScale;
            unscaledTime += dt; time += deltaTime; timeSinceLevelLoad += deltaTime;
        }
        internal static void Reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = timeSinceLevelLoad = 0f; timeScale = 1f; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Held = new(), Down = new(), Up = new(), Taps = new();
        internal static Vector2 MouseDelta;
        public static bool GetKey(KeyCode k) => Held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => Down.Contains(k);
        public static bool GetKeyUp(KeyCode k) => Up.Contains(k);
        public static bool GetMouseButtonDown(int b) => Down.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => Up.Contains(KeyCode.Mouse0 + b);
        /// <summary>
        /// This always gives the centre of a 1920x1080 screen, while Unity reports where the mouse
        /// actually is.
        /// </summary>
        public static Vector3 mousePosition => new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        /// <summary>
        /// Only "Mouse X" and "Mouse Y" give values; "Horizontal", "Vertical" and every other name
        /// give 0. Unity's default Horizontal and Vertical axes follow the arrow and WASD keys, and
        /// it reports an error for undefined names.
        /// </summary>
        public static float GetAxis(string axis) => axis == "Mouse X" ? MouseDelta.x : axis == "Mouse Y" ? MouseDelta.y : 0f;
        public static float GetAxisRaw(string axis) => GetAxis(axis);
        internal static void Press(KeyCode k) { if (Held.Add(k)) Down.Add(k); }
        internal static void Release(KeyCode k) { if (Held.Remove(k)) Up.Add(k); }
        internal static void EndFrame()
        {
            Down.Clear(); Up.Clear();
            foreach (var k in Taps) Release(k);
            Taps.Clear();
        }
        internal static void Reset() { Held.Clear(); Down.Clear(); Up.Clear(); Taps.Clear(); MouseDelta = Vector2.zero; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.Write(LogType.Log, message);
        /// <summary>
        /// The context object is dropped here, while Unity uses it to highlight that object in the
        /// editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => EngineHost.Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => EngineHost.Write(LogType.Error, message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e) => EngineHost.Write(LogType.Exception, e);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
    }

    public static class Application
    {
        /// <summary>
        /// This is always true here; Unity gives false in edit mode.
        /// </summary>
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath { get; internal set; }
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Both sizes are fixed here, while Unity reports the current window or display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonNode> _values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, JsonNode> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new();
                if (File.Exists(FilePath))
                    foreach (var kv in JsonNode.Parse(File.ReadAllText(FilePath)).AsObject())
                        _values[kv.Key] = kv.Value?.DeepClone();
                return _values;
            }
        }
        internal static void Unload() => _values = null;
        public static void SetInt(string key, int value) => Values[key] = JsonValue.Create(value);
        public static void SetFloat(string key, float value) => Values[key] = JsonValue.Create(value);
        public static void SetString(string key, string value) => Values[key] = JsonValue.Create(value);
        public static int GetInt(string key, int defaultValue = 0)
            => Values.TryGetValue(key, out var v) && v.GetValueKind() == JsonValueKind.Number && v.AsValue().TryGetValue(out int i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f)
            => Values.TryGetValue(key, out var v) && v.GetValueKind() == JsonValueKind.Number ? v.GetValue<float>() : defaultValue;
        public static string GetString(string key, string defaultValue = "")
            => Values.TryGetValue(key, out var v) && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            var o = new JsonObject();
            foreach (var kv in Values) o[kv.Key] = kv.Value?.DeepClone();
            File.WriteAllText(FilePath, o.ToJsonString());
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false)
            => obj == null ? "" : ToNode(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            var o = Activator.CreateInstance(type, true);
            if (!string.IsNullOrEmpty(json)) Fill(o, JsonNode.Parse(json));
            return o;
        }
        public static void FromJsonOverwrite(string json, object target) => Fill(target, JsonNode.Parse(json));

        /// <summary>
        /// Any field type passes through this filter, while Unity's JsonUtility serializes fields
        /// of custom classes only when that class is marked Serializable.
        /// </summary>
        static IEnumerable<FieldInfo> Fields(Type t) => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))));

        static JsonNode ToNode(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case Enum e: return JsonValue.Create(Convert.ToInt32(e));
                case int or long or float or double or short or byte: return JsonValue.Create(Convert.ToDouble(v));
                case IList l:
                    var a = new JsonArray();
                    foreach (var e in l) a.Add(ToNode(e));
                    return a;
            }
            var o = new JsonObject();
            foreach (var f in Fields(v.GetType())) o[f.Name] = ToNode(f.GetValue(v));
            return o;
        }

        static object FromNode(JsonNode n, Type t)
        {
            if (n == null) return null;
            if (t == typeof(string)) return n.GetValue<string>();
            if (t == typeof(bool)) return n.GetValue<bool>();
            if (t.IsEnum) return Enum.ToObject(t, (int)n.GetValue<double>());
            if (t.IsPrimitive) return Convert.ChangeType(n.GetValue<double>(), t);
            if (t.IsArray)
            {
                var arr = n.AsArray(); var r = Array.CreateInstance(t.GetElementType(), arr.Count);
                for (int i = 0; i < arr.Count; i++) r.SetValue(FromNode(arr[i], t.GetElementType()), i);
                return r;
            }
            if (typeof(IList).IsAssignableFrom(t))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in n.AsArray()) r.Add(FromNode(e, t.GetGenericArguments()[0]));
                return r;
            }
            var o = Activator.CreateInstance(t, true);
            Fill(o, n);
            return o;
        }

        static void Fill(object target, JsonNode n)
        {
            var obj = n.AsObject();
            foreach (var f in Fields(target.GetType()))
                if (obj.TryGetPropertyValue(f.Name, out var v)) f.SetValue(target, FromNode(v, f.FieldType));
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string name) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) => m_Type0 = t;
        public RequireComponent(Type t0, Type t1) { m_Type0 = t0; m_Type1 = t1; }
        public RequireComponent(Type t0, Type t1, Type t2) { m_Type0 = t0; m_Type1 = t1; m_Type2 = t2; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        public string name { get; }
        internal Scene(string name) { this.name = name; }
        public bool isLoaded => name != null;
        public bool IsValid() => name != null;
        public bool Equals(Scene o) => name == o.name;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public static bool operator ==(Scene a, Scene b) => a.Equals(b);
        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        /// <summary>
        /// Every load reports LoadSceneMode.Single here, even additive ones, while Unity passes the
        /// mode the scene was loaded with.
        /// </summary>
        internal static void RaiseLoaded(Scene s) => sceneLoaded?.Invoke(s, LoadSceneMode.Single);
        internal static void ClearEvents() => sceneLoaded = null;
        public static Scene GetActiveScene() => Engine.ActiveScene;

        public static void LoadScene(string sceneName) => Queue(sceneName, LoadSceneMode.Single, null);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            return Queue(sceneName, mode, op) ? op : null;
        }
        /// <summary>
        /// Any name is queued without the HasScene check that Queue makes, and an operation is
        /// always returned. Unity reports an invalid scene and returns null instead.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Engine.SceneOps.Add((sceneName, LoadSceneMode.Additive, op, true));
            return op;
        }

        static bool Queue(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (name == null || !Engine.HasScene(name))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return false;
            }
            Engine.SceneOps.Add((name, mode, op, false));
            return true;
        }
    }
}
