// Stand-in for the engine's player loop and its static services (Time, Debug, Cursor, Screen, PlayerPrefs,
// JsonUtility, Gizmos). EngineHost is not Unity API: it is what the example and the tests call to play the
// engine's part (register a scene, run a frame, reset between tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        internal static string pendingScene, activeScene = "";
        internal static double time;

        public static IEnumerable<GameObject> RootObjects => objects.Where(g => g.transform.parent == null);

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        // Forgets every object, scene, handler and input state, as a fresh start of the player.
        public static void Reset()
        {
            foreach (var go in objects) { go.destroyed = true; go.components.ForEach(c => c.destroyed = true); }
            objects.Clear(); coroutines.Clear(); destroyQueue.Clear(); scenes.Clear(); touching.Clear();
            pendingScene = null; activeScene = ""; time = 0;
            Time.frameCount = 0; Time.timeScale = 1f;
            Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
            Keyboard.current = new Keyboard(); Mouse.current = new Mouse();
            PlayerPrefs.Open(null);
            SceneManager.ClearHandlers();
        }

        // One frame: trigger enter, Start, Update, coroutines, audio and video, LateUpdate, destroys, scene load.
        public static void Frame(float seconds = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = seconds * Time.timeScale;
            time += Time.deltaTime;
            Triggers();
            foreach (var b in Behaviours())
                if (b.enabled && !b.started && b.gameObject.activeInHierarchy)
                {
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator routine) StartCoroutine(b, routine);
                }
            Broadcast("Update");
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.frame < Time.frameCount && Ready(co)) Step(co);
            coroutines.RemoveAll(co => co.done);
            foreach (var c in objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).ToArray()) c.Tick(seconds);
            Broadcast("LateUpdate");
            FlushDestroys();
            if (pendingScene != null) LoadPending();
        }

        public static void Run(float seconds)
        {
            for (int i = 0, n = (int)Math.Round(seconds * 60f); i < n; i++) Frame();
        }

        static MonoBehaviour[] Behaviours() =>
            objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray();

        static void Broadcast(string message)
        {
            foreach (var b in Behaviours())
                if (b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, message);
        }

        // Calls a script's method by name, as the engine's messages do; an exception in it is logged.
        internal static object Call(MonoBehaviour b, string name, object[] args, out bool found)
        {
            MethodInfo method = Find(b.GetType(), name, args.Length) ?? (args.Length == 1 ? Find(b.GetType(), name, 0) : null);
            found = method != null;
            if (method == null) return null;
            try
            {
                var parameters = method.GetParameters();
                object[] actual = parameters.Select((p, i) => args[i] == null || p.ParameterType.IsInstanceOfType(args[i])
                    ? args[i] : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
                return method.Invoke(b, actual);
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException t ? t.InnerException : e);
                return null;
            }
        }

        // A lifecycle message, with no arguments.
        internal static object Send(MonoBehaviour b, string message) => Call(b, message, new object[0], out _);

        static MethodInfo Find(Type type, string name, int argCount)
        {
            if (methods.TryGetValue((type, name, argCount), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount);
            return methods[(type, name, argCount)] = m;
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabled && !b.destroyed) Send(b, "OnEnable");
        }

        // The object has become active (or inactive) in the hierarchy, with its active children.
        internal static void Activate(GameObject go, bool on)
        {
            foreach (var b in go.GetComponents<MonoBehaviour>())
            {
                if (on) Wake(b);
                else Sleep(b);
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activate(child.gameObject, on);
        }

        // Leaving the active hierarchy stops the behaviour's coroutines and disables it.
        static void Sleep(MonoBehaviour b)
        {
            StopCoroutines(b);
            if (b.enabled && b.awoken) Send(b, "OnDisable");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)owner)) StopCoroutine(co);
        }

        internal static void StopCoroutine(Coroutine co) { co.done = true; co.stack.Clear(); }

        static bool Ready(Coroutine co) => co.waitingOn switch
        {
            WaitForSeconds _ => time >= co.resumeAt - 1e-5,
            WaitUntil u => u.predicate(),
            Coroutine c => c.done,
            _ => true
        };

        // Runs the coroutine to its next yield; a yielded IEnumerator runs nested inside it.
        static void Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                bool more;
                try { more = co.stack.Peek().MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (co.done) return;
                if (!more) { co.stack.Pop(); continue; }
                object yielded = co.stack.Peek().Current;
                if (yielded is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingOn = yielded;
                if (yielded is WaitForSeconds w) co.resumeAt = time + w.seconds;
                co.frame = Time.frameCount;
                return;
            }
            co.done = true;
        }

        /// <summary>
        /// This stub sends only OnTriggerEnter, at the start of a frame, when a trigger and a
        /// non-trigger collider on different objects begin to overlap, and needs no Rigidbody.
        /// Unity needs a Rigidbody on one of the pair and also sends OnTriggerStay and
        /// OnTriggerExit.
        /// </summary>
        static void Triggers()
        {
            var colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var trigger in colliders.Where(c => c.isTrigger))
                foreach (var other in colliders.Where(c => !c.isTrigger && c.gameObject != trigger.gameObject))
                {
                    if (!trigger.Overlaps(other)) continue;
                    now.Add((trigger, other));
                    if (touching.Contains((trigger, other))) continue;
                    foreach (var b in trigger.gameObject.GetComponents<MonoBehaviour>()) Call(b, "OnTriggerEnter", new object[] { other }, out _);
                    foreach (var b in other.gameObject.GetComponents<MonoBehaviour>()) Call(b, "OnTriggerEnter", new object[] { trigger }, out _);
                }
            touching = now;
        }

        internal static void Destroy(Object obj)
        {
            if (obj is object && !obj.destroyed && !destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        static void FlushDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var obj in batch) DestroyNow(obj);
            }
        }

        /// <summary>
        /// This stub ignores an attempt to destroy a Transform without a message, while Unity logs
        /// an error that a Transform cannot be destroyed.
        /// </summary>
        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                go.SetActive(false);
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var b in go.GetComponents<MonoBehaviour>())
                    if (b.awoken) Send(b, "OnDestroy");
                go.components.ForEach(c => c.destroyed = true);
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour b)
                {
                    if (b.gameObject.activeInHierarchy) Sleep(b);
                    if (b.awoken) Send(b, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
            }
            else if (obj is Transform) return;
            obj.destroyed = true;
        }

        static void LoadPending()
        {
            string scene = pendingScene;
            pendingScene = null;
            foreach (var go in RootObjects.Where(g => !g.persistent).ToArray()) DestroyNow(go);
            activeScene = scene;
            if (scenes.TryGetValue(scene, out Action build)) build();
            else Debug.LogError($"Scene '{scene}' couldn't be loaded because it has not been added to the build settings");
            SceneManager.RaiseLoaded(scene);
            FlushDestroys();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time => (float)EngineHost.time;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// This stub fixes the size at 1920 by 1080 and lets it be set, while Unity's Screen.width
        /// and height are read-only and report the real window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    // Kept in memory; Save writes them to the file that the host opened, and Open reads them back.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string file;

        public static void Open(string path)
        {
            file = path;
            values.Clear();
            if (path == null || !File.Exists(path)) return;
            foreach (var entry in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
                values[entry.Key] = entry.Value.ValueKind == JsonValueKind.Number ? entry.Value.GetSingle() : entry.Value.GetString();
        }

        public static void SetFloat(string key, float value) => values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => values.ContainsKey(key);

        public static void Save()
        {
            // Nothing is written when no file was opened, as after Reset; Unity's PlayerPrefs.Save
            // always writes to the platform's storage.
            if (file != null) File.WriteAllText(file, JsonSerializer.Serialize(values));
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// System.Text.Json here writes public fields and public properties; Unity's JsonUtility
        /// writes public and SerializeField fields but no properties.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    // Editor drawing only: does nothing here.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
