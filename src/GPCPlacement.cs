/*
 * One placement of the kit's config: its id, its type and the name that the Create*, Show* and Get*
 * calls look it up by, the data of the promoted app, the URLs of its media and, once
 * GPCImageDownloader has them, their local paths. A placement is ready once its icon and every
 * medium it has are in; the ready callback then runs once.
 */
using System.IO;
using UnityEngine;

public class GPCPlacement
{
    public enum GPCPlacementType
    {
        INTERSTITIAL, NATIVE, SQUARE, UNKNOWN
    }

    public delegate void ResourceReadyCallback(GPCPlacement placement);

    /// <summary>
    /// What a game shows of a native's app. The icon is only loaded when GetAppInfos is asked for it.
    /// </summary>
    public class AppInfos
    {
        public string title;
        public string storeId;
        public string developer;
        public string version;
        public float rating;
        public int ratingCount;
        public string description;
        public Texture2D icon;
    }

    /// <summary>
    /// What a game shows of a square video's app; video is the local path of the downloaded video.
    /// </summary>
    public class SquareInfos : AppInfos
    {
        public string call_to_action;
        public string video_title;
        public string video_app_name;
        public int urgent;
        public string video;
    }

    private int id;
    private GPCPlacementType type;
    private string name;
    private bool seen = false;
    private ResourceReadyCallback readyCallback;

    private string title;
    private string trackLink;
    private string impressionLink;
    private string iconURL;
    private string storeId;
    private string developer;
    private string version;
    private float rating;
    private int ratingCount;
    private string description;
    private GPCDownloader.Square square;

    private string videoURL;
    private string portraitURL;
    private string landscapeURL;

    private string iconPath;
    private string videoPath;
    private string portraitPath;
    private string landscapePath;

    public GPCPlacement(int id, GPCPlacementType type, string name)
    {
        this.id = id;
        this.type = type;
        this.name = name;
    }

    /// <summary>
    /// Layouts other than these three give UNKNOWN, which ParseConfig drops.
    /// </summary>
    public static GPCPlacementType GetTypeFromString(string layout)
    {
        switch (layout)
        {
            case "interstitial":
                return GPCPlacementType.INTERSTITIAL;
            case "native":
                return GPCPlacementType.NATIVE;
            case "square":
                return GPCPlacementType.SQUARE;
            default:
                return GPCPlacementType.UNKNOWN;
        }
    }

    public int GetID()
    {
        return id;
    }

    public GPCPlacementType GetPlacementType()
    {
        return type;
    }

    public string GetName()
    {
        return name;
    }

    //-------------------------------------------------APP DATA-----------------------------------------------------------------//

    internal void setAppData(GPCDownloader.Interstitial app)
    {
        SetAppData(app.title, app.link, app.impression_link, app.icon, app.storeId, app.developer, app.version, app.rating, app.ratingCount, app.description);
    }

    internal void setAppData(GPCDownloader.Native app)
    {
        SetAppData(app.title, app.link, app.impression_link, app.icon, app.storeId, app.developer, app.version, app.rating, app.ratingCount, app.description);
    }

    internal void setAppData(GPCDownloader.Square app)
    {
        SetAppData(app.title, app.link, app.impression_link, app.icon, app.storeId, app.developer, app.version, app.rating, app.ratingCount, app.description);
        square = app;
    }

    private void SetAppData(string title, string link, string impressionLink, string icon, string storeId, string developer, string version, float rating, int ratingCount, string description)
    {
        this.title = title;
        this.trackLink = link;
        this.impressionLink = impressionLink;
        this.iconURL = icon;
        this.storeId = storeId;
        this.developer = developer;
        this.version = version;
        this.rating = rating;
        this.ratingCount = ratingCount;
        this.description = description;
    }

    public string GetTrackLink()
    {
        return trackLink;
    }

    public string GetImpressionLink()
    {
        return impressionLink;
    }

    public string GetIconURL()
    {
        return iconURL;
    }

    /// <summary>
    /// With loadIcon, the icon is read from its downloaded file into a new texture.
    /// </summary>
    public AppInfos GetAppInfos(bool loadIcon)
    {
        AppInfos infos = FillAppInfos(new AppInfos());
        if (loadIcon)
        {
            infos.icon = new Texture2D(2, 2);
            GPCTools.LoadTextureFromFile(infos.icon, iconPath);
        }
        return infos;
    }

    public SquareInfos GetSquareInfos()
    {
        SquareInfos infos = FillAppInfos(new SquareInfos());
        infos.call_to_action = square.call_to_action;
        infos.video_title = square.video_title;
        infos.video_app_name = square.video_app_name;
        infos.urgent = square.urgent;
        infos.video = videoPath;
        return infos;
    }

    private T FillAppInfos<T>(T infos) where T : AppInfos
    {
        infos.title = title;
        infos.storeId = storeId;
        infos.developer = developer;
        infos.version = version;
        infos.rating = rating;
        infos.ratingCount = ratingCount;
        infos.description = description;
        return infos;
    }

    /// <summary>
    /// Infos, native or square, describe this placement when they name the same app; several
    /// placements of one app match alike.
    /// </summary>
    public bool Match(AppInfos infos)
    {
        return infos != null && infos.storeId == storeId && infos.title == title;
    }

    //-------------------------------------------------MEDIA--------------------------------------------------------------------//

    internal void SetMedia(string videoURL)
    {
        this.videoURL = videoURL;
    }

    internal void SetMedia(string portraitURL, string landscapeURL)
    {
        this.portraitURL = portraitURL;
        this.landscapeURL = landscapeURL;
    }

    public bool HasVideo()
    {
        return !string.IsNullOrEmpty(videoURL);
    }

    public bool HasPortraitImage()
    {
        return !string.IsNullOrEmpty(portraitURL);
    }

    public bool HasLandscapeImage()
    {
        return !string.IsNullOrEmpty(landscapeURL);
    }

    public string GetVideoURL()
    {
        return videoURL;
    }

    public string GetPortraitURL()
    {
        return portraitURL;
    }

    public string GetLandscapeURL()
    {
        return landscapeURL;
    }

    // The paths GPCImageDownloader hands in: files for the icon and the video, the displayer's
    // cache names for the images.
    internal string GetVideoPath()
    {
        return videoPath;
    }

    internal string GetPortraitPath()
    {
        return portraitPath;
    }

    internal string GetLandscapePath()
    {
        return landscapePath;
    }

    internal void SetIcon(string assetPath)
    {
        iconPath = assetPath;
        CheckReady();
    }

    internal void SetVideo(string assetPath)
    {
        videoPath = assetPath;
        CheckReady();
    }

    internal void SetPortrait(string assetPath)
    {
        portraitPath = assetPath;
        CheckReady();
    }

    internal void SetLandscape(string assetPath)
    {
        landscapePath = assetPath;
        CheckReady();
    }

    /// <summary>
    /// A video placement needs its icon and video; an image placement its icon and each image it
    /// has; a native its icon alone.
    /// </summary>
    public bool IsReady()
    {
        if (iconPath == null)
        {
            return false;
        }
        if (HasVideo())
        {
            return videoPath != null;
        }
        return (!HasPortraitImage() || portraitPath != null) && (!HasLandscapeImage() || landscapePath != null);
    }

    public void SetResourceReadyCallback(ResourceReadyCallback callback)
    {
        readyCallback = callback;
    }

    // The callback is cleared before it runs, so it runs once.
    private void CheckReady()
    {
        if (readyCallback != null && IsReady())
        {
            ResourceReadyCallback callback = readyCallback;
            readyCallback = null;
            callback(this);
        }
    }

    /// <summary>
    /// Restores the icon and the video from the files GPCImageDownloader keeps; images are not kept
    /// on disk and come again through Create*. Answers whether all of those files were there.
    /// </summary>
    internal bool LoadFromCache()
    {
        string icon = GPCTools.FilenameFromURL(iconURL);
        if (File.Exists(icon))
        {
            iconPath = icon;
        }
        if (HasVideo())
        {
            string video = GPCTools.FilenameFromURL(videoURL);
            if (File.Exists(video))
            {
                videoPath = video;
            }
        }
        return iconPath != null && (!HasVideo() || videoPath != null);
    }

    //-------------------------------------------------SEEN---------------------------------------------------------------------//

    public bool AlreadySeen()
    {
        return seen;
    }

    public void SetSeen(bool seen)
    {
        this.seen = seen;
    }
}
