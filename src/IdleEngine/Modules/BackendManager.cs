/*
 * Logs the player into PlayFab and then drives the whole startup load as one coroutine. Login uses
 * the device identifier, with an optional Game Center or Google Play step that can switch to or
 * link a platform account. Loading then covers friends, version checks against title data, the CSV
 * manifest and the files it lists, config, live events, asset bundles and localization. The
 * private busy flags (loggingIn, loadingFriends, downloadingFiles) are polled by
 * PerformWithTimeout, which shares one time budget across all steps and stops counting while
 * holdTimeOut is set. Downloaded files sit in persistentDataPath and are found by name prefix,
 * with the newest chosen by sorted name. The class also resolves assets (bundle, then fallback,
 * then Resources), saves remote data, reads news messages and gives a clock built from device
 * uptime.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using IdleEngine.Helpers;

#pragma warning disable 0618

namespace IdleEngine.Modules {

	public class BackendManager:Singleton<BackendManager> {
		/// <summary>
		/// PlayFab title id, assigned to PlayFabSettings in Awake and also sent with each login
		/// request.
		/// </summary>
		private const string TITLE_ID = "YOUR_TITLE_ID";

		public const string GAME_VERSION = "2017.07.17.1";
		/// <summary>
		/// Part of the manifest URL and of every downloaded file-name prefix, so files saved under
		/// another schema value are never matched and lookups drop back to Resources.
		/// </summary>
		public const string SCHEMA_VERSION = "4";

		public const string ASSET_SCHEMA_VERSION = "4";

		public const string LIVE_EVENTS_SCHEMA_VERSION = "1";
		/// <summary>
		/// Second segment of downloaded file names and of the manifest name, after the base name.
		/// </summary>
		public const string SCOPE = "production";
		public const string BASE_URL = "https://cdn.example/test/game/";

		/// <summary>
		/// Raised with the bundle name once LoadAssetBundleAsync has a non-null bundle.
		/// </summary>
		public Action<string> OnAssetBundleLoaded;

		public delegate void BackendCallback<T>(T obj);
		private delegate bool IsTaskCompleteDelegate();

		public IBackendDelegate backendDelegate;

		public ILoadingListener loadingListener;

		public string playfabID;

		/// <summary>
		/// Busy flags polled by PerformWithTimeout completion checks; each is cleared just before
		/// the matching callback runs.
		/// </summary>
		private bool loggingIn;
		/// <summary>
		/// Set when the manifest or any listed file fails to download or write; it makes
		/// latestManifestsDownloaded false.
		/// </summary>
		private bool manifestDownloadFailed;
		private bool loadingFriends;
		private bool downloadingFiles;

		/// <summary>
		/// Guards LoginAndLoad so only one LoadingCoRoutine runs at a time.
		/// </summary>
		public bool loading;
		public bool loggedIn;
		public bool latestManifestsDownloaded;
		public bool belowMinVersion;
		public bool belowNewestVersion;

		public bool clearAdminEdits;

		/// <summary>
		/// Downloads started but not finished in the current DownloadFiles batch; DownloadFile
		/// decrements it on every outcome, errors included.
		/// </summary>
		public int configFilesRemaining;

		/// <summary>
		/// Set before ConfigManager loads data; GetLatestVersionOfConfigFile logs an error while it
		/// is false.
		/// </summary>
		public bool loaded;

		/// <summary>
		/// Static, so Social.localUser.Authenticate is attempted at most once per process, even if
		/// that attempt failed.
		/// </summary>
		public static bool attemptedNativePlatformAuth = false;

		public Dictionary<string, string> titleData;
		public Dictionary<string, int> virtualCurrency;

		public UserAccountInfo userAccountInfo;
		public PlayerProfileModel playerProfile;

		/// <summary>
		/// Config base name to experiment, and experiment to assigned group; together they select
		/// which downloaded file _GetLatestVersionOfConfigFile reads.
		/// </summary>
		public Dictionary<string, string> csvToExpMap;
		public Dictionary<string, string> experimentToGroupMap;

		/// <summary>
		/// Filled by ProcessAssets from the assets CSV, keyed by asset file name without extension.
		/// </summary>
		public Dictionary<string, string> fileToBundleMap;
		public Dictionary<string, string> fileToFallbacksMap;

		public Dictionary<string, string> publicInfo;
		public Dictionary<string, UserDataRecord> playfabUserData;

		#region UserSettableFlags (MODDING)

		/// <summary>
		/// The first LoginAndLoad call made in a main scene skips all network work; later calls
		/// load normally.
		/// </summary>
		private bool firstLoginAttempt = true;

		#endregion

		/// <summary>
		/// loadingTimedOut stays set for the rest of the run, so later steps are skipped.
		/// loadingTimeElapsed is reset once per LoadingCoRoutine and summed across its steps.
		/// </summary>
		private bool loadingTimedOut;
		private bool holdTimeOut;
		private float loadingTimeElapsed;

		const float maxLoadingTime = 10f; //Max 10 seconds for downloads to happen

		#region DeviceUptime
		//Used to retrieve phone uptime, accurate after quiting the game
		[DllImport("__Internal", EntryPoint="deviceUptime")]
		private static extern double deviceUptime();
		/// <summary>
		/// Estimated wall-clock boot time, so the current time is bootTime plus device uptime.
		/// cachedDiff is that time minus DateTime.Now.
		/// </summary>
		private DateTime? bootTime;
		private TimeSpan? cachedDiff;
		private AndroidJavaClass androidClass;
		#endregion

		#region AssetBundleMembers
		/// <summary>
		/// A null value marks a bundle whose async load was started but has not finished; the key's
		/// presence stops a second load from being queued.
		/// </summary>
		public Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();
		/// <summary>
		/// Bundle URLs with no local file, split by the required flag; required ones are awaited
		/// during loading and background ones are not.
		/// </summary>
		private List<string> _requiredUrls = new List<string>();
		private List<string> _backgroundUrls = new List<string>();
		#endregion

		/// <summary>
		/// PlayGamesPlatform.Activate makes Play Games the active Social platform, so the
		/// Social.localUser calls below go through it.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			var config = new PlayGamesClientConfiguration.Builder()
				.AddOauthScope("profile")
				.Build();

			PlayGamesPlatform.InitializeInstance(config);

			// recommended for debugging:
			PlayGamesPlatform.DebugLogEnabled = true;
			// Activate the Google Play Games platform
			PlayGamesPlatform.Activate();

			PlayFabSettings.TitleId = TITLE_ID;
		}

		/// <summary>
		/// Used as the PlayFab custom id for login, for linking, and as the identifier recorded in
		/// accountInfo.
		/// </summary>
		public static string UniqueId()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}

		/// <summary>
		/// The first call made outside LoadingScene only loads localization and reports false. Any
		/// other call starts the loading coroutine, or reports false at once if a load is already
		/// running.
		/// </summary>
		public void LoginAndLoad(BackendCallback<bool> callback, bool loadTitleAndFriends=true, bool minVersionCheck=true, bool loadConfigAndAssets=true)
		{
			if(IsMainScene() && firstLoginAttempt){
				firstLoginAttempt = false;

				LoadLanguageSource();
				loaded = true;

				if(callback != null){
					callback(false);
				}
			}else{
				firstLoginAttempt = false;

				if(!loading){
					StartCoroutine(LoadingCoRoutine(callback, loadTitleAndFriends, minVersionCheck, loadConfigAndAssets));
				}else{
					callback(false);
				}
			}
		}

		public bool IsMainScene(){
			return SceneManager.GetActiveScene().name != "LoadingScene";
		}

		#region MainLoginFlow
		/// <summary>
		/// Keeps a JSON object in PlayerPrefs that maps each PlayFab id to the identifier it logged
		/// in with; other entries are kept and the same id is overwritten. If the stored text
		/// parses to something other than an object, accountInfo is null and nothing is written.
		/// </summary>
		private void SaveAccountInfo(string identifier){
			string accountInfoString = PlayerPrefs.GetString("accountInfo");

			object accountInfoObj;
			IDictionary<string, object> accountInfo;

			if(!string.IsNullOrEmpty(accountInfoString) && PlayFabSimpleJson.TryDeserializeObject(accountInfoString, out accountInfoObj))
			{
				accountInfo = accountInfoObj as IDictionary<string, object>;
			}else{
				accountInfo = new Dictionary<string, object>();
			}

			if(accountInfo != null && !string.IsNullOrEmpty(playfabID)){
				accountInfo[playfabID] = identifier;

				PlayerPrefs.SetString("accountInfo", PlayFabSimpleJson.SerializeObject(accountInfo));
			}
		}

		/// <summary>
		/// Tries the forced native login first and stops there if it succeeds. Otherwise it logs in
		/// with the custom id, and a failure there is treated as offline. After success it either
		/// starts native auth in the background for a linked account, asks the player (LoadingScene
		/// only, nag pref set), or finishes. Each path clears loggingIn before the callback, since
		/// LoadingCoRoutine polls that flag.
		/// </summary>
		public void Login(BackendCallback<bool> callback)
		{
			loggingIn = true;

			//Check for force native login
			CheckForceNativeLogin(delegate(bool forceResult) {
				if(forceResult){
					loggingIn = false;
					if(callback != null){
						callback(true);
					}
					return;
				}

				TLDebug.Log("AUTH: Main login with custom Id");
				LoginWithCustomId(delegate(bool custResult){
					if(!custResult){
						//Out of network connection, spin it off
						TLDebug.Log("AUTH: User is offline");
						
						loggingIn = false;

						if(callback != null)
						{
							callback(false);
						}
						
						return;
					}
					
					loggedIn = true;

					// LinkedNativePlatformId reads the userAccountInfo that LoginWithCustomId just
					// stored.
					TLDebug.Log("AUTH: Login successful. User is linked to "+LinkedNativePlatformId());

					//Authenticate gaming platform in the background
					if(!Application.isEditor && LinkedNativePlatformId() != null)
					{
						TLDebug.Log("AUTH: User has linked account, logging into GC/GP");
						AuthWithNativePlatform(delegate(bool nativeResult) {
							//Nada
						});

						//Immediately do the callback.
						loggingIn = false;
						
						if(callback != null)
						{
							callback(true);
						}
						
						return;
					}
					else if(!Application.isEditor && !IsMainScene() && PlayerPrefs.GetInt("gamePlatformNag") == 1)
					{
						// Here the callback waits for the prompt and native auth; in the
						// linked-account branch above it fires without waiting.
						NagNativePlatform(delegate(bool nagResult) {
							loggingIn = false;
							
							if(callback != null)
							{
								callback(true);
							}
							
							return;
						});
					}
					else
					{
						TLDebug.Log("AUTH: No native login, moving on...");
						
						loggingIn = false;
						
						if(callback != null)
						{
							callback(true);
						}
					}
				});
			});
		}

		/// <summary>
		/// Runs at most once per install, because dontForceNativeLogin is saved before the attempt,
		/// even if the attempt fails. holdTimeOut pauses the loading timeout while platform UI may
		/// be showing. The success chain is native auth, then Google account login, then a forced
		/// link of the device id to that account. Any failure reports false, and Login falls back
		/// to the custom id.
		/// </summary>
		private void CheckForceNativeLogin(BackendCallback<bool> callback)
		{
			//Check native login
			if(!Application.isEditor && !IsMainScene() && !PlayerPrefs.HasKey("dontForceNativeLogin"))
			{
				PlayerPrefs.SetInt("dontForceNativeLogin", 1);
				PlayerPrefs.Save();
				holdTimeOut = true;

				TLDebug.Log("AUTH: Forcing native login to GC/GP");
				AuthWithNativePlatform(delegate(bool nativeResult) {
					holdTimeOut = false;
					if(nativeResult)
					{
						TLDebug.Log("AUTH: Logging into Playfab with the local native ID");
						LoginWithPlatform(delegate(bool nativePlayfabResult) {
							if(nativePlayfabResult)
							{
								LinkCustomId(delegate(bool linkResult) {
									if(linkResult)
									{
										TLDebug.Log("AUTH: Successfully switched to local native account");
										// remoteOverride is set and the stored friendCode cleared
										// once the device switches to the platform account.
										PlayerPrefs.SetInt("remoteOverride", 1);
										
										PlayerPrefs.DeleteKey("friendCode");
										
										PlayerPrefs.Save();
										
										if(userAccountInfo != null && userAccountInfo.GoogleInfo != null && userAccountInfo.GoogleInfo.GoogleId != null){
											// The Play Games id is only stored when the account
											// has a Google id, and LinkedNativePlatformId checks
											// this pref before the account info.
											PlayerPrefs.SetString("googlePlayGamesID", Social.localUser.id);
										}
										
										loggedIn = true;
										
										if(callback != null)
										{
											callback(true);
										}
									}
									else
									{
										if(callback != null)
										{
											callback(false);
										}
									}
								});
							}
							else
							{
								if(callback != null)
								{
									callback(false);
								}
							}
						});
					}
					else
					{
						if(callback != null)
						{
							callback(false);
						}
					}
				});
			}
			else
			{
				if(callback != null)
				{
					callback(false);
				}
			}
		}

		/// <summary>
		/// The nag pref is cleared before asking, so the player is asked once each time the flag is
		/// set. On a yes, the Google account is force-linked without waiting for the result. The
		/// callback gets the native auth result.
		/// </summary>
		private void NagNativePlatform(BackendCallback<bool> callback)
		{
			PlayerPrefs.SetInt("gamePlatformNag", 0);
			PlayerPrefs.Save();
			holdTimeOut = true;

			backendDelegate.AskForGamePlatformLogin(delegate(bool nagResult) {
				if(!nagResult)
				{
					holdTimeOut = false;
					if(callback != null)
					{
						callback(false);
					}
					return;
				}
					
				TLDebug.Log("AUTH: Naggin user to log into native platform to link");
				AuthWithNativePlatform(delegate(bool nativeResult) {
					holdTimeOut = false;
					if(nativeResult)
					{
						TLDebug.Log("AUTH: Logged into native platform, force-linking");
						LinkGamePlatform(null, true);
					}
					
					if(callback != null)
					{
						callback(nativeResult);
					}
				});
			});
		}

		/// <summary>
		/// Priority is Game Center id, then the stored Play Games id pref, then the Google id from
		/// account info. Returns null before any login has filled userAccountInfo.
		/// </summary>
		public string LinkedNativePlatformId(){
			if(userAccountInfo == null){
				return null;
			}

			if(userAccountInfo.GameCenterInfo!=null && userAccountInfo.GameCenterInfo.GameCenterId!=null){
				return userAccountInfo.GameCenterInfo.GameCenterId;
			}else if(PlayerPrefs.HasKey("googlePlayGamesID")){
				return PlayerPrefs.GetString("googlePlayGamesID");
			}else if(userAccountInfo.GoogleInfo!=null && userAccountInfo.GoogleInfo.GoogleId!=null){
				return userAccountInfo.GoogleInfo.GoogleId;
			}

			return null;
		}

		/// <summary>
		/// An already authenticated local user with a non-empty id succeeds at once. Otherwise only
		/// the first attempt in the process reaches Authenticate.
		/// </summary>
		public void AuthWithNativePlatform(BackendCallback<bool> callback)
		{
			if(Social.localUser != null && Social.localUser.authenticated && !String.IsNullOrEmpty(Social.localUser.id))
			{
				TLDebug.Log("AUTH: User already logged into native platform");
				callback(true);
			}
			else
			{
				if(attemptedNativePlatformAuth){
					TLDebug.Log("AUTH: Already tried logging into native platform and failed, don't want to try again");
					callback(false);
					return;
				}

				attemptedNativePlatformAuth = true;
				Social.localUser.Authenticate(delegate(bool authResult) {
					TLDebug.Log("AUTH: Logged user into native platform, result: "+authResult+" with id "+Social.localUser.id);
					callback(authResult);
				});
			}
		}

		/// <summary>
		/// ForceLink moves the device id onto the current account, so later custom-id logins from
		/// this device open this account.
		/// </summary>
		private void LinkCustomId(BackendCallback<bool> callback)
		{
			PlayFabClientAPI.LinkCustomID(new LinkCustomIDRequest{
				CustomId = UniqueId(),
				ForceLink = true
			},delegate(LinkCustomIDResult result){
				TLDebug.Log ("Successfully linked custom ID to playfab account");

				if(callback != null){
					callback(true);
				}
			},delegate(PlayFabError error){
				if(callback != null){
					callback(false);
				}
			});
		}

		/// <summary>
		/// The callback gets null on success or a PlayFabError. A null token produces a local
		/// InvalidGoogleToken error without calling PlayFab. On success the Google id is recorded
		/// in account info (objects created if missing) and in PlayerPrefs.
		/// </summary>
		public void LinkGamePlatform(BackendCallback<PlayFabError> callback, bool force=false)
		{
			PlayGamesPlatform.Instance.GetServerAuthCode((code, authToken) => {
				if(authToken == null){
					TLDebug.Log("Google Access token is null. Aborting....");
					
					PlayFabError error = new PlayFabError();
					error.Error = PlayFabErrorCode.InvalidGoogleToken;
					
					if(callback != null){
						callback(error);
					}
					return;
				}
				
				TLDebug.Log("Attempting to link with Google play access token");
				
				LinkGoogleAccountRequest request = new LinkGoogleAccountRequest();
				// The second value from GetServerAuthCode is the one sent as ServerAuthCode.
				request.ServerAuthCode = authToken;
				if(force)
				{
					request.ForceLink = true;
				}

				PlayFabClientAPI.LinkGoogleAccount(request, delegate(LinkGoogleAccountResult result){
					TLDebug.Log("Successfully linked google account to playfab account");
					
					if(userAccountInfo == null){
						userAccountInfo = new UserAccountInfo();
					}
					
					if(userAccountInfo.GoogleInfo == null){
						userAccountInfo.GoogleInfo = new UserGoogleInfo();
					}

					userAccountInfo.GoogleInfo.GoogleId = (Social.Active as PlayGamesPlatform).GetUserId();
					
					PlayerPrefs.SetString("googlePlayGamesID", userAccountInfo.GoogleInfo.GoogleId);
					
					if(callback != null){
						callback(null);
					}
				},delegate(PlayFabError error){
					if(callback != null){
						callback(error);
					}
				});
			});
		}

		/// <summary>
		/// CreateAccount makes the first login on a device create the account. The combined info
		/// request returns account info, title data, user data, currency and profile in one call,
		/// replacing the stored fields.
		/// </summary>
		private void LoginWithCustomId(BackendCallback<bool> callback)
		{
			LoginWithCustomIDRequest request = new LoginWithCustomIDRequest{
				TitleId = TITLE_ID,
				CreateAccount = true,
				CustomId = UniqueId()
			};

			request.InfoRequestParameters = new GetPlayerCombinedInfoRequestParams(){
				GetUserAccountInfo = true,
				GetTitleData = true,
				GetUserData = true,
				GetUserVirtualCurrency = true,
				GetPlayerProfile = true
			};

			request.InfoRequestParameters.ProfileConstraints = new PlayerProfileViewConstraints(){
				ShowLocations = true
			};

			TLDebug.Log("Logging in with ID "+UniqueId());

			PlayFabClientAPI.LoginWithCustomID(request, delegate(LoginResult result){
				playfabID = result.PlayFabId;

				SaveAccountInfo(UniqueId());

				TLDebug.Log("Successfully logged in. PlayFab ID: "+playfabID);

				userAccountInfo = result.InfoResultPayload.AccountInfo;
				titleData = result.InfoResultPayload.TitleData;
				playfabUserData = result.InfoResultPayload.UserData;
				virtualCurrency = result.InfoResultPayload.UserVirtualCurrency;
				playerProfile = result.InfoResultPayload.PlayerProfile;

				if(callback != null){
					callback(true);
				}
			},delegate(PlayFabError error){
				TLDebug.Log("ERROR logging in player:");
				TLDebug.Log(error.ErrorMessage);

				if(callback != null)
				{
					callback(false);
				}
			});
		}

		/// <summary>
		/// Same flow as LoginWithCustomId but through a Google server auth code, and the token is
		/// what SaveAccountInfo records. The profile is not requested here, so playerProfile takes
		/// whatever the payload holds.
		/// </summary>
		private void LoginWithPlatform(BackendCallback<bool> callback)
		{
			TLDebug.Log("Logging in with GooglePlay ID "+Social.localUser.id);

			PlayGamesPlatform.Instance.GetServerAuthCode((code, authToken) => {
				if(authToken != null){
					TLDebug.Log("Google access token acquired");
					
					LoginWithGoogleAccountRequest request = new LoginWithGoogleAccountRequest();
					request.TitleId = TITLE_ID;
					request.CreateAccount = true;
					request.ServerAuthCode = authToken;					
					request.InfoRequestParameters = new GetPlayerCombinedInfoRequestParams(){
						GetUserAccountInfo = true,
						GetTitleData = true,
						GetUserData = true,
						GetUserVirtualCurrency = true
					};
					
					request.InfoRequestParameters.ProfileConstraints = new PlayerProfileViewConstraints(){
						ShowLocations = true
					};
					
					PlayFabClientAPI.LoginWithGoogleAccount(request, delegate(LoginResult result){
						playfabID = result.PlayFabId;
						
						titleData = result.InfoResultPayload.TitleData;
						playfabUserData = result.InfoResultPayload.UserData;
						virtualCurrency = result.InfoResultPayload.UserVirtualCurrency;
						userAccountInfo = result.InfoResultPayload.AccountInfo;
						playerProfile = result.InfoResultPayload.PlayerProfile;
						
						SaveAccountInfo(authToken);
						
						TLDebug.Log("Successfully logged in through Google Play. PlayFab ID: "+playfabID);
						
						if(callback != null){
							callback(true);
						}
					},delegate(PlayFabError error){
						TLDebug.Log("ERROR logging in player:");
						TLDebug.Log(error.ErrorMessage);
						
						if(callback != null)
						{
							callback(false);
						}
					});
				}else{
					TLDebug.Log("Failed to acquired Google access token.");

					if(callback != null)
					{
						callback(false);
					}
				}
					
			});
		}
#endregion

#region LoadingFlow
		/// <summary>
		/// loadingFriends stays true until FriendManager answers, and LoadingCoRoutine waits on it
		/// under the timeout.
		/// </summary>
		public void LoadFriends(BackendCallback<bool> callback)
		{
			loadingFriends = true;

			Singleton<FriendManager>.instance.GetFriendData(delegate(bool result){
				loadingFriends = false;

				if(result){
					if(callback != null){
						callback(true);
					}
				}else{
					if(callback != null)
					{
						callback(false);
					}
				}
			});
		}

		/// <summary>
		/// Once any step has timed out, later steps are skipped without running their action.
		/// Otherwise the action runs, and completion is polled each frame. Time counts only while
		/// holdTimeOut is false, and the budget is shared: if login takes 7 s, friends get 3 s. A
		/// timeout stops waiting but does not cancel the work already started.
		/// </summary>
		IEnumerator PerformWithTimeout(string taskName, Action action, IsTaskCompleteDelegate completionCheck)
		{
			if(loadingTimedOut){
				TLDebug.Log("SKIPPING "+taskName+" due to previous timeout");
				yield break;
			}

			action();

			while(!completionCheck()){
				yield return null;

				if(holdTimeOut){
					continue;
				}

				loadingTimeElapsed += Time.deltaTime;
				if(loadingTimeElapsed > maxLoadingTime){
					TLDebug.Log("TIMEOUT during "+taskName);
					loadingTimedOut = true;
					yield break;
				}
			}
		}

		/// <summary>
		/// Listener notifications fire after each stage even when that stage was skipped, so a
		/// loading UI always moves forward.
		/// </summary>
		IEnumerator LoadingCoRoutine(BackendCallback<bool> callback, bool loadTitleAndFriends=true, bool minVersionCheck=true, bool loadConfigAndAssets=true)
		{
			loading = true;

			loadingTimeElapsed = 0;

			yield return PerformWithTimeout("Login", delegate {
				Login(null);
			}, delegate {
				return !loggingIn;
			});

			if(loadingListener != null){
				loadingListener.LoginComplete();
			}

			// Friends load only after a successful login, since loggedIn is false when offline.
			if(loggedIn && loadTitleAndFriends)
			{
				yield return PerformWithTimeout("Load Friends", delegate {
					LoadFriends(null);
				}, delegate {
					return !loadingFriends;
				});
			}

			if(loadingListener != null){
				loadingListener.FriendsLoaded();
			}

			TLDebug.Log("Finished logging in and loading manifest...");

			bool useLocal = false;
			if(titleData != null && minVersionCheck)
			{
				String gameVersion = GetVersion();
				TLDebug.Log("Game version is: "+gameVersion);

				string minVersion;

				// Versions are compared with string CompareTo, so ordering follows characters, not
				// numeric parts. Below min_version, localization is loaded so the delegate's UI
				// can show text, and the callback gets false.
				if(titleData.TryGetValue("min_version", out minVersion))
				{
					if(gameVersion.CompareTo(minVersion) < 0)
					{
						belowMinVersion = true;

						LoadLanguageSource();

						backendDelegate.GameBelowMinVersion();
						if(callback != null)
						{
							callback(false);
						}
						yield break;
					}
				}

				string maxVersion;
				if(titleData.TryGetValue("max_version", out maxVersion))
				{
					// Below max_version the coroutine waits on the delegate with no timeout until
					// its callback runs.
					if(gameVersion.CompareTo(maxVersion) < 0)
					{
						belowNewestVersion = true;
						
						bool waitingForResponse = true;
						backendDelegate.GameBelowNewestVersion(delegate(bool result) {
							waitingForResponse = false;
						});

						while(waitingForResponse){
							yield return null;
						}
					}
				}
			}

			//Check downloaded config files
			if(!useLocal && !IsMainScene() && loadConfigAndAssets && !loadingTimedOut)
			{
				WWW www = new WWW(BASE_URL+"manifest-"+SCOPE+"-"+SCHEMA_VERSION+".csv");
				
				//Download the file
				yield return PerformWithTimeout("Download Manifest", delegate {
				}, delegate {
					return www.isDone;
				});

				// On failure, config later resolves from files already on disk or from Resources.
				if(loadingTimedOut || www.error != null){
					TLDebug.Log("Error downloading manifest. "+www.error);

					manifestDownloadFailed = true;
				}else{
					List<string> filesToDownload = ProcessManifest(www.text);

					// DownloadFiles runs as its own coroutine, and this step waits on
					// downloadingFiles under the shared timeout.
					yield return PerformWithTimeout("Download CSVs", delegate {
						StartCoroutine(DownloadFiles(filesToDownload));
					}, delegate {
						return !downloadingFiles;
					});
				}
			}

			// When no manifest was processed (main scene, timeout or error), the experiment maps
			// are rebuilt from prefs so lookups still pick the player's group files.
			if(csvToExpMap == null && loadConfigAndAssets){
				LoadExpDataFromPrefs();
			}

			if(loadConfigAndAssets){
				latestManifestsDownloaded = useLocal || (!loadingTimedOut && !manifestDownloadFailed);
			}
			// Set before ConfigManager.LoadData so its config lookups do not log the not-loaded
			// error.
			loaded = true;

			yield return Singleton<ConfigManager>.instance.LoadData();

			if(loadingListener != null){
				loadingListener.CSVProcessed();
			}

			if(loadTitleAndFriends){
				Singleton<LiveEventsManager>.instance.ProcessLiveEvents();
			}

			if(loadingListener != null){
				loadingListener.LiveEventsProcessed();
			}

			if(loadConfigAndAssets){
				// Required bundles are awaited with no timeout, while background bundles start and
				// the load goes on.
				yield return ProcessAssets();

				if(!IsMainScene()){
					TLDebug.Log("Downloading required asset bundles...");
					yield return DownloadFiles(_requiredUrls);

					TLDebug.Log("Downloading non-required asset bundles...");
					StartCoroutine(DownloadFiles(_backgroundUrls));
				}
			}

			if(loadingListener != null){
				loadingListener.AssetsProcessed();
			}

			LoadLanguageSource();

			if(loadingListener != null){
				loadingListener.LanguageProcessed();
			}

			loading = false;

			if(callback != null){
				// The callback reports false if any step timed out.
				callback(!loadingTimedOut);
			}
		}

		/// <summary>
		/// Imports the localization CSV (newest download, else Resources) into the first I2 source,
		/// replacing its contents. A current language missing from the data is reset to English
		/// before everything is re-localized.
		/// </summary>
		private void LoadLanguageSource(){
			I2.Loc.LocalizationManager.UpdateSources();
			I2.Loc.LocalizationManager.Sources[0].Import_CSV("", _GetLatestVersionOfConfigFile("localization", false), I2.Loc.eSpreadsheetUpdateMode.Replace, ',');

			if(!I2.Loc.LocalizationManager.GetAllLanguages().Contains(I2.Loc.LocalizationManager.CurrentLanguage))
			{
				I2.Loc.LocalizationManager.CurrentLanguage = "English";
			}

			I2.Loc.LocalizationManager.LocalizeAll(false);

			TLDebug.Log("LANGUAGE (Unity) set to "+Application.systemLanguage+" I2.Loc: "+I2.Loc.LocalizationManager.CurrentLanguage);
		}

		/// <summary>
		/// Reads the assets CSV. For each row it maps file to bundle and fallback, and replaces
		/// _PLATFORM_ with Android, or with iOS on any other platform. URLs are de-duplicated in
		/// first-seen order, and a URL becomes required if any row marks it so. For example, two
		/// rows with the same URL marked false then true make it required. The required column must
		/// parse as a Boolean or the parse throws.
		/// </summary>
		IEnumerator ProcessAssets()
		{
			fileToBundleMap = new Dictionary<string, string>();
			fileToFallbacksMap =new Dictionary<string, string>();

			Dictionary<string, bool> urlDict = new Dictionary<string, bool>();
			List<string> urlList = new List<string>();
			yield return CSVLoader.ReadCSVFromFileRoutine("assets", delegate(Dictionary<string, string> lineDict) {
				string file = Path.GetFileNameWithoutExtension(lineDict["file"]);
				string bundle = lineDict["bundle"];
				string url = lineDict["bundle_link"];
				string fallback = lineDict["fallback"];
				bool required = Boolean.Parse(lineDict["required"]);

				if(Application.platform == RuntimePlatform.Android){
					url = url.Replace("_PLATFORM_", "Android");
				}else{
					url = url.Replace("_PLATFORM_", "iOS");
				}

				fileToBundleMap[file] = bundle;
				if(fallback != null && fallback.Length > 0){
					fileToFallbacksMap[file] = fallback;
				}

				if(url.Length > 0){
					bool _required;
					if(!urlDict.TryGetValue(url, out _required)){
						urlList.Add(url);
					}

					urlDict[url] = (required || _required);
				}
			});

			_requiredUrls.Clear();
			_backgroundUrls.Clear();
			for(int i=0; i<urlList.Count; i++){
				string url = urlList[i];

				string filename = Path.GetFileName(new Uri(url).AbsolutePath);
				if(!File.Exists(Application.persistentDataPath+Path.DirectorySeparatorChar+filename)){
					TLDebug.Log("File does not exist: "+Application.persistentDataPath+Path.DirectorySeparatorChar+filename);

					//Add it to be downloaded
					if(urlDict[url]){
						_requiredUrls.Add(url);
					}else{
						_backgroundUrls.Add(url);
					}
				}else{
					// The bundle name is the file-name text before the first '-', matching the
					// prefix GetLatestVersionOfAssetBundle searches for.
					string bundle = filename.Split('-')[0];
					StartCoroutine(LoadAssetBundleAsync(bundle, Application.persistentDataPath+Path.DirectorySeparatorChar+filename));
					loadedBundles[bundle] = null;
				}
			}
		}

		/// <summary>
		/// Rows without an experiment download their link directly. Experiment rows add weight
		/// copies of their group to a bag per experiment, so a group's chance follows its weight.
		/// Weights A=1 and B=3 give [A,B,B,B], and after shuffling B is first three times in four.
		/// The group is chosen once per experiment, and other CSVs in that experiment reuse it from
		/// prefs. Returns only links whose file is not already on disk.
		/// </summary>
		List<string> ProcessManifest(string manifest)
		{
			List<string> urlList = new List<string>();

			csvToExpMap = new Dictionary<string, string>();
			experimentToGroupMap = new Dictionary<string, string>();
			Dictionary<string, List<string>> expToGroupBagMap = new Dictionary<string, List<string>>();
			Dictionary<string, string> csvAndGroupToLinkMap = new Dictionary<string, string>();

			CSVLoader.ReadCSVFromString(manifest, delegate(Dictionary<string, string> lineDict) {
				// The .csv and .json endings are stripped so keys match the bare names passed to
				// _GetLatestVersionOfConfigFile.
				string csv = lineDict["csv"].Replace(".csv", string.Empty).Replace(".json", string.Empty);
				string experiment = lineDict["experiment"];
				string link = lineDict["link"];

				if(experiment == null || experiment.Length == 0){
					//All CSVs need to target an experiment...this one does not, so add it to the non-experiment list
					urlList.Add(link);
				}else{
					string group = lineDict["group"];
					// Int32.Parse throws on a non-numeric weight, and weight 0 adds no entries; if
					// every weight is 0, taking groupBag[0] throws.
					int weight = Int32.Parse(lineDict["weight"]);

					csvToExpMap[csv] = experiment;
					csvAndGroupToLinkMap[csv+"_"+group] = link;
					List<string> groupBag;
					if(!expToGroupBagMap.TryGetValue(experiment, out groupBag)){
						groupBag = new List<string>();
						expToGroupBagMap[experiment] = groupBag;
					}

					for(int j=0; j<weight; j++){
						groupBag.Add(group);
					}
				}
			});

			List<string> csvList = new List<string>(csvToExpMap.Keys);

			StringBuilder csvSB = new StringBuilder();
			for(int i=0; i<csvList.Count; i++){
				string csv = csvList[i];

				string exp = csvToExpMap[csv];

				//Look up the group in our Prefs
				string group = PlayerPrefs.GetString("experiment-"+exp+"-group", null);
				// A stored group is kept unless it is empty or this CSV has no link for it, for
				// example when the group was dropped from the manifest; then a new group is
				// rolled.
				if(group == null || group.Length == 0 || !csvAndGroupToLinkMap.ContainsKey(csv+"_"+group)){
					//We aren't currently part of the experiment, roll the dice
					List<string> groupBag = expToGroupBagMap[exp];
					groupBag.Shuffle();
					group = groupBag[0];
					PlayerPrefs.SetString("experiment-"+exp+"-group", group);
					// The csv-to-experiment entry lets LoadExpDataFromPrefs rebuild the maps
					// without a manifest.
					PlayerPrefs.SetString("csv-"+csv+"-experiment", exp);
					PlayerPrefs.Save();

					TLDebug.Log("Experiment "+exp+" not found in Prefs, randomly assigning to "+group);
				}else{
					TLDebug.Log("Experiment "+exp+" found in Prefs, assigned to "+group);
				}

				string url = csvAndGroupToLinkMap[csv+"_"+group];
				urlList.Add(url);

				if(csvSB.Length > 0){
					csvSB.Append(',');
				}
				csvSB.Append(csv);

				experimentToGroupMap[exp] = group;
			}

			TLDebug.Log("Saving list of csvs to PlayerPrefs: "+csvSB.ToString());
			// The comma-joined list of experiment CSV names, read back by LoadExpDataFromPrefs.
			PlayerPrefs.SetString("experiment_csvs", csvSB.ToString());
			PlayerPrefs.Save();

			List<string> filesToDownload = new List<string>();

			for(int i=0; i<urlList.Count; i++){
				string url = urlList[i];
				
				string filename = Path.GetFileName(new Uri(url).AbsolutePath);
				if(!File.Exists(Application.persistentDataPath+Path.DirectorySeparatorChar+filename)){
					TLDebug.Log("File does not exist: "+Application.persistentDataPath+Path.DirectorySeparatorChar+filename);

					//Add it to be downloaded
					filesToDownload.Add(url);
				}
			}

			return filesToDownload;
		}

		/// <summary>
		/// Rebuilds both maps from the prefs ProcessManifest writes. CSVs missing an experiment or
		/// a group are skipped, so they resolve through the non-experiment name pattern.
		/// </summary>
		private void LoadExpDataFromPrefs()
		{
			TLDebug.Log("Loading exp data from Prefs...");

			csvToExpMap = new Dictionary<string, string>();
			experimentToGroupMap = new Dictionary<string, string>();

			string csvList = PlayerPrefs.GetString("experiment_csvs");

			if(csvList != null && csvList.Length > 0){
				TLDebug.Log("Found the following CSVs: "+csvList);

				string[] csvArray = csvList.Split(',');

				for(int i=0; i<csvArray.Length; i++){
					string csv = csvArray[i];

					//First get the experiment
					string exp = PlayerPrefs.GetString("csv-"+csv+"-experiment");
					if(exp == null || exp.Length == 0){
						continue;
					}

					string group = PlayerPrefs.GetString("experiment-"+exp+"-group");
					if(group == null || group.Length == 0){
						continue;
					}

					TLDebug.Log("For "+csv+" found exp "+exp+" in group "+group);

					csvToExpMap[csv] = exp;
					experimentToGroupMap[exp] = group;
				}
			}
		}

		/// <summary>
		/// In-flight downloads after starting index i equal configFilesRemaining minus the (Count -
		/// i - 1) not yet started. The loop waits while that is 4 or more, capping concurrency at
		/// 4. With 10 files and i = 3, remaining 10 minus 6 unstarted gives 4 running, so it waits.
		/// It then waits for all files to finish before clearing downloadingFiles.
		/// </summary>
		IEnumerator DownloadFiles(List<string> filesToDownload){
			downloadingFiles = true;
			TLDebug.Log("Total of "+filesToDownload.Count+" files to be downloaded...");

			if(filesToDownload.Count > 0){
				configFilesRemaining = filesToDownload.Count;
				for(int i=0; i<filesToDownload.Count; i++){
					StartCoroutine(DownloadFile(filesToDownload[i]));
					while(configFilesRemaining - (filesToDownload.Count - i - 1) >= 4){
						yield return null;
					}
				}

				while(configFilesRemaining > 0){
					yield return null;
				}
			}

			downloadingFiles = false;
			TLDebug.Log("File downloading finished");
		}

		IEnumerator DownloadFile(string fileUrl){
			string filename = Path.GetFileName(new Uri(fileUrl).AbsolutePath);

			TLDebug.Log("Downloading "+filename+"...");
			
			WWW www = new WWW(fileUrl);
			
			yield return www;

			if(www.error != null){
				TLDebug.Log("Error downloading "+filename+". "+www.error);

				manifestDownloadFailed = true;
			}else{
				try {
					File.WriteAllBytes(Application.persistentDataPath+Path.DirectorySeparatorChar+filename, www.bytes);
				}catch{
					TLDebug.Log("FAILED TO WRITE OUT FILE: "+fileUrl);
					manifestDownloadFailed = true;
				}

				// The category is the text before the first '-' or '.'. If it names a bundle, the
				// old bundle is unloaded, older files are deleted and the new file loads async;
				// otherwise the config lookup with delete prunes older versions and its text is
				// discarded.
				string category = filename.Split('-', '.')[0];
				if(fileToBundleMap != null && new List<string>(fileToBundleMap.Values).Contains(category)){
					//AssetBundle! Need to reload it
					if(loadedBundles.ContainsKey(category) && loadedBundles[category] != null){
						loadedBundles[category].Unload(false);

						loadedBundles.Remove(category);
					}

					GetLatestVersionOfAssetBundle(category, true);

					StartCoroutine(LoadAssetBundleAsync(category, Application.persistentDataPath+Path.DirectorySeparatorChar+filename));
					loadedBundles[category] = null;
				}else{
					_GetLatestVersionOfConfigFile(category, true);
				}
			}

			// Debug info
			configFilesRemaining--;
			TLDebug.Log("Finished downloading "+filename+". "+configFilesRemaining+" files left");
		}

		/// <summary>
		/// A call made before loaded logs an error but still returns the file text.
		/// </summary>
		public string GetLatestVersionOfConfigFile(string filename, bool deletePreviousVersions=false){
			if(!loaded){
				Debug.LogError("Attempting to find latest version of "+filename+" before loading has finished");
			}

			return _GetLatestVersionOfConfigFile(filename, deletePreviousVersions);
		}

		/// <summary>
		/// In Directory.GetFiles each '?' matches one character, so the default pattern needs a
		/// timestamp-shaped segment after name-scope-schema. Experiment CSVs instead match
		/// name-scope-schema-experiment-group. With no match, Data/&lt;name&gt; from Resources is
		/// returned. The sorted last path is taken as newest, and deletion only removes files
		/// sharing its extension.
		/// </summary>
		private string _GetLatestVersionOfConfigFile(string filename, bool deletePreviousVersions=false){
			string prefix = filename+"-"+SCOPE+"-"+SCHEMA_VERSION+"-????-??-??T??-??-??";

			string experiment = null;
			if(csvToExpMap != null && csvToExpMap.TryGetValue(filename, out experiment)){
				string group = experimentToGroupMap[experiment];
				prefix = filename+"-"+SCOPE+"-"+SCHEMA_VERSION+"-"+experiment+"-"+group;
			}

			string[] existingFiles = Directory.GetFiles(Application.persistentDataPath+Path.DirectorySeparatorChar, prefix+"*");

			bool usingLocal = existingFiles.Length == 0;
			if(usingLocal){
				TLDebug.Log("Using local version of "+prefix);
				TextAsset asset = Resources.Load<TextAsset>("Data/"+filename);
				return asset.text;
			}else{
				TLDebug.Log("Found "+existingFiles.Length+" downloaded version(s) of "+filename+": "+existingFiles[existingFiles.Length-1]);
			}

			Array.Sort(existingFiles);
			string lastFile = existingFiles[existingFiles.Length-1];

			//If no previousVersionsToDelete flag, then just exit out here
			if(deletePreviousVersions && existingFiles.Length > 1){
				string[] allFiles = existingFiles;

				for(int i=0; i<existingFiles.Length; i++){
					if(allFiles[i] != lastFile && Path.GetExtension(allFiles[i]) == Path.GetExtension(lastFile)){
						TLDebug.Log("Deleting old version: "+allFiles[i]);
						File.Delete(allFiles[i]);
					}
				}
			}

			return File.ReadAllText(lastFile);
		}

		/// <summary>
		/// Returns the path, not the contents, or null when no file starts with
		/// bundle-scope-schema. When deletion is asked for, older files with the same extension are
		/// removed.
		/// </summary>
		public string GetLatestVersionOfAssetBundle(string bundle, bool deletePreviousVersions=false){
			string prefix = bundle+"-"+SCOPE+"-"+SCHEMA_VERSION;

			string[] existingFiles = Directory.GetFiles(Application.persistentDataPath+Path.DirectorySeparatorChar, prefix+"*");

			if(existingFiles.Length > 0){
				TLDebug.Log("Found "+existingFiles.Length+" downloaded version(s) of "+bundle+": "+existingFiles[existingFiles.Length-1]);
			}else{
				return null;
			}

			Array.Sort(existingFiles);
			string lastFile = existingFiles[existingFiles.Length-1];

			//If no previousVersionsToDelete flag, then just exit out here
			if(deletePreviousVersions && existingFiles.Length > 0){
				string[] allFiles = existingFiles;

				for(int i=0; i<existingFiles.Length; i++){
					if(allFiles[i] != lastFile && Path.GetExtension(allFiles[i]) == Path.GetExtension(lastFile)){
						TLDebug.Log("Deleting old version: "+allFiles[i]);
						File.Delete(allFiles[i]);
					}
				}
			}

			return lastFile;
		}

		/// <summary>
		/// Tries the bundle first, loading it synchronously, or only starting an async load when
		/// asyncLoadBundle is set. With no asset from the bundle it uses the fallback: sprites
		/// through SpriteManager, anything else through Resources. Last comes Resources.Load of
		/// assetPath. A bundle still loading (null entry) or loaded async by this call gives no
		/// bundle asset yet. unloadBundle uses Unload(false), keeping returned assets alive, and
		/// drops the map entry so the next call reloads.
		/// </summary>
		public T LoadAsset<T>(string assetPath, bool unloadBundle=false, bool asyncLoadBundle=false) where T : UnityEngine.Object
		{
			T asset = null;

			string file = Path.GetFileNameWithoutExtension(assetPath);

			string bundle;
			if(fileToBundleMap != null && fileToBundleMap.TryGetValue(file, out bundle)){
				AssetBundle ab = null;
				if(!loadedBundles.TryGetValue(bundle, out ab)){
					string bundleFile = GetLatestVersionOfAssetBundle(bundle);
					if(bundleFile != null){
						if(!asyncLoadBundle){
							ab = AssetBundle.LoadFromFile(bundleFile);
							if(ab != null){
								loadedBundles[bundle] = ab;
							}
						}else{
							StartCoroutine(LoadAssetBundleAsync(bundle, bundleFile));
							loadedBundles[bundle] = null;
						}
					}
				}

				if(ab != null){
					asset = ab.LoadAsset<T>(file);

					if(unloadBundle){
						ab.Unload(false);
						loadedBundles.Remove(bundle);
					}
				}

				string fallback;
				if(asset == null && fileToFallbacksMap != null && fileToFallbacksMap.TryGetValue(file, out fallback)){
					if(typeof(T) == typeof(Sprite)){
						asset = Singleton<SpriteManager>.instance.GetSprite(Path.GetFileNameWithoutExtension(fallback)) as T;
					}else{
						asset = Resources.Load<T>(fallback);
					}
					Debug.Log("*****ASSET "+file+" not found, falling back to "+fallback+". Success: "+(asset != null));
				}
			}

			if(asset == null){
				asset = Resources.Load<T>(assetPath);
			}

			return asset;
		}

		/// <summary>
		/// The source is chosen before loading starts, so if the bundle request later yields null
		/// there is no fallback. Fallbacks here always go through Resources.LoadAsync, sprites
		/// included.
		/// </summary>
		public IdleEngine.Helpers.AsyncAsset<T> LoadAssetAsync<T>(string assetPath, bool unloadBundle=false, bool asyncLoadBundle = false) where T : UnityEngine.Object
		{
			string file = Path.GetFileNameWithoutExtension(assetPath);
			
			string bundle;
			if(fileToBundleMap != null && fileToBundleMap.TryGetValue(file, out bundle)){
				AssetBundle ab = null;
				if(!loadedBundles.TryGetValue(bundle, out ab)){
					string bundleFile = GetLatestVersionOfAssetBundle(bundle);
					if(bundleFile != null){
						if(!asyncLoadBundle){
							ab = AssetBundle.LoadFromFile(bundleFile);
							if(ab != null){
								loadedBundles[bundle] = ab;
							}
						}else{
							StartCoroutine(LoadAssetBundleAsync(bundle, bundleFile));
							loadedBundles[bundle] = null;
						}
					}
				}
				
				if(ab != null){
					return new AsyncAsset<T>(ab.LoadAssetAsync<T>(file));
				}
				
				string fallback;
				if(fileToFallbacksMap != null && fileToFallbacksMap.TryGetValue(file, out fallback)){
					Debug.Log("*****ASSET "+file+" not found, falling back to "+fallback);
					return new AsyncAsset<T>(Resources.LoadAsync<T>(fallback));
				}
			}

			return new AsyncAsset<T>(Resources.LoadAsync<T>(assetPath));
		}

		/// <summary>
		/// If the bundle fails to load, the null entry set by the caller stays and no event is
		/// raised.
		/// </summary>
		IEnumerator LoadAssetBundleAsync(string bundle, string bundleFile){
			AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(bundleFile);
			yield return request;

			if(request.assetBundle != null){
				loadedBundles[bundle] = request.assetBundle;

				if(OnAssetBundleLoaded != null){
					OnAssetBundleLoaded(bundle);
				}
			}
		}

		/// <summary>
		/// Assets not mapped to any bundle count as available, since they come from Resources. With
		/// requireBundleLoaded the bundle must be fully loaded; without it, a map entry (even
		/// pending) or a file on disk is enough.
		/// </summary>
		public bool IsAssetDownloaded(string assetPath, bool requireBundleLoaded=true)
		{
			string file = Path.GetFileNameWithoutExtension(assetPath);

			string bundle;
			if(fileToBundleMap != null && fileToBundleMap.TryGetValue(file, out bundle)){
				if(requireBundleLoaded){
					AssetBundle ab;
					if(!loadedBundles.TryGetValue(bundle, out ab) || ab == null){
						return false;
					}
				}else if(!loadedBundles.ContainsKey(bundle) && GetLatestVersionOfAssetBundle(bundle) == null){
					return false;
				}
			}

			return true;
		}

		public void UnloadAllAssetBundles()
		{
			Debug.Log("UNLOADING all asset bundles");
			if(loadedBundles == null){
				return;
			}

			List<AssetBundle> bundles = new List<AssetBundle>(loadedBundles.Values);
			
			for(int i=0; i<bundles.Count; i++){
				if(bundles[i] != null){
					// Unload(true) also destroys every object already loaded from the bundle.
					bundles[i].Unload(true);
				}
			}
		}

		void OnDestroy()
		{
			UnloadAllAssetBundles();
		}
#endregion

		/// <summary>
		/// With clearAdminEdits set, the admin_edits key is removed in the same update. The flag
		/// resets only on success, so a failed save retries the removal next time.
		/// </summary>
		public void SaveRemote(Dictionary<string, string> data, BackendCallback<bool> callback)
		{
			UpdateUserDataRequest request = new UpdateUserDataRequest();
			request.Data = data;

			if(clearAdminEdits)
			{
				request.KeysToRemove = new List<string>{"admin_edits"};
			}

			PlayFabClientAPI.UpdateUserData(request,delegate(UpdateUserDataResult result){
				TLDebug.Log("SAVED remote data.");
				clearAdminEdits = false;
				if(callback != null){
					callback(true);
				}
			},delegate(PlayFabError error){
				TLDebug.Log("ERROR pushing remote savegame:");
				TLDebug.Log(error.ErrorMessage);

				if(callback != null)
				{
					callback(false);
				}
			});
		}

		/// <summary>
		/// The callback gets true whenever the request succeeds; the function's own result is not
		/// passed through CheckCloudscriptError.
		/// </summary>
		public void PushNotify(string playerId, string subject, string message, BackendCallback<bool> callback)
		{
			PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest{
				FunctionName = "sendPushNotif",
				FunctionParameter = new Dictionary<string, string>{
						{"Id", playerId},
						{"Subject", subject},
						{"Msg", message}
					}
			},delegate(ExecuteCloudScriptResult result){
				TLDebug.Log("Sent push notification");
				if(callback != null){
					callback(true);
				}
			},delegate(PlayFabError error){
				TLDebug.Log("ERROR sending push notification:");
				TLDebug.Log(error.ErrorMessage);

				if(callback != null)
				{
					callback(false);
				}
			});
		}

		public string GetVersion()
		{
			return GAME_VERSION;
		}

		/// <summary>
		/// The local copy is always replaced. The push happens only when requested and logged in,
		/// storing JSON under publicInfo with Public permission, and the callback is not called
		/// when nothing is pushed.
		/// </summary>
		public void SetPublicInfo(Dictionary<string, string> publicInfo, bool push=false, BackendCallback<bool> callback=null)
		{
			this.publicInfo = new Dictionary<string, string>(publicInfo);
			if(push && loggedIn){
				PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest{
					Data = new Dictionary<string, string>{ {"publicInfo", PlayFabSimpleJson.SerializeObject(publicInfo)} },
					Permission = UserDataPermission.Public
				},delegate(UpdateUserDataResult result){
					TLDebug.Log("SAVED public data.");
					if(callback != null){
						callback(true);
					}
				},delegate(PlayFabError error){
					TLDebug.Log("ERROR pushing public data:");
					TLDebug.Log(error.ErrorMessage);

					if(callback != null)
					{
						callback(false);
					}
				});
			}
		}

		/// <summary>
		/// Returns true, meaning failure, only when FunctionResult is null; in that case the script
		/// error and logs are printed. A non-null result returns false even if logs exist.
		/// </summary>
		public bool CheckCloudscriptError(string call, ExecuteCloudScriptResult csResult)
		{
			if(csResult.FunctionResult == null){
				TLDebug.Log("No result from "+call);

				if(csResult.Error!=null){
					TLDebug.Log(call+": ScriptExecutionError: "+csResult.Error.Message);
					TLDebug.Log(csResult.Error.StackTrace);
				}

				if(csResult.Logs!=null){
					for(int i=0; i<csResult.Logs.Count; i++){
						TLDebug.Log(csResult.Logs[i].Level+": "+csResult.Logs[i].Message);
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Title data "news" is a JSON array of objects. An entry is kept when its ts parses and is
		/// later than minTime, and its platform (if any) is not for the other mobile OS. Its text
		/// is msg_&lt;current language code&gt;, else msg_en. Returns an empty list when not logged
		/// in or when news is missing or unparsable.
		/// </summary>
		public List<string> GetMessagesOfTheDay(DateTime minTime){
			string motdString = null;
			object motdObj = null;

			List<string> messages = new List<string>();
			//Try to retrieve data
			if (!loggedIn || titleData == null
				|| !titleData.TryGetValue("news", out motdString)
			    || String.IsNullOrEmpty (motdString)
				|| !PlayFabSimpleJson.TryDeserializeObject (motdString, out motdObj))
			{
				return messages;
			}

			JsonArray motd = motdObj as JsonArray;

			DateTime t;

			for(int i=0; i<motd.Count; i++){
				JsonObject o = motd[i] as JsonObject;

				if(o.TryGetValue("ts", out motdObj) && DateTime.TryParse((string)motdObj, out t) && t > minTime){
					if(o.TryGetValue("platform", out motdObj)){
						String platform = motdObj as String;

						if((platform.Equals("android") && Application.platform != RuntimePlatform.Android)
						   || (platform.Equals("ios") && Application.platform != RuntimePlatform.IPhonePlayer)){
							continue;
						}
					}

					string key = "msg_"+I2.Loc.LocalizationManager.CurrentLanguageCode;
					if(o.TryGetValue(key, out motdObj) && !String.IsNullOrEmpty((string)motdObj)){
						messages.Add((string)motdObj);
					}else if(o.TryGetValue("msg_en", out motdObj) && !String.IsNullOrEmpty((string)motdObj)){
						messages.Add((string)motdObj);
					}
				}
			}

			return messages;
		}

#region TimeLogic
		/// <summary>
		/// Pausing saves boot time and uptime. Resuming clears both caches so the next GetTime
		/// rebuilds them, in case the device was rebooted or its clock changed meanwhile.
		/// </summary>
		void OnApplicationPause(bool paused) {
			//When pausing, save the current time
			if(paused)
			{
				SaveServerTime();
			}else{
				//Recalculate connection
				bootTime = null;
				cachedDiff = null;
			}
		}

		/// <summary>
		/// The boot time is derived from the server clock, so later GetTime calls follow the server
		/// rather than the device clock. Server 12:00:00 with 3600 s uptime gives bootTime
		/// 11:00:00, and 60 s later GetTime returns 12:01:00.
		/// </summary>
		public void SetServerTime(string serverTimeStr)
		{
			DateTime serverTime;
			if(DateTime.TryParse(serverTimeStr, out serverTime)){
				bootTime = serverTime.AddSeconds(-GetDeviceUptime());
				cachedDiff = serverTime.Subtract(DateTime.Now);

				SaveServerTime();

				TLDebug.Log("******Setting server time: "+bootTime.ToString()+" based on string "+serverTimeStr+" and uptime of "+GetDeviceUptime()+". Cached diff: "+cachedDiff.Value.ToString());
			}
		}

		public void SaveServerTime()
		{
			if(bootTime != null){
				PlayerPrefs.SetString("bootTime", bootTime.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
				// Uptime is saved with the boot time; a smaller uptime later means a reboot, and
				// GetTime then ignores the stored boot time.
				PlayerPrefs.SetInt("upTime", (int)GetDeviceUptime());
				
				PlayerPrefs.Save();
			}
		}

		/// <summary>
		/// In the editor, or with ignoreHardwareClock set, the system clock is used. Otherwise
		/// bootTime is rebuilt if missing: from prefs when uptime has not gone backwards, else from
		/// the device clock. With cached, it returns now plus cachedDiff without querying uptime;
		/// otherwise it returns bootTime plus uptime and refreshes cachedDiff.
		/// </summary>
		public DateTime GetTime(bool utc=true, bool cached=false){
			if(Application.isEditor || PlayerPrefs.GetInt("ignoreHardwareClock") == 1)
			{
				return utc ? DateTime.UtcNow : DateTime.Now;
			}

			if(bootTime == null){
				TLDebug.Log("******Null boottime. Uptime: "+GetDeviceUptime()+" vs prev: "+PlayerPrefs.GetInt("upTime")+" PlayerPrefs: "+PlayerPrefs.GetString("bootTime"));

				DateTime prefsBootTime;
				if(PlayerPrefs.HasKey("bootTime") && PlayerPrefs.HasKey("upTime")
				   && DateTime.TryParse(PlayerPrefs.GetString("bootTime"), out prefsBootTime) && GetDeviceUptime() >= PlayerPrefs.GetInt("upTime")){
					TLDebug.Log("******Null boottime. Setting it based on prefs: "+prefsBootTime.AddSeconds(GetDeviceUptime()));
					bootTime = prefsBootTime;
				}else{
					bootTime = DateTime.Now.AddSeconds(-GetDeviceUptime());
					TLDebug.Log("******Null boottime. Setting it based on device: "+bootTime.Value.AddSeconds(GetDeviceUptime()));
				}
			}

			if(cached && cachedDiff != null){
				return (utc ? DateTime.UtcNow : DateTime.Now).Add(cachedDiff.Value);
			}

			DateTime deviceTime = bootTime.Value.AddSeconds(GetDeviceUptime());

			cachedDiff = deviceTime.Subtract(DateTime.Now);

			return utc ? deviceTime.ToUniversalTime() : deviceTime;
		}

		/// <summary>
		/// Returns seconds: native deviceUptime on iOS, else Android SystemClock.elapsedRealtime in
		/// milliseconds divided by 1000, so 5,400,000 gives 5400. The Java class handle is created
		/// once, after attaching the thread to JNI.
		/// </summary>
		private double GetDeviceUptime(){
			if(Application.platform == RuntimePlatform.IPhonePlayer){
				return deviceUptime();
			}

			if(androidClass == null){
				AndroidJNI.AttachCurrentThread();
				androidClass = new AndroidJavaClass("android.os.SystemClock");
			}

			return androidClass.CallStatic<long>("elapsedRealtime") / 1000d;
		}
#endregion
	}
}
#pragma warning restore 0618
