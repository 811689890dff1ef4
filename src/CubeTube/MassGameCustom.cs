/*
 * A singleton that keeps the game's remote config and reacts to menu starts. On Awake it reads a
 * bundled offline config text, then loads the config saved in PlayerPrefs, falling back to the
 * offline text when that fails. Each successful parse fills config_, registers watch-movie ad
 * slots with MassPack and writes the config back to PlayerPrefs. ServerConfig fetches a fresh
 * config unless too little time has passed since the last successful fetch, and it reports through
 * one-shot callbacks. While enabled, it listens to MassGameCustomActions so that main and summary
 * menu starts trigger config refreshes and the summary interstitial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.MiniJSON;
using CubeTube;

namespace CubeTube
{
	/// <summary>
	/// Mass game custom.
	/// </summary>
	public class MassGameCustom : SolvaVo.Collections.Singleton<MassGameCustom>
	{
		public const string serverConfigUrl_ = "https://config.example/config";
		public const string serverAdUrl_ = "https://config.example/ad";

		public const string MOPUB_SUMMARY = "Summary";
		public const string AD_FREE = "Ad Free";

		/// <summary>
		/// 28800 seconds, the minimum gap that both menu handlers pass to ServerConfig.
		/// </summary>
		public const int CONFIG_REFRESH_TIME = 60 * 60 * 8; //8hrs
		/// <summary>
		/// PlayerPrefs key written by SaveConfig and read by LoadConfig.
		/// </summary>
		public const string CONFIG_SAVE_NAME = "server_config_data";

		public const string RATE_US_ID_IOS = "YOUR_IOS_APP_ID";
		public const string RATE_US_ID_ANDROID = "com.example.kuberush";
		public const string RATE_US_ID_AMAZON = "com.example.kuberush";

		//Social
		public const string GAME_SCREENSHOT_NAME = "KubeRush.jpg";

		/// <summary>
		/// Raw text of the bundled fallback config. It stays empty if the resource is missing, and
		/// then LoadConfig's fallback does nothing.
		/// </summary>
		public static string configOffline_ = string.Empty;

		/// <summary>
		/// One watch_movie ad entry. type_ is derived from name_, and position_ is the slot where
		/// MassPack registers it.
		/// </summary>
		public class ConfigFreeCoins
		{
			public string name_;
			public MassPack.FreeCoinsType type_;
			public int position_;
		}

		public class ConfigWatchMovie
		{
			public List<ConfigFreeCoins> ad_;

			public ConfigWatchMovie()
			{
				ad_ = new List<ConfigFreeCoins>();
			}
		}

		/// <summary>
		/// Timings for one interstitial id, looked up by GetConfigMopubTime and
		/// GetConfigMopubTimeFromStart.
		/// </summary>
		public class ConfigMopubAd
		{
			public string id_;
			public int time_;
			public int timeFromStart_;
		};

		public class ConfigMopub
		{
			public List<ConfigMopubAd> ad_;

			public ConfigMopub()
			{
				ad_ = new List<ConfigMopubAd>();
			}
		};

		/// <summary>
		/// Both sections are created up front, so the lookups and the parser can use their lists
		/// before any config is loaded.
		/// </summary>
		public class Config
		{
			public ConfigWatchMovie watchMovie_;
			public ConfigMopub mopub_;

			public Config()
			{
				watchMovie_ = new ConfigWatchMovie();
				mopub_ = new ConfigMopub();
			}
		};

		public Config config_ = new Config();
		/// <summary>
		/// Unix seconds of the last successful server parse. Starting at 0 makes the first
		/// ServerConfig call fetch for any interval up to the current time.
		/// </summary>
		private long lastServerConfigTime_ = 0;

		/// <summary>
		/// Cleared by the first main menu start, which skips the server refresh; later main menu
		/// starts do refresh.
		/// </summary>
		private bool firstTimeMainMenuGameCenter_ = true;
		/// <summary>
		/// Cleared only when the summary interstitial reports success, so failed shows keep using
		/// timeFromStart_.
		/// </summary>
		private bool firstTimeSummary_ = true;

		/// <summary>
		/// Busy flag set by ServerConfig and cleared by either result event. While it is set,
		/// further calls are refused.
		/// </summary>
		private bool isServerConfigConnection_ = false;

		/// <summary>
		/// Returns time_ of the first entry whose id matches. With no match, including before any
		/// config is loaded, the fallback is 10 * 60 = 600.
		/// </summary>
		public static int GetConfigMopubTime(string _id)
		{
			Config config = MassGameCustom.GetConfig();

			for (int a = 0; a < config.mopub_.ad_.Count; a++)
			{
				if (config.mopub_.ad_[a].id_.Equals(_id))
				{
					return config.mopub_.ad_[a].time_;
				}
			}

			return 10 * 60;
		}

		/// <summary>
		/// Same lookup as GetConfigMopubTime, but for timeFromStart_, with the same 600 fallback.
		/// </summary>
		public static int GetConfigMopubTimeFromStart(string _id)
		{
			Config config = MassGameCustom.GetConfig();

			for (int a = 0; a < config.mopub_.ad_.Count; a++)
			{
				if (config.mopub_.ad_[a].id_.Equals(_id))
				{
					return config.mopub_.ad_[a].timeFromStart_;
				}
			}

			return 10 * 60; //10min
		}

		/// <summary>
		/// Its only work is reading Instance; DoNothing has an empty body.
		/// </summary>
		public static void Initialization()
		{
			MassGameCustom instance = MassGameCustom.Instance;
			instance.DoNothing();
		}

		private void DoNothing()
		{
		}

		//Initialization events
		event Action eventsMassGameServerConfigSuccess_;
		/// <summary>
		/// ServerConfig assigns both events rather than adding to them, so each accepted call
		/// replaces the previous callbacks.
		/// </summary>
		event Action<int, string> eventsMassGameServerConfigError_;

		//Initialization.
		private void Awake()
		{
			Initialize();
		}

		private void Initialize()
		{
			// Order matters: LoadConfig falls back to configOffline_, which must already be
			// filled.
			LoadOfflineConfig();
			LoadConfig();
		}

		private void LoadOfflineConfig()
		{
			TextAsset textAsset = (TextAsset)Resources.Load("server_offline_config", typeof(TextAsset));

			if (textAsset != null)
			{
				configOffline_ = textAsset.text;
			}
		}

		//Register Actions Functions.
		private void OnEnable()
		{
			OnEnableActions();
		}

		private void OnDisable()
		{
			OnDisableActions();
		}

		//Config.
		private void LoadConfig()
		{
			// PlayerPrefs returns an empty string for a missing key, so on a first run the offline
			// text is used directly.
			string jsonString = PlayerPrefs.GetString(CONFIG_SAVE_NAME);
			bool dataOk = false;

			if (false == string.IsNullOrEmpty(jsonString))
			{
				Dictionary<string, object> deserializedDictionary = Json.Deserialize(jsonString) as Dictionary<string, object>;

				dataOk = _ParseConfigServerData(deserializedDictionary);
			}

			if (false == dataOk)
			{
				// A successful offline parse is saved as well, so the next start reads it from
				// PlayerPrefs.
				jsonString = configOffline_;

				if (false == string.IsNullOrEmpty(jsonString))
				{
					Dictionary<string, object> deserializedDictionary = Json.Deserialize(jsonString) as Dictionary<string, object>;

					dataOk = _ParseConfigServerData(deserializedDictionary);
				}
			}
		}

		/// <summary>
		/// Wraps the section in the same { "config": ... } shape the parser expects, so LoadConfig
		/// can read it back.
		/// </summary>
		private void SaveConfig(object _objectConfigOk)
		{
			Dictionary<string, object> json = new Dictionary<string, object>();

			json.Add("config", _objectConfigOk);

			PlayerPrefs.SetString(CONFIG_SAVE_NAME, Json.Serialize(json));
		}

		public static Config GetConfig()
		{
			return MassGameCustom.Instance.config_;
		}

		/// <summary>
		/// Returns false only when the config entry is missing, and a config value that is not a
		/// dictionary still counts as success. Absent sections leave config_ unchanged, while an ad
		/// list that is present replaces the matching list. Example: a config holding only mopub
		/// updates the timings and keeps the current watch-movie slots.
		/// </summary>
		private bool _ParseConfigServerData(Dictionary<string, object> _dictionary)
		{
			object configData = MassUtils.GetObjectFromDictionary(_dictionary, "config");
			if (configData != null)
			{
				Dictionary<string, object> configDictionary = configData as Dictionary<string, object>;

				if (configDictionary != null)
				{
//---------------------Free coins show ad
					{
						object watchMovieData = MassUtils.GetObjectFromDictionary(configDictionary, "watch_movie");
						if (watchMovieData != null)
						{
							Dictionary<string, object> watchMovieDictionary = watchMovieData as Dictionary<string, object>;

							if (watchMovieDictionary != null)
							{
								object adData = MassUtils.GetObjectFromDictionary(watchMovieDictionary, "ad");
								if (adData != null)
								{
									// The list is cleared before refilling, so the new entries
									// replace the old ones instead of being appended.
									config_.watchMovie_.ad_.Clear();

									var adDataList = adData as List<System.Object>;

									foreach (var entry in adDataList)
									{
										ConfigFreeCoins newData = new ConfigFreeCoins();

										Dictionary<string, object> adDictionary = entry as Dictionary<string, object>;

										newData.name_ = MassUtils.GetStringValueFromDictionary(adDictionary, "name");
										newData.type_ = MassPack.StringToFreeCoinsType(newData.name_);
										newData.position_ = MassUtils.GetIntValueFromDictionary(adDictionary, "position");

										config_.watchMovie_.ad_.Add(newData);
									}

									// MassPack's slots are reset and rebuilt from the new list so
									// slots missing from it do not linger.
									MassPack.ResetFreeCoinsShowAd();

									for (int a = 0; a < config_.watchMovie_.ad_.Count; a++)
									{
										MassPack.SetFreeCoinsShowAd(config_.watchMovie_.ad_[a].position_, config_.watchMovie_.ad_[a].type_);
									}
								}
							}
						}
						else
						{
						}
					}

					//---------------------Mopub

					{
						object mopubData = MassUtils.GetObjectFromDictionary(configDictionary, "mopub");
						if (mopubData != null)
						{
							Dictionary<string, object> mopubDictionary = mopubData as Dictionary<string, object>;

							if (mopubDictionary != null)
							{
								object adData = MassUtils.GetObjectFromDictionary(mopubDictionary, "ad");

								if (adData != null)
								{
									// Same replace-not-append rule for the interstitial timings.
									config_.mopub_.ad_.Clear();

									var adDataList = adData as List<System.Object>;

									foreach (var entry in adDataList)
									{
										ConfigMopubAd newData = new ConfigMopubAd();

										Dictionary<string, object> adDictionary = entry as Dictionary<string, object>;

										newData.id_ = MassUtils.GetStringValueFromDictionary(adDictionary, "id");
										newData.time_ = MassUtils.GetIntValueFromDictionary(adDictionary, "time");
										newData.timeFromStart_ = MassUtils.GetIntValueFromDictionary(adDictionary, "time_from_start");

										config_.mopub_.ad_.Add(newData);
									}
								}
							}
						}
						else
						{
						}
					}
				}
			}
			else
			{
				return false;
			}

			// Saving happens on every success, including loads from PlayerPrefs, which rewrite the
			// same data.
			SaveConfig(configData);
			return true;
		}

		//////////////////////

		private void EventMassGameServerConfigSuccess()
		{
			// The flag is cleared before the callback runs, so a callback may start a new
			// ServerConfig call.
			isServerConfigConnection_ = false;

			if (eventsMassGameServerConfigSuccess_ != null)
			{
				eventsMassGameServerConfigSuccess_();
			}
		}

		private void EventMassGameServerConfigError(int _errorCode, string _errorText)
		{
			isServerConfigConnection_ = false;

			if (eventsMassGameServerConfigError_ != null)
			{
				eventsMassGameServerConfigError_(_errorCode, _errorText);
			}
		}

		//////////////////////

		public static bool ServerConfig(int _timeFromLastConnectionInSeconds, Action _successAction = null, Action<int, string> _errorAction = null)
		{
			// Returns true when the call was accepted, even if it was throttled. Returns false
			// only when a request is already running, and then the existing callbacks are left
			// untouched.
			MassGameCustom instance = MassGameCustom.Instance;

			if (instance.isServerConfigConnection_)
			{
				MassUtils.Log("ServerConfig is connecting already");

				return false;
			}

			// Both branches end by clearing the flag: the throttled one at once through
			// EventMassGameServerConfigError, and the network one when _ServerConfigResult runs.
			instance.isServerConfigConnection_ = true;
			instance.eventsMassGameServerConfigSuccess_ = _successAction;
			instance.eventsMassGameServerConfigError_ = _errorAction;

			long unixTime = MassPack.GetSystemSeconds();

			// Example with an interval of 28800 and the last success at 1000: at 29800 it fetches,
			// at 1100 it reports error 0, and a clock reading earlier than 1000 also fetches.
			if ((unixTime - instance.lastServerConfigTime_) >= _timeFromLastConnectionInSeconds ||
			    unixTime < instance.lastServerConfigTime_)
			{
				instance._ServerConfig();
			}
			else
			{
				instance.EventMassGameServerConfigError(0, "Wait for next connection");
			}

			return true;
		}

		private void _ServerConfig()
		{
			string url = MassGameCustom.serverConfigUrl_;

			// The request posts MassPack's default device form to serverConfigUrl_.
			WWWForm form = SolvaVo.Collections.Singleton<MassPack>.Instance.DefaultDeviceServerDataForm();

			WWW www = new WWW(url, form);

			// _ServerConfigResult receives the outcome when WaitForRequest finishes.
			StartCoroutine(MassUtils.WaitForRequest(www, _ServerConfigResult, null));
		}

		private void _ServerConfigResult(FBResult _result, string _connectionId)
		{
			// Error codes are 10 for a transport error, 20 for a reply the parser rejects, and 0
			// (in ServerConfig) for throttling.
			if (!string.IsNullOrEmpty(_result.Error))
			{
				MassUtils.Log("_ServerConfigResult Error Response:\n" + _result.Error);
				EventMassGameServerConfigError(10, _result.Error);
			}
			else
			{
				MassUtils.Log(_result.Text);
				Dictionary<string, object> deserializedDictionary = Json.Deserialize(_result.Text) as Dictionary<string, object>;

				if (_ParseConfigServerData(deserializedDictionary))
				{
					// Only a parsed reply moves the throttle window, so after a failure the next
					// call can retry.
					lastServerConfigTime_ = MassPack.GetSystemSeconds();

					EventMassGameServerConfigSuccess();
				}
				else
				{
					EventMassGameServerConfigError(20, _result.Text);
				}
			}
		}

		///////////////////////////////////

		private void AddListeners()
		{
			// Registered in OnEnable and removed in OnDisable, so the handlers run only while this
			// component is enabled.
			MassGameCustomActions.AddStartMainMenuListener(StartMainMenu);
			MassGameCustomActions.AddStartSummaryMenuListener(StartSummaryMenu);
		}

		private void RemoveListeners()
		{
			MassGameCustomActions.RemoveStartMainMenuListener(StartMainMenu);
			MassGameCustomActions.RemoveStartSummaryMenuListener(StartSummaryMenu);
		}

		//////////////////////////////////

		private void OnEnableActions()
		{
			AddListeners();
		}

		private void OnDisableActions()
		{
			RemoveListeners();
		}

		///////////////////////////////////

		private void StartMainMenu(bool _canShowAds)
		{
			MassUtils.Log("StartMainMenu");

			MassPack.GetPushNotificationId();
			MassPack.IAPRequestProducts(null, null);

			if (firstTimeMainMenuGameCenter_)
			{
				firstTimeMainMenuGameCenter_ = false;
			}
			else
			{
				ServerConfig(CONFIG_REFRESH_TIME);
			}
		}

		private void StartSummaryMenu(int _score, bool _canShowAds)
		{
			MassUtils.Log("StartSummaryMenu");

			MassPack.GetPushNotificationId();
			MassPack.IAPRequestProducts(null, null);

			// Every summary asks for a refresh, which ServerConfig throttles to
			// CONFIG_REFRESH_TIME.
			ServerConfig(CONFIG_REFRESH_TIME);

			if (_canShowAds)
			{
				if (!GameSave.IsAdFree())
				{
					// Until a summary interstitial has succeeded, and while no free-coins ads have
					// been watched, the summary id's timeFromStart_ value is passed; otherwise its
					// time_ value is used.
					if (firstTimeSummary_ && (SolvaVo.Collections.Singleton<MassPack>.Instance.freeCoinsAdsWatched_ == 0))
					{
						MassPack.MopubShowInterstitialAd(MOPUB_SUMMARY, GetConfigMopubTimeFromStart(MOPUB_SUMMARY), EventMassPackShowInterstitialAdSuccess, EventMassPackShowInterstitialAdError);
					}
					else
					{
						MassPack.MopubShowInterstitialAd(MOPUB_SUMMARY, GetConfigMopubTime(MOPUB_SUMMARY), EventMassPackShowInterstitialAdSuccess, EventMassPackShowInterstitialAdError);
					}
				}
			}
		}

		private void EventMassPackShowInterstitialAdSuccess(string _id)
		{
			if (MOPUB_SUMMARY.Equals(_id))
			{
				firstTimeSummary_ = false;
			}
		}

		private void EventMassPackShowInterstitialAdError(string _id, int _errorCode)
		{
			MassUtils.Log("MassGameCustom EventMassPackShowInterstitialAdError _id: " + _id + " _errorCode: " + _errorCode);
		}

		/// <summary>
		/// Android and Amazon get their package ids, and every other platform uses the iOS id.
		/// </summary>
		public static void ShowRateUs()
		{
			if (MassPack.IsDevicePlatformAndroid())
			{
				MassPack.ShowRateUs(RATE_US_ID_ANDROID);
			}
			else if (MassPack.IsDevicePlatformAmazon())
			{
				MassPack.ShowRateUs(RATE_US_ID_AMAZON);
			}
			else
			{
				MassPack.ShowRateUs(RATE_US_ID_IOS);
			}
		}
	}
}
