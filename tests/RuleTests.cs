// The rules the jobs rest on: seen-flag rotation, impression retry, ParseConfig's layout check,
// GPCTools' device facts, and the error paths of starting a session and of showing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests
{
    [Fact]
    public void ShowInterstitialGoesThroughTheUnseenThenRefreshesTheSeenFlags()
    {
        using (Kit kit = new Kit())
        {
            GPCPlacement placement = kit.Manager.CreateFullscreenPlacement("menu");
            kit.Frames();
            // Menu has two visuals. The first two shows use the unseen ones, and the third finds
            // both seen and refreshes the flags, so the log line appears only when i is 2.
            for (int i = 0; i < 3; i++)
            {
                Assert.True(kit.Manager.ShowInterstitial(placement));
                kit.Tap("GPCVoid");
                Assert.Equal(i == 2, kit.Log.Contains("Refreshing all 'seen' flags for menu placements"));
            }
            // The first two shows are 11 and 12 in either order, so the ids are sorted before
            // comparing.
            Assert.Equal(new[] { "11", "12" }, kit.Events.Where(e => e.StartsWith("DidShowAd")).Take(2).Select(e => e.Split(' ')[1]).OrderBy(id => id));
        }
    }

    [Fact]
    public void FailedImpressionIdsGoAgainWithTheNextImpression()
    {
        using (Kit kit = new Kit())
        {
            GPCPlacement placement = kit.Manager.CreateFullscreenPlacement("menu");
            kit.Manager.CreateNativePlacement("home");
            kit.Frames();
            Kit.MapHostsTo(1);
            // Two natives go out as two batches, and both fail
            Assert.Equal(2, kit.Natives("home", 2).Count);
            Kit.MapHostsTo(Kit.Server.Port);
            Assert.True(kit.Manager.ShowInterstitial(placement));
            kit.Frames();
            // The interstitial's impression is the only one that reached the server: the shown id
            // comes first, and the two failed native ids follow.
            Dictionary<string, string> form = kit.Seen("/api/v2/campaigns/impression").Single().Form;
            Assert.Equal(kit.Events.Last().Split(' ')[1], form["placementIds[0]"]);
            // Both native ids start with "2" and are different, so the count is 2 only if both are
            // resent.
            Assert.Equal(2, new[] { form["placementIds[1]"], form["placementIds[2]"] }.Distinct().Count(id => id.StartsWith("2")));
        }
    }

    [Fact]
    public void AnInterstitialsEntryWithAnotherLayoutIsDropped()
    {
        using (Kit kit = new Kit())
        {
            // The "pause" entry is dropped from the config, so neither kind of placement can be
            // created from it.
            Assert.Null(kit.Manager.CreateFullscreenPlacement("pause"));
            Assert.Null(kit.Manager.CreateNativePlacement("pause"));
            Assert.Contains("Fullscreen placement pause doesn't exist", kit.Log);
        }
    }

    [Fact]
    public void CountryIsCutToTwoLettersAndTheGeneratedKeyHasItsForm()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        string lang = Environment.GetEnvironmentVariable("LANG");
        try
        {
            // With the invariant culture, GetCountry falls back to LANG. "de_DEU.UTF-8" gives
            // "DE", and "C.UTF-8", which has no country, gives "US".
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Environment.SetEnvironmentVariable("LANG", "de_DEU.UTF-8");
            Assert.Equal("DE", GPCTools.GetCountry());
            Environment.SetEnvironmentVariable("LANG", "C.UTF-8");
            Assert.Equal("US", GPCTools.GetCountry());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
            Environment.SetEnvironmentVariable("LANG", lang);
        }
        // This Kit only sets up a fresh folder and the "n/a" device id, without a session.
        using (Kit kit = new Kit(init: false))
        {
            Assert.Matches("^gp[a-zA-Z0-9]{32}$", GPCTools.GetUDID());
        }
    }

    [Fact]
    public void StartingASessionFailsWithItsLogLine()
    {
        using (Kit kit = new Kit(appId: 0))
        {
            Assert.Contains("You didn't specify any appID", kit.Log);
            // Every path starts with "/", so an empty list means no request at all.
            Assert.Empty(kit.Seen("/"));
            kit.Manager.Init(kit);
            // Init counts as called even when it failed for a missing appID, and no event follows.
            Assert.Contains("You already called GPCManager.Init!", kit.Log);
            Assert.Empty(kit.Events);
        }
        using (Kit kit = new Kit(appId: 999))
        {
            Assert.Contains("Could not load kit's config", kit.Log);
            Assert.Empty(kit.Events);
            // Without a config and with an empty cache, no SdkReady comes and the manager stays
            // not ready.
            Assert.False(kit.Manager.IsReady());
        }
    }

    [Fact]
    public void ShowInterstitialAnswersFalseWithItsLogLine()
    {
        using (Kit kit = new Kit(init: false))
        {
            // In a fresh folder there is no cache, so SdkReady waits for the fetch and placements
            // are refused until frames run.
            kit.Manager.Init(kit);
            Assert.Null(kit.Manager.CreateFullscreenPlacement("menu"));
            Assert.Contains("Please wait for delegate.SdkReady() before creating placements", kit.Log);
            Assert.False(kit.Manager.ShowInterstitial(null));
            Assert.Contains("Invalid placement", kit.Log);
            kit.Frames();

            GPCPlacement menu = kit.Manager.CreateFullscreenPlacement("menu");
            // No frame has run since creation, so the menu's media has not loaded yet.
            Assert.False(kit.Manager.ShowInterstitial(menu));
            Assert.Contains("Cannot show placement menu : no visual is ready", kit.Log);
            menu.SetSeen(true);
            Assert.False(kit.Manager.ShowInterstitial(menu));
            // ShowInterstitial looks only among fullscreen placements, so a native one is unknown
            // to it.
            Assert.False(kit.Manager.ShowInterstitial(kit.Manager.CreateNativePlacement("home")));
            Assert.Contains("Cannot show : unknown placement 'home'", kit.Log);
            kit.Frames();
            Environment.SetEnvironmentVariable("UNITY_INTERNET", "NotReachable");
            // The reachability check runs only after the media is ready, and it refuses the show
            // before any WillShowAd.
            Assert.False(kit.Manager.ShowInterstitial(kit.Manager.CreateFullscreenPlacement("menu")));
            Assert.Contains("Without Internet, an interstitial click would lead nowhere : cancel show", kit.Log);
            Assert.DoesNotContain(kit.Events, e => e.StartsWith("WillShowAd"));
        }
    }
}
