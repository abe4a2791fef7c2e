// Stand-in of the Unity engine's player loop: the messages Awake, OnEnable, Start, Update and
// OnDisable, coroutines, end-of-frame destroys and scene loads, and the copy made by Instantiate.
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
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<AudioSource> audioSources = new List<AudioSource>();
        internal static string pendingScene;
        internal static int frame;
        internal static bool building;
        internal static bool quitRequested;
        private static bool endOfFrame;
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Clears the whole engine state, as a fresh start of the player does.</summary>
        internal static void Reset()
        {
            foreach (GameObject go in roots.ToList())
            {
                MarkDestroyed(go);
            }
            roots.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            pendingStart.Clear();
            audioSources.Clear();
            pendingScene = null;
            frame = 0;
            quitRequested = false;
            Time.time = 0;
            PlayerPrefs.values.Clear();
            SceneManager.activeScene = new Scene();
            AudioListener.volume = 1;
        }

        internal static IEnumerable<GameObject> Walk(GameObject go, bool includeInactive)
        {
            if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
            {
                yield break;
            }
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
            {
                foreach (GameObject g in Walk(child.gameObject, includeInactive))
                {
                    yield return g;
                }
            }
        }

        internal static IEnumerable<Component> SceneComponents(bool includeInactive)
        {
            return roots.ToList().SelectMany(r => Walk(r, includeInactive)).SelectMany(g => g.components.Where(c => !c.destroyed).ToList());
        }

        internal static GameObject Root(GameObject go)
        {
            while (go.transform.parent != null)
            {
                go = go.transform.parent.gameObject;
            }
            return go;
        }

        /// <summary>Brings each behaviour of the object and its children in line with its state:
        /// Awake on the first activation, OnEnable and OnDisable as it turns on and off.</summary>
        internal static void Refresh(GameObject go)
        {
            if (building || go.destroyed || Root(go).isAsset)
            {
                return;
            }
            foreach (GameObject g in Walk(go, true).ToList())
            {
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (mb.destroyed)
                    {
                        continue;
                    }
                    bool live = g.activeInHierarchy;
                    if (live && !mb.awoken)
                    {
                        mb.awoken = true;
                        Send(mb, "Awake");
                    }
                    if (live && mb.enabled && !mb.enabledCalled && !mb.destroyed)
                    {
                        mb.enabledCalled = true;
                        Send(mb, "OnEnable");
                        if (!mb.started && !pendingStart.Contains(mb))
                        {
                            pendingStart.Add(mb);
                        }
                    }
                    else if (mb.enabledCalled && !(live && mb.enabled))
                    {
                        mb.enabledCalled = false;
                        Send(mb, "OnDisable");
                    }
                    if (!live)
                    {
                        coroutines.Where(c => c.owner == mb).ToList().ForEach(c => c.stopped = true);
                    }
                }
            }
        }

        internal static void Send(MonoBehaviour target, string message)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(message, Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    // The return value is dropped, so a Start or other message declared as
                    // IEnumerator never runs its body here. Unity runs such a Start as a
                    // coroutine.
                    Guard(() => method.Invoke(target, null));
                    return;
                }
            }
        }

        /// <summary>Runs a piece of script code; an exception is logged and the frame goes on, as in Unity.</summary>
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                Debug.LogError(ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.waitingOn)
            {
                case null:
                    return co.yieldedFrame < frame;
                case WaitForSeconds _:
                    return Time.time >= co.resumeAt;
                case WaitForEndOfFrame _:
                    return endOfFrame;
                case AsyncOperation op:
                    // Frames run faster than real time: while a request is in flight, a frame
                    // waits up to 1/30 s for it.
                    return System.Threading.SpinWait.SpinUntil(() => op.isDone, 33);
                case CustomYieldInstruction custom:
                    return System.Threading.SpinWait.SpinUntil(() => !custom.keepWaiting, 33);
                case Coroutine other:
                    return other.done || other.stopped;
                default:
                    return co.yieldedFrame < frame;
            }
        }

        private static void Step(Coroutine co)
        {
            while (!co.stopped && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more = false;
                Guard(() => more = top.MoveNext());
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingOn = current;
                co.yieldedFrame = frame;
                if (current is WaitForSeconds wait)
                {
                    co.resumeAt = Time.time + wait.seconds;
                }
                return;
            }
            co.done = true;
        }

        private static void RunCoroutines(bool atEndOfFrame)
        {
            endOfFrame = atEndOfFrame;
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.stopped || co.done || co.owner.destroyed)
                {
                    continue;
                }
                if ((co.waitingOn is WaitForEndOfFrame) == atEndOfFrame && Ready(co))
                {
                    Step(co);
                }
            }
            coroutines.RemoveAll(c => c.stopped || c.done || c.owner.destroyed);
            endOfFrame = false;
        }

        /// <summary>One frame: time, audio, pending Starts, Update, coroutines, end-of-frame
        /// waits, destroys, then a requested scene load.</summary>
        internal static void Frame()
        {
            frame++;
            // Every frame lasts exactly 1/30 s of game time. In Unity, deltaTime is the measured
            // time of the last frame.
            Time.deltaTime = 1f / 30f;
            Time.time += Time.deltaTime;
            foreach (AudioSource source in audioSources.ToList())
            {
                source.Advance(Time.deltaTime);
            }
            while (pendingStart.Count > 0)
            {
                MonoBehaviour mb = pendingStart[0];
                pendingStart.RemoveAt(0);
                if (!mb.destroyed && mb.isActiveAndEnabled && !mb.started)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in SceneComponents(false).OfType<MonoBehaviour>().ToList())
            {
                if (mb.started && mb.enabled && !mb.destroyed)
                {
                    Send(mb, "Update");
                }
            }
            RunCoroutines(false);
            RunCoroutines(true);
            FlushDestroys();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadScene(scene);
            }
        }

        /// <summary>
        /// Destroyed behaviours get OnDisable here but never OnDestroy, on this path and in
        /// MarkDestroyed. Unity sends OnDestroy to each destroyed behaviour that had been awoken.
        /// </summary>
        internal static void FlushDestroys()
        {
            foreach (Object obj in pendingDestroy.ToList())
            {
                if (obj is GameObject go)
                {
                    if (go.transform.parent != null)
                    {
                        go.transform.parent.children.Remove(go.transform);
                    }
                    roots.Remove(go);
                    MarkDestroyed(go);
                }
                else if (obj is Component c)
                {
                    if (c is MonoBehaviour mb && mb.enabledCalled)
                    {
                        mb.enabledCalled = false;
                        Send(mb, "OnDisable");
                    }
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
                else
                {
                    obj.destroyed = true;
                }
            }
            pendingDestroy.Clear();
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (GameObject g in Walk(go, true).ToList())
            {
                foreach (Component c in g.components)
                {
                    if (c is MonoBehaviour mb && mb.enabledCalled)
                    {
                        mb.enabledCalled = false;
                        Send(mb, "OnDisable");
                    }
                    c.destroyed = true;
                }
                g.destroyed = true;
            }
        }

        internal static void LoadScene(string sceneName)
        {
            foreach (GameObject go in roots.Where(r => !r.keepOnLoad).ToList())
            {
                roots.Remove(go);
                MarkDestroyed(go);
            }
            // No objects are loaded from a scene. The new scene holds only the kept objects and
            // whatever the sceneLoaded handlers create, while Unity builds the scene's saved
            // contents.
            SceneManager.activeScene = new Scene { name = sceneName };
            List<GameObject> kept = roots.ToList();
            // While the handlers run, objects they create or add components to get no Awake or
            // OnEnable. These come only after all handlers, in the loop below, whereas Unity calls
            // Awake as soon as an active object gets the component.
            building = true;
            try
            {
                SceneManager.RaiseSceneLoaded(SceneManager.activeScene);
            }
            finally
            {
                building = false;
            }
            foreach (GameObject go in roots.Except(kept).ToList())
            {
                Refresh(go);
            }
        }

        /// <summary>Gives a new script component what Unity's serializer gives it: empty strings,
        /// lists and arrays in its serialized fields rather than null.</summary>
        internal static void FillSerializedDefaults(Component component)
        {
            if (component.GetType().Assembly == typeof(Engine).Assembly)
            {
                return;
            }
            foreach (FieldInfo field in SerializedFields(component.GetType()))
            {
                if (field.GetValue(component) != null)
                {
                    continue;
                }
                Type t = field.FieldType;
                if (t == typeof(string))
                {
                    field.SetValue(component, "");
                }
                else if (t.IsArray)
                {
                    field.SetValue(component, Array.CreateInstance(t.GetElementType(), 0));
                }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    field.SetValue(component, Activator.CreateInstance(t));
                }
            }
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Instance | BindingFlags.DeclaredOnly))
                {
                    bool engineType = t.Assembly == typeof(Engine).Assembly;
                    if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(NonSerializedAttribute)))
                    {
                        continue;
                    }
                    if (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    {
                        yield return f;
                    }
                }
            }
        }

        /// <summary>Instantiate: a new hierarchy with new components of the same types, their
        /// serialized fields copied and references inside the copied hierarchy pointed at the
        /// copies; events come without runtime listeners.</summary>
        internal static Object Clone(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool wasBuilding = building;
            building = true;
            GameObject copy;
            try
            {
                copy = CloneTree(source, parent, map);
                foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component).ToList())
                {
                    foreach (FieldInfo field in SerializedFields(pair.Key.GetType()))
                    {
                        field.SetValue(pair.Value, CopyValue(field.GetValue(pair.Key), map));
                    }
                }
            }
            finally
            {
                building = wasBuilding;
            }
            copy.name = source.name + "(Clone)";
            Refresh(copy);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.active = source.active;
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                copy.components.Add(cc);
                map[c] = cc;
                if (c is Behaviour b)
                {
                    ((Behaviour)cc).enabled = b.enabled;
                }
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case UnityEngine.Events.UnityEventBase ev:
                    return Activator.CreateInstance(ev.GetType(), true);
                case Array array:
                    Array newArray = (Array)array.Clone();
                    for (int i = 0; i < newArray.Length; i++)
                    {
                        newArray.SetValue(CopyValue(newArray.GetValue(i), map), i);
                    }
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    IList newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(CopyValue(item, map));
                    }
                    return newList;
                default:
                    return value;
            }
        }
    }
}
