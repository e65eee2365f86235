// Stand-in for the Unity engine (UnityEngine): only the members this project calls, and a frame
// loop (Engine) that the host steps in place of Unity's player loop. It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>Copies the whole hierarchy; the copy of the root is named "name(Clone)".</summary>
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            // Components are copied field by field, so a reference to an object inside the
            // original hierarchy still points at the original; Unity redirects such references to
            // the copies.
            GameObject copy = original.Copy(original.name + "(Clone)");
            copy.transform.SetParent(parent);
            return copy;
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(GameObject obj)
        {
            // Only detaches the object at the end of the step; it never compares equal to null
            // afterwards, unlike a destroyed object in Unity.
            Engine.destroyed.Add(obj);
        }
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every object starts with a RectTransform, whereas a new GameObject in Unity gets a
            // plain Transform.
            components.Add(new RectTransform { gameObject = this });
            Engine.Roots.Add(this);
        }

        /// <summary>Every GameObject's transform is a RectTransform.</summary>
        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only sets the flag; Unity would also call OnEnable or OnDisable.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // No Awake or OnEnable runs here, unlike Unity; Start waits for the next Engine.Step.
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>
        /// Inactive objects are searched too, whereas Unity's overloads without includeInactive
        /// skip them.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => Tree().SelectMany(node => node.components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            T found = GetComponent<T>();
            return found != null || transform.parent == null ? found : transform.parent.gameObject.GetComponentInParent<T>();
        }

        /// <summary>Only objects active in hierarchy are found, as in Unity.</summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.Roots.SelectMany(root => root.Tree()).Where(node => node.tag == tag && node.activeInHierarchy).ToArray();
        }

        /// <summary>This object, then its descendants depth first, inactive ones included.</summary>
        internal IEnumerable<GameObject> Tree()
        {
            return new[] { this }.Concat(transform.children.SelectMany(child => child.gameObject.Tree()));
        }

        internal GameObject Copy(string copyName)
        {
            GameObject copy = new GameObject(copyName) { tag = tag, activeSelf = activeSelf };
            copy.components.Clear();
            copy.components.AddRange(components.Select(component => component.CopyTo(copy)));
            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy(child.name).transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        /// <summary>A field by field copy for Instantiate.</summary>
        internal virtual Component CopyTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            Detach();
            parent = newParent;
            if (parent == null) Engine.Roots.Add(gameObject); else parent.children.Add(this);
        }

        /// <summary>Takes this object out of its parent's children, or out of the scene's roots.</summary>
        internal void Detach()
        {
            if (parent == null) Engine.Roots.Remove(gameObject); else parent.children.Remove(this);
        }

        internal override Component CopyTo(GameObject owner)
        {
            Transform copy = (Transform)base.CopyTo(owner);
            copy.children = new List<Transform>();
            copy.parent = null;
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        /// <summary>Runs the coroutine at once up to its first yield; Engine.Step resumes it.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Resume(routine);
        }
    }

    /// <summary>
    /// Unity's player loop, stepped by the host: Start once, then Update, on each MonoBehaviour of an
    /// active object, then the coroutines whose wait is over, then the pending Destroys.
    /// </summary>
    public static class Engine
    {
        public static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<GameObject> destroyed = new List<GameObject>();
        static readonly List<(IEnumerator routine, Func<bool> done)> waiting = new List<(IEnumerator, Func<bool>)>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        /// <summary>Empties the scene, for a new one.</summary>
        public static void Reset()
        {
            Roots.Clear();
            destroyed.Clear();
            waiting.Clear();
            started.Clear();
        }

        public static void Step()
        {
            List<MonoBehaviour> live = Roots.ToList().SelectMany(root => root.GetComponentsInChildren<MonoBehaviour>())
                .Where(behaviour => behaviour.gameObject.activeInHierarchy).ToList();
            foreach (MonoBehaviour behaviour in live.Where(started.Add).ToList()) Call(behaviour, "Start");
            foreach (MonoBehaviour behaviour in live) Call(behaviour, "Update");
            var due = waiting.Where(wait => wait.done()).ToList();
            waiting.RemoveAll(due.Contains);
            foreach (var wait in due) Resume(wait.routine);
            foreach (GameObject obj in destroyed) obj.transform.Detach();
            destroyed.Clear();
        }

        static void Call(MonoBehaviour behaviour, string method)
        {
            try
            {
                behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }

        internal static void Resume(IEnumerator routine)
        {
            try
            {
                if (!routine.MoveNext()) return;
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return;
            }
            // Anything but WaitForSeconds and WWW, WaitForEndOfFrame included, resumes on the next
            // Step; Unity resumes WaitForEndOfFrame later in the same frame.
            Func<bool> done = () => true;
            if (routine.Current is WaitForSeconds wait)
            {
                DateTime until = DateTime.UtcNow.AddSeconds(wait.seconds);
                done = () => DateTime.UtcNow >= until;
            }
            else if (routine.Current is WWW download)
            {
                done = () => download.isDone;
            }
            waiting.Add((routine, done));
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y) : this(x, y, 0)
        {
        }

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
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

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class Font : Object
    {
    }

    public class Texture2D : Object
    {
        public int width;
        public int height;
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, name = "" };
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame
    {
    }

    /// <summary>Downloads a file:// or http:// picture; ffprobe reads its width and height.</summary>
    public class WWW
    {
        readonly Task<Texture2D> download;

        public WWW(string url)
        {
            // No bytes are fetched: the texture holds only the size ffprobe reports, 0 x 0 when
            // unreadable, unlike Unity's WWW, which downloads the file.
            download = Task.Run(() =>
            {
                (int width, int height) = FFprobe.Size(url);
                return new Texture2D { width = width, height = height };
            });
        }

        public bool isDone => download.IsCompleted;
        public Texture2D texture => download.Result;
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Invalid JSON throws System.Text.Json's JsonException, not the ArgumentException Unity's
        /// JsonUtility throws.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    static class FFprobe
    {
        /// <summary>Width and height of the first picture stream at a path or URL; 0 x 0 when it can't be read.</summary>
        public static (int width, int height) Size(string url)
        {
            ProcessStartInfo start = new ProcessStartInfo("ffprobe") { RedirectStandardOutput = true };
            foreach (string arg in new[] { "-v", "quiet", "-select_streams", "v:0", "-show_entries", "stream=width,height", "-of", "csv=s=x:p=0", url })
            {
                start.ArgumentList.Add(arg);
            }
            using Process ffprobe = Process.Start(start);
            string[] size = ffprobe.StandardOutput.ReadToEnd().Split('x', '\n');
            ffprobe.WaitForExit();
            return size.Length > 1 && int.TryParse(size[0], out int width) && int.TryParse(size[1], out int height) ? (width, height) : (0, 0);
        }
    }
}
