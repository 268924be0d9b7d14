// Stand-in for Unity's UnityEngine Time, Input, Application, Screen, Debug, enums, attributes and plain assets (not Unity's code).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
    public static class Time {
        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        /// <summary>
        /// deltaTime is always EngineHost.FrameTime, and time is frameCount times it, so time moves
        /// in fixed steps per Advance call. In Unity, both follow the real frame durations.
        /// </summary>
        public static float deltaTime => EngineHost.FrameTime;
        internal static void Advance() { frameCount++; time = frameCount * EngineHost.FrameTime; }
        internal static void Reset() { frameCount = 0; time = 0; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public float radius { get; set; }
    }

    public enum KeyCode {
        Escape = 27
    }

    public static class Input {
        internal static Vector3 mouse;
        internal static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
        internal static readonly List<Touch> touchList = new List<Touch>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition => mouse;
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];
        public static int touchCount => touchList.Count;
        public static Touch GetTouch(int index) => touchList[index];
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);

        internal static void EndFrame() {
            Array.Clear(down, 0, 3); Array.Clear(up, 0, 3);
            keysDown.Clear(); keysUp.Clear();
            touchList.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < touchList.Count; i++) {
                var t = touchList[i];
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = Vector2.zero;
                touchList[i] = t;
            }
        }
        internal static void Clear() {
            EndFrame();
            mouse = Vector3.zero; Array.Clear(held, 0, 3); keys.Clear(); touchList.Clear();
        }
    }

    public enum RuntimePlatform {
        Android = 11
    }

    public enum SystemLanguage {
        English = 10, Japanese = 22, Korean = 23
    }

    // Paths, platform and language are set by the host; Quit and OpenURL are recorded on EngineHost.
    public static class Application {
        static string dataDir;
        /// <summary>
        /// This path can be set here, and it defaults to a folder under the system temp path that
        /// the getter creates on first use. Unity's persistentDataPath is read-only.
        /// </summary>
        public static string persistentDataPath {
            get { if (dataDir == null) persistentDataPath = Path.Combine(Path.GetTempPath(), "engine-standin-data"); return dataDir; }
            set { dataDir = value; Directory.CreateDirectory(value); }
        }
        public static string dataPath { get; set; } = System.AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static string identifier { get; set; } = "com.example.app";
        public static void Quit() => EngineHost.QuitRequested = true;
        public static void OpenURL(string url) => EngineHost.OpenedUrls.Add(url);
    }

    public struct Resolution {
        public int width, height, refreshRate;
    }

    public static class Screen {
        static Rect? safe;
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static Rect safeArea { get => safe ?? new Rect(0, 0, width, height); set => safe = value; }
        /// <summary>
        /// refreshRate is always 60, unlike Unity, which reports the display's rate.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        internal static void Reset() { width = 1080; height = 1920; safe = null; }
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        // Exceptions thrown by game callbacks are logged and kept in EngineHost.Errors; the frame goes on, as in Unity.
        public static void LogException(Exception exception) {
            EngineHost.Errors.Add(exception);
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute {
        internal readonly Type[] types;
        public RequireComponent(params Type[] types) { this.types = types; }
    }

    public class ScriptableObject : Object { }

    public class TextAsset : Object {
        readonly byte[] data;
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
    }
}
