// The host's part, which Unity and a game's own script play in a real game: makes the GameObject
// with GPCManager, sets its fields, calls Init, runs the frames, and turns each line of standard
// input into one of the game's calls or the player's taps (README lists them).
// Arguments: APPLE_APP_ID ANDROID_APP_ID [preprod]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;

/// <summary>
/// Receives the kit's callbacks as the delegate handed to Init, and prints each one as a line of
/// its own.
/// </summary>
public class Example : GPCManager.GPCDelegate
{
    public void SdkReady() { Console.WriteLine("SdkReady"); }
    public void PlacementReady(GPCPlacement placement) { Print("PlacementReady", placement); }
    public void WillShowAd(GPCPlacement placement) { Print("WillShowAd", placement); }
    public void DidShowAd(GPCPlacement placement) { Print("DidShowAd", placement); }
    public void DidClickOnAd(GPCPlacement placement) { Print("DidClickOnAd", placement); }
    public void DidCloseAd(GPCPlacement placement) { Print("DidCloseAd", placement); }

    /// <summary>
    /// Prints the event, then the placement's name and id, as in "DidShowAd main #3", or "null"
    /// when the kit passes no placement.
    /// </summary>
    private static void Print(string what, GPCPlacement placement)
    {
        Console.WriteLine(what + " " + (placement == null ? "null" : placement.GetName() + " #" + placement.GetID()));
    }

    // What the open panel on top (the last one shown) shows: its image's size or its video file
    private static void PrintPanel()
    {
        // Objects are listed in the order they were made, and a destroyed panel drops out of that
        // list, so the last "GPCAd" found belongs to the panel on top.
        GameObject ad = Object.FindObjectsOfType<GameObject>().LastOrDefault(o => o.name == "GPCAd");
        RawImage image = ad?.GetComponent<RawImage>();
        VideoPlayer video = ad?.GetComponent<VideoPlayer>();
        Console.WriteLine(image != null ? "panel: image " + image.texture.width + "x" + image.texture.height
            : video != null ? "panel: video " + video.url : "panel: none");
    }

    public static void Main(string[] args)
    {
        GameObject gameObject = new GameObject("GPCKit");
        GPCManager manager = gameObject.AddComponent<GPCManager>();
        // int.Parse throws on a missing or non-numeric id, so the program ends before Init is
        // called.
        manager.appleAppID = int.Parse(args[0]);
        manager.androidAppID = int.Parse(args[1]);
        // Only an exact third word "preprod" turns the production URL off; with two arguments, or
        // any other third word, prodURL stays true.
        manager.prodURL = !(args.Length > 2 && args[2] == "preprod");
        manager.Init(new Example());
        EngineLoop.Run(5);

        // Keys join the kind and the name, as in "fullscreen main" or "square main", so one name
        // can hold both kinds; creating the same kind and name again replaces the stored
        // placement.
        Dictionary<string, GPCPlacement> placements = new Dictionary<string, GPCPlacement>();
        // Holds the list from the latest GetNativeInfos callback; native-click counts into it from
        // 1.
        List<GPCPlacement.AppInfos> natives = new List<GPCPlacement.AppInfos>();
        // Keeps the last non-null square infos, so square-click still has a target after a lookup
        // that found none.
        GPCPlacement.SquareInfos square = null;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so repeated spaces don't shift the words, and a blank
            // line is skipped before anything is echoed.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            Console.WriteLine("> " + line.Trim());
            // A command with no second word gets the empty name.
            string name = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "fullscreen":
                    placements["fullscreen " + name] = manager.CreateFullscreenPlacement(name);
                    break;
                case "show":
                    // An unknown name makes GetValueOrDefault give null, which goes to
                    // ShowInterstitial as it is.
                    Console.WriteLine("ShowInterstitial: " + manager.ShowInterstitial(placements.GetValueOrDefault("fullscreen " + name)));
                    PrintPanel();
                    break;
                case "tap": // on the panel on top
                    // "tap ad" presses the ad's own button; any other word, or none, presses the
                    // "GPCVoid" button behind it.
                    Button button = Object.FindObjectsOfType<Button>().LastOrDefault(b => b.gameObject.name == (name == "ad" ? "GPCAd" : "GPCVoid"));
                    if (button == null)
                    {
                        Console.WriteLine("no panel is open");
                        break;
                    }
                    button.onClick.Invoke();
                    PrintPanel();
                    break;
                case "rotate":
                    // Swapping width and height, so 1080x1920 becomes 1920x1080, stands for
                    // turning the device.
                    Screen.SetResolution(Screen.height, Screen.width, true);
                    Console.WriteLine("screen " + Screen.width + "x" + Screen.height);
                    PrintPanel();
                    break;
                case "natives":
                    GPCPlacement native = manager.CreateNativePlacement(name);
                    // words[2] is the count asked for, and parsing it throws when it is missing.
                    manager.GetNativeInfos(native, int.Parse(words[2]), delegate (GPCPlacement asked, List<GPCPlacement.AppInfos> infos)
                    {
                        natives = infos;
                        Console.WriteLine("natives for " + asked.GetName() + ":");
                        for (int i = 0; i < infos.Count; i++)
                        {
                            Console.WriteLine("  " + (i + 1) + ". " + infos[i].title + " (store " + infos[i].storeId + ") icon " + infos[i].icon.width + "x" + infos[i].icon.height);
                        }
                    });
                    break;
                case "native-click":
                    // "native-click 2" takes natives[1], the second entry of the last list
                    // printed.
                    manager.HandleNativeClick(natives[int.Parse(name) - 1]);
                    break;
                case "square":
                    placements["square " + name] = manager.CreateSquareVideoPlacement(name);
                    break;
                case "square-infos":
                    GPCPlacement.SquareInfos infos = manager.GetSquareVideoInfos(placements.GetValueOrDefault("square " + name));
                    square = infos ?? square;
                    Console.WriteLine(infos == null ? "no square video" : "square video: " + infos.title + ", file " + infos.video);
                    break;
                case "square-click":
                    manager.HandleVideoClick(square);
                    break;
                case "ready":
                    Console.WriteLine("IsReady: " + manager.IsReady());
                    break;
                case "log":
                    // The name must spell a LogLevel member exactly, or Enum.Parse throws.
                    GPCLogs.SetLevel((GPCLogs.LogLevel)Enum.Parse(typeof(GPCLogs.LogLevel), name));
                    break;
                case "wait":
                    // Seconds are read with a dot as the decimal sign whatever the locale, as in
                    // "wait 1.5"; continue skips the run that follows every other command.
                    EngineLoop.Run(double.Parse(name, CultureInfo.InvariantCulture), false);
                    continue;
                case "quit":
                    return;
                default:
                    Console.WriteLine("unknown command " + words[0]);
                    break;
            }
            // Lets the engine loop run after each command, so coroutines it started can move on
            // before the next line is read.
            EngineLoop.Run(3);
        }
    }
}
