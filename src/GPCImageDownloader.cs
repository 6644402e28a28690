using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

internal class GPCImageDownloader : MonoBehaviour {
    // ---------------------------------------- VARS

    private List<LoadingInfos> currentLoadings = new List<LoadingInfos>();

    // ---------------------------------------- LOADING

    private class LoadingInfos {
        public string url;
        public List<DownloadDelegate> callbacks;
        public bool video;
        public bool icon;
        public int attempts;

        public LoadingInfos (string url, bool video, bool icon, DownloadDelegate callback) {
            this.url = url;
            this.video = video;
            this.icon = icon;
            this.attempts = 0;
            this.callbacks = new List<DownloadDelegate>();
            this.AddCallback(callback);
        }

        public void AddCallback(DownloadDelegate callback) {
            this.callbacks.Add(callback);
        }
    }

    internal void LoadResources(GPCPlacement placement) {
        // The icon is always requested, even when the placement has no video and no images.
        GPCImageDownloader.LoadingInfos icon = new GPCImageDownloader.LoadingInfos(placement.GetIconURL(), false, true, new DownloadDelegate(placement.SetIcon));
        this.Load(icon);

        // A video placement downloads no portrait or landscape image, mirroring the choice made in
        // ParseConfig.
        if (placement.HasVideo()) {
            GPCImageDownloader.LoadingInfos video = new GPCImageDownloader.LoadingInfos(placement.GetVideoURL(), true, false, new DownloadDelegate(placement.SetVideo));
            this.Load(video);
        } else {
            if (placement.HasPortraitImage()) {
                GPCImageDownloader.LoadingInfos portrait = new GPCImageDownloader.LoadingInfos(placement.GetPortraitURL(), false, false, new DownloadDelegate(placement.SetPortrait));
                this.Load(portrait);
            }
            if (placement.HasLandscapeImage()) {
                GPCImageDownloader.LoadingInfos landscape = new GPCImageDownloader.LoadingInfos(placement.GetLandscapeURL(), false, false, new DownloadDelegate(placement.SetLandscape));
                this.Load(landscape);
            }
        }
    }

    private void Load(LoadingInfos infos) {
        // First, checking if the image is already there
        foreach(LoadingInfos loading in currentLoadings) {
            // URLs are compared exactly, so two placements sharing one asset trigger a single
            // download and both callbacks run when it ends.
            if(loading.url.Equals(infos.url)) {
                // Oh, we're already loading that image!
                // So, instead of downloading it again, we just register the callback
                loading.AddCallback(infos.callbacks[0]);
                return;
            }
        }
        // Add that placement to the list of things to download
        currentLoadings.Add(infos);
        // The entry stays in currentLoadings until success or a cache hit; while it retries, new
        // requests for the same URL join it instead of starting another download.
        StartCoroutine(DownloadAsset(infos));
    }

    /// <summary>
    /// Reload skips the duplicate check in Load because the entry is already in currentLoadings.
    /// </summary>
    private void Reload(LoadingInfos infos) {
        StartCoroutine(DownloadAsset(infos));
    }

    // Run a co-routine to download a given asset

    private IEnumerator DownloadAsset(LoadingInfos assetInfos) {
        // What is the file name used to store the asset ?
        string filename;
        // Sprite names come from the last URL segment, so two image URLs ending in the same file
        // name share one cache key.
        if(assetInfos.icon || assetInfos.video) {
            // The icon and the video are stored in the cache next to the database. To avoid weird characters, the filename is encoded
            filename =  GPCTools.FilenameFromURL(assetInfos.url);
        } else {
            // The filename is kept intact for sprites loaded in RAM, to avoid overheads by the displayer
            filename = System.IO.Path.GetFileName(assetInfos.url);
        }

        // Do we already have the asset in cache ?
        if(assetInfos.attempts == 0 && File.Exists(filename)) {
            // Invoke the callbacks (inject local image path)
            foreach(DownloadDelegate callback in assetInfos.callbacks) {
                callback.Invoke(filename);
            }
            // Clear the list of callbacks
            assetInfos.callbacks.Clear();
            // Stop waiting for that asset
            currentLoadings.Remove(assetInfos);
            GPCLogs.Log("Resource already in cache, no download", GPCLogs.LogLevel.ALL_EVENTS);
            yield break;
        }

        // If we don't have it in cache, download it !
        UnityWebRequest www;
        if(assetInfos.video) {
            www = UnityWebRequest.Get(assetInfos.url);
        } else if(assetInfos.icon) {
            www = UnityWebRequestTexture.GetTexture(assetInfos.url);
        } else {
            www = UnityWebRequestTexture.GetTexture(assetInfos.url);
        }
        // The download handler is kept past disposal because its data and texture are read after
        // the request.
        www.disposeDownloadHandlerOnDispose = false;
        www.chunkedTransfer = true;
        yield return www.SendWebRequest();

        if(www.error == null || www.error.Equals(string.Empty)) {
            // If we got the asset for the first time, we add it to the cache !
            if(assetInfos.icon || assetInfos.video) {
                System.IO.File.WriteAllBytes(filename, www.downloadHandler.data);
            } else {
                this.gameObject.GetComponent<GPCDisplayer>().PutInCache(filename, ((DownloadHandlerTexture)www.downloadHandler).texture);
            }
            // Callbacks are not cleared after a successful download, unlike the cache path; the
            // entry is removed from the list instead.
            foreach(DownloadDelegate callback in assetInfos.callbacks) {
                callback.Invoke(filename);
            }
            currentLoadings.Remove(assetInfos);
            www.Dispose();
        } else {
            www.Dispose();
            // On failure, wait and try again
            assetInfos.attempts += 1;
            // The delay grows linearly: 2 s after the first failure, 4 s after the second, 6 s
            // after the third. There is no upper limit on attempts.
            yield return new WaitForSeconds(2*assetInfos.attempts);
            Reload(assetInfos);
        }
    }

    // ---------------------------------------- TRACKING

    // Gets a pre-filled WWWForm with the updated "save" URL for GPCKit to track impressions and clicks

    internal WWWForm GetSaveBody(string media, string action) {
        WWWForm form = new WWWForm();
        form.AddField("deviceid",  GPCTools.GetUDID());
        form.AddField("media", media);
        form.AddField("action", action);
        return form;
    }


    private delegate void DownloadDelegate(string assetPath);
}
