/*
 * Hosts one launch of the game for the tests. The static constructor sets the shared data folder,
 * creates PluginsManager, starts the store server on a free loopback port and waits until it
 * answers. Each instance wipes the folder, clears the controller's savedAppStoreData, sets the
 * player settings and captures the console. Check makes one CheckForGameUpdate call and runs
 * frames until no coroutine is left. Engine state and the folder are shared statics, which is why
 * test parallelism is turned off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using ZalreLia.GameUpdate;
using ZalreLia.Utilities;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameUpdate.Tests
{
    /// <summary>
    /// A new launch of a game on a device, hosted as the example hosts it, against the stand-in
    /// store on a loopback port. Its console output is kept in Output.
    /// </summary>
    public sealed class Game : IDisposable
    {
        public const string BundleId = "com.zalrelia.sample";
        public static readonly string ConfigFile = Path.Combine(AppContext.BaseDirectory, "game_update_data.txt");
        public static readonly string Config = File.ReadAllText(ConfigFile);
        /// <summary>
        /// The process id in the name keeps concurrent test runs from sharing a prefs file.
        /// </summary>
        private static readonly string folder = Path.Combine(Path.GetTempPath(), "gameupdate-tests-" + Environment.ProcessId);
        /// <summary>
        /// The apps file sits beside the folder rather than inside it, so the constructor's wipe
        /// leaves the published version in place.
        /// </summary>
        private static readonly string appsFile = folder + "-apps.txt";

        public readonly List<AppStoreData> Received = new List<AppStoreData>();
        public AppStoreData Returned;
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console = Console.Out;

        static Game()
        {
            Application.dataPath = folder;
            Application.persistentDataPath = folder;
            new GameObject("PluginsManager").AddComponent<PluginsManager>();
            Publish("1.1");
            // Binding port 0 lets the OS choose a free loopback port, which is read back and then
            // released for the server to take.
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            // Standard output is redirected and drained by BeginOutputReadLine, so the server's
            // request log is read off the pipe instead of filling it.
            Process store = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { Path.Combine(AppContext.BaseDirectory, "StoreServer.dll"), port.ToString(), appsFile }, RedirectStandardOutput = true });
            store.BeginOutputReadLine();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                store.Kill();
                Directory.Delete(folder, true);
                File.Delete(appsFile);
            };
            string server = "http://127.0.0.1:" + port;
            // Every WWW created after this point sends its URL's path and query to this server.
            Environment.SetEnvironmentVariable("WWW_SERVER", server);
            using (HttpClient client = new HttpClient())
            {
                // Polls until the server answers. After 1200 tries at 50 ms each, about a minute,
                // the filter lets the AggregateException escape the static constructor.
                for (int tries = 0; ; tries++)
                {
                    try { client.GetStringAsync(server + "/lookup").Wait(); break; }
                    catch (AggregateException) when (tries < 1200) { Thread.Sleep(50); }
                }
            }
        }

        public Game(RuntimePlatform platform = RuntimePlatform.Android, string installerName = "com.android.vending", string version = "1.0")
        {
            // Wiping the folder removes the prefs file and the saved store page left by earlier
            // tests.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
            // A new launch: the controller's static state starts empty.
            typeof(GameUpdateManager).Assembly.GetType("ZalreLia.GameUpdate.GameUpdateController")
                .GetField("savedAppStoreData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Application.platform = platform;
            Application.installerName = installerName;
            Application.identifier = BundleId;
            Application.version = version;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            // This build has been launched before.
            PlayerPrefs.SetString("game_build_version", version);
            // Console output, such as request URLs and OpenURL lines, goes into Output until
            // Dispose restores the console.
            Console.SetOut(output);
        }

        public string Output { get { return output.ToString(); } }

        /// <summary>The stand-in store publishes this version of the game.</summary>
        public static void Publish(string version)
        {
            File.WriteAllText(appsFile, BundleId + " " + version + " 1234567890\n");
        }

        public static string StorePageFile { get { return folder + "/ZalreLia/GameUpdate/appstore_data.txt"; } }

        /// <summary>
        /// The game's check, hoursSinceLastCheck after the one before, with the frame loop run
        /// until no coroutine is left; true when it made a request.
        /// </summary>
        public bool Check(string filePath = null, string data = null, double hoursSinceLastCheck = 0.01)
        {
            // Backdates the saved check time, for example to 7 hours before now, in an invariant
            // format that the current culture cannot alter.
            PlayerPrefs.SetString("savedTime", DateTime.Now.AddHours(-hoursSinceLastCheck).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            // An explicit filePath wins. Otherwise ConfigFile is passed only when data is null, so
            // Check(data: "") passes a null path. Received.Add collects every callback.
            Returned = GameUpdateManager.CheckForGameUpdate(Received.Add, filePath ?? (data == null ? ConfigFile : null), data);
            // Read right after the call: a coroutine still running is taken to mean that a request
            // was made.
            bool requested = MonoBehaviour.RunningCoroutines > 0;
            // Frames run every 5 ms for at most 30 seconds, so a request that never completes
            // cannot hang the test.
            for (DateTime end = DateTime.Now.AddSeconds(30); MonoBehaviour.RunningCoroutines > 0 && DateTime.Now < end; )
            {
                Thread.Sleep(5);
                MonoBehaviour.RunFrame();
            }
            return requested;
        }

        /// <summary>
        /// Throws an ArgumentOutOfRangeException when no callback has arrived.
        /// </summary>
        public AppStoreData Last { get { return Received[Received.Count - 1]; } }

        public void Dispose()
        {
            Console.SetOut(console);
        }
    }
}
