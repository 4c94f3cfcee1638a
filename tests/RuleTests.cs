/*
 * Tests for GameUpdateManager's rules, driven through a disposable Game fixture. Each test sets
 * Application state or store data, runs an update check, and then asserts on the callback values,
 * the log output or the saved PlayerPrefs.
 */
using System.IO;
using UnityEngine;
using Xunit;
using ZalreLia.GameUpdate;

namespace GameUpdate.Tests
{
    /// <summary>The rules and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void SdkSwitchedOffReadsNoVersionAndSendsTheLastSavedData()
        {
            using Game game = new Game();
            // With no network and the SDK off, the page saved as StorePageFile holds version 1.1,
            // yet the call returns null and no "Version Found" is logged, so that page is never
            // parsed.
            Application.internetReachability = NetworkReachability.NotReachable;
            Directory.CreateDirectory(Path.GetDirectoryName(Game.StorePageFile));
            File.WriteAllText(Game.StorePageFile, "<div class=\"content\" itemprop=\"softwareVersion\">1.1</div>");

            Assert.Null(GameUpdateManager.CheckForGameUpdate(game.Received.Add, null, Game.Config.Replace("\"isSDKEnable\":\"true\"", "\"isSDKEnable\":\"false\"")));

            // The callback fires exactly once, with null.
            Assert.Null(Assert.Single(game.Received));
            Assert.DoesNotContain("Version Found", game.Output);
        }

        [Fact]
        public void NewRequestOnlyOnceTheUpdateIntervalHasPassed()
        {
            using Game game = new Game();
            Game.Publish("1.0");
            // The first check requests, but an immediate second one does not.
            Assert.True(game.Check());
            Assert.False(game.Check());
            Assert.Equal("1.0", game.Last.AppStoreBuildVersion);

            // A newer published version stays unseen until enough hours pass.
            Game.Publish("1.1");
            Assert.False(game.Check());
            Assert.Equal("1.0", game.Last.AppStoreBuildVersion);

            // Seven hours past the last check is enough to trigger a request, which picks up 1.1.
            Assert.True(game.Check(hoursSinceLastCheck: 7));
            Assert.Equal("1.1", game.Last.AppStoreBuildVersion);
        }

        [Fact]
        public void FailedRequestsAreCountedAndStopAtRetryFrequency()
        {
            using Game game = new Game(installerName: "com.amazon.venezia");
            // An unlisted identifier makes each request fail.
            Application.identifier = "com.zalrelia.unlisted";

            // Each failure raises FrequnceCount by one, and with this setup the fourth check is
            // refused.
            for (int failures = 1; failures <= 3; failures++)
            {
                Assert.True(game.Check());
                Assert.Equal(failures, PlayerPrefs.GetInt("FrequnceCount", 0));
            }
            Assert.False(game.Check());
        }

        [Theory]
        [InlineData(RuntimePlatform.Android)]
        [InlineData(RuntimePlatform.IPhonePlayer)]
        public void AppTheStoreDoesNotListGetsTheLastSavedData(RuntimePlatform platform)
        {
            using Game game = new Game(platform);
            // The store lists neither identifier, so the callback gets null and no Android details
            // link is built.
            Application.identifier = "com.zalrelia.unlisted";

            Assert.True(game.Check());

            Assert.Null(Assert.Single(game.Received));
            Assert.DoesNotContain("details?id=", game.Output);
        }
    }
}
