// Plays the host as example/ does: a GameObject with GPCManager, Init with a delegate that records
// the events, frames run by the Unity stand-in's loop, against the promotion-server stand-in on a
// free port. Each Kit is a fresh device (its own persistent-data folder) unless given one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Kit : IDisposable, GPCManager.GPCDelegate
{
    public static readonly PromoServer Server = PromoServer.Start(0, Path.Combine(FindRoot(), "stubs", "PromoServer", "data"));
    private static readonly TextWriter stdout = Console.Out;

    public readonly List<string> Events = new List<string>();
    public readonly GPCManager Manager;
    private readonly StringWriter log = new StringWriter();
    private readonly int mark;

    public Kit(int appId = 1234, bool init = true, string folder = null)
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder ?? NewFolder());
        Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", "n/a");
        MapHostsTo(Server.Port);
        Console.SetOut(log);
        lock (Server.Requests)
        {
            mark = Server.Requests.Count;
        }
        Manager = new GameObject("GPCKit").AddComponent<GPCManager>();
        Manager.appleAppID = appId;
        Manager.prodURL = true;
        if (init)
        {
            Manager.Init(this);
            Frames();
        }
    }

    public static string NewFolder()
    {
        return Directory.CreateTempSubdirectory("gpckit").FullName;
    }

    public static void MapHostsTo(int port)
    {
        Environment.SetEnvironmentVariable("UNITY_HOST_MAP",
            "crosspromo.vendor.example=127.0.0.1:" + port + ",preprod-crosspromo.vendor.example=127.0.0.1:" + port);
    }

    private static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "GPCKit.slnx")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        return dir;
    }

    public string Log { get { return log.ToString(); } }

    public void Frames()
    {
        Assert.True(EngineLoop.Run(10), "frames still pending");
    }

    // The requests the server got for this path since this Kit started
    public List<PromoServer.Request> Seen(string path)
    {
        lock (Server.Requests)
        {
            return Server.Requests.Skip(mark).Where(r => r.Path.StartsWith(path)).ToList();
        }
    }

    // Creates the placement of that name, lets its media load and shows it until the image one is up
    public GPCPlacement ShowImage(string name)
    {
        GPCPlacement placement = Manager.CreateFullscreenPlacement(name);
        Frames();
        Assert.True(Manager.ShowInterstitial(placement));
        if (Image() == null)
        {
            Tap("GPCVoid");
            Assert.True(Manager.ShowInterstitial(placement));
        }
        Frames();
        return placement;
    }

    public Texture Image()
    {
        return UnityEngine.Object.FindObjectsOfType<RawImage>().SingleOrDefault()?.texture;
    }

    // The player's tap on the open panel: GPCAd is the ad, GPCVoid the rest of the screen
    public void Tap(string button)
    {
        UnityEngine.Object.FindObjectsOfType<Button>().Single(b => b.gameObject.name == button).onClick.Invoke();
        Frames();
    }

    public List<GPCPlacement.AppInfos> Natives(string name, int count)
    {
        List<GPCPlacement.AppInfos> answer = null;
        Manager.GetNativeInfos(Manager.CreateNativePlacement(name), count, (asked, infos) => { Assert.Null(answer); answer = infos; });
        Frames();
        return answer;
    }

    // A tap on the ad of that placement: the event, the store page of its app, the click POST
    public void AssertClicked(int id, string storeId)
    {
        Assert.Equal("DidClickOnAd " + id, Events.Last());
        Assert.Contains("[OpenURL] itms-apps://itunes.apple.com/app/id" + storeId, Log);
        Assert.Equal(id.ToString(), Seen("/api/v2/campaigns/click").Single().Form["placementId"]);
    }

    public void SdkReady() { Events.Add("SdkReady"); }
    public void PlacementReady(GPCPlacement placement) { Events.Add("PlacementReady " + placement.GetID()); }
    public void WillShowAd(GPCPlacement placement) { Events.Add("WillShowAd " + placement.GetID()); }
    public void DidShowAd(GPCPlacement placement) { Events.Add("DidShowAd " + placement.GetID()); }
    public void DidClickOnAd(GPCPlacement placement) { Events.Add("DidClickOnAd " + placement.GetID()); }
    public void DidCloseAd(GPCPlacement placement) { Events.Add("DidCloseAd " + placement.GetID()); }

    public void Dispose()
    {
        foreach (GameObject gameObject in UnityEngine.Object.FindObjectsOfType<GameObject>())
        {
            UnityEngine.Object.Destroy(gameObject);
        }
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
        Environment.SetEnvironmentVariable("UNITY_INTERNET", null);
        Screen.SetResolution(1920, 1080, true);
        GPCLogs.SetLevel(GPCLogs.LogLevel.SOME_EVENTS);
        Console.SetOut(stdout);
    }
}
