// A plain stand-in of the Unity engine API that the game's scripts call. It is not Unity: it keeps a
// hierarchy of objects, wakes and updates their behaviours, runs coroutines, copies prefabs, and lets a
// host (example/, tests/) run frames, press keys and register the Resources assets through Engine.
// Devices and renderers only hold their values or write a log line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// What Unity itself does, for the host: frames, keys, Resources assets and the quit request.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> World = new List<GameObject>();
        internal static readonly List<KeyValuePair<string, GameObject>> Assets = new List<KeyValuePair<string, GameObject>>();
        internal static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _pressed = new HashSet<KeyCode>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static GameObject _assetHolder;

        public static bool QuitCalled { get; internal set; }

        /// <summary>Runs one frame: Start, coroutines, then Update of every active behaviour.</summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            KeysDown.UnionWith(_pressed);
            _pressed.Clear();

            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject go in World.ToArray())
            {
                if (!go.destroyed && go.activeInHierarchy)
                {
                    behaviours.AddRange(go.GetComponents<MonoBehaviour>());
                }
            }

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started && !behaviour.destroyed)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }

            // Coroutines are stepped before any Update here, while Unity resumes coroutines that
            // yielded null or WaitForSeconds after all Update calls of the frame. So here a
            // coroutine sees a change made in Update one frame later than in Unity.
            foreach (MonoBehaviour behaviour in behaviours)
            {
                foreach (Coroutine coroutine in behaviour.coroutines.ToArray())
                {
                    if (behaviour.coroutines.Contains(coroutine) && !coroutine.Step())
                    {
                        behaviour.coroutines.Remove(coroutine);
                    }
                }
            }

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    Send(behaviour, "Update");
                }
            }

            KeysDown.Clear();
        }

        /// <summary>Presses a key for the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            _pressed.Add(key);
        }

        /// <summary>Makes an asset that Resources finds by path. It sits under an inactive holder, so it never wakes.</summary>
        public static void Register(string path, Object asset)
        {
            if (_assetHolder == null)
            {
                _assetHolder = new GameObject("Resources");
                _assetHolder.SetActive(false);
            }

            GameObject go = asset as GameObject ?? ((Component)asset).gameObject;
            go.transform.SetParent(_assetHolder.transform, false);
            Assets.Add(new KeyValuePair<string, GameObject>(path, go));
        }

        /// <summary>Unloads everything, as a new start of the player.</summary>
        public static void Reset()
        {
            foreach (GameObject go in World.ToArray())
            {
                if (go.transform.parent == null)
                {
                    Object.Destroy(go);
                }
            }

            Assets.Clear();
            _pressed.Clear();
            Time.time = 0;
            QuitCalled = false;
        }

        internal static void Send(MonoBehaviour target, string message)
        {
            Type type = target.GetType();
            if (!_messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }

                _messages[(type, message)] = method;
            }

            // DoNotWrapExceptions lets an exception from a message leave Invoke as thrown, so it
            // ends the whole Frame call; Unity logs such an exception and goes on with the other
            // behaviours.
            method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>Awakes the behaviours of an object that is active in the hierarchy, then of its children.</summary>
        internal static void Wake(GameObject go)
        {
            if (go.destroyed || !go.activeInHierarchy)
            {
                return;
            }

            foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Send(behaviour, "Awake");
                }
            }

            foreach (Transform child in go.transform.children.ToArray())
            {
                Wake(child.gameObject);
            }
        }
    }

    public class Object
    {
        private string _name;
        internal bool destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Copies the whole hierarchy with what Unity saves: public and [SerializeField] fields, delegates
        /// left out, lists, arrays and [Serializable] classes copied deep, and references into the copied
        /// hierarchy pointed at their copies.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, null, copies);
            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, copies);
                }
            }

            copy.name = source.name + "(Clone)";
            Engine.Wake(copy);
            return (T)copies[original];
        }

        public static void Destroy(Object obj)
        {
            // Only a GameObject can be destroyed here: passing a component throws an
            // InvalidCastException, while Unity's Destroy removes just that component. Destruction
            // is also immediate, with OnDestroy sent at once, whereas Unity delays it until after
            // the current Update loop.
            GameObject go = (GameObject)obj;
            if (go.destroyed)
            {
                return;
            }

            go.transform.parent?.children.Remove(go.transform);
            Kill(go);
        }

        private static void Kill(GameObject go)
        {
            go.destroyed = true;
            Engine.World.Remove(go);
            foreach (Component component in go.components)
            {
                component.destroyed = true;
                if (component is MonoBehaviour behaviour)
                {
                    behaviour.coroutines.Clear();
                    if (behaviour.awoken)
                    {
                        Engine.Send(behaviour, "OnDestroy");
                    }
                }
            }

            foreach (Transform child in go.transform.children)
            {
                Kill(child.gameObject);
            }
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject go = new GameObject(source.name);
            go.activeSelf = source.activeSelf;
            go.transform.SetParent(parent, false);
            copies[source] = go;
            copies[source.transform] = go.transform;

            foreach (Component component in source.components)
            {
                if (!(component is Transform))
                {
                    copies[component] = go.Attach((Component)Activator.CreateInstance(component.GetType(), true));
                }
            }

            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, go.transform, copies);
            }

            return go;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> copies)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        field.SetValue(target, CopyValue(field.GetValue(source), copies));
                    }
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            if (value is Object obj)
            {
                return copies.TryGetValue(obj, out Object copy) ? copy : obj;
            }

            if (value is Array array)
            {
                Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    newArray.SetValue(CopyValue(array.GetValue(i), copies), i);
                }

                return newArray;
            }

            if (value is IList list)
            {
                IList newList = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    newList.Add(CopyValue(item, copies));
                }

                return newList;
            }

            if (value != null && !value.GetType().IsValueType && value.GetType().IsDefined(typeof(SerializableAttribute), false) && !(value is string))
            {
                object newValue = Activator.CreateInstance(value.GetType());
                CopyFields(value, newValue, copies);
                return newValue;
            }

            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            Engine.World.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Attach((Component)Activator.CreateInstance(typeof(T), true));
            Engine.Wake(this);
            return component;
        }

        /// <summary>
        /// No OnEnable or OnDisable is sent, unlike Unity. Deactivating also leaves coroutines in
        /// place: Frame skips inactive objects and resumes their coroutines once they are
        /// reactivated, while Unity stops coroutines when their GameObject is deactivated.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value)
            {
                Engine.Wake(this);
            }
        }

        public T GetComponent<T>()
        {
            T[] found = GetComponents<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in components)
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }

            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        /// <summary>The object itself and its children in hierarchy order, active objects only.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            if (activeInHierarchy)
            {
                found.AddRange(GetComponents<T>());
                foreach (Transform child in transform.children)
                {
                    found.AddRange(child.gameObject.GetComponentsInChildren<T>());
                }
            }

            return found.ToArray();
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Runs the routine to its first yield; frames carry it on.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            if (!coroutine.Step())
            {
                coroutines.Remove(coroutine);
            }

            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            coroutines.Remove(coroutine);
        }

        public void StopAllCoroutines()
        {
            coroutines.Clear();
        }
    }

    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> _routines = new Stack<IEnumerator>();
        private float _resumeTime;

        internal Coroutine(IEnumerator routine)
        {
            _routines.Push(routine);
        }

        /// <summary>Goes on to the next yield; false once the routine has ended.</summary>
        internal bool Step()
        {
            if (Time.time < _resumeTime)
            {
                return true;
            }

            while (_routines.Count > 0)
            {
                IEnumerator routine = _routines.Peek();
                if (!routine.MoveNext())
                {
                    _routines.Pop();
                }
                else if (routine.Current is IEnumerator inner)
                {
                    _routines.Push(inner);
                }
                else
                {
                    // A yielded Coroutine, as from yield return StartCoroutine(...), is neither an
                    // IEnumerator nor a WaitForSeconds here, so the outer routine resumes the next
                    // frame; Unity waits until that coroutine has finished.
                    if (routine.Current is WaitForSeconds wait)
                    {
                        _resumeTime = Time.time + wait.seconds;
                    }

                    return true;
                }
            }

            return false;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Translation only: a child's position is its parent's position plus its local one.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return _parent; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public Vector3 eulerAngles
        {
            // Angles are summed component by component, which matches Unity's composed rotations
            // only when parent and child rotate about the same single axis.
            get { return _parent == null ? localEulerAngles : _parent.eulerAngles + localEulerAngles; }
            set { localEulerAngles = _parent == null ? value : value - _parent.eulerAngles; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Vector3 worldAngles = eulerAngles;
            _parent?.children.Remove(this);
            _parent = parent;
            _parent?.children.Add(this);

            if (worldPositionStays)
            {
                position = worldPosition;
                eulerAngles = worldAngles;
            }
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            foreach (KeyValuePair<string, GameObject> asset in Engine.Assets)
            {
                if (asset.Key == path)
                {
                    return AssetAs<T>(asset.Value);
                }
            }

            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            foreach (KeyValuePair<string, GameObject> asset in Engine.Assets)
            {
                T match = asset.Key.StartsWith(path + "/") ? AssetAs<T>(asset.Value) : null;
                if (match != null)
                {
                    found.Add(match);
                }
            }

            return found.ToArray();
        }

        private static T AssetAs<T>(GameObject go) where T : Object
        {
            return go as T ?? go.GetComponent<T>();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }
    }

    public enum KeyCode
    {
        Escape
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return Engine.KeysDown.Contains(key);
        }
    }

    public static class Application
    {
        public static int targetFrameRate;

        /// <summary>
        /// Only raises QuitCalled for the host to poll and nothing stops, whereas Unity shuts the
        /// player down (and ignores the call in the editor).
        /// </summary>
        public static void Quit()
        {
            Engine.QuitCalled = true;
        }
    }

    public static class Random
    {
        private static readonly System.Random _random = new System.Random();

        /// <summary>Both ends included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * (_random.Next(0x1000001) / (float)0x1000000);
        }

        /// <summary>The top end left out.</summary>
        public static int Range(int min, int max)
        {
            return _random.Next(min, max);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Clamp(float value, float min, float max)
        {
            // System.Math.Clamp throws an ArgumentException when min is greater than max; Unity's
            // Mathf.Clamp does not throw.
            return Math.Clamp(value, min, max);
        }

        public static float Cos(float f)
        {
            return (float)Math.Cos(f);
        }

        public static float Sin(float f)
        {
            return (float)Math.Sin(f);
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
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 left => new Vector3(-1, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color red => new Color(1, 0, 0);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp(t, 0, 1);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored: AddComponent here never adds the required component, while Unity
        /// adds it when it is missing.
        /// </summary>
        public RequireComponent(Type type)
        {
        }
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        public float pitch = 1;

        public void Play()
        {
            Debug.Log("[Sound] " + clip.name + (loop ? " (loop)" : ""));
        }

        public void PlayOneShot(AudioClip clip)
        {
            Debug.Log("[Sound] " + clip.name + (pitch != 1 ? $" (pitch {pitch:0.00})" : ""));
        }
    }

    public class Animator : Component
    {
        public void SetTrigger(string name)
        {
            Debug.Log("[Animator] " + gameObject.name + ": " + name);
        }
    }

    public class ParticleSystem : Component
    {
        public void Emit(int count)
        {
            Debug.Log("[Particles] " + gameObject.name + ": " + count);
        }
    }
}
