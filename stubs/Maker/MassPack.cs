// Stands in for the maker's device SDK: ads, in-app purchases, leaderboards, analytics, native dialog, back key.
using System;
using System.Collections.Generic;
using UnityEngine;
using SolvaVo.Collections;

public class MassPack : Singleton<MassPack>
{
	public enum FreeCoinsType
	{
		NONE,
		ADMOB,
		UNITYADS
	}

	/// <summary>
	/// Stand-in setting: whether the device is online.
	/// </summary>
	public static bool internetConnection_ = true;

	public int freeCoinsAdsWatched_;

	Dictionary<int, FreeCoinsType> freeCoinsAds_ = new Dictionary<int, FreeCoinsType>();
	float lastInterstitialTime_;
	HashSet<string> paidProducts_ = new HashSet<string>();
	List<string> restoredProducts_ = new List<string>();
	string currentProduct_;
	List<(float time_, Action action_)> nextFrame_ = new List<(float time_, Action action_)>();
	List<Action> backButtonListeners_ = new List<Action>();
	bool dialogOpen_;
	Action dialogOk_;
	Action dialogCancel_;

	void Awake()
	{
		lastInterstitialTime_ = Time.time;
	}

	/// <summary>
	/// Runs the answers queued in an earlier frame. The back key cancels an open native dialog, else
	/// calls the back button listeners.
	/// </summary>
	void Update()
	{
		float time = Time.time;
		List<(float time_, Action action_)> due = nextFrame_.FindAll(_entry => _entry.time_ < time);
		nextFrame_.RemoveAll(_entry => _entry.time_ < time);
		foreach ((float time_, Action action_) entry in due)
		{
			entry.action_();
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (dialogOpen_)
			{
				PressNativeAlertDialogButton(false);
			}
			else
			{
				foreach (Action listener in backButtonListeners_.ToArray())
				{
					listener();
				}
			}
		}
	}

	/// <summary>
	/// Runs _action in Update of the next frame (the first with a later Time.time), as an SDK answers.
	/// </summary>
	internal static void NextFrame(Action _action)
	{
		Instance.nextFrame_.Add((Time.time, _action));
	}

	//*******************************************************************************************
	// Rewarded and interstitial ads

	public static bool IsInternetConnection()
	{
		return internetConnection_;
	}

	public static FreeCoinsType StringToFreeCoinsType(string _name)
	{
		FreeCoinsType type;
		return Enum.TryParse(_name, true, out type) ? type : FreeCoinsType.NONE;
	}

	public static void ResetFreeCoinsShowAd()
	{
		Instance.freeCoinsAds_.Clear();
	}

	public static void SetFreeCoinsShowAd(int _position, FreeCoinsType _type)
	{
		Instance.freeCoinsAds_[_position] = _type;
	}

	/// <summary>
	/// Plays a rewarded ad when an ad slot is set and the device is online: success, then close.
	/// </summary>
	public static void FreeCoinsShow(Action<int> _success, Action<int> _error, Action<int> _close)
	{
		MassPack instance = Instance;
		if (instance.freeCoinsAds_.Count == 0 || !IsInternetConnection())
		{
			NextFrame(() => _error(1));
			return;
		}
		Debug.Log("Rewarded ad");
		NextFrame(() =>
		{
			instance.freeCoinsAdsWatched_++;
			_success(1);
			_close(0);
		});
	}

	/// <summary>
	/// Shows only when _seconds have passed since the last one shown (or since start).
	/// </summary>
	public static void MopubShowInterstitialAd(string _id, int _seconds, Action<string> _success, Action<string, int> _error)
	{
		MassPack instance = Instance;
		if (Time.time - instance.lastInterstitialTime_ < _seconds)
		{
			NextFrame(() => _error(_id, 1));
			return;
		}
		instance.lastInterstitialTime_ = Time.time;
		Debug.Log("Interstitial ad: " + _id);
		NextFrame(() => _success(_id));
	}

	//*******************************************************************************************
	// In-app purchases: nothing is paid unless a test marks it

	/// <summary>
	/// Test only: the one way to mark a product paid.
	/// </summary>
	public static void MarkProductPaid(string _id)
	{
		Instance.paidProducts_.Add(_id);
	}

	public static void IAPRequestProducts(Action _success, Action<int> _error)
	{
	}

	public static void IAPBuyProduct(string _id, Action<string> _success, Action<string, int> _error)
	{
		MassPack instance = Instance;
		instance.currentProduct_ = _id;
		if (instance.paidProducts_.Contains(_id))
		{
			NextFrame(() => _success(_id));
		}
		else
		{
			NextFrame(() => _error(_id, 1));
		}
	}

	public static void IAPRestoreProducts(Action _success, Action<int> _error)
	{
		MassPack instance = Instance;
		instance.restoredProducts_ = new List<string>(instance.paidProducts_);
		NextFrame(_success);
	}

	/// <summary>
	/// Makes restored product _index the one to verify; false past the last one.
	/// </summary>
	public static bool SetActiveIAPRestore(int _index)
	{
		MassPack instance = Instance;
		if (_index >= instance.restoredProducts_.Count)
		{
			return false;
		}
		instance.currentProduct_ = instance.restoredProducts_[_index];
		return true;
	}

	/// <summary>
	/// Verifies the last bought or the active restored product with the game's server (online only).
	/// </summary>
	public static void ServerVerifyIapPurchase(Action<string> _success, Action<string, int, string> _error)
	{
		MassPack instance = Instance;
		string id = instance.currentProduct_;
		if (instance.paidProducts_.Contains(id) && IsInternetConnection())
		{
			NextFrame(() => _success(id));
		}
		else
		{
			NextFrame(() => _error(id, 1, "Purchase not paid"));
		}
	}

	//*******************************************************************************************
	// Leaderboards, device, analytics

	public static void GameCenterShowLeaderboards(Action<string> _success, Action<int> _error)
	{
		NextFrame(() => _error(1));
	}

	public static bool IsDevicePlatformAndroid()
	{
		return true;
	}

	public static bool IsDevicePlatformAmazon()
	{
		return false;
	}

	public static void ShowRateUs(string _appId)
	{
		Application.OpenURL("https://play.google.com/store/apps/details?id=" + _appId);
	}

	public static void GetPushNotificationId()
	{
		Debug.Log("GetPushNotificationId: no push service");
	}

	public static void AnalyticsTrackCustomEvent(string _name, Dictionary<string, object> _data)
	{
		string text = "Analytics " + _name + ":";
		foreach (KeyValuePair<string, object> pair in _data)
		{
			text += " " + pair.Key + "=" + pair.Value;
		}
		Debug.Log(text);
	}

	public static long GetSystemSeconds()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	public WWWForm DefaultDeviceServerDataForm()
	{
		WWWForm form = new WWWForm();
		form.AddField("platform", "android");
		form.AddField("os", Environment.OSVersion.VersionString);
		form.AddField("time", GetSystemSeconds().ToString());
		return form;
	}

	//*******************************************************************************************
	// Back key and native dialog

	/// <summary>
	/// A listener is kept once, however often it is added.
	/// </summary>
	public void AddBackButtonPressedListener(Action _listener)
	{
		if (!backButtonListeners_.Contains(_listener))
		{
			backButtonListeners_.Add(_listener);
		}
	}

	public void RemoveBackButtonPressedListener(Action _listener)
	{
		backButtonListeners_.Remove(_listener);
	}

	/// <summary>
	/// Logs the dialog and keeps it open until the host presses a button.
	/// </summary>
	public void showNativeAlertDialog(string _title, string _text, string _okText, Action _ok, string _cancelText, Action _cancel)
	{
		Debug.Log("Dialog: " + _title + " | " + _text + " [" + _okText + "] [" + _cancelText + "]");
		dialogOpen_ = true;
		dialogOk_ = _ok;
		dialogCancel_ = _cancel;
	}

	/// <summary>
	/// The host's press of the open dialog's ok or cancel button; closes it.
	/// </summary>
	public void PressNativeAlertDialogButton(bool _ok)
	{
		Action action = _ok ? dialogOk_ : dialogCancel_;
		dialogOpen_ = false;
		dialogOk_ = null;
		dialogCancel_ = null;
		if (action != null)
		{
			action();
		}
	}
}
