// Part of the engine stand-in (not Unity): the player loop (life-cycle messages, coroutines, Invoke,
// delayed destroys, scene loads) and Instantiate's copy of a hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> All = new();
        internal static readonly Scene DontDestroyScene = new Scene("DontDestroyOnLoad");
        internal static Scene ActiveScene = new Scene("Untitled");
        internal static Scene CurrentScene = ActiveScene;
        internal static int BuildDepth;
        internal static readonly List<Component> PendingWake = new();
        internal static int Frame;
        internal static readonly List<Coroutine> Coroutines = new();
        internal static readonly List<(MonoBehaviour owner, string method, float at, float repeat)> Invokes = new();
        internal static readonly List<(Object obj, float at)> Destroys = new();
        internal static readonly Dictionary<string, Action> SceneBuilders = new();
        internal static readonly List<(string name, LoadSceneMode mode, AsyncOperation op, bool unload)> SceneOps = new();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new();

        internal static void Reset()
        {
            foreach (var g in All.ToList()) if (g.transform._parent == null && !g.IsPrefab) DestroyNow(g);
            foreach (var g in All) { g._destroyed = true; foreach (var c in g._components) c._destroyed = true; }
            All.Clear(); PendingWake.Clear(); Coroutines.Clear(); Invokes.Clear(); Destroys.Clear();
            SceneBuilders.Clear(); SceneOps.Clear(); BuildDepth = 0; Frame = 0;
            ActiveScene = CurrentScene = new Scene("Untitled");
        }

        internal static void Register(GameObject go) => All.Add(go);
        internal static IEnumerable<GameObject> Live() => All.Where(g => !g._destroyed && !g.IsPrefab).ToList();

        internal static IEnumerable<Object> FindAll(Type t, bool includeInactive)
        {
            foreach (var g in Live())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (t.IsInstanceOfType(g)) { yield return g; continue; }
                foreach (var c in g._components.ToList())
                    if (!c._destroyed && t.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static MethodInfo FindMethod(Type t, string name)
        {
            if (_methods.TryGetValue((t, name), out var m)) return m;
            for (var k = t; k != null && m == null; k = k.BaseType)
                m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name);
            return _methods[(t, name)] = m;
        }

        internal static object Send(Object target, string message, params object[] args)
        {
            var m = FindMethod(target.GetType(), message);
            if (m == null) return null;
            try
            {
                var r = m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
                return r;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // ---- life cycle ----
        internal static void ComponentAdded(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (BuildDepth > 0) PendingWake.Add(b);
            else Wake(b);
        }

        internal static void Wake(Behaviour b)
        {
            if (b._awoken || b._destroyed || b.gameObject.IsPrefab || !b.gameObject.activeInHierarchy) return;
            b._awoken = true;
            Send(b, "Awake");
            if (b._enabled && !b._destroyed && b.gameObject.activeInHierarchy) DoEnable(b);
        }

        static void DoEnable(Behaviour b)
        {
            if (b._onEnabled) return;
            b._onEnabled = true;
            Send(b, "OnEnable");
        }

        static void DoDisable(Behaviour b)
        {
            if (!b._onEnabled) return;
            b._onEnabled = false;
            Send(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b._gameObject == null || b.gameObject.IsPrefab) return;
            if (!b._awoken) { if (BuildDepth == 0 && b._enabled) Wake(b); return; }
            if (b._enabled && b.gameObject.activeInHierarchy) DoEnable(b);
            else DoDisable(b);
        }

        static IEnumerable<GameObject> Hierarchy(GameObject go)
        {
            yield return go;
            foreach (var ch in go.transform._children.ToList())
                foreach (var g in Hierarchy(ch.gameObject)) yield return g;
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            if (go.IsPrefab) return;
            foreach (var g in Hierarchy(go).ToList())
            {
                if (g.activeInHierarchy != nowActive) continue;
                foreach (var b in g._components.OfType<Behaviour>().ToList())
                {
                    if (nowActive)
                    {
                        if (!b._awoken) { if (BuildDepth == 0) Wake(b); }
                        else if (b._enabled) DoEnable(b);
                    }
                    else DoDisable(b);
                }
                if (!nowActive)
                    foreach (var co in Coroutines.Where(c => c.owner.gameObject == g).ToList()) co.Stop();
            }
        }

        internal static void WakePending()
        {
            var list = PendingWake.ToList();
            PendingWake.Clear();
            foreach (var c in list) if (c is Behaviour b) Wake(b);
        }

        internal static void Build(Scene scene, Action builder)
        {
            var prev = CurrentScene;
            CurrentScene = scene;
            BuildDepth++;
            try { builder(); }
            finally { BuildDepth--; CurrentScene = prev; }
            if (BuildDepth == 0) WakePending();
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float at) => Destroys.Add((obj, at));

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                var all = Hierarchy(go).ToList();
                foreach (var g in all)
                    foreach (var b in g._components.OfType<Behaviour>().ToList()) DoDisable(b);
                foreach (var g in all)
                    foreach (var b in g._components.OfType<Behaviour>().ToList())
                        if (b._awoken) Send(b, "OnDestroy");
                foreach (var g in all)
                {
                    foreach (var c in g._components) Forget(c);
                    g._destroyed = true;
                    All.Remove(g);
                }
                go.transform._parent?._children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform here destroys its whole GameObject; Unity refuses to
                // destroy a Transform component and logs an error instead.
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is Behaviour b) { DoDisable(b); if (b._awoken) Send(b, "OnDestroy"); }
                Forget(c);
                c.gameObject._components.Remove(c);
            }
            else obj._destroyed = true;
        }

        static void Forget(Component c)
        {
            c._destroyed = true;
            foreach (var co in Coroutines.Where(x => x.owner == c).ToList()) co.Stop();
            Invokes.RemoveAll(i => i.owner == c);
        }

        // ---- coroutines and Invoke ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in Coroutines.Where(c => c.owner == owner && c.root == routine).ToList()) co.Stop();
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in Coroutines.Where(c => c.owner == owner).ToList()) co.Stop();
        }

        internal static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.Stop(); return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.Stop(); return; }
                    continue;
                }
                var cur = top.Current;
                if (cur is IEnumerator inner && !(cur is CustomYieldInstruction)) { co.stack.Push(inner); continue; }
                co.wait = cur;
                co.yieldFrame = Frame;
                if (cur is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                if (cur is WaitForSecondsRealtime wr) co.resumeAt = Time.unscaledTime + wr.seconds;
                return;
            }
        }

        /// <summary>
        /// Any other wait, including null, WaitForEndOfFrame and WaitForFixedUpdate, resumes in the
        /// first Step after the one it yielded in, after Update. In Unity, WaitForEndOfFrame
        /// resumes at the end of the same frame, and WaitForFixedUpdate resumes after the next
        /// physics step.
        /// </summary>
        static bool Ready(Coroutine co) => co.wait switch
        {
            WaitForSeconds _ => Time.time >= co.resumeAt,
            WaitForSecondsRealtime _ => Time.unscaledTime >= co.resumeAt,
            WaitUntil u => u.predicate(),
            WaitWhile w => !w.predicate(),
            Coroutine c => c.done,
            AsyncOperation op => op.isDone,
            CustomYieldInstruction y => !y.keepWaiting,
            _ => Frame > co.yieldFrame,
        };

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
            => Invokes.Add((owner, method, Time.time + delay, repeat));
        internal static void CancelInvoke(MonoBehaviour owner, string method)
            => Invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method)
            => Invokes.Any(i => i.owner == owner && i.method == method);

        // ---- the frame ----
        static IEnumerable<Behaviour> Running() => Live().Where(g => g.activeInHierarchy)
            .SelectMany(g => g._components.OfType<Behaviour>()).ToList();

        static void Message(string name, bool started)
        {
            foreach (var b in Running())
                if (!b._destroyed && b._awoken && b._enabled && b.gameObject.activeInHierarchy && b._started == started)
                {
                    if (!started) b._started = true;
                    Send(b, name);
                }
        }

        internal static void Step(float dt)
        {
            Frame++;
            Time.Advance(dt);
            Message("Start", false);
            // Physics.Simulate is called once per Step with the whole deltaTime, and Step sends no
            // FixedUpdate message. Unity runs physics and FixedUpdate in fixed-size steps, zero or
            // more times a frame.
            Physics.Simulate(Time.deltaTime);
            Message("Update", true);
            for (int i = 0; i < Invokes.Count; i++)
            {
                var inv = Invokes[i];
                if (Time.time < inv.at) continue;
                if (inv.repeat > 0f) Invokes[i] = (inv.owner, inv.method, inv.at + inv.repeat, inv.repeat);
                else { Invokes.RemoveAt(i); i--; }
                if (inv.owner) Send(inv.owner, inv.method);
            }
            foreach (var co in Coroutines.ToList())
                if (!co.done && co.owner && co.owner.gameObject.activeInHierarchy && Ready(co)) Advance(co);
            Message("LateUpdate", true);
            foreach (var d in Destroys.Where(d => d.at <= Time.time).ToList())
            {
                Destroys.Remove(d);
                DestroyNow(d.obj);
            }
            RunSceneOps();
            Input.EndFrame();
        }

        // ---- scenes ----
        internal static bool HasScene(string name) => SceneBuilders.ContainsKey(name);

        static void RunSceneOps()
        {
            foreach (var op in SceneOps.ToList())
            {
                SceneOps.Remove(op);
                if (op.unload)
                    foreach (var g in Live().Where(g => g.transform._parent == null && g.scene.name == op.name)) DestroyNow(g);
                else if (op.mode == LoadSceneMode.Single) LoadNow(op.name);
                else Build(new Scene(op.name), SceneBuilders[op.name]);
                if (op.op != null) { op.op.progress = 1f; op.op.isDone = true; }
            }
        }

        internal static void LoadNow(string name)
        {
            foreach (var g in Live().Where(g => g.transform._parent == null && g._scene != DontDestroyScene))
                DestroyNow(g);
            ActiveScene = new Scene(name);
            Time.timeSinceLevelLoad = 0f;
            Build(ActiveScene, SceneBuilders[name]);
            SceneManager.RaiseLoaded(ActiveScene);
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var pairs = new List<(Component src, Component dst)>();
            GameObject CopyGo(GameObject s, string name)
            {
                var g = new GameObject(name, s.transform is RectTransform) { tag = s.tag, layer = s.layer };
                g._activeSelf = s._activeSelf;
                map[s] = g; map[s.transform] = g.transform;
                g.transform.localPosition = s.transform.localPosition;
                g.transform.localRotation = s.transform.localRotation;
                g.transform.localScale = s.transform.localScale;
                pairs.Add((s.transform, g.transform));
                foreach (var c in s._components)
                {
                    if (c is Transform || c._destroyed) continue;
                    var d = g.AddRaw(c.GetType());
                    if (d is Behaviour db) db._enabled = ((Behaviour)c)._enabled;
                    map[c] = d; pairs.Add((c, d));
                }
                foreach (var ch in s.transform._children)
                {
                    var cg = CopyGo(ch.gameObject, ch.name);
                    cg.transform._parent = g.transform; g.transform._children.Add(cg.transform);
                }
                return g;
            }
            var root = CopyGo(srcGo, srcGo.name + "(Clone)");
            foreach (var (s, d) in pairs) if (!(s is Transform)) CopyFields(s, d, map);
            if (parent != null) { root.transform._parent = parent; parent._children.Add(root.transform); }
            if (pos.HasValue) root.transform.position = pos.Value;
            if (rot.HasValue) root.transform.rotation = rot.Value;
            var wake = pairs.Select(p => p.dst).OfType<Behaviour>().ToList();
            if (BuildDepth > 0) PendingWake.AddRange(wake);
            else foreach (var b in wake) Wake(b);
            return original is GameObject ? root : map[original];
        }

        static readonly Assembly StandIn = typeof(Object).Assembly;

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour)
                 && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool all = t.Assembly == StandIn;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || !all && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))))
                        continue;
                    f.SetValue(dst, MapValue(f.GetValue(src), map));
                }
            }
        }

        static object MapValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                {
                    var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) n.SetValue(MapValue(a.GetValue(i), map), i);
                    return n;
                }
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var n = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) n.Add(MapValue(e, map));
                    return n;
                }
            }
            var type = v.GetType();
            if (type.IsClass && type.IsSerializable && !(v is Delegate))
            {
                var n = Activator.CreateInstance(type, true);
                CopyFields(v, n, map);
                return n;
            }
            // Delegates and instances of classes that are not [Serializable] come back as the same
            // reference, so the original and the clone share them. Unity does not copy such fields
            // at all, so its clone keeps its own initial value.
            return v;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new();
        internal object wait;
        internal int yieldFrame;
        internal float resumeAt;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }
        internal void Stop() { done = true; Engine.Coroutines.Remove(this); }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) => seconds = time;
        /// <summary>
        /// keepWaiting is always false in this stub. In Unity it stays true until the time has
        /// passed; here the engine's Ready checks the time itself.
        /// </summary>
        public override bool keepWaiting => false;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        /// <summary>
        /// allowSceneActivation is only stored: Engine.RunSceneOps finishes the load even when it
        /// is false. Unity holds such a load at progress 0.9 until it is set back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
    }
}
