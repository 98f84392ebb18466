// Part of the engine stand-in (not Unity): the host's side, for the example and the tests. It registers
// scenes, builds objects as a scene does, marks prefabs, steps frames, drives input and reads the log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static bool QuitRequested { get; internal set; }
        public static bool Echo { get; set; } = true;
        public static readonly List<(LogType type, string message)> Log = new();
        /// <summary>Every clip an AudioSource started (Play, PlayOneShot, play on awake), in order.</summary>
        public static readonly List<(AudioSource source, AudioClip clip)> SoundsStarted = new();

        internal static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            Log.Add((type, text));
            if (Echo) Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
        }

        public static bool Logged(string part) => Log.Any(l => l.message.Contains(part));
        public static IEnumerable<string> Errors => Log.Where(l => l.type is LogType.Error or LogType.Exception).Select(l => l.message);

        /// <summary>Clears the whole engine; PlayerPrefs are read again from dataPath (a new empty folder when null).</summary>
        public static void Reset(string dataPath = null)
        {
            Engine.Reset();
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            SceneManager.ClearEvents();
            Log.Clear();
            SoundsStarted.Clear();
            QuitRequested = false;
            Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
            Application.persistentDataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "psx-standin-" + Guid.NewGuid().ToString("N"));
            PlayerPrefs.Unload();
        }

        public static void RegisterScene(string name, Action builder) => Engine.SceneBuilders[name] = builder;
        /// <summary>Loads a registered scene at once, as the first scene of a run.</summary>
        public static void LoadScene(string name) => Engine.LoadNow(name);
        /// <summary>Makes objects in the active scene as a scene file would: they wake after the builder returns.</summary>
        public static void Build(Action builder) => Engine.Build(Engine.ActiveScene, builder);
        /// <summary>Keeps an object out of every scene: it never wakes, updates or is found; only its copies live.</summary>
        public static GameObject MakePrefab(GameObject go) { go._prefab = true; return go; }

        public static void Step(float deltaTime = 1f / 60f) => Engine.Step(deltaTime);
        public static void Run(int frames, float deltaTime = 1f / 60f) { for (int i = 0; i < frames; i++) Step(deltaTime); }
        public static void RunSeconds(float seconds, float deltaTime = 1f / 60f) => Run((int)Math.Ceiling(seconds / deltaTime), deltaTime);

        public static void Hold(KeyCode key) => Input.Press(key);
        public static void Release(KeyCode key) => Input.Release(key);
        /// <summary>Presses the key for the next frame only.</summary>
        public static void Tap(KeyCode key) { Input.Press(key); Input.Taps.Add(key); }
        public static void SetMouseDelta(Vector2 delta) => Input.MouseDelta = delta;

        public static void Click(GameObject target)
        {
            var data = new PointerEventData(null) { pointerPress = target };
            foreach (var h in target.GetComponents<IPointerClickHandler>())
                if (!(h is Behaviour b) || b.isActiveAndEnabled) h.OnPointerClick(data);
            var button = target.GetComponent<UnityEngine.UI.Button>();
            if (button != null && button.isActiveAndEnabled && button.interactable) button.onClick.Invoke();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { public static EventSystem current { get; set; } }
    public class BaseEventData { public BaseEventData(EventSystem eventSystem) { } }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerPress { get; set; }
        public Vector2 position { get; set; }
    }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
}
