// Stand-in for the Unity engine's player loop: messages (Awake, Start, Update), coroutines, Invoke,
// deferred Destroy and scene loads, one frame at a time as the host asks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double until;
        internal int frame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal string scene;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    internal static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<(MonoBehaviour owner, string method, double at)> invokes = new List<(MonoBehaviour, string, double)>();
        internal static List<(Object target, double at)> destroys = new List<(Object, double)>();
        internal static List<AsyncOperation> loads = new List<AsyncOperation>();
        internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string activeScene = string.Empty;
        internal static bool building;
        internal static int frame;

        // Awake for every component of the tree that is active and not yet awake.
        internal static void Wake(GameObject root)
        {
            // Only Awake is sent; the OnEnable that Unity sends right after it is never called in
            // this stub.
            foreach (var b in root.GetComponentsInChildren<MonoBehaviour>(false))
                if (!b.awoken && b.Alive && b.gameObject.activeInHierarchy)
                {
                    b.awoken = true;
                    b.Send("Awake");
                }
        }

        // Fields of a copy that point into the original tree now point into the copy.
        internal static void Remap(Component c, Dictionary<object, object> map)
        {
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(c);
                    if (v is Object o && map.TryGetValue(o, out var mapped))
                        f.SetValue(c, mapped);
                    else if (v is Object[] array)
                        f.SetValue(c, Array.ConvertAll(array, e => e is not null && map.TryGetValue(e, out var m) ? (Object)m : e));
                    else if (v is IList list && f.FieldType.IsGenericType && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                    {
                        var copy = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (var e in list)
                            copy.Add(e is not null && map.TryGetValue(e, out var m) ? m : e);
                        f.SetValue(c, copy);
                    }
                }
        }

        /// <summary>
        /// Destroying here sends no OnDisable or OnDestroy to the behaviours being removed.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject g)
            {
                foreach (var child in g.transform.children.ToArray())
                    DestroyNow(child.gameObject);
                g.transform.parent?.children.Remove(g.transform);
                foreach (var c in g.components.ToArray())
                    DestroyNow(c);
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                if (c is MonoBehaviour b)
                    b.StopAllCoroutines();
                c.destroyed = true;
                return;
            }
            obj.destroyed = true;
        }

        // As the engine does, an exception in a script is logged and the frame goes on.
        internal static bool Call(Action call)
        {
            try
            {
                call();
                return true;
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
                return false;
            }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        // Runs the routine to its next yield and notes what it waits for.
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                if (!co.owner)
                {
                    co.done = true;
                    break;
                }
                var top = co.stack.Peek();
                bool more = false;
                if (!Call(() => more = top.MoveNext()))
                {
                    co.done = true;
                    break;
                }
                if (!more)
                {
                    co.stack.Pop();
                    co.done = co.stack.Count == 0;
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = top.Current;
                co.frame = frame;
                if (co.wait is WaitForSeconds w)
                    co.until = Time.now + w.seconds;
                return;
            }
        }

        static bool Due(Coroutine co, bool endOfFrame)
        {
            switch (co.wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.now >= co.until;
                case Coroutine other: return !endOfFrame && other.done;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                default: return !endOfFrame && frame > co.frame;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
                if (!co.done && Due(co, endOfFrame))
                    Step(co);
            coroutines.RemoveAll(co => co.done);
        }

        static bool Runs(MonoBehaviour b) =>
            b.awoken && b.enabled && b.Alive && b.gameObject.activeInHierarchy && !b.gameObject.IsAsset;

        /// <summary>
        /// Each frame runs only Start, Update, coroutines, Invoke calls, pending destroys and scene
        /// loads; FixedUpdate and LateUpdate are never sent.
        /// </summary>
        internal static void Frame()
        {
            frame++;
            Time.now += Time.deltaTime;
            behaviours.RemoveAll(b => !b.Alive);
            objects.RemoveAll(g => !g.Alive);
            foreach (var b in behaviours.ToArray())
                if (!b.started && Runs(b))
                {
                    b.started = true;
                    b.Send("Start");
                }
            foreach (var b in behaviours.ToArray())
                if (b.started && Runs(b))
                    b.Send("Update");
            RunCoroutines(false);
            foreach (var call in invokes.ToArray())
                if (Time.now >= call.at)
                {
                    invokes.Remove(call);
                    if (call.owner)
                        Call(() => call.owner.GetType().GetMethod(call.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(call.owner, null));
                }
            // Progress is simulated at 0.1 per frame, capped at 0.9, so a load needs about nine
            // frames. It then activates in the first frame in which allowSceneActivation is true.
            foreach (var op in loads)
                if (op.progress < 0.9f)
                    op.progress = Math.Min(0.9f, op.progress + 0.1f);
            RunCoroutines(true);
            foreach (var d in destroys.ToArray())
                if (Time.now >= d.at)
                {
                    destroys.Remove(d);
                    DestroyNow(d.target);
                }
            var ready = loads.Find(op => op.allowSceneActivation && op.progress >= 0.9f);
            if (ready != null)
            {
                loads.Remove(ready);
                LoadNow(ready.scene);
                ready.progress = 1f;
                ready.isDone = true;
            }
            Input.Clear();
        }

        // Roots not kept by DontDestroyOnLoad go, the scene's builder runs, then the Awakes.
        internal static void LoadNow(string name)
        {
            // Unity logs an error for a scene it cannot load; this stub throws instead.
            if (!scenes.TryGetValue(name, out var build))
                throw new ArgumentException("Scene '" + name + "' is not registered.");
            foreach (var g in Roots())
                if (!g.dontDestroy)
                    DestroyNow(g);
            objects.RemoveAll(g => !g.Alive);
            loads.Clear();
            activeScene = name;
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            foreach (var g in Roots())
                Wake(g);
        }

        // The live scene objects that have no parent, assets left out.
        internal static List<GameObject> Roots() => objects.FindAll(g => g.Alive && g.transform.parent is null && !g.asset);
    }

    public static class Time
    {
        internal static double now;
        /// <summary>
        /// Fixed at 1/30 second, so Time.time advances exactly one thirtieth per frame rather than
        /// following real time.
        /// </summary>
        public static float deltaTime { get; internal set; } = 1f / 30f;
        public static float time => (float)now;
    }
}
