// Stand-in for UnityEngine's object model (Object, GameObject, Component, Transform, RectTransform, Behaviour,
// MonoBehaviour): plain .NET code written from what the game's scripts call. EngineHost.cs runs their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        string objectName;
        internal bool destroyed;

        public string name
        {
            get => this is Component c ? c.gameObject.name : objectName;
            set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
        }

        // A destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        static bool IsNull(Object o) => o is null || o.destroyed;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static void Destroy(Object obj) => EngineHost.Destroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            // Unity applies DontDestroyOnLoad only to root objects and warns for a child, but this
            // stub climbs to the root and marks the whole hierarchy persistent.
            Transform t = (target as GameObject)?.transform ?? (target as Component)?.transform;
            while (t?.parent != null) t = t.parent;
            if (t != null) t.gameObject.persistent = true;
        }

        /// <summary>
        /// Only components are searched, so asking for GameObject finds nothing here, unlike Unity,
        /// which returns the active game objects themselves.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineHost.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool persistent;
        bool active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            EngineHost.objects.Add(this);
        }

        public string tag { get; set; } = "Untagged";
        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) EngineHost.Activate(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return type == typeof(RectTransform) ? Rect() : transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            // Canvases, graphics and texts sit on a RectTransform.
            if (typeof(Canvas).IsAssignableFrom(type) || typeof(UI.Graphic).IsAssignableFrom(type)) Rect();
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy && component is MonoBehaviour b) EngineHost.Wake(b);
            return component;
        }

        RectTransform Rect() => transform as RectTransform ?? transform.ReplaceWithRect();

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInChildren<T>()
        {
            if (!activeInHierarchy) return new T[0];
            return GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public bool CompareTag(string tag) => this.tag == tag;

        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            object[] args = value == null ? new object[0] : new[] { value };
            if (activeInHierarchy)
                foreach (var b in GetComponents<MonoBehaviour>())
                {
                    EngineHost.Call(b, methodName, args, out bool found);
                    received |= found;
                }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        /// <summary>
        /// A tag that nobody has set gives null in this stub, unlike Unity, which throws for a tag
        /// not defined in the project.
        /// </summary>
        public static GameObject FindWithTag(string tag) => EngineHost.objects.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        // Called once a frame on active objects, for the stand-in's own components (audio, video).
        internal virtual void Tick(float unscaledDeltaTime) { }
    }

    public class Transform : Component
    {
        Transform parentNode;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => parentNode;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parentNode == null ? localPosition : parentNode.TransformPoint(localPosition);
            set => localPosition = parentNode == null ? value : parentNode.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentNode == null ? localRotation : parentNode.rotation * localRotation;
            set => localRotation = parentNode == null ? value : Quaternion.Inverse(parentNode.rotation) * value;
        }

        public Vector3 lossyScale => parentNode == null ? localScale : Vector3.Scale(parentNode.lossyScale, localScale);
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 s = lossyScale, p = Quaternion.Inverse(rotation) * (point - position);
            return new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
        }

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            parentNode?.children.Remove(this);
            parentNode = parent;
            parent?.children.Add(this);
            // Only world position and rotation are kept; Unity also adjusts local scale so the
            // world scale stays, which this stub does not do.
            if (worldPositionStays) { position = pos; rotation = rot; }
            if (was != gameObject.activeInHierarchy) EngineHost.Activate(gameObject, !was);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t is object; t = t.parentNode)
                if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        // Puts a RectTransform in this transform's place, with its parent, children and local values.
        internal RectTransform ReplaceWithRect()
        {
            var rect = new RectTransform
            {
                gameObject = gameObject, parentNode = parentNode,
                localPosition = localPosition, localRotation = localRotation, localScale = localScale
            };
            rect.children.AddRange(children);
            foreach (var child in children) child.parentNode = rect;
            if (parentNode != null) parentNode.children[parentNode.children.IndexOf(this)] = rect;
            gameObject.components[0] = rect;
            destroyed = true;
            return rect;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// These are plain independent fields here, while in Unity offsetMin, offsetMax,
        /// anchoredPosition and sizeDelta are linked, so setting one changes the others.
        /// </summary>
        public Vector2 offsetMin, offsetMax, anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour b && b.awoken && gameObject.activeInHierarchy)
                    EngineHost.Send(b, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
        public void StopAllCoroutines() => EngineHost.StopCoroutines(this);
        public void StopCoroutine(Coroutine routine) => EngineHost.StopCoroutine(routine);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal double resumeAt;
        internal int frame;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
}
