// One test a job (shared/NOTES.md), through GPCManager as the example drives it.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

/// <summary>
/// Each test opens its own Kit, so its events, log and request list start empty. The placement ids
/// (11, 12, 22, 31) and store ids asserted here are the ones the promotion-server data answers
/// with.
/// </summary>
public class JobTests
{
    [Fact]
    public void StartSessionFetchesSortsAndCachesTheConfig()
    {
        // A default Kit calls Init with appId 1234 and runs frames before returning, so the config
        // fetch is already done here.
        using (Kit kit = new Kit())
        {
            // No placement has been created yet, so no PlacementReady has fired.
            Assert.Equal(new[] { "SdkReady" }, kit.Events);
            PromoServer.Request request = kit.Seen("/api/v2/campaigns/placements").Single();
            Assert.Equal("crosspromo.vendor.example", request.Host);
            Assert.Equal("1234", request.Form["appId"]);
            Assert.Equal("phone", request.Form["device"]);
            Assert.Matches("^[a-z]{2}$", request.Form["lang"]);
            Assert.Matches("^[A-Z]{2}$", request.Form["country"]);
            // Kit sets the device id to "n/a", so this is the form of the key GPCTools produces,
            // "gp" plus 32 letters or digits.
            Assert.Matches("^gp[a-zA-Z0-9]{32}$", request.Form["udid"]);
            // The fetched config is cached through PlayerPrefs under the key gpcnatives.
            Assert.Contains("space-run-portrait.png", PlayerPrefs.GetString("gpcnatives"));
            Assert.Equal(11, kit.Manager.CreateFullscreenPlacement("menu").GetID());
            Assert.Equal(GPCPlacement.GPCPlacementType.NATIVE, kit.Manager.CreateNativePlacement("home").GetPlacementType());
            Assert.Equal(31, kit.Manager.CreateSquareVideoPlacement("level").GetID());
        }
        // With init false, prodURL can be switched before Init sends its one config request.
        using (Kit kit = new Kit(init: false))
        {
            kit.Manager.prodURL = false;
            kit.Manager.Init(kit);
            kit.Frames();
            Assert.Equal("preprod-crosspromo.vendor.example", kit.Seen("/api/v2/campaigns/placements").Single().Host);
        }
    }

    [Fact]
    public void NextLaunchStartsFromTheCacheAndServesItWhenTheServerHasNoConfig()
    {
        // Both Kits share this folder. The stub's PlayerPrefs reloads only when the path changes,
        // so the second Kit sees the first Kit's values even if Save never ran.
        string folder = Kit.NewFolder();
        using (Kit kit = new Kit(folder: folder))
        {
            kit.Manager.CreateFullscreenPlacement("menu");
            kit.Manager.CreateNativePlacement("home");
            kit.Manager.CreateSquareVideoPlacement("level");
            kit.Frames();
        }
        // Init is deferred so the events can be checked right after Init, before any frame runs.
        using (Kit kit = new Kit(appId: 999, init: false, folder: folder))
        {
            kit.Manager.Init(kit);
            // With a cache present, SdkReady comes from Init itself, before the fetch for app 999
            // has run.
            Assert.Equal(new[] { "SdkReady" }, kit.Events);
            kit.Frames();
            Assert.Contains("Could not load kit's config", kit.Log);
            // The failed fetch is only logged and sends no further event, and the cached menu
            // placement still shows below.
            Assert.Equal(new[] { "SdkReady" }, kit.Events);
            kit.ShowImage("menu");
            Assert.Equal("DidShowAd 11", kit.Events.Last());
        }
    }

    [Fact]
    public void FullscreenShowsTheImageForTheOrientationOrTheVideoAndTracksTheImpression()
    {
        using (Kit kit = new Kit())
        {
            GPCPlacement placement = kit.Manager.CreateFullscreenPlacement("menu");
            kit.Frames();
            Assert.Equal(new[] { "SdkReady", "PlacementReady 11" }, kit.Events);
            // Menu has two visuals (11 an image, 12 a video) shown in no fixed order, so the id is
            // read from the last event.
            for (int i = 0; i < 2; i++)
            {
                Assert.True(kit.Manager.ShowInterstitial(placement));
                kit.Frames();
                string id = kit.Events.Last().Split(' ')[1];
                Assert.Equal(new[] { "WillShowAd " + id, "DidShowAd " + id }, kit.Events.Skip(kit.Events.Count - 2));
                Assert.Equal(id, kit.Seen("/api/v2/campaigns/impression").Last().Form["placementIds[0]"]);
                if (id == "12")
                {
                    // The video case plays a file on disk, and the one playing VideoPlayer holds
                    // its path.
                    Assert.True(File.Exists(Object.FindObjectsOfType<VideoPlayer>().Single(v => v.isPlaying).url));
                    Assert.Single(kit.Seen("/seen/farm-days"));
                }
                else
                {
                    // The image follows the orientation. At 1920x1080 it is 1280 wide;
                    // SetResolution swaps to 1080x1920, the panel reacts to
                    // OnRectTransformDimensionsChange, and the width becomes 720.
                    Assert.Equal(Screen.width > Screen.height ? 1280 : 720, kit.Image().width);
                    Screen.SetResolution(Screen.height, Screen.width, true);
                    Assert.Equal(Screen.width > Screen.height ? 1280 : 720, kit.Image().width);
                    // Swapping the texture on rotation does not track the view again.
                    Assert.Single(kit.Seen("/seen/space-run"));
                }
                // Closing the panel lets the next round show again.
                kit.Tap("GPCVoid");
            }
            Assert.Contains("DidShowAd 11", kit.Events);
            Assert.Contains("DidShowAd 12", kit.Events);
        }
    }

    [Fact]
    public void TapsOpenTheStoreOrCloseAndThePanelGoes()
    {
        using (Kit kit = new Kit())
        {
            kit.ShowImage("menu");
            // With the default LinuxPlayer platform, the ad tap opens the itms-apps store page,
            // unlike the Android test below.
            kit.Tap("GPCAd");
            kit.AssertClicked(11, "100001");
            Assert.Matches("^/go/space-run\\?remote_click_id=gp", kit.Seen("/go/space-run").Single().Path);
            // After the tap no button is left, so the panel has been removed.
            Assert.Empty(Object.FindObjectsOfType<UnityEngine.UI.Button>());

            Assert.True(kit.Manager.ShowInterstitial(kit.Manager.CreateFullscreenPlacement("menu")));
            kit.Tap("GPCVoid");
            Assert.StartsWith("DidCloseAd", kit.Events.Last());
            Assert.Empty(Object.FindObjectsOfType<UnityEngine.UI.Button>());
            // The one click POST is the ad tap's, so closing through GPCVoid posts no click.
            Assert.Single(kit.Seen("/api/v2/campaigns/click"));
        }
    }

    [Fact]
    public void OnAndroidTheAdTapOpensTheAppLinkWithTheClickId()
    {
        using (Kit kit = new Kit())
        {
            kit.ShowImage("menu");
            // The platform changes only after the show, so only the tap sees Android. Kit.Dispose
            // clears the setting.
            System.Environment.SetEnvironmentVariable("UNITY_PLATFORM", "Android");
            kit.Tap("GPCAd");
            Assert.Matches(new Regex(@"\[OpenURL\] https://crosspromo.vendor.example/go/space-run\?remote_click_id=gp\w{32}"), kit.Log);
            Assert.DoesNotContain("itms-apps", kit.Log);
            // On Android the https app link replaces the store page, and the click is still posted
            // once.
            Assert.Single(kit.Seen("/api/v2/campaigns/click"));
        }
    }

    [Fact]
    public void NativesAnswerOnceEnoughAreReady()
    {
        using (Kit kit = new Kit())
        {
            // Natives asserts that the callback ran only once.
            var natives = kit.Natives("home", 2);
            Assert.Equal(2, natives.Count);
            // The stub texture reads the width from the PNG header, so this is the icon file's
            // real size.
            Assert.All(natives, n => Assert.Equal(128, n.icon.width));
            // Each native went out in its own impression request.
            Assert.Equal(2, kit.Seen("/api/v2/campaigns/impression").Count);
        }
    }

    [Fact]
    public void NativeClickTracksThatAppsPlacement()
    {
        using (Kit kit = new Kit())
        {
            GPCPlacement.AppInfos app = kit.Natives("home", 3).Single(n => n.title == "Jelly Jump");
            kit.Manager.HandleNativeClick(app);
            kit.Frames();
            // The click is tracked under 22, the placement of the chosen app.
            kit.AssertClicked(22, "100004");
        }
    }

    [Fact]
    public void SquareVideoInfosGiveTheLocalVideoAndItsClickTracks()
    {
        using (Kit kit = new Kit())
        {
            GPCPlacement placement = kit.Manager.CreateSquareVideoPlacement("level");
            // Seen before its video is in: after the refresh nothing is ready, and no infos come
            placement.SetSeen(true);
            Assert.Null(kit.Manager.GetSquareVideoInfos(placement));
            // The refresh triggered by the seen flag loads the video, so the placement then
            // becomes ready.
            kit.Frames();
            Assert.Equal("PlacementReady 31", kit.Events.Last());
            GPCPlacement.SquareInfos infos = kit.Manager.GetSquareVideoInfos(placement);
            kit.Frames();
            // Asking for the infos counts as showing: a frame later WillShowAd fires and an
            // impression for 31 is posted.
            Assert.Equal("WillShowAd 31", kit.Events.Last());
            Assert.True(File.Exists(infos.video));
            Assert.Equal("31", kit.Seen("/api/v2/campaigns/impression").Single().Form["placementIds[0]"]);

            kit.Manager.HandleVideoClick(infos);
            kit.Frames();
            kit.AssertClicked(31, "100006");
        }
    }

    [Fact]
    public void LogLevelFiltersTheKitsLines()
    {
        // The level is static and outlives a Kit; Kit.Dispose sets it back to SOME_EVENTS.
        GPCLogs.SetLevel(GPCLogs.LogLevel.NONE);
        using (Kit kit = new Kit(appId: 999))
        {
            Assert.DoesNotContain("Using iOs ID for this session", kit.Log);
            Assert.DoesNotContain("Could not load kit's config", kit.Log);
        }
        GPCLogs.SetLevel(GPCLogs.LogLevel.ALL_EVENTS);
        using (Kit kit = new Kit())
        {
            Assert.Contains("Checking cache...", kit.Log);
            GPCLogs.LogWarning("Low disk");
            Assert.Contains("[Warning] Low disk", kit.Log);
        }
    }
}
