// Stand-in for the Unity engine (namespaces UnityEngine, UnityEngine.SceneManagement and
// UnityEngine.Events), written from what the mod calls: objects and components with their
// lifecycle, transforms with parents, renderers, colliders, a camera, the world settings, the log
// and scenes. Nothing is drawn or simulated; the host driver (HostDriver.cs) runs the frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Nothing here is drawn, timed or simulated. Objects and components sit in plain lists, and
    /// each call to Engine.Frame sends every message once, in a fixed order, before destroyed
    /// objects are removed.
    /// </summary>
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// Takes effect at the end of the frame; a GameObject takes its components and children along.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj != null) Engine.toDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // Any object is marked kept here, child or not, while Unity keeps only root objects
            // and their components and warns otherwise.
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.kept = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.objects.Cast<Object>().Concat(Engine.components).OfType<T>().FirstOrDefault(o => o != null);
        }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            Engine.components.Add(component);
            if (component is MonoBehaviour)
            {
                Engine.Send(component, "Awake");
                Engine.Send(component, "OnEnable");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault(c => c != null);
        }

        /// <summary>
        /// includeInactive is passed down but never read; nothing in this stub is inactive.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            return components.OfType<T>().Where(c => c != null)
                .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        public static GameObject Find(string name)
        {
            // Only whole names match here; Unity also accepts a path with slashes.
            return Engine.objects.FirstOrDefault(o => o != null && o.name == name);
        }

        /// <summary>
        /// A unit cube with a renderer and a collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Unity's cube gets a MeshFilter, a MeshRenderer and a BoxCollider; this one gets only
            // the base Renderer and Collider.
            GameObject cube = new GameObject(type.ToString());
            cube.AddComponent<Renderer>();
            cube.AddComponent<Collider>();
            return cube;
        }
    }

    public enum PrimitiveType
    {
        Cube
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here: setting it sends no OnEnable or OnDisable, unlike Unity's enabled
        /// property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    /// <summary>
    /// The engine's rules: a direction turns by the rotation only; points also undo position and
    /// scale; world position = parent position + parent rotation * (parent scale * local position).
    /// </summary>
    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPosition;
        private Quaternion localRotation = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        internal Vector3 lossyScale
        {
            get { return Vector3.Scale(ParentScaleAlongOwnAxes(), localScale); }
        }

        // The parents' scale along each of this transform's own axes: one axis turned onto
        // another takes that one's scale.
        private Vector3 ParentScaleAlongOwnAxes()
        {
            Vector3 scale = Vector3.one;
            if (_parent == null) return scale;
            Vector3 parentScale = _parent.lossyScale;
            for (int axis = 0; axis < 3; axis++)
            {
                Vector3 edge = Vector3.zero;
                edge[axis] = 1;
                scale[axis] = Vector3.Scale(parentScale, localRotation * edge).magnitude;
            }
            return scale;
        }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        /// <summary>
        /// Setting it keeps the world position, rotation and scale.
        /// </summary>
        public Transform parent
        {
            get { return _parent; }
            set
            {
                Vector3 worldPosition = position, worldScale = lossyScale;
                Quaternion worldRotation = rotation;
                if (_parent != null) _parent.children.Remove(this);
                _parent = value;
                if (_parent != null) _parent.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
                localScale = Vector3.Divide(worldScale, ParentScaleAlongOwnAxes());
            }
        }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return Vector3.Divide(Quaternion.Inverse(rotation) * (point - position), lossyScale);
        }

        /// <summary>
        /// Turns about an axis in the transform's own space, or in the world's.
        /// </summary>
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            rotation = relativeTo == Space.Self ? rotation * Quaternion.AngleAxis(angle, axis) : Quaternion.AngleAxis(angle, axis) * rotation;
        }
    }

    public enum Space
    {
        World,
        Self
    }

    public class Material
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material { get; } = new Material();
    }

    public class Collider : Component
    {
        public bool isTrigger;

        /// <summary>
        /// The world box around the unit cube that the transform places.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector3 extents = Vector3.zero, scale = transform.lossyScale;
                for (int axis = 0; axis < 3; axis++)
                {
                    Vector3 edge = Vector3.zero;
                    edge[axis] = scale[axis];
                    Vector3 turned = transform.rotation * edge;
                    for (int i = 0; i < 3; i++) extents[i] += Math.Abs(turned[i]);
                }
                return new Bounds(transform.position, extents);
            }
        }
    }

    /// <summary>
    /// A pinhole camera with a 60 degree vertical view.
    /// </summary>
    public class Camera : Behaviour
    {
        public static Camera main { get { return FindObjectOfType<Camera>(); } }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float half = Screen.height / 2f, tan = (float)Math.Tan(Math.PI / 6);
            Vector3 direction = new Vector3((position.x - Screen.width / 2f) / half * tan, (position.y - half) / half * tan, 1);
            return new Ray(transform.position, transform.rotation * direction);
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Starts at -32.81 on y, unlike Unity's default of -9.81.
        /// </summary>
        public static Vector3 gravity = new Vector3(0, -32.81f, 0);
    }

    public static class Time
    {
        public static float timeScale = 1;

        // A fixed step, so runs repeat.
        public static float deltaTime { get { return 0.02f * timeScale; } }
    }

    public static class Application
    {
        public static string dataPath;
        public static bool runInBackground;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here, where Unity reports the real screen or window size.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static void LogError(object message) { Engine.Log(LogType.Error, message + ""); }
    }

    /// <summary>
    /// The engine's own bookkeeping: live objects in creation order, the frame, the log.
    /// </summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<KeyValuePair<LogType, string>> log = new List<KeyValuePair<LogType, string>>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static void Log(LogType type, string message)
        {
            log.Add(new KeyValuePair<LogType, string>(type, message));
            Console.WriteLine("[" + type + "] " + message);
        }

        /// <summary>
        /// Calls a message method, public or not, if the component's class has one; an exception is
        /// logged and the frame goes on, as in the engine.
        /// </summary>
        internal static void Send(Component component, string message)
        {
            Type type = component.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            try
            {
                method?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Log(LogType.Exception, e.InnerException.ToString());
            }
        }

        internal static void Frame()
        {
            Input.BeginFrame();
            spaar.ModLoader.Game.AnnouncePlacedBlocks();
            // The loaded scene's components are called before those of objects kept across loads.
            List<MonoBehaviour> behaviours = components.OfType<MonoBehaviour>().OrderBy(b => b.gameObject.kept).ToList();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                // Start is sent here even to a disabled behaviour, whereas Unity waits until the
                // script is enabled.
                if (behaviour != null && !behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            // Each message goes once per frame here; Unity may run FixedUpdate zero or several
            // times a frame and calls OnGUI once per GUI event.
            foreach (string message in new[] { "FixedUpdate", "Update", "LateUpdate", "OnGUI" })
            {
                if (message == "OnGUI") Gui.BeginFrame();
                foreach (MonoBehaviour behaviour in behaviours)
                {
                    if (behaviour != null && behaviour.enabled && behaviour.started)
                    {
                        Send(behaviour, message);
                        if (message == "OnGUI") Gui.CheckBalanced("OnGUI of " + behaviour.GetType().Name);
                    }
                }
            }
            Gui.EndFrame();
            FlushDestroyed();
            Input.EndFrame();
        }

        internal static void FlushDestroyed()
        {
            while (toDestroy.Count > 0)
            {
                Object target = toDestroy[0];
                toDestroy.RemoveAt(0);
                if (target.destroyed) continue;
                if (target is GameObject go)
                {
                    Remove(go);
                    if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                }
                else
                {
                    Remove((Component)target);
                }
            }
        }

        private static void Remove(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToList()) Remove(child.gameObject);
            foreach (Component component in go.components.ToList()) Remove(component);
            go.destroyed = true;
            objects.Remove(go);
        }

        private static void Remove(Component component)
        {
            if (component.destroyed) return;
            if (component is MonoBehaviour)
            {
                Send(component, "OnDisable");
                Send(component, "OnDestroy");
            }
            component.destroyed = true;
            components.Remove(component);
            component.gameObject.components.Remove(component);
        }

        /// <summary>
        /// Drops every object at once, kept or not, with no messages: a new world.
        /// </summary>
        internal static void Clear()
        {
            foreach (Object o in objects.Cast<Object>().Concat(components)) o.destroyed = true;
            objects.Clear();
            components.Clear();
            toDestroy.Clear();
            log.Clear();
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static Scene active = new Scene { name = "menu" };

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>
        /// Destroys every object not kept across loads, lets the game fill the new scene, then
        /// raises activeSceneChanged.
        /// </summary>
        internal static void Load(string name, Action fill)
        {
            foreach (GameObject go in Engine.objects.Where(o => !o.kept && o.transform.parent == null).ToList()) Object.Destroy(go);
            Engine.FlushDestroyed();
            fill();
            Scene previous = active;
            active = new Scene { name = name };
            activeSceneChanged?.Invoke(previous, active);
        }

        internal static void Reset()
        {
            active = new Scene { name = "menu" };
            activeSceneChanged = null;
        }
    }
}
