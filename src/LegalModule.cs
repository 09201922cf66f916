/*
 * Resolves the FAQ and legal links shown to the player, starting from built-in defaults and
 * overwriting them from a per-region JSON list. The region comes from the first location with a
 * country code in the PlayFab player profile. If only a login exists, the profile is fetched again
 * with locations enabled. If no region is known, or its download fails or returns no entries, the
 * "us" list is fetched. If that also fails, the defaults stay.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using IdleEngine.Modules;

using PlayFab;
using PlayFab.ClientModels;

using PlayFab.Json;

public class LegalModule : Singleton<LegalModule>
{
	private const string LEGAL_URL = "https://legal.publisher.example/wp-admin/admin-ajax.php?action=legals&t={[REGION]}&game=tap-mania";

	/// <summary>
	/// Set only when a download returns a non-empty JSON array. LoadDataSync reads it to decide
	/// whether to fall back.
	/// </summary>
	private bool success;

	private string faqLink = "https://legal.publisher.example/legals/english-us-faq/";

	private string otherLink = "https://legal.publisher.example/legals/other-legal-notices/";
	private string privacyLink = "http://www.publisher.example/mprivacy";
	private string termsLink = "http://www.publisher.example/terms";


	public string FAQLink
	{
		get {
			return faqLink;
		}
	}

	public string PrivacyLink
	{
		get {
			return privacyLink;
		}
	}
	
	public string TermsLink
	{
		get {
			return termsLink;
		}
	}

	public string OtherLegalLink
	{
		get {
			return otherLink;
		}
	}

	public void LoadData()
	{
		StartCoroutine(LoadDataSync());
	}


	public IEnumerator LoadDataSync()
	{
		success = false;

		string regionCode = null;

		// backendManager has profile that we call to use
		if (BackendManager.instance.playerProfile != null)
		{
			regionCode = GetRegionCode(BackendManager.instance.playerProfile);
		}
		// user has logged in, but we just don't have the profile in backendManager, so query
		else if (BackendManager.instance.loggedIn)
		{
			// The PlayFab callbacks flip this flag and the coroutine polls it once per frame, so
			// both success and error end the wait.
			bool requestComplete = false;
			PlayFabClientAPI.GetPlayerProfile(new GetPlayerProfileRequest()
			{
				PlayFabId = BackendManager.instance.playfabID,
				ProfileConstraints = new PlayerProfileViewConstraints()
				{
					ShowLocations = true,
				}
			}, result =>
			{
				regionCode = GetRegionCode(result.PlayerProfile);
				TLDebug.Log("PlayerProfile not found in intial login, loaded in second call. Country code: " + regionCode);
				requestComplete = true;
			}, error => {
				TLDebug.Log("ERROR getting player profile:");
				TLDebug.Log(error.ErrorMessage);
				requestComplete = true;
			});
			
			// wait for response
			while (!requestComplete)
			{
				yield return null;
			}
		}
		
		// if test succeeds, download it
		if (!string.IsNullOrEmpty(regionCode))
		{
			// Runs the download inside this coroutine, so the success check below sees its result.
			yield return SubmitRequest(regionCode);
		}
		
		// if did not find it, download US data instead
		if (!success)
		{
			Debug.Log("LEGAL failed to download for region " + regionCode);
			yield return SubmitRequest("us");
		}
	}

	private IEnumerator SubmitRequest(string region)
	{
		// The region code replaces the placeholder token in the query string.
		string url = LEGAL_URL.Replace("{[REGION]}", region);

		WWW www = new WWW(url);

		yield return www;

		object resp = null;
		if (www.error != null)
		{
			Debug.Log("ERROR while download legal: " + www.error);
		}
		else if (!string.IsNullOrEmpty(www.text) && PlayFabSimpleJson.TryDeserializeObject(www.text, out resp))
		{
			JsonArray array = resp as JsonArray;
			if (array != null && array.Count != 0)
			{
				// Counts as success even if no entry matches a known title, which still skips the
				// fallback.
				success = true;

				// loop through the returned json objects
				for (int i = 0; i < array.Count; i++)
				{
					JsonObject entry = array[i] as JsonObject;
					if (entry == null)
					{
						continue;
					}

					object titleValue;
					object linkValue;
					if (!entry.TryGetValue("title", out titleValue) || !entry.TryGetValue("link", out linkValue))
					{
						continue;
					}

					// Titles are tested in FAQ, Privacy, Terms, Other Legal order and the first
					// match wins, so a title containing both "FAQ" and "Privacy" sets only the FAQ
					// link.
					string title = titleValue as string;
					string link = linkValue as string;
					if (title == null || link == null)
					{
						continue;
					}

					// set link based on the title name
					if (title.Contains("FAQ"))
					{
						faqLink = link;
					}
					else if (title.Contains("Privacy"))
					{
						privacyLink = link;
					}
					else if (title.Contains("Terms"))
					{
						termsLink = link;
					}
					else if (title.Contains("Other Legal"))
					{
						otherLink = link;
					}
				}
			}
		}
	}

	private string GetRegionCode(PlayerProfileModel playerProfile)
	{
		if (playerProfile == null || playerProfile.Locations == null || playerProfile.Locations.Count == 0)
		{
			return null;
		}

		List<LocationModel> locations = playerProfile.Locations;
		for (int i = 0; i < locations.Count; i++)
		{
			if (locations[i].CountryCode.HasValue)
			{
				// The country code's name, lower-cased, becomes the region parameter.
				return locations[i].CountryCode.Value.ToString().ToLower();
			}
		}

		return null;
	}
}
