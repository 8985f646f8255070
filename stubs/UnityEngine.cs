// Stand-in for the Unity engine (UnityEngine): objects, components, transforms, immediate GUI and input, with a frame loop played by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Includes components on inactive objects too, unlike Unity, which leaves them out by
            // default.
            return Motor.Nesneler.SelectMany(g => g.bilesenler).OfType<T>().ToArray();
        }
    }

    /// <summary>
    /// The host's part of the engine: it keeps the scene and runs a frame, calling Update, then
    /// LateUpdate, then OnGUI of each live MonoBehaviour, and then clears the frame's input.
    /// </summary>
    public static class Motor
    {
        public static readonly List<GameObject> Nesneler = new List<GameObject>();

        public static void Kare()
        {
            var canlilar = Nesneler.Where(g => g.activeInHierarchy).SelectMany(g => g.bilesenler).OfType<MonoBehaviour>().ToList();
            foreach (string ad in new[] { "Update", "LateUpdate", "OnGUI" })
                foreach (var mb in canlilar) Cagir(mb, ad);
            Input.Temizle();
        }

        internal static void Cagir(object hedef, string ad)
        {
            for (Type t = hedef.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo mi = t.GetMethod(ad, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (mi != null) { mi.Invoke(hedef, null); return; }
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> bilesenler = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Only RectTransform among the listed types is honoured; Unity adds a component for
            // each type given.
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Ekle(transform);
            Motor.Nesneler.Add(this);
        }

        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Ekle(c);
            // Runs Awake at once even on an inactive object, whereas Unity waits until the object
            // first becomes active.
            if (c is MonoBehaviour) Motor.Cagir(c, "Awake");
            return c;
        }

        private void Ekle(Component c) { c.gameObject = this; bilesenler.Add(c); }

        public T GetComponent<T>() => bilesenler.OfType<T>().FirstOrDefault();
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var sonuc = new List<T>();
            Topla(transform, includeInactive, sonuc);
            return sonuc.ToArray();
        }

        private static void Topla<T>(Transform t, bool includeInactive, List<T> sonuc)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            sonuc.AddRange(t.gameObject.bilesenler.OfType<T>());
            foreach (Transform cocuk in t) Topla(cocuk, includeInactive, sonuc);
        }
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }
    public class Collider : Component { }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> cocuklar = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 position;

        /// <summary>
        /// worldPositionStays is ignored and no position is adjusted; Unity keeps the world
        /// position when it is true.
        /// </summary>
        public void SetParent(Transform yeni, bool worldPositionStays = true)
        {
            parent?.cocuklar.Remove(this);
            parent = yeni;
            yeni?.cocuklar.Add(this);
        }

        /// <summary>
        /// Matches only a direct child's exact name, whereas Unity's Find also follows paths such
        /// as a/b.
        /// </summary>
        public Transform Find(string ad) => cocuklar.FirstOrDefault(c => c.name == ad);

        public IEnumerator GetEnumerator() => cocuklar.ToList().GetEnumerator();
    }

    /// <summary>
    /// Its screen place is its parent's place plus anchoredPosition; rect is centred on it by the
    /// pivot.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta, anchoredPosition, anchorMin, anchorMax;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Uses sizeDelta alone; in Unity the rect also grows with the anchor spread when anchorMin
        /// and anchorMax differ.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        public Vector2 EkranYeri => (parent is RectTransform ust ? ust.EkranYeri : new Vector2(0f, 0f)) + anchoredPosition;

        public Vector3 InverseTransformPoint(Vector3 nokta) => new Vector3(nokta.x - EkranYeri.x, nokta.y - EkranYeri.y, 0f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public override string ToString() => string.Format("({0:F1}, {1:F1})", x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        public override string ToString() => string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        private readonly Color[] pikseller;
        private readonly int genislik;
        public Texture2D(int width, int height) { genislik = width; pikseller = new Color[width * height]; }
        public void SetPixel(int x, int y, Color color) { pikseller[y * genislik + x] = color; }
        public void Apply() { }
    }

    public class Sprite : Object { }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyleState { public Color textColor; }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; fontStyle = other.fontStyle; normal.textColor = other.normal.textColor; }
    }

    public class GUISkin { public GUIStyle label = new GUIStyle(); }

    /// <summary>
    /// Immediate-mode GUI: nothing is drawn; a Button answers true when the frame's click point,
    /// set by the host in Input.tiklama, lies inside its rect.
    /// </summary>
    public static class GUI
    {
        public static int depth;
        public static GUISkin skin = new GUISkin();
        public static void DrawTexture(Rect position, Texture image) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        /// <summary>
        /// Answers from Input.tiklama in any OnGUI call, whereas Unity's Button returns true only
        /// on the mouse event of a click.
        /// </summary>
        public static bool Button(Rect position, string text) => Input.tiklama.HasValue && position.Contains(Input.tiklama.Value);
    }

    public enum KeyCode { None, Quote, DoubleQuote, BackQuote, Escape, G, L }

    /// <summary>
    /// The frame's input, set by the host before Motor.Kare and cleared after it.
    /// </summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> basilanlar = new HashSet<KeyCode>();
        public static string inputString = "";
        public static bool solTusBirakildi;
        public static Vector2? tiklama;
        public static Vector3 mousePosition;

        public static bool GetKeyDown(KeyCode key) => basilanlar.Contains(key);
        public static bool GetMouseButtonUp(int button) => button == 0 && solTusBirakildi;

        internal static void Temizle() { basilanlar.Clear(); inputString = ""; solTusBirakildi = false; tiklama = null; }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        /// <summary>
        /// The cursor starts Locked and hidden here; in Unity it starts unlocked (None) and
        /// visible.
        /// </summary>
        public static CursorLockMode lockState = CursorLockMode.Locked;
        public static bool visible;
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed numbers the host may set; Unity's Screen.width and Screen.height are
        /// read-only and follow the window.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    public static class Time
    {
        public static float time;
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}
