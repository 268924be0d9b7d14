// Stand-in for Unity's WWW and Android bridge classes (not Unity's code): WWW does a real HTTP GET; there is no Android here.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
    public class WWW : CustomYieldInstruction {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        volatile bool done;

        public string url { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public override bool keepWaiting { get { return !done; } }

        // COLORING_WWW_BASE, when set (e.g. http://127.0.0.1:8080), replaces the scheme and host.
        public WWW(string url) {
            string baseUrl = Environment.GetEnvironmentVariable("COLORING_WWW_BASE");
            if (!string.IsNullOrEmpty(baseUrl)) {
                var u = new Uri(url);
                url = baseUrl.TrimEnd('/') + u.PathAndQuery;
            }
            this.url = url;
            Task.Run(async () => {
                try {
                    using (var res = await client.GetAsync(this.url)) {
                        bytes = await res.Content.ReadAsByteArrayAsync();
                        if (!res.IsSuccessStatusCode) error = (int)res.StatusCode + " " + res.ReasonPhrase;
                    }
                } catch (Exception e) {
                    error = e is TaskCanceledException ? "Request timeout" : e.Message;
                } finally {
                    done = true;
                }
            });
        }
    }

    public class AndroidJavaObject : IDisposable {
        static bool told;
        public readonly string className;

        public AndroidJavaObject(string className, params object[] args) {
            this.className = className;
            if (!told) {
                told = true;
                Debug.Log("No Android here: Java calls do nothing (" + className + ")");
            }
        }

        // Results are default values; a Java object result is another inert object so chained calls go on.
        static T Result<T>() {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(typeof(T).Name) : default(T);
        }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return Result<T>(); }
        public T CallStatic<T>(string methodName, params object[] args) { return Result<T>(); }
        public T GetStatic<T>(string fieldName) { return Result<T>(); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
