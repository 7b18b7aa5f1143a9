// Stand-in for the Unity engine, not Unity's code: what the scripts call, and Host, which runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool dead;
    internal virtual bool Dead => dead;

    // As in Unity, a destroyed object equals null.
    public static bool operator ==(Object a, Object b) => ReferenceEquals(a is null || a.Dead ? null : a, b is null || b.Dead ? null : b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    /// <summary>
    /// Field values are copied as they are, so a copied component still refers to the original's
    /// objects; Unity instead points references inside the copied hierarchy at the copies.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => original.Copy(null, position);
    /// <summary>
    /// Only a GameObject is removed, and at once; Unity also destroys components, and it does so
    /// after the current frame's updates.
    /// </summary>
    public static void Destroy(Object obj) => (obj as GameObject)?.Kill();
    /// <summary>
    /// A component makes this throw, while Unity accepts one and keeps its GameObject.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;
    public static T FindObjectOfType<T>() => FindObjectsOfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() =>
        GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
}

public class GameObject : Object
{
    internal static readonly List<GameObject> all = [];
    internal readonly List<Component> components = [];
    internal bool kept;
    public string tag = "Untagged";
    public readonly Transform transform;
    bool activeSelf = true;
    internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    internal List<GameObject> Children => all.Where(g => ReferenceEquals(g.transform.parent, transform)).ToList();

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        all.Add(this);
    }

    public void SetActive(bool value) => activeSelf = value;
    public bool CompareTag(string tag) => this.tag == tag;
    /// <summary>
    /// The Transform is not in the component list, so GetComponent&lt;Transform&gt; gives null
    /// here, unlike Unity.
    /// </summary>
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
    public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

    /// <summary>
    /// A message that no script receives passes silently here; Unity's default options log an
    /// error.
    /// </summary>
    public void SendMessage(string methodName, object value = null) =>
        components.OfType<MonoBehaviour>().ToList().ForEach(script => Host.Call(script, methodName, value));

    Component Add(Component component)
    {
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    // A copy with its children and its components' field values.
    internal GameObject Copy(Transform parent, Vector3 position)
    {
        GameObject copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
        copy.transform.parent = parent;
        copy.transform.localPosition = position;
        components.ForEach(c => copy.Add((Component)c.MemberwiseClone()));
        Children.ForEach(child => child.Copy(copy.transform, child.transform.localPosition));
        return copy;
    }

    internal void Kill()
    {
        dead = true;
        all.Remove(this);
        Children.ForEach(child => child.Kill());
    }
}

public class Component : Object
{
    public GameObject gameObject;
    internal override bool Dead => gameObject.dead;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    internal new object MemberwiseClone() => base.MemberwiseClone();
}

public class Transform : Component
{
    public Transform parent;
    public Vector3 localPosition;

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.position + localPosition;
        set => localPosition += value + position * -1f;
    }

    public void Translate(Vector3 translation) => position += translation;
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool started;
    public void StartCoroutine(IEnumerator routine) => Host.Resume((this, routine));
}

public class WaitForSeconds(float seconds)
{
    internal float seconds = seconds;
}

// The player's part: the frames, run by the start.
public static class Host
{
    public const float frameLength = 1f / 60f;
    static readonly List<(MonoBehaviour owner, IEnumerator steps)> routines = [];

    // New scripts get Awake, then Start; then every script's Update, the coroutines and the physics.
    public static void Frame()
    {
        MonoBehaviour[] scripts = Object.FindObjectsOfType<MonoBehaviour>();
        MonoBehaviour[] starting = scripts.Where(script => !script.started).ToArray();
        Array.ForEach(starting, script => script.started = true);
        // Awake waits for the next Frame here, while Unity calls it as soon as the script is added
        // to an active object or its object is instantiated.
        Array.ForEach(starting, script => Call(script, "Awake"));
        Array.ForEach(starting, script => Call(script, "Start"));
        Array.ForEach(scripts, script => Call(script, "Update"));
        // A coroutine of an inactive object waits here and goes on when the object is active
        // again; Unity stops it when the object is deactivated.
        foreach ((MonoBehaviour owner, IEnumerator steps) routine in routines.ToList())
        {
            if (routine.owner.Dead)
            {
                routines.Remove(routine);
            }
            else if (routine.owner.gameObject.activeInHierarchy && !(routine.steps.Current is WaitForSeconds delay && (delay.seconds -= Time.deltaTime) > 1e-4f))
            {
                routines.Remove(routine);
                Resume(routine);
            }
        }
        Physics2D.Step();
        Input.down.Clear();
        Input.up.Clear();
    }

    public static void Reset()
    {
        GameObject.all.ToList().ForEach(g => g.Kill());
        routines.Clear();
        Input.held.Clear();
        PlayerPrefs.values.Clear();
        AudioSource.played.Clear();
        Time.timeScale = 1f;
    }

    internal static void Call(MonoBehaviour script, string method, object value = null)
    {
        MethodInfo info = script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (info != null && !script.Dead)
        {
            info.Invoke(script, info.GetParameters().Length == 0 ? null : new[] { value });
        }
    }

    internal static void Resume((MonoBehaviour owner, IEnumerator steps) routine)
    {
        if (routine.steps.MoveNext())
        {
            routines.Add(routine);
        }
    }
}

public static class Time
{
    public static float timeScale = 1f;
    public static float deltaTime => Host.frameLength * timeScale;
}

public enum KeyCode { Space, UpArrow, DownArrow }

public static class Input
{
    internal static readonly HashSet<KeyCode> held = [], down = [], up = [];
    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetKeyUp(KeyCode key) => up.Contains(key);
}

public static class Random
{
    static readonly System.Random random = new();
    public static int Range(int min, int max) => random.Next(min, max);
    public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
}

public struct Quaternion
{
    public static Quaternion identity => default;
}

public struct Vector2(float x, float y)
{
    public float x = x, y = y;
    public static Vector2 up => new Vector2(0f, 1f);
    public static Vector2 left => new Vector2(-1f, 0f);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
}

public struct Vector3(float x, float y, float z = 0f)
{
    public float x = x, y = y, z = z;
    public static Vector3 left => new Vector3(-1f, 0f);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
}

public class Animator : Behaviour
{
    internal readonly Dictionary<string, bool> bools = [];
    public bool GetBool(string name) => bools.GetValueOrDefault(name);
    public void SetBool(string name, bool value) => bools[name] = value;
}

public class AudioSource : Behaviour
{
    // The sounds heard, for the start to show.
    public static readonly List<string> played = [];
    public float volume = 1f;
    public void Play() => played.Add(gameObject.name + " (volume " + volume + ")");
}

public class Sprite : Object { }

public struct Bounds
{
    public Vector3 size;
}

public class SpriteRenderer : Behaviour
{
    public Bounds bounds;
}

public static class PlayerPrefs
{
    internal static readonly Dictionary<string, int> values = [];
    public static int GetInt(string key, int defaultValue) => values.GetValueOrDefault(key, defaultValue);
    public static void SetInt(string key, int value) => values[key] = value;
    /// <summary>
    /// Nothing is written here, so the values live only in memory until Reset; Unity stores them on
    /// disk.
    /// </summary>
    public static void Save() { }
}

public static class Application
{
    public static event Action quitting;
    public static void Quit() => quitting?.Invoke();
}

public static class JsonUtility
{
    public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions { IncludeFields = true });
}

// 2D physics: gravity moves a body, it rests on solid boxes, and its scripts hear when its boxes start or stop touching.
public enum RigidbodyConstraints2D { None, FreezeAll }

public class Rigidbody2D : Component
{
    public Vector2 velocity;
    public RigidbodyConstraints2D constraints;
    internal readonly HashSet<Collider2D> touching = [];
}

public class Collider2D : Behaviour
{
    public bool isTrigger;
    public Vector2 size, offset;
    internal float X => transform.position.x + offset.x;
    internal float Y => transform.position.y + offset.y;
    internal float Top => Y + size.y / 2;
}

public class BoxCollider2D : Collider2D { }

public class Collision2D
{
    public GameObject gameObject;
}

public static class Physics2D
{
    public static Vector2 gravity = new(0f, -9.81f);

    internal static void Step()
    {
        List<Collider2D> boxes = Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToList();
        foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
        {
            List<Collider2D> own = boxes.Where(c => c.gameObject == body.gameObject).ToList();
            Func<float> bottom = () => own.Min(c => c.Y - c.size.y / 2);
            float before = bottom();
            if (body.constraints != RigidbodyConstraints2D.FreezeAll)
            {
                body.velocity += gravity * Time.deltaTime;
                body.transform.Translate(body.velocity * Time.deltaTime);
            }
            foreach (Collider2D floor in boxes.Where(c => !c.isTrigger && c.Top <= before + 0.01f && Touch(own, c) && !own.Contains(c)))
            {
                body.transform.Translate(new Vector2(0f, floor.Top - bottom()));
                body.velocity.y = 0f;
            }
            foreach (Collider2D other in boxes.Except(own).Union(body.touching).ToList())
            {
                bool now = Touch(own, other) && boxes.Contains(other);
                if (now ? body.touching.Add(other) : body.touching.Remove(other))
                {
                    string message = (other.isTrigger ? "OnTrigger" : "OnCollision") + (now ? "Enter2D" : "Exit2D");
                    // Only the body's own object hears the message, while Unity also sends it to
                    // the other collider's object.
                    body.gameObject.SendMessage(message, other.isTrigger ? other : new Collision2D { gameObject = other.gameObject });
                }
            }
        }
    }

    static bool Touch(List<Collider2D> own, Collider2D other) => own.Any(c =>
        Math.Abs(c.X - other.X) <= (c.size.x + other.size.x) / 2 + 0.01f && Math.Abs(c.Y - other.Y) <= (c.size.y + other.size.y) / 2 + 0.01f);
}
