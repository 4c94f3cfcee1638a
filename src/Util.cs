using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using UnityEngine;

namespace ZalreLia.Utilities
{
    /// <summary>
    /// Preferences, files and network state for the plug-in.
    /// </summary>
    public static class Util
    {
        private const string ANDROID_SD_CARD_PATH = "/sdcard";

        public static void putStringInPref(string key, string value)
        {
            RGPlayerPref.SetString(key, value);
            RGPlayerPref.Save();
        }

        public static void putIntInPref(string key, int value)
        {
            RGPlayerPref.SetInt(key, value);
            RGPlayerPref.Save();
        }

        public static void putFloatInPref(string key, float value)
        {
            RGPlayerPref.SetFloat(key, value);
            RGPlayerPref.Save();
        }

        /// <summary>
        /// Returns the file's text, or null when there is no file.
        /// </summary>
        public static string ReadFile(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Writes or appends the text, creating the folder when needed.
        /// </summary>
        public static void WriteFile(string path, string text, bool append)
        {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            if (append)
            {
                File.AppendAllText(path, text);
            }
            else
            {
                File.WriteAllText(path, text);
            }
        }

        /// <summary>
        /// Writes a [System.Serializable] object, its private fields included, as XML.
        /// </summary>
        public static void WriteObjectToStorage(object obj, string path)
        {
            StringWriter writer = new StringWriter();
            using (XmlWriter xmlWriter = XmlWriter.Create(writer))
            {
                new DataContractSerializer(obj.GetType()).WriteObject(xmlWriter, obj);
            }
            WriteFile(path, writer.ToString(), false);
        }

        /// <summary>
        /// Returns the text of the file at the SD card's root, or null when there is none.
        /// </summary>
        public static string ReadFromExternalStorage_Android(string fileName)
        {
            return ReadFile(ANDROID_SD_CARD_PATH + "/" + fileName);
        }

        public static bool IsNetworkAvailable()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
    }
}
