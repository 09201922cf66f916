// Stand-in for the Unity engine (UnityEngine): the player loop (lifecycle calls, frames, destroys) that the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host calls Frame once per frame and Reset between runs. Engine keeps the scene roots,
    /// the registered behaviours, the pending destroys and a per-type method cache, and it invokes
    /// lifecycle methods by name through reflection. A behaviour therefore gets Awake, OnEnable,
    /// Start, Update and the other messages only through these lists.
    /// </summary>
    public static class EngineLoop
    {
        // One frame: advance Time; the keys pressed since the last frame; held scene loads; pending Starts; Update; coroutines; LateUpdate; end-of-frame coroutines; pending destroys.
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.NextFrame();
            SceneManagement.SceneManager.ActivatePending();
            Engine.RunStarts();
            // No FixedUpdate or physics step runs in this loop, so a behaviour's FixedUpdate is
            // never called here; Unity calls FixedUpdate before Update.
            Engine.CallAll("Update");
            Engine.StepCoroutines(false);
            Engine.CallAll("LateUpdate");
            Engine.StepCoroutines(true);
            Engine.ProcessDestroys();
        }

        // As the engine does on exit: to every live behaviour that has woken; PlayerPrefs are written.
        public static void Quit()
        {
            Engine.CallAll("OnApplicationPause", true);
            Engine.CallAll("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        public static void Reset()
        {
            Engine.Reset();
        }
    }

    internal static partial class Engine
    {
        internal static readonly List<Transform> Roots = new List<Transform>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float time)> _pendingDestroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static void AddRoot(Transform t)
        {
            if (!t._gameObject._isAsset && !Roots.Contains(t))
            {
                Roots.Add(t);
            }
        }

        internal static void RemoveRoot(Transform t)
        {
            Roots.Remove(t);
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            var stack = new Stack<Transform>(Roots.AsEnumerable().Reverse());
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                yield return t._gameObject;
                for (int i = t._children.Count - 1; i >= 0; i--)
                {
                    stack.Push(t._children[i]);
                }
            }
        }

        internal static void Register(MonoBehaviour mb)
        {
            _behaviours.Add(mb);
        }

        // Instance method of that name and parameter count, private or public, inherited; cached per type.
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            if (!_methods.TryGetValue(key, out MethodInfo found))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition);
                }
                _methods[key] = found;
            }
            return found;
        }

        // Calls a magic method if the behaviour has it; an exception is logged and the caller goes on.
        internal static object Call(Object mb, string name, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, mb);
                return null;
            }
        }

        internal static void CallAll(string name, params object[] args)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                bool due = Object.IsAlive(mb) && (name.StartsWith("OnApplication") ? mb._awoken : mb._started && mb._onEnabled);
                if (due)
                {
                    Call(mb, name, args);
                }
            }
        }

        // Awake when the object is first active, then OnEnable/OnDisable as active-and-enabled changes.
        internal static void Refresh(MonoBehaviour mb)
        {
            if (!Object.IsAlive(mb) || mb._gameObject._isAsset)
            {
                return;
            }
            if (!mb._awoken && mb._gameObject.activeInHierarchy)
            {
                mb._awoken = true;
                Call(mb, "Awake");
            }
            bool enable = Object.IsAlive(mb) && mb._awoken && mb._enabled && mb._gameObject.activeInHierarchy;
            if (enable != mb._onEnabled)
            {
                mb._onEnabled = enable;
                Call(mb, enable ? "OnEnable" : "OnDisable");
            }
        }

        internal static void RefreshHierarchy(GameObject go)
        {
            if (!Object.IsAlive(go) || go._isAsset)
            {
                return;
            }
            bool active = go.activeInHierarchy;
            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Refresh(mb);
                    if (!active)
                    {
                        StopCoroutines(mb, r => true);
                    }
                }
            }
            foreach (Transform child in go.transform._children.ToArray())
            {
                RefreshHierarchy(child._gameObject);
            }
        }

        // Start runs before a behaviour's first Update; Starts that add new behaviours are followed at once.
        internal static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                MonoBehaviour[] due = _behaviours.Where(b => Object.IsAlive(b) && b._onEnabled && !b._started).ToArray();
                if (due.Length == 0)
                {
                    return;
                }
                foreach (MonoBehaviour mb in due)
                {
                    if (Object.IsAlive(mb) && mb._onEnabled && !mb._started)
                    {
                        mb._started = true;
                        if (Call(mb, "Start") is IEnumerator routine)
                        {
                            StartCoroutine(mb, routine, null);
                        }
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            _pendingDestroys.Add((obj, delay > 0f ? Time.time + delay : float.NegativeInfinity));
        }

        internal static void ProcessDestroys()
        {
            var due = _pendingDestroys.Where(p => p.time <= Time.time).ToList();
            _pendingDestroys.RemoveAll(p => p.time <= Time.time);
            foreach (var p in due)
            {
                if (Object.IsAlive(p.obj))
                {
                    DestroyNow(p.obj);
                }
            }
            _behaviours.RemoveAll(b => b._destroyed);
            _coroutines.RemoveAll(c => c._done);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                Collect(go, all);
                var behaviours = all.SelectMany(g => g._components.OfType<MonoBehaviour>()).ToList();
                behaviours.ForEach(EndBehaviour);
                behaviours.ForEach(b => { if (b._awoken) Call(b, "OnDestroy"); });
                Transform t = go.transform;
                if (ReferenceEquals(t._parent, null))
                {
                    RemoveRoot(t);
                }
                else
                {
                    t._parent._children.Remove(t);
                }
                foreach (GameObject g in all)
                {
                    g._destroyed = true;
                    g._components.ForEach(c => c._destroyed = true);
                }
                return;
            }
            if (obj is MonoBehaviour mb)
            {
                EndBehaviour(mb);
                if (mb._awoken)
                {
                    Call(mb, "OnDestroy");
                }
            }
            // Unity refuses to remove a component that another component on the object requires
            // through RequireComponent; this stub removes it regardless.
            if (obj is Component c)
            {
                c._gameObject?._components.Remove(c);
            }
            obj._destroyed = true;
        }

        private static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform._children)
            {
                Collect(child._gameObject, all);
            }
        }

        private static void EndBehaviour(MonoBehaviour mb)
        {
            StopCoroutines(mb, r => true);
            if (mb._onEnabled)
            {
                mb._onEnabled = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void Reset()
        {
            // OnDestroy handlers may create objects (a singleton reached while unhooking), so the
            // roots are destroyed until none is left.
            for (int round = 0; round < 10 && Roots.Count > 0; round++)
            {
                foreach (Transform root in Roots.ToArray())
                {
                    if (Object.IsAlive(root._gameObject))
                    {
                        DestroyNow(root._gameObject);
                    }
                    Roots.Remove(root);
                }
            }
            Roots.Clear();
            _behaviours.Clear();
            _pendingDestroys.Clear();
            _coroutines.Clear();
            Time.Reset();
            SceneManagement.SceneManager.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
        }
    }
}
