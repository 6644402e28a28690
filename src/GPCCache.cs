/*
 * Persists the downloaded config between sessions as a single JSON string in PlayerPrefs.
 * WriteCurrentConfig serializes it with JsonUtility and saves at once, and LoadPreviousConfig
 * deserializes it back.
 */
using UnityEngine;

 
     //Here we are just testing the cache mechanism. It is not necessary the way to store the ad data, nor to store natives+interstitials with same key
 
     class GPCCache
     {
         const string nativeKey = "gpcnatives";
         const string fullscreenKey = "gpcfullscreens";
 
         // Load the previous config from cache
         public GPCDownloader.MyConfig LoadPreviousConfig()
         {
             string json = PlayerPrefs.GetString(nativeKey);
             // On first launch nothing is stored and an empty MyConfig is returned. Its null
             // arrays make the manager report that no cache exists.
             if (json == null || json.Length <= 0)
             {
                 return new GPCDownloader.MyConfig();
             }
 
             return JsonUtility.FromJson<GPCDownloader.MyConfig>(json);
         }
 
         // we write the whole config into 1 string in cache
         public void WriteCurrentConfig(GPCDownloader.MyConfig config)
         {
             PlayerPrefs.SetString(nativeKey, JsonUtility.ToJson(config));
             PlayerPrefs.Save();
         }
 
     }
