/*
 * Gathers the device facts that promotion requests need: a stable device id, two-letter country
 * and language codes, and whether the device is a tablet. The id is resolved once and cached in a
 * static field. It falls back from Unity's identifier to the Android device id and then to a
 * random key kept in PlayerPrefs.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

internal abstract class GPCTools
{
	/// <summary>
	/// Holds the resolved id. Once it is set, GetUDID returns it without asking the platform again
	/// for the rest of the process.
	/// </summary>
	private static string udid;

	private static char[] characters;

	private static readonly Dictionary<SystemLanguage, string> langCodes;
	

	static GPCTools()
	{
		GPCTools.characters = new char[62];
		GPCTools.langCodes = new Dictionary<SystemLanguage, string>
		{
			{
				SystemLanguage.Afrikaans,
				"af"
			},
			{
				SystemLanguage.Arabic,
				"ar"
			},
			{
				SystemLanguage.Basque,
				"eu"
			},
			{
				SystemLanguage.Belarusian,
				"be"
			},
			{
				SystemLanguage.Bulgarian,
				"bg"
			},
			{
				SystemLanguage.Catalan,
				"ca"
			},
			{
				SystemLanguage.Chinese,
				"zh"
			},
			{
				SystemLanguage.ChineseSimplified,
				"zh"
			},
			{
				SystemLanguage.ChineseTraditional,
				"zh"
			},
			{
				SystemLanguage.Czech,
				"cs"
			},
			{
				SystemLanguage.Danish,
				"da"
			},
			{
				SystemLanguage.Dutch,
				"nl"
			},
			{
				SystemLanguage.English,
				"en"
			},
			{
				SystemLanguage.Estonian,
				"et"
			},
			{
				SystemLanguage.Faroese,
				"fo"
			},
			{
				SystemLanguage.Finnish,
				"fi"
			},
			{
				SystemLanguage.French,
				"fr"
			},
			{
				SystemLanguage.German,
				"de"
			},
			{
				SystemLanguage.Greek,
				"el"
			},
			{
				SystemLanguage.Hebrew,
				"he"
			},
			{
				SystemLanguage.Hungarian,
				"hu"
			},
			{
				SystemLanguage.Icelandic,
				"is"
			},
			{
				SystemLanguage.Indonesian,
				"id"
			},
			{
				SystemLanguage.Italian,
				"it"
			},
			{
				SystemLanguage.Japanese,
				"ja"
			},
			{
				SystemLanguage.Korean,
				"ko"
			},
			{
				SystemLanguage.Latvian,
				"lv"
			},
			{
				SystemLanguage.Lithuanian,
				"lt"
			},
			{
				SystemLanguage.Norwegian,
				"no"
			},
			{
				SystemLanguage.Polish,
				"pl"
			},
			{
				SystemLanguage.Portuguese,
				"pt"
			},
			{
				SystemLanguage.Romanian,
				"ro"
			},
			{
				SystemLanguage.Russian,
				"ru"
			},
			{
				SystemLanguage.SerboCroatian,
				"sr"
			},
			{
				SystemLanguage.Slovak,
				"sk"
			},
			{
				SystemLanguage.Slovenian,
				"sl"
			},
			{
				SystemLanguage.Spanish,
				"es"
			},
			{
				SystemLanguage.Swedish,
				"sv"
			},
			{
				SystemLanguage.Thai,
				"th"
			},
			{
				SystemLanguage.Turkish,
				"tr"
			},
			{
				SystemLanguage.Ukrainian,
				"uk"
			},
			{
				SystemLanguage.Vietnamese,
				"vi"
			},
			{
				SystemLanguage.Unknown,
				"en"
			}
		};
	}

	/// <summary>
	/// Tries its sources in order: the cache, Unity's deviceUniqueIdentifier unless it reports n/a,
	/// the Android device id, and then a generated key stored on the device.
	/// </summary>
	internal static string GetUDID()
	{
		if (GPCTools.udid != null)
		{
			return GPCTools.udid;
		}
		if (SystemInfo.deviceUniqueIdentifier != "n/a")
		{
			return GPCTools.udid = SystemInfo.deviceUniqueIdentifier;
		}
		if (GPCTools.IsAndroid())
		{
			AndroidJavaObject telephonyManager = new AndroidJavaObject("android.telephony.TelephonyManager");
			string deviceId = telephonyManager.Call<string>("getDeviceId");
			// A null id falls through to the stored key.
			if (deviceId != null)
			{
				return GPCTools.udid = deviceId;
			}
		}
		return GPCTools.GetCustomUDID();
	}

	private static string GetCustomUDID()
	{
		// Reusing the saved key keeps the id stable across launches. Save writes it out at once
		// rather than waiting for the app to quit.
		if (PlayerPrefs.HasKey("udid"))
		{
			return GPCTools.udid = PlayerPrefs.GetString("udid");
		}
		GPCTools.udid = GPCTools.BuildNewKey();
		PlayerPrefs.SetString("udid", GPCTools.udid);
		PlayerPrefs.Save();
		return GPCTools.udid;
	}

	/// <summary>
	/// Gives "gp" plus 32 characters from the 62-entry alphabet, so a key is always 34 characters
	/// long. The int form of Random.Range excludes its upper bound, so indexes run from 0 to 61.
	/// </summary>
	private static string BuildNewKey()
	{
		for (int i = 0; i < 26; i++)
		{
			GPCTools.characters[i] = (char)('a' + i);
			GPCTools.characters[i + 26] = (char)('A' + i);
		}
		for (int i = 0; i < 10; i++)
		{
			GPCTools.characters[52 + i] = (char)('0' + i);
		}
		string key = "gp";
		for (int i = 0; i < 32; i++)
		{
			key += GPCTools.characters[Random.Range(0, GPCTools.characters.Length)];
		}
		return key;
	}

	internal static bool IsTablet()
	{
		string deviceModel = SystemInfo.deviceModel;
		if (deviceModel.Contains("iPhone"))
		{
			return false;
		}
		if (deviceModel.Contains("iPad"))
		{
			return true;
		}
		// On Android, a model name without iPhone or iPad counts as a tablet above a 6.5 inch
		// diagonal. Every other platform gets false.
		if (GPCTools.IsAndroid() && GPCTools.DeviceDiagonalSizeInInches() > 6.5f)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Converts pixels to inches with dpi. For example, 1080 by 1920 at 420 dpi gives 2.57 by 4.57
	/// inches and a diagonal of about 5.25, so IsTablet returns false.
	/// </summary>
	private static float DeviceDiagonalSizeInInches()
	{
		float width = Screen.width / Screen.dpi;
		float height = Screen.height / Screen.dpi;
		float diagonal = Mathf.Sqrt(Mathf.Pow(width, 2f) + Mathf.Pow(height, 2f));
		GPCLogs.Log("Getting device inches: " + diagonal, GPCLogs.LogLevel.ALL_EVENTS);
		return diagonal;
	}

	internal static string GetCountry()
	{
		string country = PreciseLocale.GetRegion();
		if (country == null) {
			country = "US";
		}
		// Keeps only the first two characters of a longer region, so USA becomes US. Shorter
		// values pass unchanged.
		if (country.Length > 2)
		{
			country = string.Empty + country[0] + country[1];
		}
		return country;
	}

	internal static string GetLanguage()
	{
		if (GPCTools.langCodes.ContainsKey(Application.systemLanguage))
		{
			return GPCTools.langCodes[Application.systemLanguage];
		}
		return GPCTools.langCodes[SystemLanguage.Unknown];
	}

	internal static bool IsLandscape()
	{
		return Screen.width > Screen.height;
	}

	internal static bool IsAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}

	/// <summary>
	/// Returns the first placement in list order whose Match accepts the infos. Otherwise it logs
	/// an error and returns null, which callers must check.
	/// </summary>
	internal static GPCPlacement FindPlacementsByInfos(List<GPCPlacement> placementList, GPCPlacement.AppInfos infos)
	{
		for (int i = 0; i < placementList.Count; i++)
		{
			if (placementList[i].Match(infos))
			{
				return placementList[i];
			}
		}
		GPCLogs.LogError("Could not find searched placement");
		return null;
	}

	internal static GPCPlacement FindPlacementsByInfos(List<GPCPlacement> placementList, GPCPlacement.SquareInfos infos)
	{
		for (int i = 0; i < placementList.Count; i++)
		{
			if (placementList[i].Match(infos))
			{
				return placementList[i];
			}
		}
		GPCLogs.LogError("Could not find searched placement");
		return null;
	}

	/// <summary>
	/// Only the last segment of the URL names the file, so two URLs ending in the same name share
	/// one cached file. The temp folder is created on first use.
	/// </summary>
	internal static string FilenameFromURL(string url)
	{
		string fileName = Path.GetFileName(url);
		DirectoryInfo directoryInfo = new DirectoryInfo(Application.persistentDataPath + "/.GPCTemp/");
		if (!directoryInfo.Exists)
		{
			directoryInfo.Create();
		}
		return Application.persistentDataPath + "/.GPCTemp/" + fileName;
	}

	internal static void LoadTextureFromFile(Texture2D texture, string filename)
	{
		texture.LoadImage(File.ReadAllBytes(filename));
	}
}
