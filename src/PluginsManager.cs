using UnityEngine;

namespace ZalreLia.Utilities
{
    /// <summary>
    /// The plug-ins' object in the scene: it runs their coroutines and holds their data folder.
    /// </summary>
    public class PluginsManager : MonoBehaviour
    {
        public static PluginsManager _instance;

        void Awake()
        {
            _instance = this;
        }

        public static string GetZalreLiaDataFolderPath()
        {
            return Application.persistentDataPath + "/ZalreLia";
        }

        /// <summary>
        /// Returns the text of that file in the data folder, or null when there is none.
        /// </summary>
        public static string GetFileData(string fileName)
        {
            return Util.ReadFile(GetZalreLiaDataFolderPath() + "/" + fileName);
        }
    }
}
