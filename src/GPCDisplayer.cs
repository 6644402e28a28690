/*
 * Shows fullscreen placements. Downloaded images are kept in memory under the file names that
 * GPCImageDownloader gives. ShowPlacement builds the panel in code: a GameObject with a
 * RectTransform, GPCOrientation and GPCPanelClicks, holding a button over the whole screen for a tap
 * beside the ad and, above it, the ad itself (the image for the current orientation, or the video)
 * with a button of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

internal class GPCDisplayer : MonoBehaviour
{
    private Dictionary<string, Texture2D> images = new Dictionary<string, Texture2D>();

    internal void PutInCache(string name, Texture2D texture)
    {
        images[name] = texture;
    }

    /// <summary>
    /// Marks the placement seen and calls impressionTracker once the panel is up. Answers false when
    /// an image placement has no image in memory.
    /// </summary>
    internal bool ShowPlacement(GPCPlacement placement, UnityAction impressionTracker)
    {
        Texture2D texture = placement.HasVideo() ? null : GetImage(placement);
        if (!placement.HasVideo() && texture == null)
        {
            GPCLogs.LogError("Cannot show placement " + placement.GetName() + " : nothing to display");
            return false;
        }
        GPCManager manager = GetComponent<GPCManager>();

        GameObject panel = new GameObject("GPCPanel", typeof(RectTransform), typeof(GPCOrientation), typeof(GPCPanelClicks));
        GPCPanelClicks clicks = panel.GetComponent<GPCPanelClicks>();
        clicks.SetOnAdClickListener(delegate { manager.HandleClickedAd(placement); });
        clicks.SetOnVoidClickListener(delegate { manager.HandleClosedAd(placement); });

        // A tap beside the ad lands on this full-screen button, which lies under the ad
        GameObject background = new GameObject("GPCVoid", typeof(RectTransform), typeof(Button));
        background.transform.SetParent(panel.transform);
        background.GetComponent<Button>().onClick.AddListener(clicks.OnVoidClick);

        GameObject ad = new GameObject("GPCAd", typeof(RectTransform), typeof(Button));
        ad.transform.SetParent(panel.transform);
        ad.GetComponent<Button>().onClick.AddListener(clicks.OnAdClick);
        RawImage image = null;
        if (placement.HasVideo())
        {
            VideoPlayer player = ad.AddComponent<VideoPlayer>();
            player.url = placement.GetVideoPath();
            player.Play();
        }
        else
        {
            image = ad.AddComponent<RawImage>();
            image.texture = texture;
        }
        // On rotation, the image for the new orientation takes the old one's place
        panel.GetComponent<GPCOrientation>().Init(delegate
        {
            if (image != null)
            {
                image.texture = GetImage(placement);
            }
        });

        placement.SetSeen(true);
        impressionTracker();
        return true;
    }

    // The image for the current orientation, else the other one
    private Texture2D GetImage(GPCPlacement placement)
    {
        bool landscape = GPCTools.IsLandscape();
        Texture2D texture;
        if (images.TryGetValue((landscape ? placement.GetLandscapePath() : placement.GetPortraitPath()) ?? "", out texture))
        {
            return texture;
        }
        images.TryGetValue((landscape ? placement.GetPortraitPath() : placement.GetLandscapePath()) ?? "", out texture);
        return texture;
    }
}
