// Stand-in for Unity's UnityEngine.Resources and UnityEngine.SceneManagement (not Unity's code): assets from the
// Resources folder next to the assembly, prefabs and scenes from EngineHost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class Resources {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] extensions = { ".json", ".txt", ".bytes", ".png", ".jpg", ".svg", ".wav" };
        static string Root => Path.Combine(System.AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type) {
            if (EngineHost.prefabs.TryGetValue(path, out var prefab)) {
                if (type.IsInstanceOfType(prefab)) return prefab;
                if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
            }
            foreach (var ext in extensions) {
                var file = Path.Combine(Root, path + ext);
                if (!File.Exists(file)) continue;
                var asset = FromFile(path, ext, type);
                if (asset != null && type.IsInstanceOfType(asset)) return asset;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Path.GetRelativePath(Root, f).Replace('\\', '/'))
                .Select(f => Load<T>(f.Substring(0, f.Length - Path.GetExtension(f).Length)))
                .Where(a => a != null).ToArray();
        }

        // One object per path and kind, so repeated loads return the same asset.
        static Object FromFile(string path, string ext, Type type) {
            bool sprite = ext == ".png" || ext == ".jpg" ? type == typeof(Sprite) : false;
            var key = path + ext + (sprite ? ":sprite" : "");
            if (cache.TryGetValue(key, out var hit)) return hit;
            var file = Path.Combine(Root, path + ext);
            var name = Path.GetFileName(path);
            Object asset;
            switch (ext) {
                case ".png": case ".jpg":
                    if (sprite) {
                        var tex = (Texture2D)FromFile(path, ext, typeof(Texture2D));
                        asset = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    } else {
                        var tex = new Texture2D(2, 2);
                        ImageConversion.LoadImage(tex, File.ReadAllBytes(file));
                        asset = tex;
                    }
                    break;
                case ".svg": asset = SVGImporter.SVGAsset.Load(name, File.ReadAllText(file)); break;
                case ".wav": asset = LoadWav(name, File.ReadAllBytes(file)); break;
                default: asset = new TextAsset(File.ReadAllBytes(file)); break;
            }
            asset.name = name;
            return cache[key] = asset;
        }

        static AudioClip LoadWav(string name, byte[] b) {
            int channels = 1, rate = 44100, bits = 16, samples = 0;
            for (int p = 12; p + 8 <= b.Length;) {
                string id = System.Text.Encoding.ASCII.GetString(b, p, 4);
                int size = BitConverter.ToInt32(b, p + 4);
                if (id == "fmt ") {
                    channels = BitConverter.ToInt16(b, p + 10);
                    rate = BitConverter.ToInt32(b, p + 12);
                    bits = BitConverter.ToInt16(b, p + 22);
                } else if (id == "data") {
                    samples = Math.Min(size, b.Length - p - 8) / Math.Max(1, channels * bits / 8);
                }
                p += 8 + size + (size & 1);
            }
            // The sample count comes from the data chunk's size, but no samples are ever copied
            // into the clip. A loaded clip therefore has the right length, channel count and rate
            // but holds no audio, unlike a clip Unity imports from the file.
            return AudioClip.Create(name, samples, channels, rate, false);
        }

        internal static void Clear() => cache.Clear();
    }
}

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single }

    public struct Scene {
        public string name { get; internal set; }
    }

    public static class SceneManager {
        public static Scene GetActiveScene() => new Scene { name = EngineHost.activeScene };
        /// <summary>
        /// The mode argument is ignored, and LoadSceneMode has only Single, unlike Unity, which
        /// also has Additive.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => EngineHost.RequestLoad(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName) => EngineHost.LoadAsync(sceneName);
    }
}
