// Stand-in for the Unity engine, which cannot be had here: only the members that the plugin, the
// game's stand-in and their host call. Objects live in one flat scene without children, and one
// clock, moved on by the host with Time.Advance, runs coroutines and repeating invokes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Active objects only, as in Unity.
        /// </summary>
        public static T[] FindObjectsOfType<T>()
            => GameObject.s_scene.Where(g => g.activeSelf).SelectMany(g => g.m_components.OfType<T>()).ToArray();

        /// <summary>
        /// The copy is active and runs Awake on each component, then Start.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position)
        {
            GameObject copy = Copy(original, original.name + "(Clone)");
            copy.transform.position = position;
            copy.SetActive(true);
            // Over a list taken first, so what Awake or Start adds runs only its own Awake.
            List<Component> components = copy.m_components.ToList();
            components.ForEach(c => c.Call("Awake"));
            components.ForEach(c => c.Call("Start"));
            return copy;
        }

        /// <summary>
        /// An inactive copy that has run nothing. Serializable data is copied deep, so a copy's
        /// item data is its own; references to other objects stay as they are.
        /// </summary>
        internal static GameObject Copy(GameObject original, string name)
        {
            var copy = new GameObject(name);
            copy.SetActive(false);
            foreach (Component source in original.m_components.Where(c => !(c is Transform)))
            {
                var component = (Component)DeepCopy(source);
                component.gameObject = copy;
                copy.m_components.Add(component);
            }
            return copy;
        }

        private static object DeepCopy(object source)
        {
            object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(source, null);
            for (Type t = source.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                        BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(source);
                    if (value != null && value.GetType().IsDefined(typeof(SerializableAttribute), false) &&
                        value.GetType().Assembly == typeof(Object).Assembly && !(value is Object))
                    {
                        field.SetValue(copy, DeepCopy(value));
                    }
                }
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_scene = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            s_scene.Add(this);
        }

        public string name { get; set; }
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        /// <summary>
        /// The host's reset between runs: no objects and nothing scheduled, the clock at 0.
        /// </summary>
        public static void ClearScene()
        {
            s_scene.Clear();
            Time.Reset();
        }

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// On an active object the component's Awake runs at once.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            m_components.Add(component);
            if (activeSelf)
            {
                component.Call("Awake");
            }
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Objects here have no children, so this is the object's own components.
        /// </summary>
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponent<T>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);

        /// <summary>
        /// Runs a message such as Awake by name, private ones and base classes' included.
        /// </summary>
        internal void Call(string method)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public |
                                                   BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (m != null)
                {
                    m.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs to the first yield at once, as in Unity.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Time.Step(routine);
            return new Coroutine();
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
            => Time.Schedule(new Time.Task { Due = Time.time + time, Repeat = repeatRate, Owner = this, Method = methodName });

        public void CancelInvoke(string methodName) => Time.Cancel(this, methodName);
    }

    public class Coroutine
    {
    }

    public class WaitForSeconds
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds) => m_seconds = seconds;
    }

    /// <summary>
    /// The one clock. The game's time is read from it too.
    /// </summary>
    public static class Time
    {
        internal class Task
        {
            public float Due, Repeat;
            public MonoBehaviour Owner;
            public string Method;
            public IEnumerator Routine;
        }

        private static readonly List<Task> s_tasks = new List<Task>();

        public static float time { get; private set; }

        /// <summary>
        /// Moves the clock on, running what falls due in time order.
        /// </summary>
        public static void Advance(float seconds)
        {
            float end = time + seconds;
            Task next;
            while ((next = s_tasks.Where(t => t.Due <= end).OrderBy(t => t.Due).FirstOrDefault()) != null)
            {
                time = Math.Max(time, next.Due);
                if (next.Routine != null)
                {
                    s_tasks.Remove(next);
                    Step(next.Routine);
                    continue;
                }
                next.Due += next.Repeat;
                next.Owner.Call(next.Method);
            }
            time = end;
        }

        internal static void Reset()
        {
            s_tasks.Clear();
            time = 0f;
        }

        internal static void Step(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                float wait = routine.Current is WaitForSeconds w ? w.m_seconds : 0f;
                Schedule(new Task { Due = time + wait, Routine = routine });
            }
        }

        internal static void Schedule(Task task) => s_tasks.Add(task);

        internal static void Cancel(MonoBehaviour owner, string method)
            => s_tasks.RemoveAll(t => t.Owner == owner && t.Method == method);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) => (this.x, this.y) = (x, y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static float Distance(Vector3 a, Vector3 b)
            => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
            => (this.x, this.y, this.width, this.height) = (x, y, width, height);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);

        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
    }

    /// <summary>
    /// Pixels are kept row by row from the bottom, as Unity reads them.
    /// </summary>
    public class Texture : Object
    {
        internal Color[] m_pixels;

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height)
        {
        }

        public Color[] GetPixels() => (Color[])m_pixels.Clone();

        public void SetPixels(Color[] colors) => m_pixels = (Color[])colors.Clone();

        public void Apply()
        {
        }

        /// <summary>
        /// Reads from the active RenderTexture, as in Unity.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    m_pixels[(destY + y) * width + destX + x] =
                        from.m_pixels[((int)source.y + y) * from.width + (int)source.x + x];
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        private RenderTexture(int width, int height) : base(width, height)
        {
        }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
            => new RenderTexture(width, height);

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
            => Array.Copy(source.m_pixels, dest.m_pixels, Math.Min(source.m_pixels.Length, dest.m_pixels.Length));
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, textureRect = rect, pixelsPerUnit = pixelsPerUnit };
    }
}
