/*
 * Runs one cross-promotion session. Init attaches the downloader, image downloader, tracker, store
 * handler and displayer to this GameObject, restores placements from the cached config and starts
 * in LOADING state. The downloader then calls back into the internal Handle* and
 * SetLoadedPlacements methods, which sort placements into native, fullscreen and square lists.
 * Public Create* calls start loading resources for every placement sharing a name. Show/Get calls
 * pick a ready, unseen one from that same-name pool at random, report impressions through the
 * tracker and forward lifecycle events to the caller's delegate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GPCManager : MonoBehaviour
{
    /// <summary>
    /// Only one of these IDs is used per session: Init passes androidAppID to the downloader when
    /// GPCTools.IsAndroid() is true, and appleAppID otherwise.
    /// </summary>
    public int androidAppID;
    public int appleAppID;
    public bool prodURL;

    private GPCDownloader downloader;
    private GPCImageDownloader imageDownloader;
    private GPCTracker tracker;
    private GPCDisplayer displayer;
    private GPCCache cache;

    /// <summary>
    /// Every call site checks the stored delegate for null, so passing null to Init just turns all
    /// of these callbacks off. PlacementReady is only registered for fullscreen and square
    /// placements.
    /// </summary>
    public interface GPCDelegate
    {
        void SdkReady();
        void PlacementReady(GPCPlacement placement); // Placement is ready to be displayed
        void WillShowAd(GPCPlacement placement);
        void DidShowAd(GPCPlacement placement);
        void DidClickOnAd(GPCPlacement placement);
        void DidCloseAd(GPCPlacement placement);
    }
    private GPCDelegate gpcdelegate;

    private AppstoreHandler appstoreHandler;

    /// <summary>
    /// Several placements can share one name. The Show/Get methods treat all placements with the
    /// requested name as one rotation pool. SetLoadedPlacements replaces these lists wholesale
    /// rather than merging into them.
    /// </summary>
    private List<GPCPlacement> nativePlacements;
    private List<GPCPlacement> fullscreenPlacements;
    private List<GPCPlacement> squarePlacements;

    /// <summary>
    /// The order of the values matters: the code compares states with &lt; and &gt;=. IsReady
    /// accepts both READY_CACHE and READY, while NONE and LOADING make every public call refuse.
    /// </summary>
    private enum SDK_STATE
    {
        NONE, LOADING, READY_CACHE, READY
    }
    private SDK_STATE state = SDK_STATE.NONE;
    /// <summary>
    /// Set from Init when the cache restored fully and SdkReady was already sent there.
    /// HandleLoadingEnd and HandleLoadingFailed read it to avoid signalling again.
    /// </summary>
    private bool readySent = false;

    /// <summary>
    /// A single slot for one waiting GetNativeInfos request, so a later waiting request overwrites
    /// an earlier one. pendingNativeCount starts at the number already ready and rises as pending
    /// placements finish, until it equals pendingNativeAskedCount.
    /// </summary>
    private HandleNativesInfos pendingNativeCallback;
    private GPCPlacement pendingNativePlacement;
    private int pendingNativeAskedCount;
    private int pendingNativeCount;

    /// <summary>
    /// The first argument is the placement the caller asked with, not one of the chosen placements.
    /// </summary>
    public delegate void HandleNativesInfos(GPCPlacement askedPlacement, List<GPCPlacement.AppInfos> appInfos);

    //-------------------------------------------------PUBLIC-----------------------------------------------------------------------//
    //-------------------------------------------------------------------------------------------------------------------------------//

    public void Init(GPCDelegate userDelegate)
    {
        // Init may run only once. A second call logs an error and leaves all state as it is.
        if (state != SDK_STATE.NONE)
        {
            GPCLogs.LogError("You already called GPCManager.Init!");
            return;
        }

        // LOADING is set before the cache load so that LoadPlacementsFromCache can raise it to
        // READY_CACHE.
        state = SDK_STATE.LOADING;
        // The lists start empty so that lookups never meet null before any config is loaded.
        nativePlacements = new List<GPCPlacement>();
        fullscreenPlacements = new List<GPCPlacement>();
        squarePlacements = new List<GPCPlacement>();
        cache = new GPCCache();

        gpcdelegate = userDelegate;
        // The components must exist before the cache load below, because LoadPlacementsFromCache
        // parses the config through downloader.
        downloader = gameObject.AddComponent<GPCDownloader>();
        imageDownloader = gameObject.AddComponent<GPCImageDownloader>();
        tracker = gameObject.AddComponent<GPCTracker>();
        appstoreHandler = gameObject.AddComponent<AppstoreHandler>();
        displayer = gameObject.AddComponent<GPCDisplayer>();

        // Cache
        readySent = LoadPlacementsFromCache();

        GPCLogs.Log("Using " + (GPCTools.IsAndroid() ? "Android" : "iOs") + " ID for this session", GPCLogs.LogLevel.FEW_EVENTS);
        downloader.SetAppID(GPCTools.IsAndroid() ? androidAppID : appleAppID);
        // SdkReady is sent synchronously here only when every cached placement restored. Otherwise
        // the caller waits for the downloader to reach HandleLoadingEnd or HandleLoadingFailed.
        if (readySent && gpcdelegate != null)
        {
            gpcdelegate.SdkReady();
        }
    }
    
    //-------------------------------------------------INTERNAL USE--------------------------------------------------------------//
    //---------------------------------------------------------------------------------------------------------------------------//

    internal bool LoadPlacementsFromCache()
    {
        GPCLogs.Log("Checking cache...", GPCLogs.LogLevel.ALL_EVENTS);
        // When nothing is stored, GPCCache returns a fresh MyConfig whose arrays are null, which
        // the next check catches.
        GPCDownloader.MyConfig loadedConfig = cache.LoadPreviousConfig();

        if (loadedConfig.natives == null || loadedConfig.interstitials == null)
        {
            GPCLogs.Log("No cache found", GPCLogs.LogLevel.ALL_EVENTS);
            return false;
        }

        // The cache counts as missing only when both arrays are empty. For example, 0 natives and
        // 3 interstitials still load.
        if (loadedConfig.natives.Length <= 0 && loadedConfig.interstitials.Length <= 0) // no cache
        {
            GPCLogs.Log("No cache found", GPCLogs.LogLevel.ALL_EVENTS);
            return false;
        }

        GPCLogs.Log("Found previous JSON, loading it", GPCLogs.LogLevel.ALL_EVENTS);
        bool ok = true;
        List<GPCPlacement> loadedPlacements = downloader.ParseConfig(loadedConfig, true);
        for (int i = 0; i < loadedPlacements.Count; i++)
        {
            // The &= keeps the loop going after a failure, so every placement attempts its
            // restore. The result is true only if all of them succeed.
            ok &= loadedPlacements[i].LoadFromCache();
        }
        // The placements are installed even when some failed to restore. Passing false bypasses
        // the READY_CACHE guard in SetLoadedPlacements.
        SetLoadedPlacements(loadedPlacements, false); 

        // When any restore failed, state stays LOADING, so public calls keep refusing until the
        // server load ends.
        if (state < SDK_STATE.READY_CACHE && ok) // Avoiding issue if the server was faster & already sent READY, we dont wanna go back
        {
            state = SDK_STATE.READY_CACHE;
        }
        return ok;
    }

    internal void WriteConfigToCache(GPCDownloader.MyConfig loadedConfig)
    {
        // Replaces the previously stored config. GPCCache saves PlayerPrefs at once, so the next
        // session's Init can read it.
        cache.WriteCurrentConfig(loadedConfig);
        GPCLogs.Log("Loaded JSON put in cache", GPCLogs.LogLevel.ALL_EVENTS);
    }

    internal void SetLoadedPlacements(List<GPCPlacement> loadedPlacements, bool fromServer)
    {
        // Once the cached placements are in use (READY_CACHE), placements parsed from the server
        // are dropped here, and the lists keep their cached contents.
        if(fromServer && state == SDK_STATE.READY_CACHE)
        {
            return;
        }
        // New lists are filled and then assigned, so nothing from the previous load survives.
        List<GPCPlacement> natives = new List<GPCPlacement>();
        List<GPCPlacement> fullscreens = new List<GPCPlacement>();
        List<GPCPlacement> squares = new List<GPCPlacement>();

        for (int i = 0; i < loadedPlacements.Count; i++)
        {
            GPCPlacement placement = loadedPlacements[i];
            if (placement.GetPlacementType() == GPCPlacement.GPCPlacementType.NATIVE)
            {
                natives.Add(placement);
            }
            else if (placement.GetPlacementType() == GPCPlacement.GPCPlacementType.SQUARE)
            {
                squares.Add(placement);
            }
            else
            {
                // Any type other than NATIVE or SQUARE is treated as fullscreen.
                fullscreens.Add(placement);
            }
        }

        nativePlacements = natives;
        fullscreenPlacements = fullscreens;
        squarePlacements = squares;
    }

    internal void AddTrackingURLs(string impressionURL, string clickURL)
    {
        // The tracker uses these URLs for every later TrackImpression and TrackClick call.
        tracker.SetURLs(impressionURL, clickURL);
    }

    internal void HandleLoadingFailed()
    {
        // Start displaying cache
        if (!readySent && state == SDK_STATE.READY_CACHE)
        {
            if (gpcdelegate != null)
            {
                gpcdelegate.SdkReady();
            }
        }
    }

    internal void HandleLoadingEnd()
    {
        // Moves to READY unconditionally, including from READY_CACHE.
        state = SDK_STATE.READY;

        if (!readySent)
        {
            if (gpcdelegate != null)
            {
                gpcdelegate.SdkReady();
            }
        }
        
    }

    internal void HandleClickedAd(GPCPlacement placement)
    {
        // The delegate hears about the click before the store opens. The click is tracked only
        // when GoToStore reports success.
        if (gpcdelegate != null)
        {
            gpcdelegate.DidClickOnAd(placement);
        }

        if (GoToStore(placement))
        {
            tracker.TrackClick(placement);
        }
    }

    public void HandleNativeClick(GPCPlacement.AppInfos appInfos)
    {
        // Looks the clicked app up in the native list only, so the lookup matches against native
        // placements alone.
        GPCPlacement placement = GPCTools.FindPlacementsByInfos(nativePlacements, appInfos);
        if (gpcdelegate != null)
        {
            gpcdelegate.DidClickOnAd(placement);
        }

        if (GoToStore(placement))
        {
            tracker.TrackClick(placement);
        }

    }

    public void HandleVideoClick(GPCPlacement.SquareInfos appInfos)
    {
        // Same click flow as for natives, but the lookup runs against the square video list.
        GPCPlacement placement = GPCTools.FindPlacementsByInfos(squarePlacements, appInfos);
        if (gpcdelegate != null)
        {
            gpcdelegate.DidClickOnAd(placement);
        }

        if (GoToStore(placement))
        {
            tracker.TrackClick(placement);
        }

    }

    internal void HandleClosedAd(GPCPlacement placement)
    {
        if (gpcdelegate != null)
        {
            gpcdelegate.DidCloseAd(placement);
        }
    }

    public GPCPlacement CreateFullscreenPlacement(string name)
    {
        if (state == SDK_STATE.NONE)
        {
            GPCLogs.LogError("You have to call GPCManager.init before anything else");
            return null;
        }

        if (state == SDK_STATE.LOADING)
        {
            GPCLogs.LogError("Please wait for delegate.SdkReady() before creating placements");
            return null;
        }

        GPCPlacement result = null;
        // This local shadows the field. It makes sure PlacementReady is registered on the first
        // same-name match only, so the caller gets one ready event per name.
        bool readySent = false;
        for (int i = 0; i < fullscreenPlacements.Count; i++)
        {
            GPCPlacement placement = fullscreenPlacements[i];
            if (placement.GetName().Equals(name))
            {
                if(!readySent && gpcdelegate != null)
                {
                    readySent = true;
                    placement.SetResourceReadyCallback(gpcdelegate.PlacementReady);
                }
                // Resources load for every match, not just the returned one, so the whole rotation
                // pool becomes showable.
                imageDownloader.LoadResources(placement);
                // The first match is returned. ShowInterstitial uses it only for its name, so any
                // pool member would work the same.
                if (result == null)
                {
                    result = placement;
                }
            }
        }
        if (result == null)
        {
            GPCLogs.LogError("Fullscreen placement " + name + " doesn't exist");
        }
        return result;
    }

    public GPCPlacement CreateNativePlacement(string name)
    {
        if (state == SDK_STATE.NONE)
        {
            GPCLogs.LogError("You have to call GPCManager.init before anything else");
            return null;
        }

        if (state == SDK_STATE.LOADING)
        {
            GPCLogs.LogError("Please wait for delegate.SdkReady() before creating placements");
            return null;
        }

        GPCPlacement result = null;
        for (int i = 0; i < nativePlacements.Count; i++)
        {
            GPCPlacement placement = nativePlacements[i];
            if (placement.GetName().Equals(name))
            {
                // Natives register no PlacementReady callback here. Their readiness is handled by
                // GetNativeInfos through HandleNativeReady.
                imageDownloader.LoadResources(placement);
                if (result == null)
                {
                    result = placement;
                }
            }
        }
        if (result == null)
        {
            GPCLogs.LogError("Native placement " + name + " doesn't exist");
        }
        return result;
    }

    public GPCPlacement CreateSquareVideoPlacement(string name)
    {
        if (state == SDK_STATE.NONE)
        {
            GPCLogs.LogError("You have to call GPCManager.init before anything else");
            return null;
        }

        if (state == SDK_STATE.LOADING)
        {
            GPCLogs.LogError("Please wait for delegate.SdkReady() before creating placements");
            return null;
        }

        GPCPlacement result = null;
        for (int i = 0; i < squarePlacements.Count; i++)
        {
            GPCPlacement placement = squarePlacements[i];
            if (placement.GetName().Equals(name))
            {
                // Unlike the fullscreen case, the callback is registered on every matching
                // placement, so PlacementReady can fire once per same-name square placement.
                if (gpcdelegate != null)
                {
                    placement.SetResourceReadyCallback(gpcdelegate.PlacementReady);
                }
                imageDownloader.LoadResources(placement);
                if (result == null)
                {
                    result = placement;
                }
            }
        }
        if (result == null)
        {
            GPCLogs.LogError("Square placement " + name + " doesn't exist");
        }
        return result;
    }

    public bool ShowInterstitial(GPCPlacement placement)
    {
        if(placement == null)
        {
            GPCLogs.LogError("Invalid placement");
            return false;
        }

        if (state == SDK_STATE.NONE)
        {
            GPCLogs.LogError("You have to call GPCManager.init before anything else");
            return false;
        }

        if (state == SDK_STATE.LOADING)
        {
            GPCLogs.LogError("Please wait for delegate.SdkReady() before showing interstitial");
            return false;
        }

        // Just prevent any error
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            GPCLogs.LogError("Without Internet, an interstitial click would lead nowhere : cancel show");
            return false;
        }

        // These flags record why candidates were excluded. Below, they decide between refreshing
        // the pool and failing.
        bool alreadySeen = false;
        bool notReady = false;

        List<GPCPlacement> possiblePlacements = new List<GPCPlacement>();
        // Example: placements A, B and C are all named "menu". A is seen, B is unseen and ready, C
        // is unseen and not ready. The pool becomes {B}, with alreadySeen and notReady both true.
        for (int i = 0; i < fullscreenPlacements.Count; i++)
        {
            GPCPlacement possiblePlacement = fullscreenPlacements[i];
            if (possiblePlacement.GetName().Equals(placement.GetName()))
            {
                if (possiblePlacement.AlreadySeen())
                {
                    alreadySeen = true;
                }
                else
                {
                    if(possiblePlacement.IsReady())
                    {
                        possiblePlacements.Add(possiblePlacement);
                    } else
                    {
                        notReady = true;
                    }
                }
            }
        }

        // Refresh 'seen' flags if no placements available
        if (possiblePlacements.Count <= 0)
        {
            // When every candidate was excluded for being seen, all same-name flags are reset and
            // the ready ones rejoin the pool. Example: A is seen and ready, B is seen and not
            // ready; both are reset and the pool is {A}.
            if (alreadySeen)
            {
                // Refreshing 'seen' flags
                GPCLogs.Log("Refreshing all 'seen' flags for " + placement.GetName() + " placements", GPCLogs.LogLevel.SOME_EVENTS);
                for (int i = 0; i < fullscreenPlacements.Count; i++)
                {
                    GPCPlacement possiblePlacement = fullscreenPlacements[i];
                    if (possiblePlacement.GetName().Equals(placement.GetName()))
                    {
                        possiblePlacement.SetSeen(false);

                        if (possiblePlacement.IsReady())
                        {
                            possiblePlacements.Add(possiblePlacement);
                        }
                    }
                }

            } else
            {
                // With no seen placements, a non-empty name match means only loading is pending,
                // while no match at all means the name is unknown.
                if (notReady)
                {
                    GPCLogs.LogError("Cannot show placement " + placement.GetName() + " : no visual is ready");
                    return false;
                }
                else
                {
                    GPCLogs.LogError("Cannot show : unknown placement '" + placement.GetName() + "'");
                    return false;
                }
            }
        }

        // Choose random placement to display
        GPCPlacement placementToShow = ChoosePlacement(possiblePlacements);
        // The refresh leaves the pool empty when no same-name placement is ready
        if (placementToShow == null)
        {
            GPCLogs.LogError("Cannot show placement " + placement.GetName() + " : no visual is ready");
            return false;
        }

        // WillShowAd fires before the displayer is asked, even if ShowPlacement later returns
        // false.
        if (gpcdelegate != null)
        {
            gpcdelegate.WillShowAd(placementToShow);
        }

        // DidShowAd and the impression are deferred until the displayer invokes this action, not
        // sent at call time.
        UnityAction impressionTracker = delegate
        {
            if (gpcdelegate != null)
            {
                gpcdelegate.DidShowAd(placementToShow);
            }
            tracker.TrackImpression(placementToShow);
        };

        return displayer.ShowPlacement(placementToShow, impressionTracker);
    }

    private GPCPlacement ChoosePlacement(List<GPCPlacement> possiblePlacements)
    {
        if(possiblePlacements == null || possiblePlacements.Count <= 0)
        {
            return null;
        }

        // Getting random Placement
        int rand = Random.Range(0, possiblePlacements.Count);
        return possiblePlacements[rand];
    }

    /// <summary>
    /// With appCount 0 or less, the ready count always suffices and the callback receives an empty
    /// list at once.
    /// </summary>
    public void GetNativeInfos(GPCPlacement placement, int appCount, HandleNativesInfos callback)
    {
        if (placement == null)
        {
            GPCLogs.LogError("Invalid native placement");
            return;
        }

        if (state == SDK_STATE.NONE)
        {
            GPCLogs.LogError("You have to call GPCManager.init before anything else");
            return;
        }

        if (state == SDK_STATE.LOADING)
        {
            GPCLogs.LogError("Please wait for delegate.SdkReady() before using natives");
            return;
        }

        // Separating the natives depending on if they are ready
        List<GPCPlacement> readyPlacements = new List<GPCPlacement>();
        List<GPCPlacement> notReadyPlacements = new List<GPCPlacement>();
        for (int i = 0; i < nativePlacements.Count; i++)
        {
            GPCPlacement possiblePlacement = nativePlacements[i];
            if (possiblePlacement.GetName().Equals(placement.GetName()))
            {
                if (possiblePlacement.IsReady())
                {
                    readyPlacements.Add(possiblePlacement);
                }
                else
                {
                    notReadyPlacements.Add(possiblePlacement);
                }
            }
        }

        // Enough ready placements means the callback runs synchronously. For example, asking for 3
        // with 4 ready returns 3 now.
        if (readyPlacements.Count >= appCount)
        {
            List<GPCPlacement> placementList = ChooseNativePlacements(readyPlacements, appCount);
            foreach (GPCPlacement chosenPlacement in placementList)
            {
                tracker.TrackImpression(chosenPlacement);
                // Marking chosen natives seen pushes them behind unseen ones in the next
                // ChooseNativePlacements.
                chosenPlacement.SetSeen(true);
            }
            callback(placement, GetInfoList(placementList));
        } else
        {
            // Example: asking for 3 with 1 ready stores count 1, and each not-ready placement
            // calls HandleNativeReady on finishing. After two finish, the count reaches 3. If the
            // not-ready ones cannot cover the shortfall, the callback is not called.
            this.pendingNativeAskedCount = appCount;
            this.pendingNativeCount = readyPlacements.Count;
            this.pendingNativeCallback = callback;
            this.pendingNativePlacement = placement;
            foreach (GPCPlacement toCheckPlacement in notReadyPlacements)
            {
                toCheckPlacement.SetResourceReadyCallback(HandleNativeReady);
            }
        }
    }

    private List<GPCPlacement> ChooseNativePlacements(List<GPCPlacement> possiblePlacements, int appCount)
    {
        List<GPCPlacement> result = new List<GPCPlacement>();

        // Separating seen and not seen
        List<GPCPlacement> notSeen = new List<GPCPlacement>();
        List<GPCPlacement> seen = new List<GPCPlacement>();
        for (int i = 0; i < possiblePlacements.Count; i++)
        {
            if (possiblePlacements[i].AlreadySeen())
            {
                seen.Add(possiblePlacements[i]);
            } else
            {
                notSeen.Add(possiblePlacements[i]);
            }
        }

        // First, we try to aggregate with the not seen
        int firstIt = Mathf.Min(notSeen.Count, appCount);
        for (int i = 0; i < firstIt; i++)
        {
            int rand = Random.Range(0, notSeen.Count);
            result.Add(notSeen[rand]);
            notSeen.RemoveRange(rand, 1);
        }

        // Then with the seen if necessary. If we have to display seen ones, we refresh the flags
        if (result.Count < appCount)
        {
            for (int i = 0; i < result.Count; i++)
            {
                result[i].SetSeen(false);
            }

            int nextIt = Mathf.Min(seen.Count, (appCount - result.Count));
            for (int i = 0; i < nextIt; i++)
            {
                int rand = Random.Range(0, seen.Count);
                result.Add(seen[rand]);
                seen.RemoveRange(rand, 1);
            }
        }


        return result;
    }

    // Count how many native placements are ready
    private void HandleNativeReady(GPCPlacement nativePlacement)
    {
        pendingNativeCount++;
        // Equality makes this fire only when the count first reaches the asked number. Later ready
        // events push it past and do not trigger it again.
        if (pendingNativeCount == pendingNativeAskedCount)
        {
            if (pendingNativeCallback != null)
            {
                GPCLogs.Log("At least enough natives should be ready", GPCLogs.LogLevel.FEW_EVENTS);
                List<GPCPlacement> readyPlacements = new List<GPCPlacement>();
                for (int i = 0; i < nativePlacements.Count; i++)
                {
                    GPCPlacement placement = nativePlacements[i];
                    // The ready list is rebuilt from scratch because several pending placements
                    // may have finished since the request.
                    if (placement.GetName().Equals(pendingNativePlacement.GetName()) && placement.IsReady())
                    {
                        readyPlacements.Add(placement);
                    }
                }

                List<GPCPlacement> placementList = ChooseNativePlacements(readyPlacements, pendingNativeAskedCount);
                foreach(GPCPlacement chosenPlacement in placementList)
                {
                    tracker.TrackImpression(chosenPlacement);
                    chosenPlacement.SetSeen(true);
                }
                pendingNativeCallback(pendingNativePlacement, GetInfoList(placementList));
                // Clearing the slot stops any later ready event from invoking the same callback
                // again.
                pendingNativeCallback = null;
                pendingNativePlacement = null;
            }
        }
    }

    public GPCPlacement.SquareInfos GetSquareVideoInfos(GPCPlacement placement)
    {
        if (placement == null)
        {
            GPCLogs.LogError("Invalid native placement");
            return null;
        }

        if (state == SDK_STATE.NONE)
        {
            GPCLogs.LogError("You have to call GPCManager.init before anything else");
            return null;
        }

        if (state == SDK_STATE.LOADING)
        {
            GPCLogs.LogError("Please wait for delegate.SdkReady() before using natives");
            return null;
        }

        // Selection and seen-flag refresh work exactly as in ShowInterstitial, but over the square
        // video list.
        bool alreadySeen = false;
        bool notReady = false;

        List<GPCPlacement> possiblePlacements = new List<GPCPlacement>();
        for (int i = 0; i < squarePlacements.Count; i++)
        {
            GPCPlacement possiblePlacement = squarePlacements[i];
            if (possiblePlacement.GetName().Equals(placement.GetName()))
            {
                if (possiblePlacement.AlreadySeen())
                {
                    alreadySeen = true;
                }
                else
                {
                    if (possiblePlacement.IsReady())
                    {
                        possiblePlacements.Add(possiblePlacement);
                    }
                    else
                    {
                        notReady = true;
                    }
                }
            }
        }

        // Refresh 'seen' flags if no placements available
        if (possiblePlacements.Count <= 0)
        {
            if (alreadySeen)
            {
                // Refreshing 'seen' flags
                GPCLogs.Log("Refreshing all 'seen' flags for " + placement.GetName() + " placements", GPCLogs.LogLevel.SOME_EVENTS);
                for (int i = 0; i < squarePlacements.Count; i++)
                {
                    GPCPlacement possiblePlacement = squarePlacements[i];
                    if (possiblePlacement.GetName().Equals(placement.GetName()))
                    {
                        possiblePlacement.SetSeen(false);

                        if (possiblePlacement.IsReady())
                        {
                            possiblePlacements.Add(possiblePlacement);
                        }
                    }
                }

            }
            else
            {
                if (notReady)
                {
                    GPCLogs.LogError("Cannot show placement " + placement.GetName() + " : no visual is ready");
                    return null;
                }
                else
                {
                    GPCLogs.LogError("Cannot show : unknown placement '" + placement.GetName() + "'");
                    return null;
                }
            }
        }

        // Choose random placement to display
        GPCPlacement placementToShow = ChoosePlacement(possiblePlacements);
        // The refresh leaves the pool empty when no same-name placement is ready
        if (placementToShow == null)
        {
            GPCLogs.LogError("Cannot show placement " + placement.GetName() + " : no visual is ready");
            return null;
        }
        if (gpcdelegate != null)
        {
            gpcdelegate.WillShowAd(placementToShow);
        }
        // No displayer step exists here, so the impression is tracked and the seen flag set right
        // away. DidShowAd is never sent for squares.
        tracker.TrackImpression(placementToShow);
        placementToShow.SetSeen(true);
        return placementToShow.GetSquareInfos();
    }

    private List<GPCPlacement.AppInfos> GetInfoList(List<GPCPlacement> placementList)
    {
        List<GPCPlacement.AppInfos> appInfosList = new List<GPCPlacement.AppInfos>();
        foreach (GPCPlacement placement in placementList)
        {
            // Produces one entry per placement, in list order.
            appInfosList.Add(placement.GetAppInfos(true));
        }
        return appInfosList;
    }

    public bool IsReady()
    {
        return state >= SDK_STATE.READY_CACHE;
    }

    internal bool GoToStore(GPCPlacement placement)
    {
        // On Android no store page is opened here, yet true is returned, so the click is still
        // tracked.
        if (GPCTools.IsAndroid())
        {
            return true;
        }

        // On other platforms, the app infos must exist to supply the storeId for AppstoreHandler.
        if (placement == null || placement.GetAppInfos(false) == null)
        {
            GPCLogs.LogError("Could not open store");
            return false;
        }

        GPCLogs.Log("Go To Store : " + placement.GetAppInfos(false).title + " ; ID " + placement.GetAppInfos(false).storeId, GPCLogs.LogLevel.ALL_EVENTS);
        appstoreHandler.openAppInStore(placement.GetAppInfos(false).storeId);

        return true;
    }

}
