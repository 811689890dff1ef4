/*
 * Hidden developer panel that opens after a four-tap corner sequence and offers debug actions for
 * saves, skins, god mode, ad-free state and optimization level. While the component is enabled, it
 * listens for swipe starts from the PageSwipeController on MenuFlow's game race. Each start goes
 * into a four-slot history, and a matching history toggles developerMenu_ and pauses or unpauses
 * the game with it. The public action methods work directly on GameSave, the game cube's skin
 * config, the main menu and GameOptimization.
 */
using UnityEngine;
using UnityEngine.UI;
using CubeTube;

namespace CubeTube
{
	public class DeveloperModeMenu : MonoBehaviour
	{
		/// <summary>
		/// Length of the tap history; EventStartMove checks exactly this many slots.
		/// </summary>
		private const int TAP_NUMBER_MAX = 4;

		public bool isDeveloperMode_ = false;
		public GameObject developerMenu_;
		private PageSwipeController swipeController_;

		/// <summary>
		/// Newest tap is at index 0. The slots start as zero vectors, which pass only the check for
		/// the newest slot, so four real taps are still needed.
		/// </summary>
		private Vector2[] vectorPosition_ = new Vector2[TAP_NUMBER_MAX];

		public Text godModeText_;

		public GameObject inGameMenuButton_;

		// Use this for initialization
		private void Start ()
		{
			developerMenu_.SetActive(false);
		}

		public void ShowMenu()
		{
			MassUtils.SetActive(gameObject, true);
			MassUtils.SetActive(inGameMenuButton_, true);

			// Moving to the last sibling makes the UI draw this menu above its siblings.
			gameObject.transform.SetAsLastSibling();

			RefreshGodModeButtonText();
		}

		public void HideMenu()
		{
			MassUtils.SetActive(gameObject, false);
			MassUtils.SetActive(inGameMenuButton_, false);
		}

		//Register Actions Functions.
		private void OnEnable()
		{
			EnableInput();
		}

		private void OnDisable()
		{
			DisableInput();
		}

		//////////////////////////

		private void EnableInput()
		{
			// The controller is looked up lazily because the game race may be null. In that case
			// this enable registers nothing, and the lookup is tried again on the next OnEnable.
			if (swipeController_ == null)
			{
				GameRace gameRace = MenuFlow.Instance.gameRace_;

				if (gameRace != null)
				{
					swipeController_ = gameRace.GetComponent<PageSwipeController>();
				}
			}

			if (swipeController_ != null)
			{
				swipeController_.AddStartMoveListener(EventStartMove);
			}
		}

		private void DisableInput()
		{
			if (swipeController_ != null)
			{
				swipeController_.RemoveStartMoveListener(EventStartMove);
			}
		}

		///////////////////////

		private bool isUp(Vector2 _vector)
		{
			return _vector.y < (Screen.height * 0.5f);
		}

		private bool isLeft(Vector2 _vector)
		{
			return _vector.x < (Screen.width * 0.5f);
		}

		private void EventStartMove(Vector2 _startMove)
		{
			// Shift the history one slot older, dropping the oldest tap, before storing the new
			// one.
			for (int a = TAP_NUMBER_MAX - 1; a >= 1; a--)
			{
				vectorPosition_[a] = vectorPosition_[a - 1];
			}

			vectorPosition_[0] = _startMove;

			// From oldest to newest, the taps must be at x below half width with y at or above
			// half height, then both x and y at or above half, then x at or above half with y
			// below half, then both x and y below half. Example on a 1000x800 screen: (100,700),
			// (900,700), (900,100), (100,100) opens the panel.
			bool isSecretSequenceOk = true;

			if (!(isLeft(vectorPosition_[0]) && isUp(vectorPosition_[0])))
			{
				isSecretSequenceOk = false;
			}

			if (!((false == isLeft(vectorPosition_[1])) && isUp(vectorPosition_[1])))
			{
				isSecretSequenceOk = false;
			}

			if (!((false == isLeft(vectorPosition_[2])) && (false == isUp(vectorPosition_[2]))))
			{
				isSecretSequenceOk = false;
			}

			if (!(isLeft(vectorPosition_[3]) && (false == isUp(vectorPosition_[3]))))
			{
				isSecretSequenceOk = false;
			}

			if (isSecretSequenceOk)
			{
				ShowDeveloperMenu();
			}
		}

		public void ShowDeveloperMenu()
		{
			// This toggles, so a second match closes the panel. Pausing follows the resulting
			// activeSelf.
			developerMenu_.SetActive(!developerMenu_.activeSelf);

			if (developerMenu_.activeSelf)
			{
				MenuFlow.Instance.PauseGame();
			}
			else
			{
				MenuFlow.Instance.UnpauseGame();
			}
		}

		//---------------

		public void ResetBestScore()
		{
			GameSave.ResetBestScore();
		}

		//--------------

		public void ResetCoins()
		{
			GameSave.RemoveCoins(GameSave.GetCoins());
		}

		public void AddCoins(int _coins)
		{
			GameSave.AddCoins(_coins);
		}

		//---------------------

		public void ResetAllSkins()
		{
			GameCubeSkinConfig gameCubeSkinConfig = MenuFlow.Instance.gameRace_.gameCube_.gameCubeSkinConfig_;

			// The in-memory skin entry and its saved use count are updated together so they stay
			// in step.
			for (int a = 0; a < gameCubeSkinConfig.skins.Length; a++)
			{
				gameCubeSkinConfig.skins [a].useAmount_ = 0;

				GameSave.SetSkinUseNumber(gameCubeSkinConfig.skins [a].id_, gameCubeSkinConfig.skins [a].useAmount_);
			}
		}

		public void BuyAllSkins()
		{
			GameCubeSkinConfig gameCubeSkinConfig = MenuFlow.Instance.gameRace_.gameCube_.gameCubeSkinConfig_;

			for (int a = 0; a < gameCubeSkinConfig.skins.Length; a++)
			{

				gameCubeSkinConfig.skins[a].useAmount_ = -1; //always bought

				GameSave.SetSkinUseNumber(gameCubeSkinConfig.skins [a].id_, gameCubeSkinConfig.skins [a].useAmount_);
			}
		}
		//------
		public void ShowAllConfigSkins()
		{
			MainMenu mainMenu = MenuFlow.Instance.mainMenu_;

			// Replaces the main menu's skin list with one entry per configured skin; each entry
			// carries only the skin id.
			mainMenu.cubeSkinConfig_.Clear();

			GameCubeSkinConfig gameCubeSkinConfig = MenuFlow.Instance.gameRace_.gameCube_.gameCubeSkinConfig_;

			for(int a = 0; a < gameCubeSkinConfig.skins.Length; a++)
			{
				MainMenu.MenuCubeSkinConfig newSkinConfig;
				newSkinConfig = new MainMenu.MenuCubeSkinConfig();

				newSkinConfig.skinId_ = gameCubeSkinConfig.skins[a].id_;

				mainMenu.cubeSkinConfig_.Add(newSkinConfig);
			}
		}
		//-------------

		private bool IsGodMode()
		{
			// God mode state lives on the game cube, and this menu keeps no copy of it.
			return MenuFlow.Instance.gameRace_.gameCube_.IsGodMode();
		}

		private void SetGodMode(bool _isGodMode)
		{
			MenuFlow.Instance.gameRace_.gameCube_.SetGodMode(_isGodMode);

			// Refreshing after each change keeps the label matching the cube's state.
			RefreshGodModeButtonText();
		}

		private void RefreshGodModeButtonText()
		{
			if (IsGodMode())
			{
				godModeText_.text = "God Mode is ON";
			}
			else
			{
				godModeText_.text = "God Mode is OFF";
			}

		}

		public void GodModeOnOff()
		{
			SetGodMode(!IsGodMode());
		}

		//-----------

		public void ResetAdFree()
		{
			GameSave.SetAdFree(false);
		}

		public void BuyAdFree()
		{
			GameSave.SetAdFree(true);
		}

		public void ForceOptimizeLevel(int _optimizeLevel)
		{
			GameOptimization.ForceOptimizeLevel(_optimizeLevel);
		}
	}
}
