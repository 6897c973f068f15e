// A stand-in for Unity, not the engine: objects, components, their life cycle and the frame loop,
// just enough for the game's scripts to run in a console host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        static bool Alive(Object o) => o is not null && !o.destroyed;
        // A destroyed object equals null and is false, as in Unity.
        public static bool operator ==(Object a, Object b) => (!Alive(a) && !Alive(b)) || ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        // Only whole GameObjects are destroyed, at the end of the frame; the scripts destroy nothing else.
        public static void Destroy(Object obj) => Engine.pendingDestroy.Add(obj);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            Engine.components.OfType<T>().Where(c => (c as Component).gameObject.activeInHierarchy).ToArray();
    }

    public enum FindObjectsSortMode { None }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Engine.components.Add(component);
            // Unity runs Awake as soon as a script is added to an active object. Here, while a
            // scene is being built, Refresh returns at once, and Awake waits until Load has
            // finished the build.
            if (component is MonoBehaviour) Engine.Refresh(this);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.Refresh(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled { get => isEnabled; set { isEnabled = value; Engine.Refresh(gameObject); } }
        public bool isActiveAndEnabled => isEnabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, live;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutine.Step();
            if (!coroutine.done) Engine.coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in Engine.coroutines.Where(c => c.owner == this)) coroutine.done = true;
        }

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));

        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        internal float resumeAt;
        internal int frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Step()
        {
            frame = Time.frameCount;
            if (done || !routine.MoveNext()) done = true;
            else resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    public class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type requiredComponent) { } }

    /// <summary>The host's side of the stand-in: scenes, the life cycle, the frame loop and the serializer.</summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly Dictionary<int, Action> sceneBuilders = new Dictionary<int, Action>();
        internal static bool building, quit;
        internal static int sceneIndex, pendingScene = -1;

        /// <summary>A fresh start, as a new run of the game: no saved settings, time running; the next Load clears the objects.</summary>
        internal static void Reset()
        {
            pendingDestroy.Clear();
            PlayerPrefs.floats.Clear();
            Time.timeScale = 1f;
            Random.generator = new System.Random(1);
            pendingScene = -1;
            quit = false;
        }

        /// <summary>Destroys the scene, builds the one at index, then runs Awake and OnEnable in creation order.</summary>
        internal static void Load(int index)
        {
            foreach (var go in objects.ToArray()) Kill(go);
            Physics2D.touching.Clear();
            sceneIndex = index;
            building = true;
            sceneBuilders[index]();
            building = false;
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray()) Live(behaviour);
        }

        internal static void Frame()
        {
            Time.frameCount++;
            // Every frame counts as exactly one sixtieth of a second times timeScale, where Unity
            // measures real frame time. A timeScale of 0 stops time, Invoke and WaitForSeconds.
            Time.deltaTime = Time.timeScale / 60f;
            Time.time += Time.deltaTime;
            var behaviours = components.OfType<MonoBehaviour>().ToArray();
            foreach (var behaviour in behaviours.Where(b => b.live && !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (var behaviour in behaviours.Where(b => b.live)) Send(behaviour, "Update");
            foreach (var coroutine in coroutines.ToArray())
            {
                if (coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy) coroutine.done = true;
                else if (!coroutine.done && coroutine.frame < Time.frameCount && Time.time >= coroutine.resumeAt) coroutine.Step();
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var invoke in invokes.ToArray().Where(i => Time.time >= i.at))
            {
                invokes.Remove(invoke);
                if (!invoke.owner.destroyed) Send(invoke.owner, invoke.method);
            }
            foreach (var agent in components.OfType<AI.NavMeshAgent>().ToArray()) agent.Move(Time.deltaTime);
            // Trigger enters are sent after Update and coroutines, while Unity runs its physics
            // step, with OnTriggerEnter2D, before Update.
            Physics2D.SendTriggerEnters();
            foreach (var obj in pendingDestroy.ToArray()) Kill(obj as GameObject);
            pendingDestroy.Clear();
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                Load(index);
            }
        }

        /// <summary>Brings every MonoBehaviour in the hierarchy up to date: Awake once active, then OnEnable or OnDisable.</summary>
        internal static void Refresh(GameObject go)
        {
            if (building) return;
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToArray()) Live(behaviour);
            foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        static void Live(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            bool live = behaviour.awoken && behaviour.isActiveAndEnabled;
            if (live == behaviour.live) return;
            behaviour.live = live;
            Send(behaviour, live ? "OnEnable" : "OnDisable");
        }

        static void Kill(GameObject go)
        {
            if (go is null || go.destroyed) return;
            foreach (var child in go.transform.children.ToArray()) Kill(child.gameObject);
            go.destroyed = true;
            go.components.ForEach(c => c.destroyed = true);
            // Refreshing the destroyed object sends OnDisable to scripts that were live.
            // OnDestroy, which Unity sends, is never called here.
            Refresh(go);
            objects.Remove(go);
            components.RemoveAll(c => ReferenceEquals(c.gameObject, go));
            go.transform.parent?.children.Remove(go.transform);
        }

        internal static void Send(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);

        /// <summary>What Unity's serializer does: sets fields by name, private ones too.</summary>
        internal static T Set<T>(T target, params object[] namesAndValues)
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                target.GetType().GetField((string)namesAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .SetValue(target, namesAndValues[i + 1]);
            }
            return target;
        }
    }
}
