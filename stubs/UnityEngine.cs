// Stand-in for the Unity engine, not Unity itself: only the members the scripts in src/ call, and a
// small engine loop (Engine) that loads a scene, runs frames, coroutines and Invoke, and unloads it.
// Each change a person would see prints one line naming its object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

#pragma warning disable 660, 661
namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || !a && !b;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static Object FindObjectOfType(Type type) =>
            Engine.objects.SelectMany(o => o.components).FirstOrDefault(c => type.IsInstanceOfType(c) && c && c.gameObject.activeInHierarchy);
    }

    public class GameObject : Object
    {
        // Set by the inspector before loading; SetActive changes it afterwards.
        public bool activeSelf = true;
        internal GameObject parent;
        internal readonly List<GameObject> children = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, params GameObject[] children)
        {
            this.name = name;
            foreach (var child in children)
            {
                child.parent = this;
                this.children.Add(child);
            }
        }

        public bool activeInHierarchy => activeSelf && (parent == null || parent.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            // Unity sends Awake at once to a component added to an active object, but this stub
            // does not. Awake comes only from Engine.Load.
            var component = new T { name = name, gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (activeSelf != value)
            {
                activeSelf = value;
                Console.WriteLine(name + (value ? ": on" : ": off"));
            }
        }

        internal IEnumerable<GameObject> Tree() => children.SelectMany(c => c.Tree()).Prepend(this);
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            gameObject.Tree().Where(o => includeInactive || o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    Console.WriteLine(name + ": " + GetType().Name + (value ? " enabled" : " disabled"));
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Unity returns a Coroutine, but this stub returns nothing. The routine's first step runs
        /// at once.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(this, routine);
        public void StopAllCoroutines() => Engine.routines.RemoveAll(r => r.script == this);
        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Engine.time + time));
    }

    public class Renderer : Behaviour { }
    public class Collider : Behaviour { }
    public class Canvas : Behaviour { }
    public class AudioClip : Object { }

    public class Animator : Behaviour
    {
        public void SetBool(string name, bool value) => Console.WriteLine(this.name + ": animator " + name + " = " + value);
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => Console.WriteLine(name + ": plays " + clip.name);
        public void Stop() => Console.WriteLine(name + ": sound stopped");
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        /// <summary>
        /// This stub fixes the frame time at 1/60 s, whereas in Unity it is the time the last frame
        /// actually took.
        /// </summary>
        public static float deltaTime { get; } = 1f / 60;
    }

    public enum TouchPhase { Ended }
    public enum KeyCode { B, C, M, N }

    public struct Touch
    {
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static KeyCode? keyDown;

        public static int touchCount { get; internal set; }
        /// <summary>
        /// This stub ignores the index and always gives an ended touch, whereas Unity returns the
        /// touch at that index with its real phase.
        /// </summary>
        public static Touch GetTouch(int index) => new Touch { phase = TouchPhase.Ended };
        public static bool GetKeyDown(KeyCode key) => keyDown == key;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("Log: " + message);
    }

    /// <summary>
    /// The engine's part: loads a scene, runs frames of 1/60 s and unloads it. Messages are found
    /// by name, private or protected.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<(MonoBehaviour script, IEnumerator routine, float at)> routines = new List<(MonoBehaviour, IEnumerator, float)>();
        internal static List<(MonoBehaviour script, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static float time;
        static readonly HashSet<GameObject> started = new HashSet<GameObject>();

        public static GameObject Find(string name) => objects.FirstOrDefault(o => o.name == name);

        /// <summary>Takes the scene's objects with their fields set, then sends Awake to every script.</summary>
        public static void Load(params GameObject[] roots)
        {
            objects = roots.SelectMany(r => r.Tree()).ToList();
            routines.Clear();
            invokes.Clear();
            started.Clear();
            time = 0;
            foreach (var o in objects)
                Send(o, "Awake");
        }

        /// <summary>
        /// One frame: Start for objects active for the first time, Update, then the coroutines and
        /// Invokes whose time has come.
        /// </summary>
        public static void Frame(KeyCode? key = null, bool tap = false)
        {
            Input.keyDown = key;
            Input.touchCount = tap ? 1 : 0;
            time += Time.deltaTime;
            foreach (var o in objects.ToArray())
                if (o.activeInHierarchy && started.Add(o))
                    Send(o, "Start");
            foreach (var o in objects.ToArray())
                if (o.activeInHierarchy)
                    Send(o, "Update");
            foreach (var due in routines.Where(r => r.at <= time).ToArray())
            {
                routines.Remove(due);
                Resume(due.script, due.routine);
            }
            foreach (var due in invokes.Where(i => i.at <= time).ToArray())
            {
                invokes.Remove(due);
                Send(due.script, due.method);
            }
            Input.keyDown = null;
            Input.touchCount = 0;
        }

        /// <summary>Destroys every object: OnDestroy runs, then the object counts as null.</summary>
        public static void Unload()
        {
            foreach (var o in objects)
            {
                Send(o, "OnDestroy");
                o.destroyed = true;
                o.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
        }

        internal static void Resume(MonoBehaviour script, IEnumerator routine)
        {
            if (routine.MoveNext())
                routines.Add((script, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
        }

        /// <summary>
        /// Calls a method by name on each script of the object, as messages and a button's OnClick
        /// do; false when none has it.
        /// </summary>
        public static bool Send(GameObject o, string method, params string[] args) =>
            o.components.OfType<MonoBehaviour>().ToArray().Count(script => Send(script, method, args)) > 0;

        internal static bool Send(MonoBehaviour script, string method, params string[] args)
        {
            var m = script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null || m.GetParameters().Length != args.Length)
                return false;
            try
            {
                m.Invoke(script, m.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("Exception: " + e.InnerException.Message);
            }
            return true;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject;

        void Awake() => current = this;
    }
}

namespace UnityEngine.UI
{
}
