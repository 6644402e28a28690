/*
 * Loads the promotion config from a remote placements endpoint and turns it into GPCPlacement
 * objects for the GPCManager on the same GameObject. SetAppID stores the id and, only when it is
 * positive, starts the LoadConfig coroutine. That coroutine posts the common device form to the
 * production or preproduction URL, chosen by the manager's prodURL flag. A successful JSON answer
 * is read into the serializable structs below, converted by ParseConfig, written to the manager's
 * cache and handed over; network errors, HTTP errors or success=false go to HandleLoadingFailed
 * instead. ParseConfig can also be called with fromCache set, and then only its log messages
 * differ.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

internal class GPCDownloader: MonoBehaviour {
    // ---------------------------------------- VARS

    private static readonly string URL_BASE = "https://crosspromo.vendor.example/api/v2";
    private static readonly string URL_BASE_PREPROD = "https://preprod-crosspromo.vendor.example/api/v2";
    /// <summary>
    /// The id is kept even when it is invalid, so GetAppID can return 0 or a negative value after a
    /// rejected call, and every request body sends it as it is.
    /// </summary>
    private int appID;

    // ---------------------------------------- INITIALIZATION

    internal void SetAppID(int appID) {
        this.appID = appID;
        // An id of zero or below stops initialization here: no config request is made, so the
        // manager receives neither a success nor a failure callback from this class.
        if(appID <= 0) {
            GPCLogs.LogError("You didn't specify any appID for this platform (or used 0), gpckit won't initialize");
            return;
        }
        // The coroutine is started by name, so this string must match the method name exactly; if
        // LoadConfig were renamed without updating it, the coroutine would not start.
        StartCoroutine("LoadConfig");
    }

    internal int GetAppID() {
        return appID;
    }

    // ---------------------------------------- LOADING CONFIG

    private IEnumerator LoadConfig() {
        string url = URL_BASE + "/campaigns/placements";
        // GPCManager must sit on the same GameObject; when its prodURL is false, the preproduction
        // base replaces the production one and the path stays the same.
        if (!this.gameObject.GetComponent<GPCManager>().prodURL) {
            url = URL_BASE_PREPROD + "/campaigns/placements";
        }
        WWWForm form = GetCommonWWWBody();

        UnityWebRequest www = UnityWebRequest.Post(url, form);
        www.chunkedTransfer = false;
        // Yielding here suspends the coroutine until the response arrives, so the checks below run
        // on a completed request.
        yield return www.SendWebRequest();

        // isNetworkError covers failures to reach the server and isHttpError covers error status
        // codes; either one skips parsing entirely.
        if(www.isNetworkError || www.isHttpError) {
            GPCLogs.LogError("Error " + www.responseCode + " : " + www.error);
            this.gameObject.GetComponent<GPCManager>().HandleLoadingFailed();
        } else {
            string configContent = www.downloadHandler.text;
            // JsonUtility maps JSON keys onto field names, so the names in ConfigBody and in the
            // structs below must match the server's keys exactly.
            var config = JsonUtility.FromJson<ConfigBody>(configContent);
            GPCLogs.Log(configContent, GPCLogs.LogLevel.ALL_EVENTS);
            // A response that succeeds over HTTP can still report success false in its body, and
            // that case is handled the same way as a network failure.
            if(config.success) {
                ParseDownloadedConfig(config.results);
            } else {
                GPCLogs.LogError("Could not load kit's config");
                this.gameObject.GetComponent<GPCManager>().HandleLoadingFailed();
            }
        }
        // Runs after both branches, releasing the request's native resources once the response has
        // been used.
        www.Dispose();
    }

    // A structure matching the expected answer from the config URL

    [System.Serializable]
    public struct ConfigBody {
        public bool success;
        public MyConfig results;
    }

    /// <summary>
    /// Builds the five fields the API expects to identify the device; GetCommonBody returns the
    /// same fields as a dictionary, so a field added to one should also be added to the other.
    /// </summary>
    internal WWWForm GetCommonWWWBody() {
        GPCLogs.Log("Preparing WWW request with infos : udid=" + GPCTools.GetUDID() + ", appId=" + this.appID +
                    ", device=" + (GPCTools.IsTablet() ? "tablet" : "phone") + ", lang=" + GPCTools.GetLanguage() +
                    ", country=" + GPCTools.GetCountry(), GPCLogs.LogLevel.ALL_EVENTS);
        WWWForm form = new WWWForm();
        form.AddField("udid", GPCTools.GetUDID());
        // Concatenating with an empty string turns the integer id into its decimal text, so 42
        // becomes "42".
        form.AddField("appId", "" + this.appID);
        form.AddField("device", (GPCTools.IsTablet() ? "tablet" : "phone"));
        form.AddField("lang", GPCTools.GetLanguage());
        form.AddField("country", GPCTools.GetCountry());
        return form;
    }

    // Sometimes, we need the same body but in form of a dictionary (because the API does not accept a regular form)

    internal Dictionary<string, string> GetCommonBody() {
        GPCLogs.Log("Preparing common request with infos : udid=" + GPCTools.GetUDID() + ", appId=" + this.appID +
                    ", device=" + (GPCTools.IsTablet() ? "tablet" : "phone") + ", lang=" + GPCTools.GetLanguage() +
                    ", country=" + GPCTools.GetCountry(), GPCLogs.LogLevel.ALL_EVENTS);
        Dictionary<string, string> body = new Dictionary<string, string>();
        body.Add("udid", GPCTools.GetUDID());
        body.Add("appId", "" + this.appID);
        body.Add("device", (GPCTools.IsTablet() ? "tablet" : "phone"));
        body.Add("lang", GPCTools.GetLanguage());
        body.Add("country", GPCTools.GetCountry());
        return body;
    }

    // ---------------------------------------- PARSING CONFIG

    private void ParseDownloadedConfig(MyConfig config) {
        // Parsing comes first because ParseConfig also registers the tracking URLs; only then is
        // the raw config cached, the placements handed to the manager with true as the second
        // argument, and loading reported as finished.
        List<GPCPlacement> placements = ParseConfig(config, false);
        GPCManager manager = this.gameObject.GetComponent<GPCManager>();
        manager.WriteConfigToCache(config);
        manager.SetLoadedPlacements(placements, true);
        manager.HandleLoadingEnd();
    }

    /// <summary>
    /// Flattens the three campaign arrays into one list, where each placement of each campaign
    /// becomes a GPCPlacement carrying its campaign's app data. For example, one interstitial
    /// campaign with three placements, one of which has a layout that is not an interstitial,
    /// yields two placements and a logged count of 2.
    /// </summary>
    internal List<GPCPlacement> ParseConfig(MyConfig config, bool fromCache) {
        GPCManager manager = this.gameObject.GetComponent<GPCManager>();
        // Called on every parse, cached ones included, so the manager has the tracking links
        // before any placement is built.
        manager.AddTrackingURLs(config.link_impression, config.link_click);
        List<GPCPlacement> placements = new List<GPCPlacement>();
        int count;

        // INTERSTITIALS

        count = 0;
        for (int i = 0; i < config.interstitials.Length; i++) {
            Interstitial interstitial = config.interstitials[i];
            for (int j = 0; j < interstitial.placements.Length; j++) {
                InterstitialPlacement p = interstitial.placements[j];
                // A placement counts as video only when url_video is non-null and non-empty; an
                // empty string falls back to the portrait and landscape images.
                bool isVideo = (p.media.url_video != null && !p.media.url_video.Equals(string.Empty));
                GPCPlacement.GPCPlacementType placementType = GPCPlacement.GetTypeFromString(p.layout);
                // Placements whose layout string does not map to INTERSTITIAL are dropped and left
                // out of the count.
                if(placementType != GPCPlacement.GPCPlacementType.INTERSTITIAL)
                    continue;
                GPCPlacement myPlacement = new GPCPlacement(p.id, placementType, p.type);
                myPlacement.setAppData(interstitial);
                if (isVideo) {
                    myPlacement.SetMedia(p.media.url_video);
                } else {
                    myPlacement.SetMedia(p.media.url_portrait, p.media.url_landscape);
                }
                placements.Add(myPlacement);
                count++;
            }
        }
        // The log level differs between cached and fresh loads, while the count is computed the
        // same way.
        if(fromCache)
            GPCLogs.Log("Loaded " + count + " interstitial placements from cache", GPCLogs.LogLevel.ALL_EVENTS);
        else
            GPCLogs.Log("Found " + count + " interstitial placements", GPCLogs.LogLevel.SOME_EVENTS);

        // NATIVES

        count = 0;
        for (int i = 0; i < config.natives.Length; i++) {
            Native native = config.natives[i];
            for (int j = 0; j < native.placements.Length; j++) {
                NativePlacement p = native.placements[j];
                // Native placements get no media, only their campaign data, and their layout is
                // not checked.
                GPCPlacement myPlacement = new GPCPlacement(p.id, GPCPlacement.GPCPlacementType.NATIVE, p.type);
                myPlacement.setAppData(native);
                placements.Add(myPlacement);
                count++;
            }
        }
        if(fromCache)
            GPCLogs.Log("Loaded " + count + " native placements from cache", GPCLogs.LogLevel.SOME_EVENTS);
        else
            GPCLogs.Log("Found " + count + " native placements", GPCLogs.LogLevel.FEW_EVENTS);

        // SQUARE VIDEOS
        count = 0;
        for (int i = 0; i < config.square_videos.Length; i++) {
            Square square = config.square_videos[i];
            for(int j = 0; j < square.placements.Length; j++) {
                // Square campaigns reuse the interstitial placement shape, but the layout field is
                // ignored and the type is fixed to SQUARE.
                InterstitialPlacement p = square.placements[j];
                GPCPlacement myPlacement = new GPCPlacement(p.id, GPCPlacement.GPCPlacementType.SQUARE, p.type);
                myPlacement.setAppData(square);
                // Squares are always given the video URL, without the non-empty check used for
                // interstitials.
                myPlacement.SetMedia(p.media.url_video);
                placements.Add(myPlacement);
                count++;
            }
        }
        if(fromCache)
            GPCLogs.Log("Loaded " + count + " square placements from cache", GPCLogs.LogLevel.ALL_EVENTS);
        else
            GPCLogs.Log("Found " + count + " square placements", GPCLogs.LogLevel.SOME_EVENTS);

        return placements;
    }


    /// <summary>
    /// Mirrors the results object of the config answer; ParseConfig walks its three arrays in the
    /// order interstitials, natives, squares.
    /// </summary>
    [System.Serializable]
    public struct MyConfig {
        public string link_click;
        public string link_redirect;
        public string link_impression;
        public Square[] square_videos;
        public Native[] natives;
        public Interstitial[] interstitials;
    }

    [System.Serializable]
    public struct Interstitial {
        public string title;
        public string link;
        public string impression_link;
        public string icon;
        public string storeId;
        public string developer;
        public string version;
        public float rating;
        public int ratingCount;
        public string description;
        public InterstitialPlacement[] placements;
    }

    [System.Serializable]
    public struct Native {
        public string title;
        public string link;
        public string impression_link;
        public string icon;
        public string storeId;
        public string developer;
        public string version;
        public float rating;
        public int ratingCount;
        public string description;
        public NativePlacement[] placements;
    }

    [System.Serializable]
    public struct Square {
        public string title;
        public string link;
        public string impression_link;
        public string icon;
        public string call_to_action;
        public string video_title;
        public string video_app_name;
        public int urgent;
        
        public string storeId;
        public string developer;
        public string version;
        public float rating;

        public int ratingCount;

        public string description;
        public InterstitialPlacement[] placements;
    }

    /// <summary>
    /// Shared by interstitial and square campaigns; media holds either a video URL or portrait and
    /// landscape image URLs.
    /// </summary>
    [System.Serializable]
    public struct InterstitialPlacement {
        public int id;
        public string type;
        public string layout;
        public InterstitialMedia media;
    }

    /// <summary>
    /// Natives carry only an id and a type, with no layout or media.
    /// </summary>
    [System.Serializable]
    public struct NativePlacement {
        public string type;
        public int id;
    }

    [System.Serializable]
    public struct InterstitialMedia {
        public string url_portrait;
        public string url_landscape;
        public string url_video;
    }
}
