// Stand-in for the Unity engine's player loop (UnityEngine): the frame, the script messages
// (Awake, Start, Update, OnDestroy, OnApplicationQuit, OnTrigger*), Input, Time, Application and Debug.
// Host is for the host side only (the start and the tests): it runs the frames and sets the devices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> doomed = new List<Object>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static List<string> log = new List<string>();
        public static event Action frameStarted;

        public static IEnumerable<GameObject> rootObjects => objects.Where(o => o.transform.parent == null).ToArray();

        // One frame: input, physics and triggers, then Start and Update of the enabled scripts
        public static void Step()
        {
            Time.time += Time.deltaTime;
            Input.NextFrame();
            frameStarted?.Invoke();
            // Physics advances once per rendered frame by Time.deltaTime here, and no FixedUpdate
            // is sent; Unity steps physics on its own fixed timestep, zero or more times per
            // frame.
            Physics.Step();
            // Scripts made in a Start are started in the same frame
            bool starting = true;
            while (starting)
            {
                starting = false;
                foreach (var script in Scripts())
                    if (Runs(script) && !script.started)
                    {
                        script.started = starting = true;
                        Send(script, "Start");
                    }
            }
            // Step sends no LateUpdate after these Updates, as Unity would.
            foreach (var script in Scripts())
                if (Runs(script) && script.started)
                    Send(script, "Update");
            DestroyDoomed();
        }

        static void DestroyDoomed()
        {
            while (doomed.Count > 0)
            {
                var batch = doomed.ToArray();
                doomed.Clear();
                foreach (var obj in batch)
                    Object.DestroyImmediate(obj);
            }
        }

        public static void Quit()
        {
            foreach (var script in Scripts())
                Send(script, "OnApplicationQuit");
        }

        // Ends the scene: every object is destroyed
        public static void Clear()
        {
            foreach (var root in rootObjects)
                Object.Destroy(root);
            DestroyDoomed();
        }

        public static void SetMouse(float x, float y) => Input.mousePosition = new Vector3(x, y, 0);
        public static void SetMouseButton(int button, bool down) => Input.buttons[button] = down;
        public static void SetScroll(float delta) => Input.nextScroll = delta;
        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
                Input.keys.Add(key);
            else
                Input.keys.Remove(key);
        }

        static MonoBehaviour[] Scripts() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();
        static bool Runs(MonoBehaviour script) => script && script.enabled && script.gameObject.activeInHierarchy;

        // Awake for the scripts of an object and its children, once they are active
        internal static void Awake(GameObject go)
        {
            if (!go.activeInHierarchy)
                return;
            foreach (var script in go.components.OfType<MonoBehaviour>().ToArray())
                if (!script.awoken && script)
                {
                    script.awoken = true;
                    Send(script, "Awake");
                }
            foreach (var child in go.transform.children.ToArray())
                Awake(child.gameObject);
        }

        // Calls a script's message method, private or inherited; an exception is logged and the frame goes on
        internal static void Send(Component component, string message, params object[] args)
        {
            if (!(component is MonoBehaviour))
                return;
            var key = (component.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
            {
                for (Type t = key.Item1; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                methods[key] = method;
            }
            try
            {
                method?.Invoke(component, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        internal static bool[] buttons = new bool[3], previousButtons = new bool[3], frameButtons = new bool[3];
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>(), previousKeys = new HashSet<KeyCode>(), frameKeys = new HashSet<KeyCode>();
        internal static float nextScroll;

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; private set; }

        // The host's state becomes this frame's; Down and Up hold for the one frame it changed
        internal static void NextFrame()
        {
            previousButtons = frameButtons;
            frameButtons = (bool[])buttons.Clone();
            previousKeys = frameKeys;
            frameKeys = new HashSet<KeyCode>(keys);
            mouseScrollDelta = new Vector2(0, nextScroll);
            nextScroll = 0;
        }

        public static bool GetMouseButton(int button) => frameButtons[button];
        public static bool GetMouseButtonDown(int button) => frameButtons[button] && !previousButtons[button];
        public static bool GetMouseButtonUp(int button) => !frameButtons[button] && previousButtons[button];
        public static bool GetKey(KeyCode key) => frameKeys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => frameKeys.Contains(key) && !previousKeys.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !frameKeys.Contains(key) && previousKeys.Contains(key);
    }

    public static class Time
    {
        public static float time;
        /// <summary>
        /// deltaTime is a fixed 0.02 s and both fields are writable here; in Unity deltaTime
        /// follows the real frame time and both are read-only.
        /// </summary>
        public static float deltaTime = 0.02f;
    }

    public static class Application
    {
        /// <summary>
        /// A fixed folder under the local application data folder, and writable here; Unity's
        /// read-only path depends on the platform and on the company and product names.
        /// </summary>
        public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "RoomDesigner");
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message.ToString());
        public static void LogError(object message) => Write("Error: " + message);

        static void Write(string line)
        {
            Host.log.Add(line);
            Console.WriteLine(line);
        }
    }

    public static class LayerMask
    {
        // The built-in layers and the project's own
        static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "MenuItems", "PropRender" };

        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
    }

    public static class DynamicGI
    {
        // Lighting is not simulated
        public static void UpdateEnvironment() { }
    }
}
