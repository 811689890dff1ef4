using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SolvaVo.Collections;

namespace CubeTube
{
	/// <summary>
	/// The flow of the game: main menu, run, summary, pause and popups, and the menus on screen.
	/// </summary>
	public class MenuFlow : MonoBehaviour
	{
		public static MenuFlow Instance;

		public GameRace gameRace_;
		public MainMenu mainMenu_;
		public Camera menuCamera_;
		public Camera summaryCamera_;
		public Text summaryText_;
		public SummaryMenu summaryMenu_;
		public FadeMenu fadeMenu_;
		public GameHud gameHud_;
		public DeveloperModeMenu developerModeMenu_;
		public PopupMenu popupMenu_;

		/// <summary>
		/// Menus on screen, the newest last.
		/// </summary>
		[HideInInspector]
		public List<Transform> menusOnScreen_ = new List<Transform>();

		private void Awake()
		{
			Instance = this;
		}

		private void OnEnable()
		{
			gameRace_.gameCube_.AddStartDeadListener(EventStartDead);
		}

		private void OnDisable()
		{
			gameRace_.gameCube_.RemoveStartDeadListener(EventStartDead);
		}

		private void Start()
		{
			MassGameCustom.Initialization();

			MassWebView.PreloadWebView(MassGameCustom.serverAdUrl_, Singleton<MassPack>.Instance.DefaultDeviceServerDataForm(),
				() => { MassUtils.Log("MenuFlow PreloadWebView success"); },
				() => { MassUtils.Log("MenuFlow PreloadWebView failure"); });

			if (developerModeMenu_.isDeveloperMode_)
			{
				developerModeMenu_.ShowMenu();
			}
			else
			{
				developerModeMenu_.HideMenu();
			}

			mainMenu_.ShowMenu();

			MassGameCustomActions.EventStartMainMenu(false);
		}

		/// <summary>
		/// End of a run, after the death animation: the score is the distance in whole rings, and
		/// the summary comes in behind the fade. ShowingMenu starts at 0 (the back key off) and
		/// ends at 1, which gives the back key back.
		/// </summary>
		private void EventStartDead()
		{
			int score = (int)(gameRace_.gameCube_.distance_ / GameTerrain.TERRAIN_WIDTH);
			int bestScore = GameSave.RaiseBestScore(score);

			gameHud_.HideMenu();

			fadeMenu_.ShowFadeOut(null, () =>
			{
				summaryMenu_.ShowMenu(score, bestScore);
				summaryMenu_.ShowingMenu(0.0f);

				fadeMenu_.ShowFadeIn(null, null, _progress => { summaryMenu_.ShowingMenu(1.0f - _progress); });

				MassGameCustomActions.EventStartSummaryMenu(score, true);
			});
		}

		public void StartMainMenuToGameTransition(float _fadeOutTime, float _fadeInTime)
		{
			mainMenu_.FadeIn(_fadeOutTime, null, mainMenu_.SetFadeProgress);
			gameHud_.ShowMenu(_fadeInTime, null, gameHud_.SetFadeProgress);
		}

		public void StartSummaryMenuToMainMenuTransition()
		{
			fadeMenu_.ShowFadeOut(null, () =>
			{
				summaryMenu_.HideMenu();
				mainMenu_.ShowMenu();

				fadeMenu_.ShowFadeIn(null, () =>
				{
					MassGameCustomActions.EventStartMainMenu(true);
					mainMenu_.ShowWebView();
				});
			});
		}

		/// <summary>
		/// Only during a run that is not already paused: pauses it behind a popup whose button
		/// resumes it once the popup is gone.
		/// </summary>
		public void StartGameToPauseMenuTransition()
		{
			GameCube gameCube = gameRace_.gameCube_;

			if ((gameCube.IsAlive() || gameCube.IsMenuStart()) && !GameCube.IsGamePaused())
			{
				PauseGame();

				ShowPopupMenuOneButton(
					MassText.Text("PauseTitle"),
					MassText.Text("PauseText"),
					null,
					null,
					MassText.Text("PauseResumeButton"),
					_popupMenu =>
					{
						_popupMenu.HideMenu(_popupMenu2 =>
						{
							UnpauseGame();
						});
					},
					null);
			}
		}

		public void PauseGame()
		{
			gameRace_.gameCube_.PauseGame();
		}

		public void UnpauseGame()
		{
			gameRace_.gameCube_.UnpauseGame();
		}

		/// <summary>
		/// A menu shown again moves to the end of the list.
		/// </summary>
		public void ShowMenuUI(Transform _menu)
		{
			menusOnScreen_.Remove(_menu);
			menusOnScreen_.Add(_menu);
		}

		public void HideMenuUI(Transform _menu)
		{
			menusOnScreen_.Remove(_menu);
		}

		public Vector3 GetCameraPosition()
		{
			return gameRace_.gameCube_.gameCamera_.transform.position;
		}

		public void EventMenuButtonPressed()
		{
			MassUtils.Log("MenuFlow EventMenuButtonPressed");
		}

		public void EventMainMenuUnlockSkin(int _skinId)
		{
			MassUtils.Log("MenuFlow EventMainMenuUnlockSkin " + _skinId);
		}

		public void ShowPopupMenuNoButtons(string _title, string _text, Action<PopupMenu> _started, Action<PopupMenu> _shown, Action<float> _progress)
		{
			popupMenu_.ShowMenu(_title, _text, _started, _shown, null, null, null, null, _progress);
		}

		public void ShowPopupMenuOneButton(string _title, string _text, Action<PopupMenu> _started, Action<PopupMenu> _shown, string _button, Action<PopupMenu> _pressed, Action<float> _progress)
		{
			popupMenu_.ShowMenu(_title, _text, _started, _shown, _button, _pressed, null, null, _progress);
		}

		public void ShowPopupMenuTwoButtons(string _title, string _text, Action<PopupMenu> _started, Action<PopupMenu> _shown, string _button1, Action<PopupMenu> _pressed1, string _button2, Action<PopupMenu> _pressed2, Action<float> _progress)
		{
			popupMenu_.ShowMenu(_title, _text, _started, _shown, _button1, _pressed1, _button2, _pressed2, _progress);
		}

		public void HidePopupMenuNoButtons(Action<PopupMenu> _hidden)
		{
			popupMenu_.HideMenu(_hidden);
		}
	}
}
