// Stand-in for the game engine's scripting API (UnityEngine), with only the members that the game's
// scripts, the host and the tests call. Objects, components, the engine's messages, coroutines,
// game time, touches and saved preferences do their work here; nothing is drawn, no sound is heard
// and no physics is simulated (the host reports collisions). Engine.Frame runs one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Removes a game object and its children at once, sending OnDisable where they were enabled.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Only game objects can be destroyed here, and a component throws at this cast;
            // Unity's Destroy also removes a single component.
            GameObject gameObject = (GameObject)obj;
            if (gameObject.activeInHierarchy)
            {
                gameObject.Switch(false);
            }
            gameObject.transform.parent = null;
            gameObject.Remove();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            All.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only an exact name is matched here; Unity's Find also takes a path with slashes.
        /// </summary>
        public static GameObject Find(string name) => All.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        /// <summary>
        /// Any tag is accepted here, while Unity throws for a tag that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => All.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy)
            {
                Switch(value);
            }
        }

        /// <summary>
        /// Sends OnEnable (after Awake, the first time) or OnDisable to the enabled behaviours of this
        /// object and of its children that are active themselves.
        /// </summary>
        internal void Switch(bool on)
        {
            foreach (Behaviour behaviour in components.OfType<Behaviour>().Where(b => b.enabled).ToList())
            {
                behaviour.Switch(on);
            }
            foreach (Transform child in transform.children.Where(c => c.gameObject.activeSelf).ToList())
            {
                child.gameObject.Switch(on);
            }
        }

        internal void Remove()
        {
            activeSelf = false;
            All.Remove(this);
            foreach (Transform child in transform.children)
            {
                child.gameObject.Remove();
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            if (component is Behaviour behaviour && activeInHierarchy)
            {
                behaviour.Switch(true);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);

        public void SendMessage(string methodName, object value)
        {
            // A missing receiver is silently ignored here; Unity's SendMessage logs an error by
            // default.
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Send(methodName, value);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// Calls the script's method of that name, public or not, as the engine sends its messages.
        /// </summary>
        internal object Send(string message, params object[] args) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        /// <summary>
        /// A plain field that does not follow the parent, unlike Unity, where moving a parent moves
        /// its children.
        /// </summary>
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 eulerAngles;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

        public Transform FindChild(string name) => Find(name);
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        private bool awoken;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (value != isEnabled)
                {
                    isEnabled = value;
                    if (gameObject.activeInHierarchy)
                    {
                        Switch(value);
                    }
                }
            }
        }

        internal void Switch(bool on)
        {
            if (!awoken)
            {
                awoken = true;
                // Awake is sent only to an enabled behaviour here; Unity sends it to a disabled
                // script too once its object is active.
                Send("Awake");
            }
            Send(on ? "OnEnable" : "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Resume(new Engine.Routine { owner = this, body = routine });
        }

        public void StartCoroutine(string methodName)
        {
            StartCoroutine((IEnumerator)Send(methodName));
        }
    }

    /// <summary>
    /// The engine's main loop, one frame a call, with a fixed step of 0.02 seconds of game time.
    /// </summary>
    public static class Engine
    {
        public const float Step = 0.02f;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int frame;
            public float time;
        }

        private static readonly List<Routine> routines = new List<Routine>();

        /// <summary>
        /// Runs a coroutine up to its next yield: null waits a frame, WaitForSeconds waits game time.
        /// </summary>
        internal static void Resume(Routine routine)
        {
            routines.Remove(routine);
            if (routine.body.MoveNext())
            {
                routine.frame = Time.frameCount + 1;
                routine.time = routine.body.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
                routines.Add(routine);
            }
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time.deltaTime = Step * Time.timeScale;
            Time.time += Time.deltaTime;
            // FixedUpdate runs exactly once a frame here; Unity may run it zero or more times,
            // depending on elapsed time.
            foreach (string message in new[] { "Start", "FixedUpdate", "Update" })
            {
                foreach (MonoBehaviour behaviour in GameObject.All.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
                {
                    if (behaviour.enabled && behaviour.gameObject.activeInHierarchy && (message == "Start") != behaviour.started)
                    {
                        behaviour.started = true;
                        behaviour.Send(message);
                    }
                }
            }
            foreach (Routine routine in routines.ToList())
            {
                if (!routine.owner.gameObject.activeInHierarchy)
                {
                    routines.Remove(routine);
                }
                else if (Time.frameCount >= routine.frame && Time.time >= routine.time)
                {
                    Resume(routine);
                }
            }
        }

        /// <summary>
        /// Unloads the scene: every object is destroyed, and time, touches and coroutines start anew.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject root in GameObject.All.Where(g => g.transform.parent == null).ToList())
            {
                Object.Destroy(root);
            }
            routines.Clear();
            Time.time = 0;
            Time.timeScale = 1;
            Time.frameCount = 0;
            Input.touches = new Touch[0];
        }
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime = Engine.Step;
        public static float timeScale = 1;
        public static int frameCount;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude => (float)Math.Sqrt(x * x + y * y);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public const float Rad2Deg = (float)(180 / Math.PI);

        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);

        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public struct Touch
    {
        public Vector2 position;
    }

    /// <summary>
    /// The fingers on the screen; the host sets them.
    /// </summary>
    public static class Input
    {
        public static Touch[] touches = new Touch[0];
        public static int touchCount => touches.Length;

        public static Touch GetTouch(int index) => touches[index];
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;

        /// <summary>
        /// Throws when no camera is tagged, where Unity returns null.
        /// </summary>
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera")[0].GetComponent<Camera>();

        /// <summary>
        /// Screen points are taken as world points.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class Application
    {
        public static event Action quitting;

        public static void Quit()
        {
            Debug.Log("Application: Quit");
            quitting?.Invoke();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>
    /// Saved values, written by Save to a file in the working folder that the first read loads.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";
        private static Dictionary<string, string> values;

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    foreach (string line in File.Exists(FileName) ? File.ReadAllLines(FileName) : new string[0])
                    {
                        int split = line.IndexOf('=');
                        values[line.Substring(0, split)] = line.Substring(split + 1);
                    }
                }
                return values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value.ToString();

        /// <summary>
        /// A key stored as a non-number string throws here; Unity returns the default.
        /// </summary>
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out string value) ? int.Parse(value) : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value;

        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out string value) ? value : defaultValue;

        public static void DeleteAll() => values = new Dictionary<string, string>();

        public static void Save() => File.WriteAllLines(FileName, Values.Select(p => p.Key + "=" + p.Value));
    }

    public class WaitForSeconds
    {
        public float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class SerializeField : Attribute
    {
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission;

        /// <summary>
        /// Nothing is drawn here, so there are no live particles to remove.
        /// </summary>
        public void Clear()
        {
        }
    }

    public class Halo : Behaviour
    {
    }

    public class BoxCollider2D : Behaviour
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;
    }

    public class CircleCollider2D : Behaviour
    {
    }

    public class Rigidbody2D : Component
    {
        public Vector2 totalForce;

        public void AddForce(Vector2 force) => totalForce += force;
    }

    public class Collision2D
    {
        public GameObject gameObject;
    }

    /// <summary>
    /// No animation is played here.
    /// </summary>
    public class Animator : Behaviour
    {
        public void SetBool(string name, bool value)
        {
        }

        public void SetInteger(string name, int value)
        {
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying;

        public void Play() => isPlaying = true;
    }
}
