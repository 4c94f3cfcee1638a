using System;
using System.Globalization;
using UnityEngine;

namespace ZalreLia.Utilities
{
    /// <summary>
    /// What the engine knows of the device and the installed build.
    /// </summary>
    public static class DeviceInfoManager
    {
        private const string AMAZON_APPSTORE_INSTALLER = "com.amazon.venezia";

        public static string GetBuildVersion()
        {
            return Application.version;
        }

        public static string GetBundleIdentifier()
        {
            return Application.identifier;
        }

        public static Plateform GetPlatform()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return Application.installerName == AMAZON_APPSTORE_INSTALLER ? Plateform.Amazon : Plateform.Android;
                case RuntimePlatform.IPhonePlayer:
                    return Plateform.IOS;
                case RuntimePlatform.tvOS:
                    return Plateform.TVOS_IOS;
                case RuntimePlatform.Tizen:
                    return Plateform.TIZEN;
                default:
                    return Plateform.Other;
            }
        }

        /// <summary>
        /// The two-letter code of the device's region, or the string "null" where it has none.
        /// </summary>
        public static string GetDeviceCurrentCountry()
        {
            try
            {
                return new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName;
            }
            catch (ArgumentException)
            {
                // The invariant and the neutral cultures name no region.
                return "null";
            }
        }
    }
}
