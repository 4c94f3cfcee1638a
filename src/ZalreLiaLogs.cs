using UnityEngine;

namespace ZalreLia.Utilities
{
    /// <summary>
    /// The plug-in's log, on the engine's console.
    /// </summary>
    public static class ZalreLiaLogs
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }
    }
}
