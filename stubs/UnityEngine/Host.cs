// Stand-in of the Unity engine's player loop and services: the frame loop that a host program calls
// (Host), Time, Input, Screen, GUI, Application (levels, paths, screenshots), Resources, Debug,
// RenderSettings, WWW and the coroutine yield types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Host
    {
        static Dictionary<string, Object> s_resources = new Dictionary<string, Object>();
        static List<Action> s_mainThread = new List<Action>();
        static List<AsyncOperation> s_levelLoads = new List<AsyncOperation>();
        internal static Vector2? s_click;
        internal static HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_keysBefore = new HashSet<KeyCode>();
        internal static bool s_mouse, s_mouseBefore;
        internal static int s_frame;

        /// <summary>
        /// The platform is a fixed default of Android in this stub that only the host changes;
        /// Unity reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform Platform = RuntimePlatform.Android;
        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");
        public static string StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static List<KeyValuePair<Rect, string>> Buttons = new List<KeyValuePair<Rect, string>>();
        public static List<KeyValuePair<Rect, string>> Labels = new List<KeyValuePair<Rect, string>>();
        public static List<string> Logs = new List<string>();

        public static void SetScreen(int width, int height) { Screen.s_width = width; Screen.s_height = height; }
        public static void Click(Vector2 point) { s_click = point; }
        public static void SetMouse(bool down, Vector3 position) { s_mouse = down; Input.mousePosition = position; }
        public static void SetKey(KeyCode key, bool down) { if (down) s_keys.Add(key); else s_keys.Remove(key); }
        public static void RunOnMainThread(Action action) { lock (s_mainThread) s_mainThread.Add(action); }

        public static void RegisterResource(string path, Object obj)
        {
            s_resources[path] = obj;
            GameObject go = obj as GameObject;
            if (null != go)
                MarkAsset(go);
        }

        static void MarkAsset(GameObject go)
        {
            go.m_asset = true;
            GameObject.s_all.Remove(go);
            foreach (Transform child in go.transform.Children())
                MarkAsset(child.gameObject);
        }

        internal static Object LoadResource(string path)
        {
            Object obj;
            if (s_resources.TryGetValue(path, out obj))
                return obj;
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
                return null;
            foreach (string file in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
            {
                byte[] bytes = File.ReadAllBytes(file);
                string ext = Path.GetExtension(file).ToLowerInvariant();
                // Only .png and .jpg files become textures in this stub, and any other matching
                // file comes back as a TextAsset; Unity returns whatever type the editor imported
                // the asset as, such as a prefab or an audio clip.
                if (ext == ".png" || ext == ".jpg")
                {
                    Texture2D tex = new Texture2D(2, 2);
                    tex.LoadImage(bytes);
                    tex.name = Path.GetFileName(path);
                    return tex;
                }
                return new TextAsset(bytes) { name = Path.GetFileName(path) };
            }
            return null;
        }

        // Destroys every object of the scene, and resets the clock, the input and the GUI records.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                if (null == go.transform.parent)
                    Object.DestroyImmediate(go);
            }
            Time.time = Time.timeSinceLevelLoad = Time.deltaTime = 0;
            s_click = null;
            s_keys.Clear();
            s_keysBefore.Clear();
            s_mouse = s_mouseBefore = false;
            Buttons.Clear();
            Labels.Clear();
            lock (Logs) Logs.Clear();
            lock (s_mainThread) s_mainThread.Clear();
            s_levelLoads.Clear();
        }

        /// <summary>
        /// Loading a level in this stub only destroys the root objects not kept by
        /// DontDestroyOnLoad and records the name; it creates no scene content, unlike Unity, which
        /// builds the level's objects from the scene.
        /// </summary>
        internal static void LoadLevel(string levelName)
        {
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                if (null == go.transform.parent && !go.m_keepOnLoad)
                    Object.DestroyImmediate(go);
            }
            Application.s_loadedLevelName = levelName;
            Time.timeSinceLevelLoad = 0;
            // OnLevelWasLoaded always gets 0 as its argument in this stub; Unity passes the build
            // index of the level that was loaded.
            foreach (GameObject go in GameObject.s_all.ToArray())
                go.SendMessage("OnLevelWasLoaded", 0, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// The asynchronous load completes all at once at the next Step, with no progress in
        /// between; Unity loads in the background over several frames.
        /// </summary>
        internal static AsyncOperation LoadLevelAsync(string levelName)
        {
            AsyncOperation op = new AsyncOperation();
            op.m_levelName = levelName;
            s_levelLoads.Add(op);
            return op;
        }

        static List<Component> Live()
        {
            List<Component> list = new List<Component>();
            foreach (GameObject go in GameObject.s_all.ToArray())
                list.AddRange(go.m_components);
            return list;
        }

        // A behaviour gets its frame messages once it has started.
        static void SendAll(string message)
        {
            foreach (Component c in Live())
            {
                if (c.m_live && (c.m_started || !(c is MonoBehaviour)))
                    c.Send(message, null, false);
            }
        }

        // One frame of the player loop.
        public static void Step(float deltaTime)
        {
            s_frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.timeSinceLevelLoad += deltaTime;

            Action[] actions;
            lock (s_mainThread)
            {
                actions = s_mainThread.ToArray();
                s_mainThread.Clear();
            }
            foreach (Action a in actions)
                a();

            foreach (AsyncOperation op in s_levelLoads.ToArray())
            {
                s_levelLoads.Remove(op);
                LoadLevel(op.m_levelName);
                op.isDone = true;
            }

            foreach (Component c in Live())
            {
                if (c.m_live && !c.m_started && c is MonoBehaviour)
                {
                    c.m_started = true;
                    c.Send("Start", null, false);
                }
            }
            SendAll("Update");
            foreach (Component c in Live())
            {
                foreach (Coroutine co in c.m_coroutines.ToArray())
                {
                    if (c.m_live && c.m_coroutines.Contains(co) && Ready(co))
                        Resume(co);
                }
            }
            SendAll("LateUpdate");

            Buttons.Clear();
            Labels.Clear();
            SendAll("OnGUI");
            s_click = null;

            s_keysBefore = new HashSet<KeyCode>(s_keys);
            s_mouseBefore = s_mouse;
        }

        static bool Ready(Coroutine co)
        {
            object wait = co.m_wait;
            if (wait is WaitForSeconds)
                return Time.time >= co.m_waitStart + ((WaitForSeconds)wait).m_seconds;
            if (wait is WWW)
                return ((WWW)wait).isDone;
            if (wait is AsyncOperation)
                return ((AsyncOperation)wait).isDone;
            if (wait is Coroutine)
                return ((Coroutine)wait).m_done;
            return s_frame > co.m_frame;
        }

        // Runs a coroutine up to its next yield; a yielded IEnumerator runs nested.
        internal static void Resume(Coroutine co)
        {
            while (co.m_stack.Count > 0)
            {
                IEnumerator top = co.m_stack.Peek();
                if (!top.MoveNext())
                {
                    co.m_stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator)
                {
                    co.m_stack.Push((IEnumerator)top.Current);
                    continue;
                }
                co.m_wait = top.Current;
                co.m_frame = s_frame;
                co.m_waitStart = Time.time;
                return;
            }
            co.m_done = true;
            foreach (Component c in Live())
                c.m_coroutines.Remove(co);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyDown(KeyCode key) { return Host.s_keys.Contains(key) && !Host.s_keysBefore.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !Host.s_keys.Contains(key) && Host.s_keysBefore.Contains(key); }
        /// <summary>
        /// Only button 0 is tracked in this stub, so buttons 1 and 2 always read false; Unity also
        /// reports the right and middle mouse buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return 0 == button && Host.s_mouse; }
        public static bool GetMouseButtonDown(int button) { return 0 == button && Host.s_mouse && !Host.s_mouseBefore; }
        public static bool GetMouseButtonUp(int button) { return 0 == button && !Host.s_mouse && Host.s_mouseBefore; }
    }

    public static class Screen
    {
        internal static int s_width = 960, s_height = 640;
        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle button = new GUIStyle();
    }

    public static class GUI
    {
        public static Color backgroundColor { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        // True for the button under the host's click.
        public static bool Button(Rect position, string text)
        {
            Host.Buttons.Add(new KeyValuePair<Rect, string>(position, text));
            if (null == Host.s_click || !position.Contains(Host.s_click.Value))
                return false;
            Host.s_click = null;
            return true;
        }
        public static void Label(Rect position, string text) { Host.Labels.Add(new KeyValuePair<Rect, string>(position, text)); }
    }

    public static class Application
    {
        internal static string s_loadedLevelName = string.Empty;
        public static string persistentDataPath { get { Directory.CreateDirectory(Host.PersistentDataPath); return Host.PersistentDataPath; } }
        public static string streamingAssetsPath { get { return Host.StreamingAssetsPath; } }
        public static RuntimePlatform platform { get { return Host.Platform; } }
        public static string loadedLevelName { get { return s_loadedLevelName; } }
        public static void LoadLevel(string name) { Host.LoadLevel(name); }
        public static AsyncOperation LoadLevelAsync(string name) { return Host.LoadLevelAsync(name); }

        // There is no renderer: the screenshot is a blank 1x1 PNG, written under persistentDataPath.
        public static void CaptureScreenshot(string filename)
        {
            File.WriteAllBytes(Path.Combine(persistentDataPath, filename), Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg=="));
        }
    }

    public static class Resources
    {
        public static Object Load(string path) { return Host.LoadResource(path); }
        /// <summary>
        /// Unloading does nothing in this stub; Unity frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object asset) { }
    }

    public static class Debug
    {
        /// <summary>
        /// In this stub, warnings and errors become text prefixes on the line in Host.Logs and the
        /// console; Unity keeps the message as given and marks its log type instead.
        /// </summary>
        static void Write(string kind, object message)
        {
            string line = kind + message;
            lock (Host.Logs) Host.Logs.Add(line);
            Console.WriteLine(line);
        }
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static Rendering.AmbientMode ambientMode { get; set; }
    }

    public class YieldInstruction
    {
        internal object m_wait;
        internal int m_frame;
        internal float m_waitStart;
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string m_levelName;
        public bool isDone { get; internal set; }
    }

    // Fetches its URL for real, on a worker.
    public class WWW
    {
        static System.Net.Http.HttpClient s_client = new System.Net.Http.HttpClient();
        volatile bool m_done;
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return m_done; } }
        public string text { get { return null == bytes ? string.Empty : System.Text.Encoding.UTF8.GetString(bytes); } }

        public WWW(string url)
        {
            Task.Run(() =>
            {
                try
                {
                    bytes = url.StartsWith("file://") ? File.ReadAllBytes(new Uri(url).LocalPath) : s_client.GetByteArrayAsync(url).Result;
                }
                catch (Exception e)
                {
                    error = (e.InnerException ?? e).Message;
                }
                m_done = true;
            });
        }
    }

    public enum RuntimePlatform { WindowsEditor, IPhonePlayer, Android }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum KeyCode { None = 0, Space = 32 }
    public enum TextureWrapMode { Repeat, Clamp }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { internal Type m_type; public RequireComponent(Type type) { m_type = type; } }
    public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox, Trilight, Flat, Custom }
}
