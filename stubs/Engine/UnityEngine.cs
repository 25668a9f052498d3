// Stand-in for the Unity engine's objects and player loop (UnityEngine), which cannot run here.
// Only what the game, the host and the tests call. Application.Run, Application.Reset and Input.Press
// are the stand-in's own: they play the Unity player's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// The clone is always active, and its MonoBehaviours get Awake at once even when the
        /// original was inactive. Unity's clone instead keeps the original's active state and skips
        /// Awake while inactive. Only public fields are copied here, not Unity's private serialized
        /// ones.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = position;
            copy.transform.localScale = original.transform.localScale;
            var copies = new Dictionary<object, object> { [original] = copy, [original.transform] = copy.transform };
            foreach (var component in original.components.Skip(1))
                copies[component] = copy.Add((Component)Activator.CreateInstance(component.GetType()));
            foreach (var component in original.components.Skip(1))
                foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object value = field.GetValue(component);
                    if (value != null && copies.TryGetValue(value, out object own))
                        value = own;
                    else if (value is IList && !(value is Array))
                        value = Activator.CreateInstance(field.FieldType, value);
                    field.SetValue(copies[component], value);
                }
            foreach (var component in copy.components.OfType<MonoBehaviour>())
                component.Call("Awake");
            return copy;
        }

        /// <summary>
        /// Destruction takes effect immediately here, unlike Unity, which removes the object only
        /// after the current frame's updates. Only a GameObject can be passed.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            if (!GameObject.scene.Remove(obj))
                return;
            obj.destroyed = true;
            MonoBehaviour.coroutines.RemoveAll(c => c.owner.gameObject == obj);
            foreach (var component in obj.components.OfType<MonoBehaviour>())
                component.Call("OnDestroy");
        }

        public static T[] FindObjectsOfType<T>() =>
            GameObject.scene.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<T>().ToArray();

        public static T FindObjectOfType<T>() => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal static List<GameObject> scene = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        internal bool destroyed;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Add(new Transform());
            scene.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public void SetActive(bool value) => activeSelf = value;

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = (T)Add(new T());
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        /// <summary>
        /// The stub has no hierarchy, so only the object's own components are searched.
        /// </summary>
        public T GetComponentInChildren<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
    }

    public class MonoBehaviour : Component
    {
        internal static List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
        internal bool started;

        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                coroutines.Add((this, routine));
        }
    }

    public class ScriptableObject : Object { }
    public class Sprite : Object { }
    public class AudioClip : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color;
    }

    public class AudioSource : Component
    {
        /// <summary>
        /// Plays nothing here, unlike Unity.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
    }

    public class Collider2D : Component { }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public static class Physics2D
    {
        /// <summary>
        /// Only circle colliders are tested, and their radius ignores the object's scale. Unity
        /// checks every 2D collider and scales the circle.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
            Object.FindObjectsOfType<CircleCollider2D>()
                .Where(c => Vector2.Distance(c.transform.position, point) <= radius + c.radius).ToArray<Collider2D>();
    }

    public class WaitForSeconds
    {
        internal double until;
        public WaitForSeconds(float seconds) => until = Time.now + seconds;
    }

    public static class Time
    {
        internal static double now;
        public static float time => (float)now;
        /// <summary>
        /// Fixed at one frame of the target rate, unlike Unity, where it is the measured length of
        /// the last frame.
        /// </summary>
        public static float deltaTime => 1f / Application.targetFrameRate;
    }

    /// <summary>
    /// Numbered as ConsoleKey so console keys cast straight to it, unlike Unity's own key codes.
    /// </summary>
    public enum KeyCode { LeftArrow = (int)ConsoleKey.LeftArrow, UpArrow, RightArrow, DownArrow }

    public static class Input
    {
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), next = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        // Stand-in only: the key is down in the next frame.
        public static void Press(KeyCode key) => next.Add(key);

        internal static void NextFrame()
        {
            down = next;
            next = new HashSet<KeyCode>();
        }
    }

    public static class Application
    {
        public static int targetFrameRate = 60;
        static bool quit;

        public static void Quit() => quit = true;

        // Stand-in only: runs frames for the simulated seconds or until Quit(); returns whether Quit() was called.
        // In real time it keeps pace with the clock and reads the arrow keys from the console.
        public static bool Run(float seconds, bool realTime = false)
        {
            var clock = Stopwatch.StartNew();
            double start = Time.now;
            for (double frame = 0; frame < Math.Round(seconds * (double)targetFrameRate) && !quit; frame++)
            {
                if (realTime)
                {
                    while (!Console.IsInputRedirected && Console.KeyAvailable)
                    {
                        var key = (KeyCode)Console.ReadKey(true).Key;
                        if (Enum.IsDefined(key))
                            Input.Press(key);
                    }
                    double ahead = Time.now - start - clock.Elapsed.TotalSeconds;
                    if (ahead > 0)
                        Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
                Frame();
            }
            return quit;
        }

        static void Frame()
        {
            Time.now += 1.0 / targetFrameRate;
            Input.NextFrame();
            var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            var routines = MonoBehaviour.coroutines.ToArray();
            foreach (var behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (var behaviour in behaviours.Where(b => !b.gameObject.destroyed))
                behaviour.Call("Update");
            foreach (var (owner, routine) in routines)
            {
                bool ready = !(routine.Current is WaitForSeconds wait) || Time.now >= wait.until - 1e-6;
                if (ready && MonoBehaviour.coroutines.Contains((owner, routine)) && !routine.MoveNext())
                    MonoBehaviour.coroutines.Remove((owner, routine));
            }
        }

        // Stand-in only: empties the scene and starts the clock, the keys and the network afresh.
        public static void Reset()
        {
            foreach (var obj in GameObject.scene.ToArray())
                Object.Destroy(obj);
            MonoBehaviour.coroutines.Clear();
            Time.now = 0;
            targetFrameRate = 60;
            quit = false;
            Input.NextFrame();
            Input.NextFrame();
            Mirror.NetworkServer.active = false;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Console.WriteLine(message);
    }

    public static class Gizmos
    {
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
        public int order;
    }
}
