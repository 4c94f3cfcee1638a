/*
 * Runs the plug-in's jobs end to end through GameUpdateManager. Each test opens a fresh Game and
 * uses Game.Publish to set the version the store server reports. It then checks the callback data,
 * the returned saved page, the URLs in the console output or the force-update status.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;
using ZalreLia.GameUpdate;

namespace GameUpdate.Tests
{
    /// <summary>One test a job of shared/JOBS.md, through GameUpdateManager.</summary>
    public class JobTests
    {
        /// <summary>
        /// This is a plain text replacement: if the config spells the pair with other spacing,
        /// ForcedConfig equals Config unchanged.
        /// </summary>
        private static readonly string ForcedConfig = Game.Config.Replace("\"isForceUpdate\":\"false\"", "\"isForceUpdate\":\"true\"");

        [Fact]
        public void AndroidCheckReadsTheDetailsPageOfTheAppFoundBySearch()
        {
            using Game game = new Game();
            Game.Publish("1.1");

            // Passing only data gives a null file path, so this config text is used, and exactly
            // one callback is expected.
            Assert.True(game.Check(data: ForcedConfig));

            AppStoreData data = Assert.Single(game.Received);
            Assert.Equal("1.1", data.AppStoreBuildVersion);
            Assert.Equal("1.0", data.CurrentBuildVersion);
            // The store has 1.1 against the installed 1.0, so a change is reported, and the forced
            // config turns the force flag on.
            Assert.True(data.IsAppStoreVersionChanged);
            Assert.True(data.IsForceUpdateEnable);
            Assert.Equal("Bug Fixes", data.WhatsNew);
        }

        [Theory]
        [InlineData(RuntimePlatform.IPhonePlayer)]
        [InlineData(RuntimePlatform.tvOS)]
        public void AppStoreCheckReadsVersionAndTrackIdOfTheFirstResult(RuntimePlatform platform)
        {
            using Game game = new Game(platform);
            Game.Publish("1.1");
            // Under the invariant culture, the lookup URL is expected to carry country=US.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.True(game.Check());

            Assert.Contains("lookup?bundleId=com.zalrelia.sample&country=US", game.Output);
            Assert.Equal("1.1", game.Last.AppStoreBuildVersion);
            // Publish writes 1234567890 as the track id, and it is read back from the lookup's
            // trackId.
            Assert.Equal("1234567890", game.Last.TrackId);
        }

        [Fact]
        public void AmazonCheckUsesTheAmazonPatternAndTizenReadsItsSavedPage()
        {
            using Game game = new Game(installerName: "com.amazon.venezia");
            Game.Publish("1.1");

            Assert.True(game.Check());
            Assert.Contains("gp/mas/dl/android?p=com.zalrelia.sample", game.Output);
            Assert.Equal("1.1", game.Last.AppStoreBuildVersion);

            // On Tizen, with the last check just now, no request is expected. The callback still
            // gets 1.1 from the saved page, although the store now has 1.2.
            Application.platform = RuntimePlatform.Tizen;
            Game.Publish("1.2");
            Assert.False(game.Check(hoursSinceLastCheck: 0));
            Assert.Equal("1.1", game.Last.AppStoreBuildVersion);
        }

        [Fact]
        public void SavedPageAnswersWithoutNetworkAndANewBuildMakesANewRequest()
        {
            using Game game = new Game();
            Game.Publish("1.1");
            Assert.True(game.Check());

            // Offline, no request is made, yet both the returned value and the callback carry the
            // saved 1.1 page.
            Application.internetReachability = NetworkReachability.NotReachable;
            Assert.False(game.Check());
            Assert.Equal("1.1", game.Returned.AppStoreBuildVersion);
            Assert.Equal("1.1", game.Last.AppStoreBuildVersion);

            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            // The installed build moves from 1.0 to the unsaved 1.1, so a request is expected
            // although only 0.01 hours have passed.
            Application.version = "1.1";
            Game.Publish("1.2");
            Assert.True(game.Check());
            Assert.Equal("1.2", game.Last.AppStoreBuildVersion);
            Assert.Equal("1.1", game.Last.CurrentBuildVersion);
        }

        [Fact]
        public void FirstNonEmptyConfigSourceWins()
        {
            using Game game = new Game();
            Assert.True(game.Check());
            // Going offline keeps later checks off the network, so only the config source changes
            // between them.
            Application.internetReachability = NetworkReachability.NotReachable;
            string dataFolder = Application.persistentDataPath + "/ZalreLia/";
            string bundledFile = Application.dataPath + "/Resources/SeldeTroData/game_variable_api_files/cdn_files_android/game_update_data.txt";
            Directory.CreateDirectory(Path.GetDirectoryName(bundledFile));
            File.WriteAllText(bundledFile, Game.Config.Replace("Bug Fixes", "bundled"));
            File.WriteAllText(dataFolder + "given.txt", Game.Config.Replace("Bug Fixes", "given file"));

            // Empty data and no file path fall back to the file under dataPath/Resources.
            game.Check(data: "");
            Assert.Equal("bundled", game.Last.WhatsNew);
            // Non-empty data beats that resources file.
            game.Check(data: Game.Config.Replace("Bug Fixes", "given data"));
            Assert.Equal("given data", game.Last.WhatsNew);
            // A given file beats given data.
            game.Check(dataFolder + "given.txt", Game.Config.Replace("Bug Fixes", "given data"));
            Assert.Equal("given file", game.Last.WhatsNew);
            File.WriteAllText(dataFolder + "game_update_data.txt", Game.Config.Replace("Bug Fixes", "plugins data"));
            // A game_update_data.txt in the plug-in data folder beats the given file.
            game.Check(dataFolder + "given.txt");
            Assert.Equal("plugins data", game.Last.WhatsNew);
        }

        [Fact]
        public void ForceUpdateStatusIsTheConfigsEvenWithoutANewVersion()
        {
            using Game game = new Game();
            Game.Publish("1.0");

            // Store and installed are both 1.0, so the status follows the forced config while the
            // page's own force flag stays false.
            game.Check(data: ForcedConfig);

            Assert.True(GameUpdateManager.GetForceUpdateStatus());
            Assert.False(game.Last.IsForceUpdateEnable);
        }

        [Fact]
        public void VersionMarkedAsSeenIsNoLongerReportedAsChanged()
        {
            using Game game = new Game();
            Game.Publish("1.1");
            game.Check();
            Assert.True(game.Last.IsAppStoreVersionChanged);

            // Marking 1.1 as seen clears the change flag on the next check.
            GameUpdateManager.UpdateVersionChangeState();
            game.Check();
            Assert.False(game.Last.IsAppStoreVersionChanged);

            Game.Publish("1.2");
            // With the last check backdated 7 hours a request is expected, and the new 1.2 counts
            // as changed again.
            Assert.True(game.Check(hoursSinceLastCheck: 7));
            Assert.True(game.Last.IsAppStoreVersionChanged);
        }

        [Theory]
        [InlineData(RuntimePlatform.Android, "com.android.vending", "market://details?id=com.zalrelia.sample")]
        [InlineData(RuntimePlatform.IPhonePlayer, "", "itms-apps://itunes.apple.com/us/app/pages/id1234567890?mt=8")]
        [InlineData(RuntimePlatform.Android, "com.amazon.venezia", "amzn://apps/android?p=com.zalrelia.sample")]
        public void OpenAppStoreOpensThePlatformsStorePage(RuntimePlatform platform, string installerName, string url)
        {
            using Game game = new Game(platform, installerName);
            // This first saves a store page, and the iOS case expects the track id 1234567890 in
            // its URL.
            game.Check();

            GameUpdateManager.OpenAppStore();

            // The newline ends the match at the URL's end, so a longer URL with this prefix fails.
            Assert.Contains("OpenURL: " + url + "\n", game.Output);
        }

        [Fact]
        public void AppStoreDataForcesAnUpdateOnlyWhenTheVersionsDiffer()
        {
            using Game game = new Game();
            // The dictionary is shaped like Json.Deserialize output, with trackId as a long and
            // version padded with whitespace.
            Dictionary<string, object> response = new Dictionary<string, object>
            {
                { "version", " 1.1\t" },
                { "pluginSetting", new Dictionary<string, object> { { "trackId", 42L } } },
                { "gameSettings", new Dictionary<string, object> { { "isForceUpdate", "true" }, { "whatsNew", "New levels" } } },
            };

            AppStoreData data = new AppStoreData(response);
            // " 1.1\t" is expected trimmed to "1.1" and 42L to become "42". The current version is
            // 1.0, as Game set it.
            Assert.Equal("1.1", data.AppStoreBuildVersion);
            Assert.Equal("1.0", data.CurrentBuildVersion);
            Assert.Equal("42", data.TrackId);
            Assert.Equal("New levels", data.WhatsNew);
            Assert.True(data.IsForceUpdateEnable);
            Assert.True(data.IsAppStoreVersionChanged);
            Assert.Contains("AppStoreBuildVersion : 1.1 , CurrentBuildVersion : 1.0 , TrackId : 42", data.Print());

            // With equal versions, isForceUpdate "true" is expected not to force an update, and no
            // change is reported.
            response["version"] = "1.0";
            data = new AppStoreData(response);
            Assert.False(data.IsForceUpdateEnable);
            Assert.False(data.IsAppStoreVersionChanged);
        }
    }
}
