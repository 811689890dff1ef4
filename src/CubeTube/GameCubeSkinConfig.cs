using System;
using UnityEngine;
using SolvaVo.Collections;

namespace CubeTube
{
	/// <summary>
	/// On the game cube: the skins, what they cost and how many runs are left, and the prefabs
	/// that show them in the menu carousel, on the cube, at death and in the summary offer.
	/// </summary>
	public class GameCubeSkinConfig : MonoBehaviour
	{
		public enum SkinCostType
		{
			FREE,
			BUY,
			RENT_IN_MENU,
			RENT_IN_SUMMARY,
			RENT,
		}

		[Serializable]
		public class CubeSkin
		{
			/// <summary>
			/// Equal to the skin's index in skins; callers mix ids and indexes.
			/// </summary>
			public int id_;
			public SkinCostType costType_;
			/// <summary>
			/// Price in coins for BUY, runs given for the RENT kinds.
			/// </summary>
			public int value_;
			/// <summary>
			/// 0 locked, n runs left, -1 owned. FREE skins are startable whatever it holds.
			/// </summary>
			[HideInInspector]
			public int useAmount_;
			public GameObject prefab_;
			public Material material_;
		}

		public CubeSkin[] skins;

		public GameObject unknownSkinPrefab_;
		public GameObject menuBottomPrefab_;
		public GameObject deathHitPrefab_;
		public GameObject deathFallPrefab_;
		public GameObject unlockParticlesPrefab_;

		void Awake()
		{
			for (int i = 0; i < skins.Length; ++i)
			{
				skins[i].useAmount_ = GameSave.GetSkinUseNumber(skins[i].id_);
			}
		}

		public int GetSkinNumber(int _skinId)
		{
			for (int i = 0; i < skins.Length; ++i)
			{
				if (skins[i].id_ == _skinId)
				{
					return i;
				}
			}
			return -1;
		}

		bool IsSkinUnlocked(int _skinIndex)
		{
			return skins[_skinIndex].useAmount_ != 0 || skins[_skinIndex].costType_ == SkinCostType.FREE;
		}

		//*************************************************************************************
		// main menu

		/// <summary>
		/// The menu's list of skins, keeping only the ids this config knows.
		/// </summary>
		public void CreateActiveCubeSkinConfig(GameCube _gameCube, MainMenu _mainMenu)
		{
			_mainMenu.activeCubeSkinConfig_.Clear();
			for (int i = 0; i < _mainMenu.cubeSkinConfig_.Count; ++i)
			{
				if (GetSkinNumber(_mainMenu.cubeSkinConfig_[i].skinId_) >= 0)
				{
					_mainMenu.activeCubeSkinConfig_.Add(_mainMenu.cubeSkinConfig_[i]);
				}
			}
		}

		/// <summary>
		/// One carousel entry per active menu skin; a locked skin shows the unknown box. MainMenu
		/// places and shows them.
		/// </summary>
		public void SetMenuSkins(GameCube _gameCube, MainMenu _mainMenu)
		{
			for (int i = 0; i < _mainMenu.activeCubeSkinConfig_.Count; ++i)
			{
				int skinIndex = GetSkinNumber(_mainMenu.activeCubeSkinConfig_[i].skinId_);
				MainMenu.MenuCubeSkin menuCubeSkin = new MainMenu.MenuCubeSkin();
				menuCubeSkin.skinId_ = _mainMenu.activeCubeSkinConfig_[i].skinId_;
				menuCubeSkin.gameObjectBottom_ = PoolManager.SpawnObject(menuBottomPrefab_);
				if (IsSkinUnlocked(skinIndex))
				{
					SetMenuSkinObject(ref menuCubeSkin, PoolManager.SpawnObject(skins[skinIndex].prefab_));
				} else
				{
					SetMenuSkinObject(ref menuCubeSkin, PoolManager.SpawnObject(unknownSkinPrefab_));
				}
				GameObject unlockParticles = SpawnChild(unlockParticlesPrefab_, menuCubeSkin.gameObject_.transform);
				unlockParticles.SetActive(false);
				menuCubeSkin.unlockParticlesScript_ = unlockParticles.GetComponent<GameCubeDeath>();
				_mainMenu.cubeSkins_.Add(menuCubeSkin);
			}
		}

		public void HideMenuSkins(GameCube _gameCube, MainMenu _mainMenu)
		{
			for (int i = 0; i < _mainMenu.cubeSkins_.Count; ++i)
			{
				Release(_mainMenu.cubeSkins_[i].unlockParticlesScript_.gameObject);
				Release(_mainMenu.cubeSkins_[i].gameObject_);
				PoolManager.ReleaseObject(_mainMenu.cubeSkins_[i].gameObjectBottom_);
			}
			_mainMenu.cubeSkins_.Clear();
		}

		/// <summary>
		/// The entry with its shown object replaced by the real skin in the same place; the unlock
		/// particles move onto it.
		/// </summary>
		public MainMenu.MenuCubeSkin UnlockActiveUnknownMenuSkin(MainMenu.MenuCubeSkin _menuCubeSkin)
		{
			Transform oldTransform = _menuCubeSkin.gameObject_.transform;
			GameObject skin = PoolManager.SpawnObject(skins[GetSkinNumber(_menuCubeSkin.skinId_)].prefab_);
			skin.transform.position = oldTransform.position;
			skin.transform.rotation = oldTransform.rotation;
			Transform particles = _menuCubeSkin.unlockParticlesScript_.transform;
			particles.SetParent(skin.transform);
			particles.localPosition = Vector3.zero;
			particles.localRotation = Quaternion.identity;
			Release(_menuCubeSkin.gameObject_);
			SetMenuSkinObject(ref _menuCubeSkin, skin);
			return _menuCubeSkin;
		}

		public int GetUnlockedSkinsNumber(MainMenu _mainMenu)
		{
			int unlockedSkinsNumber = 0;
			for (int i = 0; i < _mainMenu.activeCubeSkinConfig_.Count; ++i)
			{
				if (IsSkinUnlocked(GetSkinNumber(_mainMenu.activeCubeSkinConfig_[i].skinId_)))
				{
					unlockedSkinsNumber++;
				}
			}
			return unlockedSkinsNumber;
		}

		void SetMenuSkinObject(ref MainMenu.MenuCubeSkin _menuCubeSkin, GameObject _skinObject)
		{
			_menuCubeSkin.gameObject_ = _skinObject;
			_menuCubeSkin.animator_ = _skinObject.GetComponent<Animator>();
			_menuCubeSkin.gameCubeSkinScript_ = _skinObject.GetComponent<GameCubeSkin>();
			_menuCubeSkin.idleAnimationHash_ = 0;
			if (_menuCubeSkin.animator_ != null)
			{
				_menuCubeSkin.idleAnimationHash_ = Animator.StringToHash("idle");
			}
		}

		//*************************************************************************************
		// game cube

		/// <summary>
		/// The chosen carousel skin goes onto the game cube and its carousel copy hides.
		/// </summary>
		public void CopyMenuSkinToGame(GameCube _gameCube, MainMenu _mainMenu, int _menuSkinIndex)
		{
			_mainMenu.cubeSkins_[_menuSkinIndex].gameObject_.SetActive(false);
			SetSkin(_gameCube, GetSkinNumber(_mainMenu.activeCubeSkinConfig_[_menuSkinIndex].skinId_));
		}

		/// <summary>
		/// Puts skins[_skinIndex] on the cube; -1 leaves the cube bare. Either way the death
		/// objects hide.
		/// </summary>
		public void SetSkin(GameCube _gameCube, int _skinIndex)
		{
			if (_gameCube.activeCubeSkin_ != null)
			{
				Release(_gameCube.activeCubeSkin_);
			}
			_gameCube.activeCubeSkin_ = null;
			_gameCube.activeCubeSkinScript_ = null;
			_gameCube.animator_ = null;
			SetDeathSkin(_gameCube, _skinIndex);
			if (_skinIndex < 0)
			{
				return;
			}
			_gameCube.activeCubeSkin_ = SpawnChild(skins[_skinIndex].prefab_, _gameCube.transform);
			_gameCube.activeCubeSkinScript_ = _gameCube.activeCubeSkin_.GetComponent<GameCubeSkin>();
			_gameCube.animator_ = _gameCube.activeCubeSkin_.GetComponent<Animator>();
		}

		/// <summary>
		/// The cube's hit and fall death objects, inactive until the death animation; their
		/// materials are set from the cube's skin when it dies.
		/// </summary>
		public void SetDeathSkin(GameCube _gameCube, int _skinIndex)
		{
			if (_gameCube.cubeSkinDeathHitScript_ == null)
			{
				_gameCube.cubeSkinDeathHitScript_ = SpawnChild(deathHitPrefab_, _gameCube.transform).GetComponent<GameCubeDeath>();
			}
			if (_gameCube.cubeSkinDeathFallScript_ == null)
			{
				_gameCube.cubeSkinDeathFallScript_ = SpawnChild(deathFallPrefab_, _gameCube.transform).GetComponent<GameCubeDeath>();
			}
			_gameCube.cubeSkinDeathHitScript_.gameObject.SetActive(false);
			_gameCube.cubeSkinDeathFallScript_.gameObject.SetActive(false);
		}

		//*************************************************************************************
		// summary menu

		/// <summary>
		/// The offered skin, skins[activeSkinId_], at the summary's skin position; -1 shows none.
		/// </summary>
		public void ShowSummaryMenuSkin(SummaryMenu _summaryMenu)
		{
			if (_summaryMenu.activeSkinId_ < 0)
			{
				return;
			}
			_summaryMenu.cubeSkin_.gameObject_ = SpawnChild(skins[_summaryMenu.activeSkinId_].prefab_, _summaryMenu.rentSkinPositionInMenu_);
		}

		public void HideSummaryMenuSkin(SummaryMenu _summaryMenu)
		{
			GameObject skin = _summaryMenu.cubeSkin_.gameObject_;
			if (skin != null)
			{
				// ShowingMenu scales it with the fade; a pooled copy must come back at full size.
				skin.transform.SetParent(null);
				skin.transform.localScale = Vector3.one;
				PoolManager.ReleaseObject(skin);
			}
			_summaryMenu.cubeSkin_ = new MainMenu.MenuCubeSkin();
		}

		//*************************************************************************************
		// pool

		GameObject SpawnChild(GameObject _prefab, Transform _parent)
		{
			GameObject spawned = PoolManager.SpawnObject(_prefab);
			spawned.transform.SetParent(_parent);
			spawned.transform.localPosition = Vector3.zero;
			spawned.transform.localRotation = Quaternion.identity;
			return spawned;
		}

		/// <summary>
		/// Back to the pool at the root, so a later spawn is not left under a parent.
		/// </summary>
		void Release(GameObject _gameObject)
		{
			_gameObject.transform.SetParent(null);
			PoolManager.ReleaseObject(_gameObject);
		}
	}
}
