// Stand-in for the Unity engine, which can't be had here: the members that the plug-in and the
// stand-in game call, with real vector math, and the engine's own part (Engine): the scene, the
// frame loop, the input that the host holds down and what OnGUI drew. Nothing is rendered.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The engine's own part. The host holds keys and mouse buttons (KeyCode.Mouse0 is the left
    /// button) in Held and runs frames; Drawn is what the last OnGUI drew.
    /// </summary>
    public static class Engine
    {
        public static readonly List<GameObject> Scene = new List<GameObject>();
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static readonly List<Drawing> Drawn = new List<Drawing>();
        internal static readonly HashSet<KeyCode> HeldBefore = new HashSet<KeyCode>();

        /// <summary>
        /// Empties the scene and the input and sets the clock back to 0.
        /// </summary>
        public static void Reset()
        {
            Scene.Clear();
            Held.Clear();
            HeldBefore.Clear();
            Drawn.Clear();
            Time.time = 0f;
        }

        /// <summary>
        /// Advances the clock by step, then calls Update and then OnGUI on each live MonoBehaviour.
        /// The next frame's Down and Up calls compare against what is held in this one.
        /// </summary>
        public static void RunFrame(float step)
        {
            Time.deltaTime = step;
            Time.time += step;
            // Only Update and OnGUI are called each frame. No Start, OnEnable or LateUpdate ever
            // runs here, whereas Unity calls those on MonoBehaviours.
            CallAll("Update");
            Drawn.Clear();
            // OnGUI runs once a frame here, so Drawn holds a single pass. Unity may call OnGUI
            // several times a frame, once per GUI event such as layout and repaint.
            CallAll("OnGUI");
            HeldBefore.Clear();
            HeldBefore.UnionWith(Held);
        }

        private static void CallAll(string method)
        {
            foreach (GameObject item in Scene.ToArray())
            {
                if (!item.activeSelf || !Scene.Contains(item)) continue;
                foreach (Component part in item.components.ToArray())
                    if (part is MonoBehaviour) Call(part, method);
            }
        }

        internal static void Call(Component part, string method)
        {
            MethodInfo found = part.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (found != null) found.Invoke(part, null);
        }
    }

    /// <summary>
    /// One thing OnGUI drew: a label has its text, a box (DrawTexture) has none.
    /// </summary>
    public class Drawing
    {
        public Rect rect;
        public string text;
        public Color color;
    }

    public class Object
    {
        public virtual string name { get; set; } = "";

        /// <summary>
        /// Takes a GameObject out of the scene, or a component off its GameObject.
        /// </summary>
        public static void Destroy(Object target)
        {
            // Removal happens at once here, while Unity delays destruction until after the current
            // Update loop. A destroyed GameObject's children also stay in the scene here, whereas
            // Unity destroys them with it.
            GameObject item = target as GameObject;
            if (item != null) Engine.Scene.Remove(item);
            Component part = target as Component;
            if (part != null) part.gameObject.components.Remove(part);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.Scene.Add(this);
        }

        /// <summary>
        /// The new component's Awake runs at once, or when an inactive object is activated.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T part = new T();
            part.gameObject = this;
            components.Add(part);
            if (activeSelf) Wake(part);
            return part;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) foreach (Component part in components.ToArray()) Wake(part);
        }

        private static void Wake(Component part)
        {
            if (part.awake) return;
            part.awake = true;
            Engine.Call(part, "Awake");
        }

        public T GetComponent<T>() where T : Component
        {
            return components.Find(part => part is T) as T;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject item = new GameObject(type.ToString());
            item.AddComponent<Collider>();
            item.AddComponent<Renderer>();
            return item;
        }

        /// <summary>
        /// The first active object of the scene with this name, or null.
        /// </summary>
        public static GameObject Find(string name)
        {
            // Only the object's own activeSelf is checked. Unity's Find also skips an object whose
            // parent is inactive.
            return Engine.Scene.Find(item => item.name == name && item.activeSelf);
        }
    }

    public class Component : Object
    {
        internal bool awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Walks this object and all its children; nothing here is ever inactive for it.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            // includeInactive is ignored, so components on inactive children are gathered too.
            // Unity skips them when the argument is false.
            List<T> found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform node, List<T> found) where T : Component
        {
            foreach (Component part in node.gameObject.components)
                if (part is T) found.Add((T)part);
            foreach (Transform child in node.children) Collect(child, found);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>
    /// Position and rotation relative to the parent; the scale does not carry to children.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform m_parent;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// A new parent keeps the world position and rotation, as in the engine.
        /// </summary>
        public Transform parent
        {
            get { return m_parent; }
            set
            {
                Vector3 place = position;
                Quaternion turn = rotation;
                if (m_parent != null) m_parent.children.Remove(this);
                m_parent = value;
                if (value != null) value.children.Add(this);
                position = place;
                rotation = turn;
            }
        }

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.position + m_parent.rotation * localPosition; }
            set { localPosition = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public class Collider : Component
    {
    }

    public class Renderer : Component
    {
        public Material material = new Material(Shader.Find("Standard"));

        public Material sharedMaterial
        {
            // material and sharedMaterial are one object here. In Unity, reading material makes a
            // copy for this renderer and leaves the shared one untouched.
            get { return material; }
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public float startWidth;
        public float endWidth;
        public Color startColor;
        public Color endColor;

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Every shader name is found here, since nothing is rendered.
        /// </summary>
        public static Shader Find(string name)
        {
            // Unity gives null for a shader name it cannot find.
            Shader found = new Shader();
            found.name = name;
            return found;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;

        public Material(Shader shader)
        {
            this.shader = shader;
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        private readonly int width;
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        /// <summary>
        /// The engine sends the pixels to the graphics card here; there is none.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
    }

    public enum PrimitiveType { Sphere, Capsule }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
        public float sqrMagnitude { get { return x * x + y * y + z * z; } }

        public void Normalize()
        {
            float length = (float)System.Math.Sqrt(sqrMagnitude);
            this = length > 1e-5f ? this / length : new Vector3(0f, 0f, 0f);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * Mathf.Clamp(t, 0f, 1f);
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        /// <summary>
        /// Angles in degrees, turned about z, then x, then y, as in the engine.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            return Turn(new Vector3(0f, 1f, 0f), y) * Turn(new Vector3(1f, 0f, 0f), x) * Turn(new Vector3(0f, 0f, 1f), z);
        }

        private static Quaternion Turn(Vector3 axis, float degrees)
        {
            double half = degrees * System.Math.PI / 360.0;
            Vector3 v = axis * (float)System.Math.Sin(half);
            return new Quaternion(v.x, v.y, v.z, (float)System.Math.Cos(half));
        }

        public static Quaternion Inverse(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(axis, v) * 2f;
            return v + t * q.w + Vector3.Cross(axis, t);
        }
    }

    public static class Mathf
    {
        public const float PI = (float)System.Math.PI;

        public static float Sin(float f) { return (float)System.Math.Sin(f); }
        public static float Abs(float f) { return System.Math.Abs(f); }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp(t, 0f, 1f);
        }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Abs(target - current) <= maxDelta) return target;
            return current + System.Math.Sign(target - current) * maxDelta;
        }
    }

    /// <summary>
    /// System.Random behind it, so InitState can make a run repeatable.
    /// </summary>
    public static class Random
    {
        private static System.Random source = new System.Random();

        public static void InitState(int seed)
        {
            source = new System.Random(seed);
        }

        public static float value { get { return (float)source.NextDouble(); } }

        public static float Range(float min, float max)
        {
            // NextDouble stays below 1, so max is never returned. Unity's float Range includes
            // max.
            return min + (max - min) * value;
        }

        /// <summary>
        /// The upper bound is excluded, as in the engine.
        /// </summary>
        public static int Range(int min, int max)
        {
            return max > min ? source.Next(min, max) : min;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode { None, Escape, Mouse0, Mouse1, Mouse2 }

    /// <summary>
    /// Reads what the host holds in Engine.Held; Down and Up are the changes since the last frame.
    /// </summary>
    public static class Input
    {
        public static bool GetMouseButton(int button)
        {
            return Engine.Held.Contains(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            KeyCode key = KeyCode.Mouse0 + button;
            return !Engine.Held.Contains(key) && Engine.HeldBefore.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Engine.Held.Contains(key) && !Engine.HeldBefore.Contains(key);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed values here. In Unity they give the current window size in pixels.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    /// <summary>
    /// Each Label and DrawTexture is kept in Engine.Drawn with the colour it was drawn in.
    /// </summary>
    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
        public static Color color = Color.white;

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Engine.Drawn.Add(new Drawing { rect = position, text = text, color = color });
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            Engine.Drawn.Add(new Drawing { rect = position, color = color });
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
        public bool wordWrap;
        public FontStyle fontStyle;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontSize = other.fontSize;
            normal.textColor = other.normal.textColor;
            wordWrap = other.wordWrap;
            fontStyle = other.fontStyle;
        }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    public enum TextAnchor { UpperLeft, MiddleCenter }

    public enum FontStyle { Normal, Bold }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1f, 1f, 1f); } }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp(t, 0f, 1f);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }
}
