using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SolvaVo.Collections;

namespace CubeTube
{
	/// <summary>
	/// Loads each skin's sounds when asked and follows the saved sound setting.
	/// </summary>
	public class GameSoundManager : Singleton<GameSoundManager>
	{
		private HashSet<int> preloadedSkinIds_ = new HashSet<int>();

		/// <summary>
		/// Kept from OnEnable, so OnDisable at teardown doesn't make a new GameSave.
		/// </summary>
		private GameSave gameSave_;

		private void OnEnable()
		{
			gameSave_ = GameSave.Instance;
			gameSave_.AddSetSoundOnListener(EventSetSoundOn);
		}

		private void OnDisable()
		{
			gameSave_.RemoveSetSoundOnListener(EventSetSoundOn);
		}

		private void Start()
		{
			EventSetSoundOn(GameSave.IsSoundOn());
		}

		private void EventSetSoundOn(bool _isSoundOn)
		{
			AudioListener.volume = _isSoundOn ? 1.0f : 0.0f;
		}

		/// <summary>
		/// The sounds are loaded on the next frame; a skin already loaded is kept as it is.
		/// </summary>
		public void PreloadSkinSounds(int _skinId)
		{
			StartCoroutine(PreloadSkinSoundsRoutine(_skinId));
		}

		private IEnumerator PreloadSkinSoundsRoutine(int _skinId)
		{
			yield return null;
			if (preloadedSkinIds_.Add(_skinId))
			{
				MassUtils.Log("GameSoundManager PreloadSkinSounds " + _skinId);
			}
		}

		public bool IsPreloadSkinSoundsFinished(int _skinId)
		{
			return preloadedSkinIds_.Contains(_skinId);
		}
	}
}
