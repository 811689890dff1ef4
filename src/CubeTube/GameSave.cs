/*
 * Stores coins, best score, skin use counts, chosen skin, ad-free and sound flags in PlayerPrefs
 * through static methods, saving after every write. The singleton instance holds only two listener
 * delegates, for coins and for sound. Storing and notifying are separate calls: AddCoins and
 * SetSoundOn only write the value, and listeners hear of a change only when EventAddCoins or
 * EventSetSoundOn is called.
 */
using System;
using UnityEngine;
using SolvaVo.Collections;

namespace CubeTube
{
	/// <summary>
	/// The player's progress, kept in PlayerPrefs and saved after each change.
	/// </summary>
	public class GameSave : Singleton<GameSave>
	{
		private const string COINS_KEY = "Coins";
		private const string BEST_SCORE_KEY = "BestScore";
		private const string SKIN_USE_NUMBER_KEY = "SkinUseNumber";
		private const string ACTIVE_SKIN_ID_KEY = "ActiveSkinId";
		private const string AD_FREE_KEY = "AdFree";
		private const string SOUND_ON_KEY = "SoundOn";

		private Action<int> eventAddCoins_;
		private Action<bool> eventSetSoundOn_;

		private static void SetInt(string _key, int _value)
		{
			// Every write is saved at once, so nothing waits for a later Save call.
			PlayerPrefs.SetInt(_key, _value);
			PlayerPrefs.Save();
		}

		public static int GetCoins()
		{
			return PlayerPrefs.GetInt(COINS_KEY, 0);
		}

		public static void AddCoins(int _coins)
		{
			// Reads, adds and writes back; with 10 coins saved, AddCoins(5) stores 15.
			SetInt(COINS_KEY, GetCoins() + _coins);
		}

		public static void RemoveCoins(int _coins)
		{
			SetInt(COINS_KEY, GetCoins() - _coins);
		}

		public static int GetBestScore()
		{
			return PlayerPrefs.GetInt(BEST_SCORE_KEY, 0);
		}

		/// <summary>
		/// Keeps the higher of the saved best score and _score, and returns it.
		/// </summary>
		public static int RaiseBestScore(int _score)
		{
			// Only a higher score is written; with 20 saved, RaiseBestScore(15) writes nothing and
			// returns 20.
			if (_score > GetBestScore())
			{
				SetInt(BEST_SCORE_KEY, _score);
			}
			return GetBestScore();
		}

		public static void ResetBestScore()
		{
			SetInt(BEST_SCORE_KEY, 0);
		}

		/// <summary>
		/// 0 locked, n runs left, -1 owned.
		/// </summary>
		public static void SetSkinUseNumber(int _skinId, int _useNumber)
		{
			// Each skin has its own key, the prefix followed by the id, so skin 3 uses
			// "SkinUseNumber3"; an unsaved key reads as 0, meaning locked.
			SetInt(SKIN_USE_NUMBER_KEY + _skinId, _useNumber);
		}

		public static int GetSkinUseNumber(int _skinId)
		{
			return PlayerPrefs.GetInt(SKIN_USE_NUMBER_KEY + _skinId, 0);
		}

		/// <summary>
		/// -1 when no skin has been chosen yet.
		/// </summary>
		public static int GetActiveSkinId()
		{
			return PlayerPrefs.GetInt(ACTIVE_SKIN_ID_KEY, -1);
		}

		public static void SetActiveSkinId(int _skinId)
		{
			SetInt(ACTIVE_SKIN_ID_KEY, _skinId);
		}

		public static bool IsAdFree()
		{
			return PlayerPrefs.GetInt(AD_FREE_KEY, 0) == 1;
		}

		public static void SetAdFree(bool _isAdFree)
		{
			SetInt(AD_FREE_KEY, _isAdFree ? 1 : 0);
		}

		public static bool IsSoundOn()
		{
			// Sound counts as on until a 0 has been saved.
			return PlayerPrefs.GetInt(SOUND_ON_KEY, 1) == 1;
		}

		public static void SetSoundOn(bool _isSoundOn)
		{
			SetInt(SOUND_ON_KEY, _isSoundOn ? 1 : 0);
		}

		//------ Add coins

		public void EventAddCoins(int _coins)
		{
			// With no listener the delegate is null, and the event is dropped.
			if (eventAddCoins_ != null)
			{
				eventAddCoins_(_coins);
			}
		}

		public void AddAddCoinsListener(Action<int> _eventAddCoins)
		{
			// Removing the handler first means adding the same one twice still leaves a single
			// subscription.
			RemoveAddCoinsListener(_eventAddCoins);
			eventAddCoins_ += _eventAddCoins;
		}

		public void RemoveAddCoinsListener(Action<int> _eventAddCoins)
		{
			eventAddCoins_ -= _eventAddCoins;
		}

		//------ Sound on

		public void EventSetSoundOn(bool _isSoundOn)
		{
			if (eventSetSoundOn_ != null)
			{
				eventSetSoundOn_(_isSoundOn);
			}
		}

		public void AddSetSoundOnListener(Action<bool> _eventSetSoundOn)
		{
			RemoveSetSoundOnListener(_eventSetSoundOn);
			eventSetSoundOn_ += _eventSetSoundOn;
		}

		public void RemoveSetSoundOnListener(Action<bool> _eventSetSoundOn)
		{
			eventSetSoundOn_ -= _eventSetSoundOn;
		}
	}
}
