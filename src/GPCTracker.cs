/*
 * Reports impressions and clicks of promo placements to the promotion server and to each
 * placement's own tracking links. SetURLs must run first: it stores the two endpoints and takes
 * the GPCDownloader on the same GameObject, whose common body fields start every POST. Each
 * request runs as a coroutine on this component. Impression ids from a failed POST are kept and
 * resent with the next impression batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

internal class GPCTracker : MonoBehaviour
{
	private string impressionURL;

	private string clickURL;

	private GPCDownloader downloader;

	/// <summary>
	/// Ids from impression POSTs that failed or lacked success. The next batch takes them all, and
	/// the list is reset to empty whenever the component is enabled.
	/// </summary>
	private List<int> retryImpressionIDs;

	private void OnEnable()
	{
		this.retryImpressionIDs = new List<int>();
	}

	public void SetURLs(string impression, string click)
	{
		this.impressionURL = impression;
		this.clickURL = click;
		// Without a GPCDownloader on this GameObject, the tracking calls fail on GetCommonBody.
		this.downloader = base.gameObject.GetComponent<GPCDownloader>();
	}

	public void TrackClick(GPCPlacement placement)
	{
		Dictionary<string, string> commonBody = this.downloader.GetCommonBody();
		WWWForm form = new WWWForm();
		foreach (KeyValuePair<string, string> field in commonBody)
		{
			form.AddField(field.Key, field.Value);
		}
		form.AddField("placementId", placement.GetID());
		GPCLogs.Log("Track click for placement " + placement.GetName(), GPCLogs.LogLevel.ALL_EVENTS);
		base.StartCoroutine(this.SendClickRequest(this.clickURL, form));
		// A null, empty or literal "null" track link is skipped.
		if (placement.GetTrackLink() != null && !placement.GetTrackLink().Equals("null") && !placement.GetTrackLink().Equals(string.Empty))
		{
			base.StartCoroutine(this.SendClickTrackRequest(placement.GetTrackLink()));
		}
	}

	private IEnumerator SendClickRequest(string url, WWWForm body)
	{
		UnityWebRequest www = UnityWebRequest.Post(url, body);
		www.chunkedTransfer = false;
		yield return www.SendWebRequest();
		if (www.isNetworkError || www.isHttpError)
		{
			GPCLogs.LogError("Error " + www.responseCode + " : " + www.error);
		}
		else
		{
			string text = www.downloadHandler.text;
			// Success is a raw substring match, so a reply written as "success": true, with a
			// space, counts as failure.
			if (text.Contains("\"success\":true"))
			{
				GPCLogs.Log("Click request worked", GPCLogs.LogLevel.ALL_EVENTS);
			}
			else
			{
				GPCLogs.LogError("Click request failed");
			}
		}
		www.Dispose();
	}

	private IEnumerator SendClickTrackRequest(string url)
	{
		// Appends the device id after a '?', so the link is taken to carry no query of its own.
		url = url + "?remote_click_id=" + GPCTools.GetUDID();
		// On Android the link opens outside the app through Application.OpenURL, sending the user
		// on with it. Other platforms fetch it in the background.
		if (GPCTools.IsAndroid())
		{
			GPCLogs.Log("Sending Android user on store", GPCLogs.LogLevel.ALL_EVENTS);
			Application.OpenURL(url);
			yield break;
		}
		UnityWebRequest www = UnityWebRequest.Get(url);
		www.chunkedTransfer = false;
		yield return www.SendWebRequest();
		if (www.isNetworkError || www.isHttpError)
		{
			GPCLogs.LogError("Error " + www.responseCode + " : " + www.error);
		}
		else
		{
			GPCLogs.Log("Click tracking worked", GPCLogs.LogLevel.ALL_EVENTS);
		}
		www.Dispose();
	}

	public void TrackImpression(GPCPlacement placement)
	{
		List<GPCPlacement> list = new List<GPCPlacement>();
		list.Add(placement);
		this.TrackImpressions(list);
	}

	/// <summary>
	/// For example, one new placement with id 7 and retry ids 3 and 5 give the fields
	/// placementIds[0]=7, [1]=3 and [2]=5. If that POST fails, the retry list becomes 7, 3, 5.
	/// </summary>
	private void TrackImpressions(List<GPCPlacement> placements)
	{
		if (placements == null || placements.Count <= 0)
		{
			return;
		}
		for (int i = 0; i < placements.Count; i++)
		{
			GPCPlacement placement = placements[i];
			if (placement.GetImpressionLink() != null && !placement.GetImpressionLink().Equals("null") && !placement.GetImpressionLink().Equals(string.Empty))
			{
				base.StartCoroutine(this.SendImpressionTrackRequest(placement.GetImpressionLink()));
			}
		}
		List<int> placementIDs = new List<int>();
		Dictionary<string, string> commonBody = this.downloader.GetCommonBody();
		WWWForm form = new WWWForm();
		foreach (KeyValuePair<string, string> field in commonBody)
		{
			form.AddField(field.Key, field.Value);
		}
		for (int j = 0; j < placements.Count; j++)
		{
			form.AddField("placementIds[" + j + "]", placements[j].GetID());
			placementIDs.Add(placements[j].GetID());
		}
		for (int k = 0; k < this.retryImpressionIDs.Count; k++)
		{
			form.AddField("placementIds[" + (placements.Count + k) + "]", this.retryImpressionIDs[k]);
			placementIDs.Add(this.retryImpressionIDs[k]);
		}
		this.retryImpressionIDs = new List<int>();
		GPCLogs.Log("Track impression of " + placements.Count + " placements", GPCLogs.LogLevel.ALL_EVENTS);
		base.StartCoroutine(this.SendImpressionRequest(this.impressionURL, form, placementIDs));
	}

	private IEnumerator SendImpressionRequest(string url, WWWForm body, List<int> placementIDs)
	{
		UnityWebRequest www = UnityWebRequest.Post(url, body);
		www.chunkedTransfer = false;
		yield return www.SendWebRequest();
		if (www.isNetworkError || www.isHttpError)
		{
			GPCLogs.LogError(www.error);
			this.retryImpressionIDs.AddRange(placementIDs);
		}
		else
		{
			string text = www.downloadHandler.text;
			if (text.Contains("\"success\":true"))
			{
				GPCLogs.Log("Impression tracking worked", GPCLogs.LogLevel.ALL_EVENTS);
			}
			else
			{
				GPCLogs.LogError("Impression tracking failed");
				this.retryImpressionIDs.AddRange(placementIDs);
			}
		}
		www.Dispose();
	}

	/// <summary>
	/// Third-party impression pings are only logged, and a failure is never retried.
	/// </summary>
	private IEnumerator SendImpressionTrackRequest(string url)
	{
		UnityWebRequest www = UnityWebRequest.Get(url);
		www.chunkedTransfer = false;
		yield return www.SendWebRequest();
		if (www.isNetworkError || www.isHttpError)
		{
			GPCLogs.LogError("Error " + www.responseCode + " : " + www.error);
		}
		else
		{
			GPCLogs.Log("Click tracking worked", GPCLogs.LogLevel.ALL_EVENTS);
		}
		www.Dispose();
	}
}
