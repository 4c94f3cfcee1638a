// A stand-in for the Unity engine, not Unity: only the few members that the plug-in calls, so
// that it builds and runs on .NET without the engine. The host (the example, the tests) sets the
// player settings and runs the frame loop that Unity would run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum RuntimePlatform { Android, IPhonePlayer, tvOS, Tizen }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Application
    {
        public static string dataPath { get; set; }
        public static string persistentDataPath { get; set; }
        public static string version { get; set; }
        public static string identifier { get; set; }
        public static RuntimePlatform platform { get; set; }
        public static string installerName { get; set; }
        public static NetworkReachability internetReachability { get; set; }

        /// <summary>Prints the URL that a device would open.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }
    }

    /// <summary>Kept in a file under persistentDataPath; every change is written at once.</summary>
    public static class PlayerPrefs
    {
        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        private static void Set(string key, string value)
        {
            Dictionary<string, string> values = Load();
            values[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Load().TryGetValue(key, out value) ? value : defaultValue;
        }

        public static int GetInt(string key, int defaultValue)
        {
            string value;
            return Load().TryGetValue(key, out value) ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string value;
            return Load().TryGetValue(key, out value) ? float.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetString(string key, string value) { Set(key, value); }

        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }

        public static void SetFloat(string key, float value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }

        public static void Save() { }
    }

    /// <summary>
    /// A real HTTP GET. With WWW_SERVER set (http://127.0.0.1:8090), the request goes to that server
    /// with the URL's path and query; url keeps the URL as given.
    /// </summary>
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Task request;

        public string url { get; private set; }
        public string text { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return request.IsCompleted; } }

        public WWW(string url)
        {
            this.url = url;
            string server = Environment.GetEnvironmentVariable("WWW_SERVER");
            string target = string.IsNullOrEmpty(server) ? url : server.TrimEnd('/') + new Uri(url).PathAndQuery;
            request = Get(target);
        }

        private async Task Get(string target)
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(target))
                {
                    text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (HttpRequestException e)
            {
                error = e.Message;
            }
        }
    }

    public class MonoBehaviour
    {
        private static readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        /// <summary>Runs the coroutine up to its first yield; RunFrame resumes it.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                coroutines.Add(routine);
            }
        }

        /// <summary>Host side: the coroutines not yet finished.</summary>
        public static int RunningCoroutines { get { return coroutines.Count; } }

        /// <summary>Host side: one frame of Unity's loop, resuming each coroutine whose WWW is done.</summary>
        public static void RunFrame()
        {
            foreach (IEnumerator routine in coroutines.ToArray())
            {
                WWW www = routine.Current as WWW;
                if ((www == null || www.isDone) && !routine.MoveNext())
                {
                    coroutines.Remove(routine);
                }
            }
        }
    }

    public class GameObject
    {
        public GameObject(string name) { }

        /// <summary>Creates the component and calls its Awake, as Unity does.</summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            MethodInfo awake = typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (awake != null)
            {
                awake.Invoke(component, null);
            }
            return component;
        }
    }
}
