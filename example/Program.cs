// Does the host's part that Unity does on a device (player settings, PluginsManager, the frame
// loop), then the game's calls to GameUpdateManager.
// dotnet run --project example -- PLATFORM BUNDLE_ID INSTALLED_VERSION CONFIG_FILE [open|seen]
// PLATFORM: android, amazon, ios, tvos or tizen. The run's state stays in the working directory.
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using ZalreLia.GameUpdate;
using ZalreLia.Utilities;

Application.dataPath = Directory.GetCurrentDirectory();
Application.persistentDataPath = Directory.GetCurrentDirectory();
Application.platform = args[0] == "ios" ? RuntimePlatform.IPhonePlayer
    : args[0] == "tvos" ? RuntimePlatform.tvOS
    : args[0] == "tizen" ? RuntimePlatform.Tizen
    : RuntimePlatform.Android;
Application.installerName = args[0] == "amazon" ? "com.amazon.venezia" : "com.android.vending";
Application.identifier = args[1];
Application.version = args[2];
Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
new GameObject("PluginsManager").AddComponent<PluginsManager>();

AppStoreData returned = GameUpdateManager.CheckForGameUpdate(
    data => Console.WriteLine("Callback: " + (data == null ? "null" : data.Print())), args[3]);
Console.WriteLine("Returned: " + (returned == null ? "null" : returned.Print()));
while (MonoBehaviour.RunningCoroutines > 0)
{
    Thread.Sleep(10);
    MonoBehaviour.RunFrame();
}
Console.WriteLine("Force update: " + GameUpdateManager.GetForceUpdateStatus());

string action = args.Length > 4 ? args[4] : "";
if (action == "open")
{
    GameUpdateManager.OpenAppStore();
}
else if (action == "seen")
{
    GameUpdateManager.UpdateVersionChangeState();
}
