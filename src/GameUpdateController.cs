/*
 * Checks whether a newer build of the app is listed on the platform store and reports it to a
 * callback as AppStoreData. CheckForGameUpdate resets the shared state and calls
 * CheckUpdateOnTimeInterval, which uses player prefs (last check time, interval, failure count,
 * build version change) to decide whether to fetch the store page again. It also re-parses the
 * last saved store page right away. A fetch runs as a Unity WWW coroutine whose response is
 * matched back to its request by URL, saved, and passed to ProcessAppStoreData. That method loads
 * the update config through a chain of fallback sources, then reads the store version with a regex
 * (Android, Amazon, Tizen) or from JSON (iOS, tvOS). All state lives in static fields shared by
 * every call and by the pending coroutine, and isCallbackHandled decides whether the saved data
 * still has to be delivered.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using ZalreLia.Utilities;

using UnityEngine;



namespace ZalreLia.GameUpdate
{
    /// <summary>
    /// Game update controller.
    /// </summary>
    internal class GameUpdateController
	{
        /// <summary>
        /// Static field initializers run in textual order, so paths built from
        /// GAME_UPDATE_FOLDER_PATH must stay below it; const fields can be referenced from
        /// anywhere.
        /// </summary>
        private static string GAME_UPDATE_FOLDER_PATH =      PluginsManager.GetZalreLiaDataFolderPath()+GAME_UPDATE_FOLDER;
		private const string  GAME_UPDATE_FOLDER					="/GameUpdate/";
        private static string DEV_FILE_PATH	        									=PluginsManager.GetZalreLiaDataFolderPath()+"/"+KEY_GAME_UPDATE_CONFIG;
		private const string  KEY_GAME_UPDATE_CONFIG								="game_update_data.txt";
		private static string SAVED_APPSTORE_DATA_FILE_PATH									=GAME_UPDATE_FOLDER_PATH+"/"+SAVED_APPSTORE_DATA_FILE;
		private static string ANDROID_APP_AVAILIBLE_DATA_FILE_PATH							=GAME_UPDATE_FOLDER_PATH+"/"+ANDROID_APP_AVAILIBLE_DATA_FILE;
		private static string APPSTORE_DATA_FILE_PATH										=GAME_UPDATE_FOLDER_PATH+"/"+APPSTORE_DATA_FILE;
		private const string PATH_GAME_BALANCING_DEFAULT_JSON = "/Resources/SeldeTroData/game_variable_api_files/";
		/// <summary>
		/// Generic folder used until PrepareGameUpdateFilePath swaps in the folder for Android,
		/// iOS, Amazon, tvOS or Tizen; any other platform keeps this value.
		/// </summary>
		private static string DEFAULT_FILE_PATH =Application.dataPath+ PATH_GAME_BALANCING_DEFAULT_JSON+DEFAULT_CDN_FOLDER;
		private const  string folderDefaultCDNFilesPath                                 = "SeldeTroData/game_variable_api_files/cdn_files/";
		private const string  SAVED_APPSTORE_DATA_FILE								="saved_appstore_data.txt";
		private const string  ANDROID_APP_AVAILIBLE_DATA_FILE						="android_app_available_data.txt";
		private const string  APPSTORE_DATA_FILE									="appstore_data.txt";
        private const 	string  ANDROID_CDN_FOLDER					        			="cdn_files_android";
        private const 	string  IOS_CDN_FOLDER					        				="cdn_files_ios";
        private const 	string  AMAZON_CDN_FOLDER					        			="cdn_files_amazon";
		private const 	string  TVOS_CDN_FOLDER					        				="cdn_files_tvos";
        private const 	string  TIZEN_CDN_FOLDER					        				="cdn_files_tizen";
        private const 	string  DEFAULT_CDN_FOLDER					        			="cdn_files";
		private const string  PLUGIN_SETTING_KEY									="pluginSetting";
		private const string  GAME_SETTING_KEY										="gameSettings";
		private const string  SDK_ENABLE_KEY										="isSDKEnable";
		private const string  ANDROID_APP_CHECK_KEY									="androidAppCheckKey";
		private const string  ANDROID_APP_VERSION_REGX_KEY							="androidAppVersionRegex";
		private const string  AMAZONE_APP_VERSION_REGX_KEY							="amazonAppVersionRegex";
		private const string  UPDATE_INTERVAL_KEY									="updateInterval";
		private const string  RETRY_FREQUENCY_KEY									="retryFrequency";
		private const string  IOS_STORE_RESULTS_KEY									="iosStoreResults";
		private const string  IOS_STORE_VERSION_KEY									="iosStoreVersion";
		private const string  IOS_STORE_TRACK_KEY									="iosStoreTrack";
		private const string  IOS_APP_STORE_DATA_KEY								="iosStoreData";
		private const string  AMAZON_APP_STORE_DATA_KEY								="amazonStoreData";
		private const string  SAVE_TIME_KEY											="savedTime";
		internal const string KEY_BUILD_VERSION										= "game_build_version";

		/// <summary>
		/// In-memory copies of player prefs: frequencyCount mirrors "FrequnceCount", retryFrequency
		/// mirrors "RetryFrequency", and updateInterval mirrors "UpdateInterval". Each is reloaded
		/// at the start of every check.
		/// </summary>
		private static int 			frequencyCount								        	=0;
		private static int 			retryFrequency 												=4;
		/// <summary>
		/// In hours; CheckUpdateOnTimeInterval multiplies it by 3600, so the default 1 means 3600
		/// seconds between checks.
		/// </summary>
		private const int			DEFAULT_UPDATE_TIME_INTERVAL 								=1; //hour
		private static float 		updateInterval												= DEFAULT_UPDATE_TIME_INTERVAL;
		private static bool 		isFrequencyCountEnable										=false;
		private static bool 		isNewRequest												=false;
		private static bool 		isCallbackHandled														=false;
		private static string 		android_app_available_request;
		private static string 		android_appstore_request;
		private static string 		ios_appstore_request;
		private static string 		amazon_appstore_request;
		private static string		android_app_check_url										="https://play.google.com/store/search?q=";
		private static string 		android_appstore_url										="https://play.google.com/store/apps/details?id=";
		private static string 		ios_appstore_url											="https://itunes.apple.com/lookup?bundleId=";
		private static string 		amazon_appstore_url											="https://www.amazon.com/gp/mas/dl/android?p=";

		private static string 		packageName;
		private static string 		LOCAL_FILE_PATH												=null;
        private static string 		LOCAL_GAME_UPDATE_CONFIG_DATA								=null;
		/// <summary>
		/// The literal text "null" is used as the marker for an unknown country;
		/// MakeIOSAppStoreDataRequest replaces it with "US".
		/// </summary>
		private static string 		deviceCurrentCountry										="null";
		private static AppStoreData	savedAppStoreData;
		/// <summary>
		/// Last-resort config used when every other source is empty. Its isSDKEnable is "false", so
		/// with this config no store version is parsed and only the saved data is reported.
		/// </summary>
		private static string 		offlineDefaultConfigData									="{\"pluginSetting\":{\"androidAppCheckKey\":\"data-docid=\",\"androidAppVersionRegex\":\"<div class=\\\"content\\\" itemprop=\\\"softwareVersion\\\"[^>]*?>(.*?)</div>\",\"iosStoreResults\":\"results\",\"iosStoreVersion\":\"version\",\"iosStoreTrack\":\"trackId\",\"amazonAppVersionRegex\":\"<li><strong>Version:</strong>(.*?)</li>\",\"updateInterval\":6,\"retryFrequency\":3},\"gameSettings\":{\"isSDKEnable\":\"false\",\"isForceUpdate\":\"false\",\"whatsNew\":\"Bug Fixes\"}}";
       
        private static Dictionary<string, object> appStoreMetaInfoDicationary = null;
        private static Dictionary<string, object> pluginSettingDictionary = null;
        private static Dictionary<string, object> gameSettingDictionary = null;

		public static GameUpdateManager.OnGameUpdateDataReceived onGameUpdateDataReceived = null;
        /// <summary>
        /// Checks for Game update.
        /// </summary>
        /// <param name="callback">Callback.</param>
        /// <param name="filePath">File path.</param>
		internal static AppStoreData CheckForGameUpdate(GameUpdateManager.OnGameUpdateDataReceived callback=null, string filePath=null, string data=null)
		{
            // Per-check reset: clearing isCallbackHandled lets SendLastSavedAppStoreDataCallback
            // deliver again, and the dictionaries start empty until ProcessAppStoreData reloads
            // the config.
            isCallbackHandled													   		=false;
			appStoreMetaInfoDicationary 						   			=new Dictionary<string, object>();
			pluginSettingDictionary 							   			=new Dictionary<string, object>();
			gameSettingDictionary 								   			=new Dictionary<string, object>();
			onGameUpdateDataReceived 							   			=callback;
            // Extra config sources that PrepareGameUpdateConfigDictionary tries only after the dev
            // file and PluginsManager data come back empty: first this file path, then the raw
            // data string.
            LOCAL_FILE_PATH 										   		=filePath;
            LOCAL_GAME_UPDATE_CONFIG_DATA 						   			=data;
            return CheckUpdateOnTimeInterval();
		}
		/// <summary>
		/// Checks the update on time interval.
		/// </summary>
		private static AppStoreData CheckUpdateOnTimeInterval()
		{
            // The saved time defaults to the current time, so the very first check gets a
            // difference of exactly zero, which forces a new request below.
            string currentTime 												= DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            string savedTime 												= RGPlayerPref.GetString(SAVE_TIME_KEY, currentTime);
            ZalreLiaLogs.Log(" Current Time string : " + currentTime);
            ZalreLiaLogs.Log(" Saved Time string: " + savedTime);

            DateTime currentTimeDate;
            if (currentTime != null)
            {
                currentTimeDate 											= DateTime.ParseExact(currentTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                // The saved time is overwritten on every check. The difference therefore measures
                // time since the previous check, not since the last download: with a 6 hour
                // interval, checks at 10:00 and 13:00 give 10800 seconds, below 21600.
                Util.putStringInPref(SAVE_TIME_KEY, currentTime);
            }
            else
            {
                currentTimeDate 											= DateTime.Now;
            }

            DateTime savedTimeDate;
            if (savedTime != null)
            {
                // An unreadable saved time falls back to now. Because currentTimeDate was
                // truncated to whole seconds, the difference is then usually a small negative
                // value rather than zero.
                if (!DateTime.TryParseExact(savedTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out savedTimeDate))
                {
                    savedTimeDate 											= DateTime.Now;
                }
            }
            else
            {
                savedTimeDate 												= DateTime.Now;
            }

            TimeSpan timeDifference 										= currentTimeDate.Subtract(savedTimeDate);


            ZalreLiaLogs.Log(" Time Difference : " + timeDifference.ToString());
            // These prefs are written by PrepareGameUpdateConfigDictionary on an earlier run, so a
            // changed interval or retry count in the config takes effect at the next check.
            updateInterval 				     								= RGPlayerPref.GetFloat("UpdateInterval", DEFAULT_UPDATE_TIME_INTERVAL);
			ZalreLiaLogs.Log(" Update Time Interval : "+updateInterval + " Hours");
            ZalreLiaLogs.Log(" Time Difference : " + timeDifference.TotalSeconds);

			 // This key must match the one WaitForRequest writes after a failed request.
			 frequencyCount													= RGPlayerPref.GetInt("FrequnceCount", 0);
			isNewRequest														=false;
            // Example: with updateInterval 6, a gap of 21600 seconds or more starts a fresh
            // request, and so does the zero gap of a first run.
            if (timeDifference.TotalSeconds == 0 || timeDifference.TotalSeconds >= updateInterval * 3600||isCallbackHandled) 
			{
				// Only the in-memory count is reset here; the stored pref keeps its old value
				// until the next failure writes frequencyCount again.
				frequencyCount 													=0;
				isNewRequest														=true;
			}
			// Defaults to 1, so counting is on until a successful response stores 0 in
			// WaitForRequest.
			isFrequencyCountEnable											= Convert.ToBoolean(RGPlayerPref.GetInt("FrequencyCountEnable", 1) );


            ZalreLiaLogs.Log("isFrequencyCountEnable : "+isFrequencyCountEnable);

            retryFrequency 				     								= RGPlayerPref.GetInt("RetryFrequency", 3);
			// A request is made while retry counting is enabled and fewer than retryFrequency
			// failures are stored, whenever the build version changed, or once updateInterval has
			// passed (which also restarts the failure count). With retryFrequency 3,
			// the third stored failure stops further requests.
			if ((isFrequencyCountEnable&&frequencyCount<retryFrequency)||GameUpdateManager.IsBuildVersionUpdated()||isNewRequest) 
			{
				isNewRequest													=true;
			}
			else
			{
				isNewRequest													=false;
			}

			if(isNewRequest)
			{
                ZalreLiaLogs.Log("New Request !!");
				// Set before the download so that SendLastSavedAppStoreDataCallback returns early
				// during this call. SendCurrentStateCallback ignores the flag, so a version parsed
				// from the saved page below still reaches the callback.
				isCallbackHandled 															=true;
				// Only starts the coroutine; the response is handled later, after this method has
				// returned.
				DownloadAppStoreData();
			}
            ZalreLiaLogs.Log("Saved Data Request !!");
            // Raw store response saved by the Prepare*Version methods from an earlier response. It
            // is parsed even while a new request is pending, so the caller gets the last known
            // version at once.
            string appStoreData 										=Util.ReadFile(APPSTORE_DATA_FILE_PATH);
            if (appStoreData != null)
            {
                ZalreLiaLogs.Log("Saved App Store Data Found !!");
                ProcessAppStoreData(appStoreData);
            }

            // Returns early whenever isCallbackHandled is set, which covers a new request in
            // progress and a version already sent from the saved page.
            SendLastSavedAppStoreDataCallback();
            // Set by SendCurrentStateCallback when the saved page yielded a version; otherwise the
            // field keeps its earlier value, which is null if nothing has been stored yet in this
            // session.
            return savedAppStoreData;
		}
		/// <summary>
		/// Prepares the game update config dictionary.
		/// </summary>
		private static void PrepareGameUpdateConfigDictionary()
		{
			// Each source is tried only while the text is still null or empty, in this order: dev
			// file for the platform, PluginsManager data, LOCAL_FILE_PATH,
			// LOCAL_GAME_UPDATE_CONFIG_DATA, the bundled CDN file, and finally
			// offlineDefaultConfigData.
			ZalreLiaLogs.Log("Fetching Force Update File Data");
            string gameUpdateConfigData 										= "";
            // Runs first so that DEFAULT_FILE_PATH points at the folder for the current platform
            // before the bundled-file fallback reads it.
            PrepareGameUpdateFilePath();
            if (DeviceInfoManager .GetPlatform()==Plateform.Android ||DeviceInfoManager .GetPlatform()==Plateform.Amazon) 
				{
                    gameUpdateConfigData    							= Util.ReadFromExternalStorage_Android(KEY_GAME_UPDATE_CONFIG/*game_update_data.txt file must be at SD-Card root */);
				ZalreLiaLogs.Log("Dev Testing : game_update_data.txt file must be at SD-Card root !! ");
                }
            else if (DeviceInfoManager .GetPlatform()==Plateform.IOS ||DeviceInfoManager .GetPlatform()==Plateform.TVOS_IOS)
				{
                    gameUpdateConfigData 								= Util.ReadFile(DEV_FILE_PATH);
				ZalreLiaLogs.Log("Dev Testing : "+KEY_GAME_UPDATE_CONFIG+" file must be at "+DEV_FILE_PATH+" !!");
                }
            else if (DeviceInfoManager .GetPlatform()==Plateform.TIZEN)
                {
				ZalreLiaLogs.Log("Do Nothing, For Tizen");
				}
			if (gameUpdateConfigData==null||gameUpdateConfigData.Length<=0) 
			{
                gameUpdateConfigData    									= PluginsManager.GetFileData(KEY_GAME_UPDATE_CONFIG);
			}
			if (gameUpdateConfigData==null||gameUpdateConfigData.Length<=0) 
			{
				if (LOCAL_FILE_PATH!=null) 
				{
					gameUpdateConfigData										=Util.ReadFile(LOCAL_FILE_PATH);
				}
			}
			if (gameUpdateConfigData==null||gameUpdateConfigData.Length<=0) 
			{
				if (LOCAL_GAME_UPDATE_CONFIG_DATA!=null) 
				{
					gameUpdateConfigData										=LOCAL_GAME_UPDATE_CONFIG_DATA;
				}
			}
			if (gameUpdateConfigData==null || gameUpdateConfigData.Length<=0) 
			{
				if(DEFAULT_FILE_PATH != null)
                {
                    gameUpdateConfigData 									= Util.ReadFile(DEFAULT_FILE_PATH + "/"+KEY_GAME_UPDATE_CONFIG);
                }
            }
            if (gameUpdateConfigData==null||gameUpdateConfigData.Length<=0) 
			{
				gameUpdateConfigData											=offlineDefaultConfigData;
			}
			if (gameUpdateConfigData!=null&&gameUpdateConfigData.Length>0) 
			{
				// The dictionary is rebuilt from the config on every call, so version and track id
				// keys added by an earlier parse are dropped before the Prepare*Version methods
				// add them again.
				appStoreMetaInfoDicationary										=(Dictionary<string, object>)Json.Deserialize(gameUpdateConfigData);
				ZalreLiaLogs.Log(" Game Update Config Data : "+gameUpdateConfigData);
				if(appStoreMetaInfoDicationary.ContainsKey(PLUGIN_SETTING_KEY))
				{
					pluginSettingDictionary 									= appStoreMetaInfoDicationary[PLUGIN_SETTING_KEY] as Dictionary<string, object>;
				}

				if(appStoreMetaInfoDicationary.ContainsKey(GAME_SETTING_KEY))
				{
					gameSettingDictionary 										= appStoreMetaInfoDicationary[GAME_SETTING_KEY] as Dictionary<string, object>;
				}
			}
			
			// Convert.ToInt32 turns a numeric JSON value into whole hours, rounding a fractional
			// value. The result is persisted either way, so the default 1 is stored when the key
			// is missing.
			if(pluginSettingDictionary.ContainsKey(UPDATE_INTERVAL_KEY))
			{
                updateInterval 													= Convert.ToInt32(pluginSettingDictionary[UPDATE_INTERVAL_KEY]);
			}
			Util.putFloatInPref("UpdateInterval", updateInterval);
			ZalreLiaLogs.Log(" Server Config Update Time Interval : "+updateInterval + " Hours");

			if(pluginSettingDictionary.ContainsKey(RETRY_FREQUENCY_KEY))
			{
				retryFrequency 													= Convert.ToInt32(pluginSettingDictionary[RETRY_FREQUENCY_KEY]);
			}
			Util.putIntInPref("RetryFrequency", retryFrequency);
			ZalreLiaLogs.Log(" Server Config Frequency Count : "+frequencyCount);

		}
		/// <summary>
		/// Gets the force update status.
		/// </summary>
		internal static bool GetForceUpdateStatus()
		{
			// Needs gameSettingDictionary filled by ProcessAppStoreData. bool.Parse accepts "true"
			// or "false" in any case and throws FormatException for any other text.
			if(gameSettingDictionary.ContainsKey(AppStoreData.FORCE_UPDATE_STATUS_KEY))
			{
				return bool.Parse(gameSettingDictionary[AppStoreData.FORCE_UPDATE_STATUS_KEY].ToString());
			}
			else
			{
				ZalreLiaLogs.Log(" Force Update Key is not Available !!");
				return false;
			}
		}
		/// <summary>
		/// Prepares the game update file path.
		/// </summary>
		private static void PrepareGameUpdateFilePath()
		{
			// Chooses the bundled CDN folder per platform; a platform not listed keeps the
			// previous DEFAULT_FILE_PATH.
			if (DeviceInfoManager .GetPlatform()==Plateform.Android) 
			{
				DEFAULT_FILE_PATH 		= Application.dataPath + PATH_GAME_BALANCING_DEFAULT_JSON+ANDROID_CDN_FOLDER;
			}
			else
				if(DeviceInfoManager .GetPlatform()==Plateform.IOS)
			{
				DEFAULT_FILE_PATH 		= Application.dataPath + PATH_GAME_BALANCING_DEFAULT_JSON+IOS_CDN_FOLDER;
			}
			else 
				if(DeviceInfoManager .GetPlatform()==Plateform.Amazon)
			{
				DEFAULT_FILE_PATH 		= Application.dataPath + PATH_GAME_BALANCING_DEFAULT_JSON+AMAZON_CDN_FOLDER;
			}
			else 
				if(DeviceInfoManager .GetPlatform()==Plateform.TVOS_IOS)
			{
				DEFAULT_FILE_PATH 		= Application.dataPath + PATH_GAME_BALANCING_DEFAULT_JSON+TVOS_CDN_FOLDER;
			}
            else
                if (DeviceInfoManager .GetPlatform()==Plateform.TIZEN)
                {
				DEFAULT_FILE_PATH 		= Application.dataPath + PATH_GAME_BALANCING_DEFAULT_JSON+TIZEN_CDN_FOLDER;
				}
		}
		/// <summary>
		/// Sends the last saved app store data callback.
		/// </summary>
		private static void SendLastSavedAppStoreDataCallback()
		{
			// isCallbackHandled makes this a one-shot per check. Callers clear isCallbackHandled
			// first when the saved data has to be delivered.
			if(isCallbackHandled)
			{
				return;
			}
			if (savedAppStoreData!=null) 
			{
				ZalreLiaLogs.Log(" AppstoreData Last Saved Object : "+savedAppStoreData.Print());
			}
			// The callback is cleared after use, so later calls to this method find it null.
			// SendCurrentStateCallback and SendNullCallback check for null and log instead of
			// calling it.
			if (onGameUpdateDataReceived!=null) 
			{
				ZalreLiaLogs.Log(" SendLastSavedAppStoreDataCallback : ");
				isCallbackHandled																 					=true;
				onGameUpdateDataReceived(savedAppStoreData);
				onGameUpdateDataReceived																=null;
			}
			else
			{
				ZalreLiaLogs.Log("Callback Method : NULL !!");
			}
		}
        /// <summary>
        /// Sends the default callback.
        /// </summary>
        private static void SendDefaultCallback()
        {
            // Persists the built-in default data and sets isCallbackHandled, but leaves the
            // callback registered.
            savedAppStoreData 											= AppStoreData.GetDefaultAppStoreData();
            Util.WriteObjectToStorage(savedAppStoreData, SAVED_APPSTORE_DATA_FILE_PATH);
            if (onGameUpdateDataReceived != null)
            {
                isCallbackHandled 													= true;
                onGameUpdateDataReceived(savedAppStoreData);
            }
            else
            {
                ZalreLiaLogs.Log("Callback Method : NULL !!");
            }
        }
		/// <summary>
		/// Sends the current state callback.
		/// </summary>
		private static void SendCurrentStateCallback()
		{
			// Built from the config dictionary after a Prepare*Version method has added the store
			// version, and persisted so UpdateVersionChangeState and later checks see it. The
			// callback is neither cleared nor checked against isCallbackHandled, so both the saved
			// page and a fresh response can deliver.
			savedAppStoreData =new AppStoreData(appStoreMetaInfoDicationary);
			Util.WriteObjectToStorage(savedAppStoreData, SAVED_APPSTORE_DATA_FILE_PATH);
			ZalreLiaLogs.Log("Current AppStore Data : "+savedAppStoreData.Print());
			if (onGameUpdateDataReceived!=null) 
			{
				ZalreLiaLogs.Log(" SendCurrentStateCallback : ");
				onGameUpdateDataReceived(savedAppStoreData);
			}
			else
			{
				ZalreLiaLogs.Log("Callback Method : NULL !!");
			}	
		}

		/// <summary>
		/// Hands the callback null instead of AppStoreData, and leaves the callback registered.
		/// </summary>
		private static void SendNullCallback()
		{
			if (onGameUpdateDataReceived!=null) 
			{
				onGameUpdateDataReceived(null);
			}
			else
			{
				ZalreLiaLogs.Log("Callback Method : NULL !!");
			}	
		}
		/// <summary>
		/// Downloads the app store data.
		/// </summary>
		private static void DownloadAppStoreData()
		{
			// Android needs two requests, a store search and then the details page. iOS and tvOS
			// share the lookup request. Tizen and any other platform start no request.
			packageName=DeviceInfoManager.GetBundleIdentifier();
			if (DeviceInfoManager.GetPlatform()==Plateform.Android) 
			{
				MakeAndroidAppAvailbleRequest();
			}
			else
				if(DeviceInfoManager.GetPlatform()==Plateform.IOS)
			{
				MakeIOSAppStoreDataRequest();
			}
			else 
				if(DeviceInfoManager.GetPlatform()==Plateform.Amazon)
			{
				MakeAmazonAppStoreRequest();
			}
			else 
				if(DeviceInfoManager.GetPlatform()==Plateform.TVOS_IOS)
			{
				MakeIOSAppStoreDataRequest();
			}
		}
		private static void MakeAndroidAppAvailbleRequest()
		{
			// Example: for package com.example.game the search URL ends in q=com.example.game, and
			// HandleAndroidAppAvailibity looks for that package in the returned page.
			android_app_available_request											= android_app_check_url+packageName;
			MakeWWWRequest(android_app_available_request);
		}
		private static void MakeAndroidAppStoreDataRequest()
		{
			android_appstore_request												= android_appstore_url+packageName;
			MakeWWWRequest(android_appstore_request);
		}
		private static void MakeIOSAppStoreDataRequest()
		{
			deviceCurrentCountry 													= DeviceInfoManager.GetDeviceCurrentCountry();

			// Example: with no known country the request becomes ios_appstore_url + packageName +
			// "&country=US".
			if(deviceCurrentCountry == "null")
			{
				deviceCurrentCountry 												="US";
			}
			ios_appstore_request	 												= ios_appstore_url+packageName+"&country="+deviceCurrentCountry;
			MakeWWWRequest(ios_appstore_request);
		}
		private static void MakeAmazonAppStoreRequest()
		{
			amazon_appstore_request													= amazon_appstore_url+packageName;
			MakeWWWRequest(amazon_appstore_request);
		}
		private static void MakeWWWRequest(string url)
		{
			if(Util.IsNetworkAvailable())
			{
				// The coroutine runs on the PluginsManager instance, so that object must exist and
				// stay active until the response arrives.
				WWW www																= new WWW(url);
				ZalreLiaLogs.Log(" Game Update URL Request: "+url);
				PluginsManager._instance.StartCoroutine(WaitForRequest (www));
			}
			else 
			{
				ZalreLiaLogs.Log("Network Not Available !!");
				// If isCallbackHandled is already set, as it is for a request started by
				// CheckUpdateOnTimeInterval, this returns without calling back.
				SendLastSavedAppStoreDataCallback();
            }
		}
		private static IEnumerator WaitForRequest(WWW www)
		{
			// Yielding the WWW object suspends the coroutine until the download finishes or fails.
			yield return www;
		
			if (www.error == null)
			{
                // Any success turns retry counting off for the next check; the stored failure
                // count itself is left unchanged.
                Util.putIntInPref("FrequencyCountEnable", 0);
                if (www.url == android_app_available_request)
				{
					ZalreLiaLogs.Log("Android App Availibility Data Received !! ");
					HandleAndroidAppAvailibity(www.text);
				}
				else
					if(www.url == android_appstore_request)
				{
					ZalreLiaLogs.Log("Android App Store Data Received !! ");
					ProcessAppStoreData(www.text);
				}
				else
					if(www.url == ios_appstore_request)
				{
					ZalreLiaLogs.Log("Itunes App Store Data Received !! ");
					ProcessAppStoreData(www.text);
				}
				else 
					if(www.url == amazon_appstore_request)
				{
					ZalreLiaLogs.Log("Amazon App Store Data Received !! ");
					ProcessAppStoreData(www.text);
				}
				else
				{
                    ZalreLiaLogs.Log("WWW URL Not Found !! : "+www.url);
				}
			}
			else 
			{
				ZalreLiaLogs.Log("WWW Error: "+www.error);
                isFrequencyCountEnable = true;
                // Each failure adds one to the stored count. With retryFrequency 3, three failures
                // stop further requests until the interval passes or the build version changes.
                frequencyCount++;
                Util.putIntInPref("FrequnceCount", frequencyCount);
                Util.putIntInPref("FrequencyCountEnable", 1);
                // The saved data is sent only when the plugin settings hold the force-update key;
                // otherwise a failed request produces no callback here.
                if (pluginSettingDictionary.ContainsKey(AppStoreData.FORCE_UPDATE_STATUS_KEY))
                {
                    SendLastSavedAppStoreDataCallback();
                }
            }
		}
		private static bool CheckGameUpdateSDKEnable()
		{
			bool gameUpdateStatus							=false;
			// A missing isSDKEnable key counts as disabled. A value other than "true" or "false"
			// makes bool.Parse throw.
			if(gameSettingDictionary.ContainsKey(SDK_ENABLE_KEY))
			{
				gameUpdateStatus							= bool.Parse(gameSettingDictionary[SDK_ENABLE_KEY].ToString()); 
			}
			if(gameUpdateStatus)
			{
				ZalreLiaLogs.Log("#### SDK Enabled ####");
			}
			else
			{
				ZalreLiaLogs.Log("#### SDK Not Enabled ####");
				// Clearing the flag first lets the saved data reach the callback even during a
				// check that started a new request.
				isCallbackHandled											=false;
				SendLastSavedAppStoreDataCallback();
				return false;
			}
			return true;
		}
		private static void HandleAndroidAppAvailibity(string data)
		{
			// Searches the page for the exact attribute text, e.g. data-docid="com.example.game";
			// quotes are included so a longer package name that only starts with this one won't
			// match.
			string dataDocId											="data-docid=\""+packageName+"\"";
			ZalreLiaLogs.Log("Find App By Check Value : "+dataDocId +" in response" );
			if(data.Contains(dataDocId))
			{
				ZalreLiaLogs.Log("App Found On Play Store !!");
				// Second step of the Android flow; its response arrives as
				// android_appstore_request and goes to ProcessAppStoreData.
				MakeAndroidAppStoreDataRequest();
			}
			else
			{
				ZalreLiaLogs.Log("App Not Found !!");
				isCallbackHandled												= false;
				SendLastSavedAppStoreDataCallback();
            }
		}
		private static void ProcessAppStoreData(string data)
		{
			// Loads the config on every response, so settings and version keys always come from
			// the current config text rather than from an earlier call.
			PrepareGameUpdateConfigDictionary();

			if(DeviceInfoManager.GetPlatform()==Plateform.Android)
			{
				PrepareAndroidAppStoreVersion(data);
			}
			else 
				if(DeviceInfoManager.GetPlatform()==Plateform.IOS)
			{
				PrepareIOSAppStoreVersion(data);
			}
			else 
				if(DeviceInfoManager.GetPlatform()==Plateform.Amazon)
			{
				PrepareAmazonAppStoreVersion(data);
			}
			else 
				if(DeviceInfoManager.GetPlatform()==Plateform.TVOS_IOS)
			{
				PrepareIOSAppStoreVersion(data);
			}
			else 
				if(DeviceInfoManager.GetPlatform()==Plateform.TIZEN)
			{
				// Tizen is parsed with the Amazon regex key.
				PrepareAmazonAppStoreVersion(data);
			}
		}

		private static void PrepareAndroidAppStoreVersion(string data)
		{
			// The raw page is saved before the SDK check, so CheckUpdateOnTimeInterval can
			// re-parse it on the next check even when the SDK is off.
			Util.WriteFile(APPSTORE_DATA_FILE_PATH, data, false);
			if(CheckGameUpdateSDKEnable())
			{
				if(pluginSettingDictionary.ContainsKey(ANDROID_APP_VERSION_REGX_KEY))
				{
					string versionRegex											=	pluginSettingDictionary[ANDROID_APP_VERSION_REGX_KEY].ToString();
					
					ZalreLiaLogs.Log("Find Version Using REGX : "+versionRegex +" in response" );
                    if (versionRegex != null)
                    {
                        // Group 1 of the configured pattern must capture the version; if the
                        // pattern has no such group, the stored version is an empty string.
                        var match = new Regex(versionRegex).Match(data);
                        string bundleVerison = "";
                        if (match.Success)
                        {
                            bundleVerison = match.Groups[1].Value;
                            // Dictionary.Add throws if the config JSON itself already contains the
                            // store version key.
                            appStoreMetaInfoDicationary.Add(AppStoreData.APPSTORE_VERSION_KEY, bundleVerison);
                            ZalreLiaLogs.Log("Version Found : " + bundleVerison);
                            SendCurrentStateCallback();
                            isCallbackHandled = true;
                            return;
                        }
                       
                    }
                 
                    
				}
				// Reached when the regex key is missing or nothing matched, and falls back to the
				// saved data.
				isCallbackHandled												= false;
				SendLastSavedAppStoreDataCallback();
			}
		}
		private static void PrepareIOSAppStoreVersion(string data)
		{
			// Saved before parsing, as in PrepareAndroidAppStoreVersion.
			Util.WriteFile(APPSTORE_DATA_FILE_PATH, data, false);

			Dictionary<string,object> dict						= new Dictionary<string,object>();
			if(CheckGameUpdateSDKEnable())
			{
				try
				{
					// Example, using the offline config key names: a response like
					// {"results":[{"version":"1.2.3","trackId":42}]} gives version 1.2.3 and track
					// id 42.
					dict										= Json.Deserialize(data) as Dictionary<string,object>;
					
					if(pluginSettingDictionary.ContainsKey(IOS_STORE_RESULTS_KEY) && pluginSettingDictionary.ContainsKey(IOS_STORE_VERSION_KEY) && pluginSettingDictionary.ContainsKey(IOS_STORE_TRACK_KEY))
					{
						string keyResults								= pluginSettingDictionary[IOS_STORE_RESULTS_KEY].ToString();
						string keyVersion								=	pluginSettingDictionary[IOS_STORE_VERSION_KEY].ToString();
						string keyTrackId								=pluginSettingDictionary[IOS_STORE_TRACK_KEY].ToString();
						
						if(dict.ContainsKey(keyResults))
						{	
							// Only the first entry of the results list is read. An empty list or a
							// non-list value throws, and the catch below sends the saved data
							// instead.
							Dictionary<string,object> resultMetaInfo	= (dict[keyResults] as List<object>)[0] as Dictionary<string, object>;
							if(resultMetaInfo.ContainsKey(keyVersion))
							{
								string bundleVerison						=	resultMetaInfo[keyVersion].ToString();
								appStoreMetaInfoDicationary.Add(AppStoreData.APPSTORE_VERSION_KEY,bundleVerison);
								ZalreLiaLogs.Log("Version Found : " + bundleVerison);
								keyTrackId									=	resultMetaInfo[keyTrackId].ToString();
								// pluginSettingDictionary is the same object nested in
								// appStoreMetaInfoDicationary, so the track id becomes part of the
								// data SendCurrentStateCallback builds. Add throws, and the catch
								// handles it, if the key is already present.
								pluginSettingDictionary.Add(AppStoreData.APPSTORE_TRACK_ID_KEY, keyTrackId);
								appStoreMetaInfoDicationary[PLUGIN_SETTING_KEY]	= pluginSettingDictionary;
								ZalreLiaLogs.Log(" App Track Id : "+keyTrackId);
								SendCurrentStateCallback();
								isCallbackHandled									= true;
								return;
							}
						}
					}
					isCallbackHandled													= false;
					SendLastSavedAppStoreDataCallback();
				}
				catch(Exception execption)
				{
					// Covers malformed JSON, missing keys and duplicate Add calls; in each case
					// the saved data is delivered instead.
					ZalreLiaLogs.Log(execption.ToString());
					isCallbackHandled													= false;
					SendLastSavedAppStoreDataCallback();
				}
			}
		}
		private static void PrepareAmazonAppStoreVersion(string data)
		{
			// Same flow as PrepareAndroidAppStoreVersion, but using the Amazon regex key.
			Util.WriteFile(APPSTORE_DATA_FILE_PATH, data, false);

			if(CheckGameUpdateSDKEnable())
			{
				if(pluginSettingDictionary.ContainsKey(AMAZONE_APP_VERSION_REGX_KEY))
				{
					string versionRegex											=	pluginSettingDictionary[AMAZONE_APP_VERSION_REGX_KEY].ToString();
					ZalreLiaLogs.Log("Find Version Using REGX : "+versionRegex +" in response" );
                    if (versionRegex != null)
                    {
                        var match = new Regex(versionRegex).Match(data);
                        string bundleVerison = "";
                        if (match.Success)
                        {
                            bundleVerison = match.Groups[1].Value;
                            appStoreMetaInfoDicationary.Add(AppStoreData.APPSTORE_VERSION_KEY, bundleVerison);
                            ZalreLiaLogs.Log("Version Found : " + bundleVerison);

                            SendCurrentStateCallback();
                            isCallbackHandled = true;
                            return;
                        }
                       
                    }
                   
				}
				isCallbackHandled												= false;
				SendLastSavedAppStoreDataCallback();
			}
		}

		internal static void UpdateVersionChangeState()
		{
            // Rebuilds from the current dictionary, marks the version as seen and stores its build
            // version under "GameUpdate_SavedVersion". It needs a prior ProcessAppStoreData in
            // this session for the dictionary to hold a version.
            savedAppStoreData = new AppStoreData(appStoreMetaInfoDicationary);
            savedAppStoreData.isVersionChanged = false;
            Util.putStringInPref("GameUpdate_SavedVersion", savedAppStoreData.AppStoreBuildVersion);
            Util.WriteObjectToStorage(savedAppStoreData, SAVED_APPSTORE_DATA_FILE_PATH);
            ZalreLiaLogs.Log("Updated AppStore Data : " + savedAppStoreData.Print());
        }

		internal static void OpenAppStore()
		{
			try
			{
				string store																	="";
				if(Plateform.Android==DeviceInfoManager.GetPlatform())
				{
					store																		= "market://details?id=";
				}
				if(Plateform.IOS==DeviceInfoManager.GetPlatform()||Plateform.TVOS_IOS==DeviceInfoManager.GetPlatform())
				{
					// The iOS link needs the TrackId from saved data; without saved data the code
					// falls through to the generic URL below.
					if(savedAppStoreData																!=null)
					{
						store																	="itms-apps://itunes.apple.com/us/app/pages/id"+savedAppStoreData.TrackId+"?mt=8";
						Application.OpenURL														(store);
						return;
					}
				}
				// Every platform except Amazon reaches the else log, Android included; the URL
				// below is opened either way with whichever prefix was chosen.
				if(Plateform.Amazon==DeviceInfoManager.GetPlatform())
				{
					store																			="amzn://apps/android?p=";
				}
				else
				{
					ZalreLiaLogs.Log("Not Supportted to Current Platform !!");
				}

				Application.OpenURL(store+DeviceInfoManager.GetBundleIdentifier());
			}
			catch(Exception e)
			{
				ZalreLiaLogs.Log(e.ToString());
				return;
			}
		}
	}
}
