// Part of the engine stand-in (not Unity): the object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour), Instantiate/Destroy and object searches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        static int _nextId = 1;
        internal readonly int _id = _nextId++;
        internal bool _destroyed;
        string _name;
        public virtual string name { get => _name ?? ""; set => _name = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a._destroyed, bn = ReferenceEquals(b, null) || b._destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && !this;
        public override int GetHashCode() => _id;
        public override string ToString() => $"{name} ({GetType().Name})";

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Engine.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)Engine.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Engine.Clone(original, parent, position, rotation);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            Engine.ScheduleDestroy(obj, Time.time + t);
        }
        public static void DestroyImmediate(Object obj) { if (obj) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // DontDestroyOnLoad here moves the whole root hierarchy even when the target is a
            // child, unlike Unity, which accepts only root objects (or their components) and
            // leaves a child in its scene with a warning.
            if (go != null) go.transform.root.gameObject._scene = Engine.DontDestroyScene;
        }

        /// <summary>
        /// The sort argument is ignored in this stub, so InstanceID sorting gives no ordering,
        /// unlike Unity, which sorts by instance ID when asked.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object
            => Engine.FindAll(typeof(T), inactive == FindObjectsInactive.Include).Cast<T>().ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sort) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sort);
        public static T FindFirstObjectByType<T>() where T : Object => (T)Engine.FindAll(typeof(T), false).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new();
        internal bool _activeSelf = true;
        internal bool _prefab;
        internal Scene _scene;
        internal Transform _transform;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _scene = Engine.CurrentScene;
            Engine.Register(this);
            _transform = (Transform)AddRaw(typeof(Transform));
            if (components != null) foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rect) // used by Instantiate for RectTransform roots
        {
            this.name = name;
            _scene = Engine.CurrentScene;
            Engine.Register(this);
            _transform = (Transform)AddRaw(rect ? typeof(RectTransform) : typeof(Transform));
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public Scene scene => transform.root.gameObject._scene;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsPrefab => transform.root.gameObject._prefab;
        /// <summary>
        /// CompareTag here is a plain string comparison, so a tag that is not defined just gives
        /// false, while Unity logs an error for it.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            bool nowActive = activeInHierarchy;
            if (wasActive != nowActive) Engine.HierarchyActiveChanged(this, nowActive);
        }

        internal Component AddRaw(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            c._gameObject = this;
            if (c is Transform tr && _transform != null)
            {
                // a UI component turns the Transform into a RectTransform, as Unity does
                var old = _transform; _components.Remove(old);
                tr.CopyFrom(old); _transform = tr;
                _components.Insert(0, tr);
                return tr;
            }
            _components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (r != null && !r.IsAbstract && GetComponent(r) == null) AddComponent(r);
            if (typeof(UnityEngine.UI.Graphic).IsAssignableFrom(t) || t == typeof(Canvas))
                if (!(transform is RectTransform)) AddRaw(typeof(RectTransform));
            if (typeof(Transform).IsAssignableFrom(t)) return GetComponent(t) ?? AddRaw(t);
            var c = AddRaw(t);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => _components.FirstOrDefault(c => !c._destroyed && t.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                list.AddRange(t.gameObject.GetComponents<T>());
                foreach (var ch in t._children) Walk(ch);
            }
            Walk(transform);
            return list.ToArray();
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null && (includeInactive || t.gameObject.activeInHierarchy)) return c;
            }
            return default;
        }

        /// <summary>
        /// Find here matches the whole name only, unlike Unity, which also accepts a
        /// slash-separated path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.Live().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        /// <summary>
        /// A tag that is not defined gives null here (or an empty array below), unlike Unity, which
        /// throws a UnityException.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Engine.Live().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Live().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public override string name { get => _gameObject?.name; set => _gameObject.name = value; }
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public bool CompareTag(string t) => _gameObject.CompareTag(t);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => _gameObject.GetComponent(t);
        public bool TryGetComponent<T>(out T c) => _gameObject.TryGetComponent(out c);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => _gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool _awoken, _started, _onEnabled;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; Engine.EnabledChanged(this); }
        }
        public bool isActiveAndEnabled => _enabled && _gameObject.activeInHierarchy && _awoken;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine c) { if (c != null) c.Stop(); }
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopAllCoroutines(this);
        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Engine.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t)
        {
            var so = (ScriptableObject)Activator.CreateInstance(t, true);
            // The new instance is named after its type in this stub, while Unity does not set a
            // name on a created ScriptableObject.
            so.name = t.Name;
            Engine.FindMethod(t, "Awake")?.Invoke(so, null);
            Engine.FindMethod(t, "OnEnable")?.Invoke(so, null);
            return so;
        }
    }
}
