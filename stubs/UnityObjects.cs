// Stand-in for Unity's objects, components and frame loop (the engine can't be had here). As in the
// engine, Awake runs when a component is added to an active object or its object is activated,
// so a prefab built inactive has its fields in place before Awake. Engine.Step drives the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// Plain reference equality here; Unity overloads == so that a destroyed object also equals null.
/// </summary>
public class Object
{
    public virtual string name { get; set; }
    public HideFlags hideFlags;

    /// <summary>
    /// Removes at once in this stub; Unity defers destruction to the end of the current frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject go)
            go.Destroy();
        else if (obj is Component c)
            c.gameObject.Remove(c);
    }
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> All = new List<GameObject>();
    internal readonly List<Component> components = new List<Component>();
    public int layer;
    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        components.Add(transform);
        All.Add(this);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        components.Add(c);
        if (activeInHierarchy && c is MonoBehaviour b)
            b.Awaken();
        return c;
    }

    public void SetActive(bool value)
    {
        activeSelf = value;
        if (activeInHierarchy)
            foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>())
                b.Awaken();
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T GetComponentInParent<T>()
    {
        for (Transform t = transform; t != null; t = t.parent)
            if (t.gameObject.GetComponent<T>() is T found)
                return found;
        return default;
    }

    // Only objects active in the hierarchy, as the engine's default.
    public T[] GetComponentsInChildren<T>() => Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

    private IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Tree()));

    internal void Remove(Component c)
    {
        if (c is MonoBehaviour b && b.awoken)
            MonoBehaviour.Call(b, "OnDestroy");
        components.Remove(c);
    }

    internal void Destroy()
    {
        foreach (GameObject g in Tree().Reverse().ToList())
        {
            foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
                g.Remove(b);
            g.activeSelf = false;
            All.Remove(g);
        }
        transform.SetParent(null);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
}

// Without scale: every object keeps its parent's size.
public sealed class Transform : Component
{
    internal readonly List<Transform> children = new List<Transform>();
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Transform parent { get; private set; }

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.TransformPoint(localPosition);
        set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 up => rotation * Vector3.up;
    public Transform root => parent == null ? this : parent.root;

    // Keeps the world pose, as the engine's default.
    public void SetParent(Transform newParent)
    {
        Vector3 p = position;
        Quaternion r = rotation;
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
        position = p;
        rotation = r;
    }

    public Vector3 TransformPoint(Vector3 p) => position + rotation * p;
    public Vector3 InverseTransformPoint(Vector3 p) => Quaternion.Inverse(rotation) * (p - position);

    public bool IsChildOf(Transform t)
    {
        for (Transform x = this; x != null; x = x.parent)
            if (x == t)
                return true;
        return false;
    }
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken;

    internal void Awaken()
    {
        if (awoken) return;
        awoken = true;
        Call(this, "Awake");
    }

    // Runs the routine at once up to its first yield, then on from frame to frame.
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var c = new Coroutine { owner = this, routine = routine };
        Engine.Coroutines.Add(c);
        c.Advance();
        return c;
    }

    // The engine calls its messages by name, private ones too.
    internal static void Call(object target, string message)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m == null) continue;
            // An exception from a message propagates and ends the frame here; Unity logs it and
            // carries on.
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { throw e.InnerException; }
            return;
        }
    }
}

public sealed class Coroutine
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal float resumeAt;
    internal bool done;

    internal void Advance()
    {
        done = !routine.MoveNext();
        // Any yield but WaitForSeconds, a nested coroutine included, resumes next frame here;
        // Unity waits for a yielded coroutine to finish.
        resumeAt = !done && routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
    }
}

public sealed class WaitForSeconds
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime => 0.02f;
}

/// <summary>
/// The stand-in's frame loop: each frame advances Time, then runs FixedUpdate and Update of every
/// live behaviour, then the coroutines whose wait is over.
/// </summary>
public static class Engine
{
    internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();

    /// <summary>
    /// One FixedUpdate per frame at a fixed 0.02 s step, and Start, OnEnable and OnDisable are
    /// never called, unlike Unity.
    /// </summary>
    public static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++)
        {
            Time.time += Time.deltaTime;
            List<MonoBehaviour> live = GameObject.All.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled && b.awoken).ToList();
            live.ForEach(b => MonoBehaviour.Call(b, "FixedUpdate"));
            live.ForEach(b => MonoBehaviour.Call(b, "Update"));
            foreach (Coroutine c in Coroutines.ToList())
            {
                if (!c.owner.gameObject.activeInHierarchy)
                    c.done = true;
                else if (Time.time >= c.resumeAt - 0.0001f)
                    c.Advance();
            }
            Coroutines.RemoveAll(c => c.done);
        }
    }
}

[Flags]
public enum HideFlags
{
    None = 0,
    HideAndDontSave = 61
}

/// <summary>
/// Three keys numbered 0 to 2; Unity's KeyCode has many more, with other numbers.
/// </summary>
public enum KeyCode
{
    None,
    LeftShift,
    LeftControl
}

public struct LayerMask
{
    // The stand-in's one layer table.
    private static readonly string[] Names =
        { "Default", "TransparentFX", "Ignore Raycast", "static_solid", "Default_small", "piece", "terrain", "vehicle", "character", "character_net" };

    public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);
    public static string LayerToName(int layer) => layer >= 0 && layer < Names.Length ? Names[layer] : "";

    public static int GetMask(params string[] layerNames) =>
        layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
}

public class Renderer : Component
{
    // The drawn box in the object's own space; bounds is its world-aligned box.
    public Bounds localBounds;
    public Bounds bounds => Physics.WorldBounds(transform, localBounds.center, localBounds.extents);
}

public class Mesh : Object
{
    public Bounds bounds;
}

public class Rigidbody : Component
{
    /// <summary>
    /// Only a flag: nothing is simulated, so a non-kinematic body never falls or moves here, unlike
    /// Unity.
    /// </summary>
    public bool isKinematic;
}
