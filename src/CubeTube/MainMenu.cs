/*
 * Runs the main menu's skin carousel and hands off from the menu into the game. Touch events from
 * a PageSwipeController slide a ring of cube skins, and Update drives a state machine each frame:
 * it lets the player choose a skin, preloads the skin's sounds, plays an unlock animation or
 * starts the game. The lists activeCubeSkinConfig_ and cubeSkins_ are read side by side through
 * the same menu index, currentActiveSkin_. isMenuActive_ gates the touch and back-button handlers;
 * popups, web views and transitions turn it off, and their close callbacks turn it back on.
 * Renting, coin buying, the ad-free purchase and purchase restore are callback chains: each shows
 * a popup, waits for the platform result and hides the popup before taking its next step.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using SolvaVo.Collections;

namespace CubeTube
{
	public class MainMenu : MonoBehaviour
	{
		/// <summary>
		/// Used as both fade durations of the menu-to-game transition, and as the minimum time
		/// UNLOCK_SKIN_SHOWING waits before it checks whether the unlock animation has ended.
		/// </summary>
		private const float FADE_TIME = 0.2f;
		/// <summary>
		/// Seconds that STARTING_GAME_SHOWING lasts before START_GAME. It also divides the start
		/// acceleration, and its value 1.5 is the positive coasting threshold in UpdateSwipeMove.
		/// </summary>
		public const float menuStartTime_ = 1.5f;

		/// <summary>
		/// Menu order of skins as set in the inspector. The first entry's id is the fallback when
		/// no skin is saved, StartWithUnlock reorders it, and IsSkinAvailableInMenu searches it.
		/// </summary>
		public List<MenuCubeSkinConfig> cubeSkinConfig_;
		/// <summary>
		/// Scene objects for one carousel slot. Because this is a struct, any change must be stored
		/// back into cubeSkins_, as the unlock step does with the value returned from
		/// UnlockActiveUnknownMenuSkin.
		/// </summary>
		public struct MenuCubeSkin
		{
			public int skinId_;
			public GameObject gameObject_;
			public GameObject gameObjectBottom_;
			public Animator animator_;
			public GameCubeSkin gameCubeSkinScript_;
			/// <summary>
			/// Zero means the skin has no idle animation, and the Play or CrossFade call for it is
			/// skipped.
			/// </summary>
			public int idleAnimationHash_;
			/// <summary>
			/// Optional. When it is null, the unlock particle effect is skipped.
			/// </summary>
			public GameCubeDeath unlockParticlesScript_;
		}
		[Serializable]
		public struct MenuCubeSkinConfig
		{
			public int skinId_;
		}
		/// <summary>
		/// CHOOSE_SKIN is the idle carousel. UNLOCK_SKIN, its PRELOAD and its SHOWING state lead
		/// back to CHOOSE_SKIN, and STARTING_GAME, its PRELOAD and its SHOWING state end in
		/// START_GAME, which hides the menu. The two plain states do their work on entry and
		/// forward at once.
		/// </summary>
		public enum State
		{
			CHOOSE_SKIN = 0,
			STARTING_GAME = 1,
			STARTING_GAME_PRELOAD = 2,
			STARTING_GAME_SHOWING = 3,
			START_GAME = 4,
			UNLOCK_SKIN = 5,
			UNLOCK_SKIN_PRELOAD = 6,
			UNLOCK_SKIN_SHOWING = 7,
		}
		private GameRace gameRace_;
		/// <summary>
		/// Computed on the first unlock. Zero means it has not been computed yet.
		/// </summary>
		private int unlockAnimationHash_;
		[HideInInspector]
		public List<MenuCubeSkinConfig> activeCubeSkinConfig_ = new List<MenuCubeSkinConfig>();
		[HideInInspector]
		public List<MenuCubeSkin> cubeSkins_ = new List<MenuCubeSkin>();
		[HideInInspector]
		public Vector3 menuStartPosition_;
		public PageSwipeController swipeController_;
		private State state_;
		private float stateTimer_;
		public GameObject startGameButton_;
		public GameObject rentSkinButton_;
		public GameObject buySkinForCoinsButton_;
		public Text buySkinForCoinsButtonText_;
		public Text buySkinForIapButtonText_;
		/// <summary>
		/// A touch counts as a tap only if it lasts under 0.25 s and its accumulated movement stays
		/// below tapRadius_ times the screen width, which is 10% of the width.
		/// </summary>
		private float tapTime_ = 0.25f;
		private float tapRadius_ = 0.1f;
		private bool isMenuActive_;
		/// <summary>
		/// Fling speed in carousel positions per second, where one position is one skin. It is zero
		/// while a finger is down, and UpdateSkinPreload is unrelated to it.
		/// </summary>
		private float swipeSpeed_;
		private bool startMoving_;
		private Vector2 startMovePosition_;
		private Vector2 activeMovePosition_;
		private float startMoveTime_;
		/// <summary>
		/// True from touch-down until the tap limits are exceeded or a swipe is reported. The tap
		/// actions check it, so they only run from within a tap.
		/// </summary>
		private bool isTapping_;
		private MoverTimer moverTimer_;
		/// <summary>
		/// Read only by EventMoveToSuccess. It is kept equal to the active index whenever the
		/// active index changes.
		/// </summary>
		private int currentTargetSkin_;
		private int currentActiveSkin_;
		/// <summary>
		/// -1 until ShowMenu loads the saved or default skin id.
		/// </summary>
		private int currentActiveSkinId_ = -1;
		/// <summary>
		/// Fractional offset of the carousel from the centered active skin, kept within about ±0.5
		/// by MoveSkins.
		/// </summary>
		private float currentActiveSkinPosition_;
		/// <summary>
		/// Radius of the circle the skins sit on, in world units.
		/// </summary>
		private float skinRadius_ = 15.0f;
		/// <summary>
		/// Angle in radians between neighbouring skins on that circle.
		/// </summary>
		private float skinRadiusAngleDistance_ = 0.25132743f;
		/// <summary>
		/// The active index that SetSkinsPosition last applied visibility for. -1 makes it set
		/// visibility for every skin.
		/// </summary>
		private int previousActiveSkin_ = -1;
		private float swipeDeacceleration_ = 2.0f;
		private float swipeSpeedMin_ = 2.0f;
		private float swipeSpeedMax_ = 5.0f;
		/// <summary>
		/// Set by StartWithUnlock and consumed the next time CHOOSE_SKIN is entered, such as at the
		/// end of ShowMenu.
		/// </summary>
		private bool startWithUnlock_;
		private Vector3 menuStartAcceleration_;
		/// <summary>
		/// Countdown that delays sound preloading until the selected skin has stayed selected for
		/// UPDATE_SKIN_PRELOAD_TIME_MAX seconds.
		/// </summary>
		private float UpdateSkinPreloadTime_;
		private float UPDATE_SKIN_PRELOAD_TIME_MAX = 1.0f;
		private int previousUpdateSkinPreloadId_ = -1;

		public CanvasGroup canvasGroup_;

		/// <summary>
		/// Set by the free-coins success callback and read by the close callback, which applies the
		/// rent only after the ad has closed.
		/// </summary>
		private bool rentActiveSkinSuccess_;
		public Button adFreeButton_;

		public GameObject soundOnImage_;
		public GameObject soundOffImage_;

		/// <summary>
		/// Index of the restored product currently being verified in the restore chain.
		/// </summary>
		private int restoreProductId_;

		[HideInInspector]
		public static Vector3 startSkinPosition_ = new Vector3(0.0f, -3.8f, -0.5f);

		void Awake()
		{
			// Reserves room for every configured skin, since the active list is built from them.
			activeCubeSkinConfig_.Capacity = cubeSkinConfig_.Count;
		}

		void OnEnable()
		{
			// Input is enabled whenever the component is enabled. Every listener added here is
			// removed again in OnDisable.
			EnableMenu();
			moverTimer_ = MoverTimer.GetMover(gameObject);
			gameRace_ = MenuFlow.Instance.gameRace_;
			if (swipeController_ != null)
			{
				swipeController_.camera_ = MenuFlow.Instance.menuCamera_;
				swipeController_.AddSwipeListener(EventSwipe);
				swipeController_.AddStartMoveListener(EventStartMove);
				swipeController_.AddEndMoveListener(EventEndMove);
				swipeController_.AddMoveListener(EventMove);
			}
		}
		void OnDisable()
		{
			if (swipeController_ != null)
			{
				swipeController_.RemoveSwipeListener(EventSwipe);
				swipeController_.RemoveStartMoveListener(EventStartMove);
				swipeController_.RemoveEndMoveListener(EventEndMove);
				swipeController_.RemoveMoveListener(EventMove);
			}
		}

		bool isMenuActive()
		{
			return isMenuActive_;
		}
		void EnableMenu()
		{
			isMenuActive_ = true;
		}
		void DisableMenu()
		{
			isMenuActive_ = false;
		}

		void Update()
		{
			// Advances the state machine by this frame's time. Both the state timer and swipe
			// coasting use that value.
			runState(MassUtils.GetFrameTime(Time.smoothDeltaTime));
		}
		/// <summary>
		/// Shows a native quit dialog. Only the OK choice has a callback; cancel just closes the
		/// dialog.
		/// </summary>
		void EventBackButtonPressed()
		{
			if (isMenuActive() == false)
			{
				return;
			}
			MenuFlow.Instance.EventMenuButtonPressed();

			MassUtils.Log("MainMenu EventBackButtonPressed");
			Singleton<MassPack>.Instance.showNativeAlertDialog(MassText.Text("QuitAppTitle"), MassText.Text("QuitAppText"), MassText.Text("QuitAppButtonOk"), QuitAppButtonOk, MassText.Text("QuitAppButtonCancel"), null);
		}
		void QuitAppButtonOk()
		{
			MassUtils.Log("Application.Quit");
			Application.Quit();
		}
		/// <summary>
		/// Converts the swipe's horizontal pixels into a fling speed: x * 2 / width. With a width
		/// of 1080, a 270-pixel swipe gives 0.5, which is raised to the minimum of 2.0. A zero
		/// swipe stays zero, and the maximum is enforced later in UpdateSwipeMove.
		/// </summary>
		void EventSwipe(UnityEngine.Vector2 _swipeDirection)
		{
			if (isMenuActive() == false)
			{
				return;
			}
			isTapping_ = false;
			swipeSpeed_ = (_swipeDirection.x * 2.0f / Screen.width);
			if (Mathf.Abs(swipeSpeed_) < swipeSpeedMin_)
			{
				if (swipeSpeed_ < 0.0f)
				{
					swipeSpeed_ = -swipeSpeedMin_;
				} else if (swipeSpeed_ > 0.0f)
				{
					swipeSpeed_ = swipeSpeedMin_;
				}
			}
		}
		/// <summary>
		/// Touch-down stops any fling and starts a possible tap. The target skin is reset to the
		/// current skin.
		/// </summary>
		void EventStartMove(UnityEngine.Vector2 _startMove)
		{
			if (isMenuActive() == false)
			{
				return;
			}
			isTapping_ = true;
			swipeSpeed_ = 0.0f;
			startMoving_ = true;
			startMovePosition_ = _startMove;
			activeMovePosition_ = _startMove;
			startMoveTime_ = Time.time;
			currentTargetSkin_ = currentActiveSkin_;
		}
		/// <summary>
		/// isTapping_ is cleared only after TapOnScreen, because each tap action returns early when
		/// it is false.
		/// </summary>
		void EventEndMove(UnityEngine.Vector2 _startMove)
		{
			if (isMenuActive() == false)
			{
				return;
			}
			startMoving_ = false;
			if (isTapping_ == true)
			{
				TapOnScreen();
				isTapping_ = false;
			}
		}

		/// <summary>
		/// EventChooseCurrentSkin turns on at most one of these buttons, so a tap anywhere triggers
		/// whichever one is visible.
		/// </summary>
		void TapOnScreen()
		{
			if (startGameButton_.activeSelf == true)
			{
				StartGameAction();
			}
			else if (rentSkinButton_.activeSelf == true)
			{
				RentActiveSkinAction();
			}
			else if (buySkinForCoinsButton_.activeSelf == true)
			{
				BuyActiveSkinForCoinsAction();
			}
		}
		/// <summary>
		/// While a tap is still possible, movement is accumulated; the tap is cancelled after
		/// tapTime_ or once the movement reaches tapRadius_ of the screen width. Once it is no
		/// longer a tap, each drag event moves the carousel directly.
		/// </summary>
		void EventMove(UnityEngine.Vector2 _swipeMove)
		{
			if (isMenuActive() == false)
			{
				return;
			}
			if (isTapping_ == true)
			{
				activeMovePosition_ += _swipeMove;
				if (Time.time - startMoveTime_ >= tapTime_)
				{
					isTapping_ = false;
				} else if ((activeMovePosition_ - startMovePosition_).magnitude >= tapRadius_ * Screen.width)
				{
					isTapping_ = false;
				}
			}
			if (isTapping_ == false)
			{
				// On a 1000-pixel-wide screen, a 10-pixel drag gives 0.05 positions. A 30-pixel
				// drag gives 0.15, which is clamped to 5/60, about 0.083 positions per event.
				float moveValue = 5.0f * _swipeMove.x / Screen.width;
				float limitValue = swipeSpeedMax_ / 60.0f;
				moveValue = Mathf.Clamp(moveValue, -limitValue, limitValue);
				MoveSkins(moveValue);
			}
		}

		public void SetCurrentActiveSkinId(int _skinId)
		{
			currentActiveSkinId_ = _skinId;
		}
		public int GetCurrentActiveSkinId()
		{
			return currentActiveSkinId_;
		}

		/// <summary>
		/// The id is stored first and the index is looked up afterwards, because the index comes
		/// from searching activeCubeSkinConfig_ after the active list has been rebuilt.
		/// </summary>
		void CreateActiveCubeSkinConfigAndSetId(int _skinId)
		{
			SetCurrentActiveSkinId(_skinId);
			gameRace_.gameCube_.gameCubeSkinConfig_.CreateActiveCubeSkinConfig(gameRace_.gameCube_, this);
			SetCurrentActiveSkinFromCurrentActiveSkinId();
		}

		/// <summary>
		/// Linear search by id. If the id is not present, the menu falls back to index 0.
		/// </summary>
		void SetCurrentActiveSkinFromCurrentActiveSkinId()
		{
			currentActiveSkin_ = 0;
			for (int i = 0; i < activeCubeSkinConfig_.Count; ++i)
			{
				if (activeCubeSkinConfig_[i].skinId_ == currentActiveSkinId_)
				{
					currentActiveSkin_ = i;
					break;
				}
			}
		}

		/// <summary>
		/// Clamps a bad index to 0 before it reads the id, which means activeCubeSkinConfig_ must
		/// not be empty.
		/// </summary>
		void SetCurrentActiveSkinIdFromCurrentActiveSkin()
		{
			if (currentActiveSkin_ < 0 || currentActiveSkin_ >= activeCubeSkinConfig_.Count)
			{
				currentActiveSkin_ = 0;
			}
			currentActiveSkinId_ = activeCubeSkinConfig_[currentActiveSkin_].skinId_;
		}

		/// <summary>
		/// Registers the back button, activates and raises this object, restarts the menu camera,
		/// cube and terrain, picks the saved skin, builds the carousel and enters CHOOSE_SKIN. That
		/// last step also starts any pending unlock.
		/// </summary>
		public void ShowMenu()
		{
			Singleton<MassPack>.Instance.AddBackButtonPressedListener(EventBackButtonPressed);
			MenuFlow.Instance.ShowMenuUI(transform);
			MassUtils.SetActive(gameObject, true);
			gameObject.transform.SetAsLastSibling();
			canvasGroup_.alpha = 1.0f;
			moverTimer_ = MoverTimer.GetMover(gameObject);
			gameRace_.gameCube_.gameCamera_.RestartMenuCamera();
			gameRace_.gameCube_.StartMenu();
			gameRace_.gameTerrain_.StartMenu();
			// A negative saved id means no skin is saved, so the first configured menu skin is
			// used.
			currentActiveSkinId_ = GameSave.GetActiveSkinId();
			if (currentActiveSkinId_ < 0)
			{
				currentActiveSkinId_ = cubeSkinConfig_[0].skinId_;
			}
			CreateActiveCubeSkinConfigAndSetId(currentActiveSkinId_);
			currentTargetSkin_ = currentActiveSkin_;
			currentActiveSkinPosition_ = 0.0f;
			if (currentActiveSkin_ < 0 || currentActiveSkin_ >= activeCubeSkinConfig_.Count)
			{
				currentActiveSkin_ = 0;
			}
			RefreshSoundOnOffButtons();
			RefreshAdFreeButton();
			// ShowSkins must run before EventChooseCurrentSkin and StartState, so that the
			// carousel objects exist and are placed before buttons are chosen and any unlock
			// animation plays.
			ShowSkins();
			EventChooseCurrentSkin(currentActiveSkin_);
			StartState(MainMenu.State.CHOOSE_SKIN);
		}

		/// <summary>
		/// Hands the duration, the range 1 to 0 and both callbacks straight to the MoverTimer
		/// fetched in OnEnable or ShowMenu.
		/// </summary>
		public void FadeIn(float _time, Action _fadeInEnd, Action<float> _fadeInProgress)
		{
			moverTimer_.MoveTo(_time, 1.0f, 0.0f,
				_fadeInEnd,
				_fadeInProgress
			);
		}

		public void SetFadeProgress(float _progress)
		{
			canvasGroup_.alpha = _progress;
		}

		/// <summary>
		/// Undoes ShowMenu. It also cancels pending web-view retries so they stop once the menu is
		/// hidden.
		/// </summary>
		public void HideMenu()
		{
			Singleton<MassPack>.Instance.RemoveBackButtonPressedListener(EventBackButtonPressed);
			CancelInvoke("TryShowWebView");
			HideSkins();
			MassUtils.SetActive(gameObject, false);
			MenuFlow.Instance.HideMenuUI(transform);
		}

		/// <summary>
		/// Skipped for ad-free players. If the web view cannot be shown now, it is retried every
		/// second. CancelInvoke first keeps repeated calls from stacking timers. The two callbacks
		/// turn input off and back on.
		/// </summary>
		public void ShowWebView()
		{
			if (GameSave.IsAdFree() == false)
			{
				if (MassWebView.ShowWebView(
					() => { DisableMenu(); },
					() => { EnableMenu(); })
				)
				{
					return;
				}
				CancelInvoke("TryShowWebView");
				InvokeRepeating("TryShowWebView", 1.0f, 1.0f);
			}
		}

		/// <summary>
		/// Retries only while input is enabled, so it waits out popups. It stops repeating once the
		/// web view has been shown.
		/// </summary>
		void TryShowWebView()
		{
			if (isMenuActive() == true && GameSave.IsAdFree() == false)
			{
				if (MassWebView.ShowWebView(
					() => { DisableMenu(); },
					() => { EnableMenu(); })
				)
				{
					CancelInvoke("TryShowWebView");
				}
			}
		}

		public void StartGame()
		{
			StartGameAction();
		}
		/// <summary>
		/// Starts the game only from a tap, while CHOOSE_SKIN is active. The public StartGame goes
		/// through the same checks.
		/// </summary>
		void StartGameAction()
		{
			if (isTapping_ == false)
			{
				return;
			}
			if (state_ != State.CHOOSE_SKIN)
			{
				return;
			}
			MenuFlow.Instance.EventMenuButtonPressed();
			StartState(State.STARTING_GAME);
		}

		public void SetCurrentSkin()
		{
		}

		/// <summary>
		/// Adds the offset. When the offset passes +0.5, the active index steps back one and the
		/// offset drops by one. For example, with 10 skins, active 3 at 0.45 plus 0.1 gives offset
		/// -0.45 and active (10+3-1)%10 = 2. Passing -0.5 steps forward the same way. Every step
		/// refreshes the id and the buttons. The list must not be empty, because its count is used
		/// as a modulus.
		/// </summary>
		public void MoveSkins(float _speed)
		{
			if (state_ == State.START_GAME)
			{
				return;
			}

			currentActiveSkinPosition_ += _speed;
			if (currentActiveSkinPosition_ > 0.5f)
			{
				currentActiveSkinPosition_--;
				currentActiveSkin_ = (cubeSkins_.Count + currentActiveSkin_ - 1) % cubeSkins_.Count;
				currentTargetSkin_ = currentActiveSkin_;
				SetCurrentActiveSkinIdFromCurrentActiveSkin();
				EventChooseCurrentSkin(currentActiveSkin_);
			}
			else if (currentActiveSkinPosition_ < -0.5f)
			{
				currentActiveSkinPosition_++;
				currentActiveSkin_ = (cubeSkins_.Count + currentActiveSkin_ + 1) % cubeSkins_.Count;
				currentTargetSkin_ = currentActiveSkin_;
				SetCurrentActiveSkinIdFromCurrentActiveSkin();
				EventChooseCurrentSkin(currentActiveSkin_);
			}
			SetSkinsPosition(currentActiveSkin_, currentActiveSkinPosition_);
		}

		public void ShowPreviousSkin()
		{
		}

		public void ShowNextSkin()
		{
		}

		/// <summary>
		/// Ends a move by adopting currentTargetSkin_ with a zero offset and syncing the saved id
		/// from it.
		/// </summary>
		void EventMoveToSuccess()
		{
			currentActiveSkin_ = currentTargetSkin_;
			currentActiveSkinPosition_ = 0.0f;
			SetCurrentActiveSkinIdFromCurrentActiveSkin();
			SetSkinsPosition(currentActiveSkin_, currentActiveSkinPosition_);
		}
		void EventMoveToProgress(float _progress)
		{
			currentActiveSkinPosition_ = _progress;
			SetSkinsPosition(currentActiveSkin_, currentActiveSkinPosition_);
		}

		void ShowSkins()
		{
			// Resetting the previous index makes SetSkinsPosition set visibility for every skin
			// again, after SetMenuSkins has rebuilt them.
			previousActiveSkin_ = -1;
			gameRace_.gameCube_.gameCubeSkinConfig_.SetMenuSkins(gameRace_.gameCube_, this);
			currentActiveSkinPosition_ = 0.0f;
			SetSkinsPosition(currentActiveSkin_, currentActiveSkinPosition_);
		}
		void HideSkins()
		{
			gameRace_.gameCube_.gameCubeSkinConfig_.HideMenuSkins(gameRace_.gameCube_, this);
		}

		/// <summary>
		/// Two passes. The first, run only when the active index changes, shows the skins within
		/// two positions of the active one and hides the rest; it toggles only skins whose
		/// visibility changed, or all skins after a reset. The second places every skin on the
		/// circle around the active one.
		/// </summary>
		void SetSkinsPosition(int _currentActiveSkin, float _currentActiveSkinPosition)
		{
			if (cubeSkins_.Count < 3)
			{
				return;
			}

			if (previousActiveSkin_ != _currentActiveSkin)
			{
				for (int i = 0; i < cubeSkins_.Count; ++i)
				{
					// Distance from the active skin, shifted by 2. With 10 skins and active 3, i=5
					// gives 0, i=3 gives 2 and i=1 gives 4, all visible. i=6 gives 9 and i=0 gives
					// 5, both hidden. The window is therefore active-2 to active+2.
					int skinIndex = (cubeSkins_.Count + _currentActiveSkin - i + 2) % cubeSkins_.Count;
					int previousSkinIndex;
					if (previousActiveSkin_ < 0)
					{
						previousSkinIndex = -1;
					} else
					{
						previousSkinIndex = (cubeSkins_.Count + previousActiveSkin_ - i + 2) % cubeSkins_.Count;
					}
					if (skinIndex < 5)
					{
						if (previousSkinIndex < 0 ||
							previousSkinIndex >= 5)
						{
							// The idle animation restarts only when MassUtils.SetActive returns
							// true for the cube object.
							if (MassUtils.SetActive(cubeSkins_[i].gameObject_, true))
							{
								if (cubeSkins_[i].animator_ != null)
								{
									if (cubeSkins_[i].idleAnimationHash_ != 0)
									{
										cubeSkins_[i].animator_.Play(cubeSkins_[i].idleAnimationHash_);
									}
								}
							}
							MassUtils.SetActive(cubeSkins_[i].gameObjectBottom_, true);
							if (cubeSkins_[i].gameCubeSkinScript_ != null)
							{
								if (cubeSkins_[i].gameCubeSkinScript_.particleSystem_ != null)
								{
									MassUtils.SetActive(cubeSkins_[i].gameCubeSkinScript_.particleSystem_.gameObject, true);
								}
							}
						}
					} else
					{
						if (previousSkinIndex < 0 ||
							previousSkinIndex < 5)
						{
							MassUtils.SetActive(cubeSkins_[i].gameObject_, false);
							MassUtils.SetActive(cubeSkins_[i].gameObjectBottom_, false);
							if (cubeSkins_[i].gameCubeSkinScript_ != null)
							{
								if (cubeSkins_[i].gameCubeSkinScript_.particleSystem_ != null)
								{
									MassUtils.SetActive(cubeSkins_[i].gameCubeSkinScript_.particleSystem_.gameObject, false);
								}
							}
						}
					}
				}
				previousActiveSkin_ = _currentActiveSkin;
			}

			for (int i = 0; i < cubeSkins_.Count; ++i)
			{
				// The skin at i = N/2 maps to (N/2 + active + N/2 + N%2) % N, which equals active
				// for both odd and even N. With a zero offset, its angle is PI/2, so it lands
				// exactly on startSkinPosition_. With 10 skins and active 3, i=5 gives index 3 at
				// the center and i=6 gives index 4 one step around.
				int newSkinIndex = (cubeSkins_.Count / 2
									+ _currentActiveSkin
									+ i
									+ cubeSkins_.Count % 2)
									% cubeSkins_.Count;
				Vector3 skinPosition = startSkinPosition_;
				skinPosition.y += skinRadius_;
				float skinAngle = Mathf.PI / 2.0f
									+ (_currentActiveSkinPosition + i - cubeSkins_.Count / 2)
										* skinRadiusAngleDistance_;
				skinPosition.x -= skinRadius_ * Mathf.Cos(skinAngle);
				skinPosition.y -= skinRadius_ * Mathf.Sin(skinAngle);
				if (cubeSkins_[newSkinIndex].gameObject_ != null)
				{
					cubeSkins_[newSkinIndex].gameObject_.transform.position = skinPosition;
				}

				// The bottom object sits 0.5 further in z and 4.4 higher than its cube.
				skinPosition.z += 0.5f;
				skinPosition.y += 4.4f;
				cubeSkins_[newSkinIndex].gameObjectBottom_.transform.position = skinPosition;
			}
		}
		/// <summary>
		/// For RENT_IN_SUMMARY skins, the unlocked skin is moved in cubeSkinConfig_ right after the
		/// previous skin. The unlock itself plays the next time CHOOSE_SKIN is entered.
		/// </summary>
		public void StartWithUnlock(int _previousSkinId, int _activeSkinId)
		{
			startWithUnlock_ = true;
			GameCubeSkinConfig cubeSkinConfig = gameRace_.gameCube_.gameCubeSkinConfig_;
			GameCubeSkinConfig.SkinCostType costType = cubeSkinConfig.skins[cubeSkinConfig.GetSkinNumber(_activeSkinId)].costType_;
			switch (costType)
			{
			// Moves the skin being unlocked so it sits right after the previously used skin in the
			// carousel order.
			case GameCubeSkinConfig.SkinCostType.RENT_IN_SUMMARY:
				// If the active id is not found, an entry with id -1 is inserted. If the previous
				// id is not found, the removed entry is not put back.
				MenuCubeSkinConfig menuCubeSkinConfig;
				menuCubeSkinConfig.skinId_ = -1;
				for (int i = 0; i < cubeSkinConfig_.Count; ++i)
				{
					if (cubeSkinConfig_[i].skinId_ == _activeSkinId)
					{
						menuCubeSkinConfig = cubeSkinConfig_[i];
						cubeSkinConfig_.RemoveAt(i);
						break;
					}
				}
				for (int i = 0; i < cubeSkinConfig_.Count; ++i)
				{
					if (cubeSkinConfig_[i].skinId_ == _previousSkinId)
					{
						cubeSkinConfig_.Insert(i + 1, menuCubeSkinConfig);
						break;
					}
				}
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Resets the state timer, then runs the entry action for the new state. Several entries
		/// call StartState again at once, so a single call can pass through more than one state.
		/// </summary>
		void StartState(State _state)
		{
			state_ = _state;
			stateTimer_ = 0.0f;
			switch (state_)
			{
			case State.CHOOSE_SKIN:
				EnableMenu();
				if (startWithUnlock_ == true)
				{
					startWithUnlock_ = false;
					StartState(State.UNLOCK_SKIN);
				}
				break;
			case State.UNLOCK_SKIN:
				{
					// Reports the new count of unlocked skins, disables input and hides the start
					// button while the unlock plays.
					int unlockedSkinsNumber = gameRace_.gameCube_.gameCubeSkinConfig_.GetUnlockedSkinsNumber(this);
					MassGameCustomActions.EventSkinsUnlocked(unlockedSkinsNumber);
					DisableMenu();
					MassUtils.SetActive(startGameButton_, false);
					StartState(State.UNLOCK_SKIN_PRELOAD);
				}
				break;
			// If the sounds are already preloaded, this goes straight to showing. Otherwise it
			// starts the preload, and runState polls with a 0.5 s timeout.
			case State.UNLOCK_SKIN_PRELOAD:
				{
					if (GameSoundManager.Instance.IsPreloadSkinSoundsFinished(GetCurrentActiveSkinId()))
					{
						StartState(State.UNLOCK_SKIN_SHOWING);
					}
					else
					{
						GameSoundManager.Instance.PreloadSkinSounds(GetCurrentActiveSkinId());
					}
				}
				break;
			case State.UNLOCK_SKIN_SHOWING:
				{
					if (unlockAnimationHash_ == 0)
					{
						unlockAnimationHash_ = Animator.StringToHash("unlock");
					}
					if (cubeSkins_[currentActiveSkin_].animator_ != null)
					{
						cubeSkins_[currentActiveSkin_].animator_.CrossFade(unlockAnimationHash_, 0.1f);
					}
					// The saved id is taken from the old entry. The struct returned by
					// UnlockActiveUnknownMenuSkin then replaces that entry, and the steps below
					// read the new one.
					GameSave.SetActiveSkinId(cubeSkins_[currentActiveSkin_].skinId_);
					cubeSkins_[currentActiveSkin_] = gameRace_.gameCube_.gameCubeSkinConfig_.UnlockActiveUnknownMenuSkin(cubeSkins_[currentActiveSkin_]);
					if (cubeSkins_[currentActiveSkin_].unlockParticlesScript_ != null)
					{
						cubeSkins_[currentActiveSkin_].unlockParticlesScript_.SetUnknownUnlockMaterialsFromConfig(
							cubeSkins_[currentActiveSkin_],
							gameRace_.gameCube_.gameCubeSkinConfig_);
						cubeSkins_[currentActiveSkin_].unlockParticlesScript_.gameObject.SetActive(true);
						if (cubeSkins_[currentActiveSkin_].unlockParticlesScript_.particleSystem_ != null)
						{
							// Stop and then Play restart the unlock particles from the beginning,
							// even if they were already playing.
							cubeSkins_[currentActiveSkin_].unlockParticlesScript_.particleSystem_.Stop();
							cubeSkins_[currentActiveSkin_].unlockParticlesScript_.particleSystem_.Play();
						}
					}
					MenuFlow.Instance.EventMainMenuUnlockSkin(cubeSkins_[currentActiveSkin_].skinId_);
				}
				break;
			case State.STARTING_GAME:
				{
					DisableMenu();
					StartState(State.STARTING_GAME_PRELOAD);
				}
				break;
			case State.STARTING_GAME_PRELOAD:
				{
					if (GameSoundManager.Instance.IsPreloadSkinSoundsFinished(GetCurrentActiveSkinId()))
					{
						StartState(State.STARTING_GAME_SHOWING);
					}
					else
					{
						MassUtils.SetActive(startGameButton_, false);
						GameSoundManager.Instance.PreloadSkinSounds(GetCurrentActiveSkinId());
					}
				}
				break;
			case State.STARTING_GAME_SHOWING:
				{
					// Order matters: the start consumes one use, the chosen skin becomes the
					// game's default and is saved, and the cube's menu position is read before
					// CopyMenuSkinToGame, so the game restarts where the menu cube stood.
					EventStartGameWithSkin(currentActiveSkin_);
					menuStartAcceleration_ = Vector3.zero;
					// The z acceleration is FORWARD_SPEED * speedForward_ / menuStartTime_. For example, a speedForward_
					// of 10 gives about 266.7.
					menuStartAcceleration_.z = GameCube.FORWARD_SPEED * gameRace_.gameCube_.speedForward_ / menuStartTime_;
					// defaultSkinId_ receives the skin's index in the config list, not its id.
					gameRace_.gameCube_.defaultSkinId_ = gameRace_.gameCube_.gameCubeSkinConfig_.GetSkinNumber(activeCubeSkinConfig_[currentActiveSkin_].skinId_);
					GameSave.SetActiveSkinId(activeCubeSkinConfig_[currentActiveSkin_].skinId_);
					Vector3 startPosition = cubeSkins_[currentActiveSkin_].gameObject_.transform.position;
					gameRace_.gameCube_.gameCubeSkinConfig_.CopyMenuSkinToGame(gameRace_.gameCube_, this, currentActiveSkin_);
					gameRace_.gameCube_.RestartGame(startPosition);
					MenuFlow.Instance.StartMainMenuToGameTransition(FADE_TIME, FADE_TIME);
				}
				break;
			case State.START_GAME:
				// Hiding the menu removes the back-button listener and the carousel skins.
				HideMenu();
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Runs only while no finger is down. The speed is clamped to ±5. A positive speed moves
		/// the carousel and loses 2 per second; it stops once it falls below 1.5 and the offset is
		/// at or below zero. Negative speed mirrors this with -1.5. At speed 5 and 60 fps, each
		/// frame moves about 0.083 and lowers the speed by about 0.033.
		/// </summary>
		void UpdateSwipeMove(float _time)
		{
			if (startMoving_ == false)
			{
				if (swipeSpeed_ > swipeSpeedMax_)
				{
					swipeSpeed_ = swipeSpeedMax_;
				} else if (swipeSpeed_ < -swipeSpeedMax_)
				{
					swipeSpeed_ = -swipeSpeedMax_;
				}
				if (swipeSpeed_ > 0.0f)
				{
					MoveSkins(swipeSpeed_ * _time);
					swipeSpeed_ -= swipeDeacceleration_ * _time;
					if (swipeSpeed_ < menuStartTime_
						&& currentActiveSkinPosition_ <= 0.0f)
					{
						swipeSpeed_ = 0.0f;
					}
				}
				else if (swipeSpeed_ < 0.0f)
				{
					MoveSkins(swipeSpeed_ * _time);
					swipeSpeed_ += swipeDeacceleration_ * _time;
					if (swipeSpeed_ > -1.5f
						&& currentActiveSkinPosition_ >= 0.0f)
					{
						swipeSpeed_ = 0.0f;
					}
				}
				else
				{
					// At zero speed, the offset eases back toward the centered skin. At 60 fps, t
					// = 10 * 0.0167, about 0.167, and SmoothStep moves about 7.4% of the way, so
					// 0.4 becomes about 0.37. Below 0.001 the offset snaps to zero.
					if (currentActiveSkinPosition_ != 0)
					{
						if (Mathf.Abs(currentActiveSkinPosition_) > 0.001f)
						{
							currentActiveSkinPosition_ = Mathf.SmoothStep(currentActiveSkinPosition_, 0.0f, 10.0f * _time);
							MoveSkins(0.0f);
						}
						else
						{
							currentActiveSkinPosition_ = 0.0f;
							MoveSkins(0.0f);
						}
					}
				}
			}
		}

		/// <summary>
		/// A null animator counts as not running. On each layer, an animation counts as running if
		/// a transition leads to a non-looping clip, or if the current state is non-looping and
		/// less than 95% played.
		/// </summary>
		bool IsAnimRunning(Animator animator)
		{
			if (animator == null)
			{
				return false;
			}
			for (int i = 0, imax = animator.layerCount; i < imax; ++i)
			{
				AnimatorClipInfo[] animInfo = animator.GetNextAnimatorClipInfo(i);
				if (animInfo.Length > 0 && animInfo[0].clip.isLooping == false)
				{
					return true;
				}
				AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(i);
				if (stateInfo.loop == false && stateInfo.normalizedTime < 0.95f)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A change of selection restarts a 1 s countdown. The preload fires once, on the frame the
		/// countdown crosses from zero or above to below zero. A skin scrolled past after 0.4 s is
		/// never preloaded. After firing, the countdown keeps falling, so the preload is not
		/// repeated.
		/// </summary>
		void UpdateSkinPreload(float _time)
		{
			int skinId = GetCurrentActiveSkinId();
			if (previousUpdateSkinPreloadId_ != skinId)
			{
				previousUpdateSkinPreloadId_ = skinId;
				UpdateSkinPreloadTime_ = UPDATE_SKIN_PRELOAD_TIME_MAX;
			}
			float oldUpdateSkinPreloadTime = UpdateSkinPreloadTime_;
			UpdateSkinPreloadTime_ -= _time;
			if (oldUpdateSkinPreloadTime >= 0.0f
				&& UpdateSkinPreloadTime_ < 0.0f)
			{
				GameSoundManager.Instance.PreloadSkinSounds(skinId);
			}
		}

		void runState(float _time)
		{
			stateTimer_ += _time;
			
			switch (state_)
			{
			case State.CHOOSE_SKIN:
				{
					UpdateSwipeMove(_time);
					UpdateSkinPreload(_time);
				}
				break;
			case State.UNLOCK_SKIN:
				{
				}
				break;
			case State.UNLOCK_SKIN_PRELOAD:
				{
					// Moves on after 0.5 s even if preloading has not finished, so slow loading
					// cannot hold up the unlock.
					bool isPreloadFinished = GameSoundManager.Instance.IsPreloadSkinSoundsFinished(GetCurrentActiveSkinId());
					if (isPreloadFinished == true
						|| stateTimer_ >= 0.5f)
					{
						StartState(State.UNLOCK_SKIN_SHOWING);
					}
				}
				break;
			case State.UNLOCK_SKIN_SHOWING:
				{
					// Waits at least FADE_TIME and then for the unlock animation to end. It then
					// shows the start button, blends back to idle and returns to the carousel.
					if (stateTimer_ >= FADE_TIME)
					{
						bool isAnimRunning = IsAnimRunning(cubeSkins_[currentActiveSkin_].animator_);
						if (isAnimRunning == false)
						{
							MassUtils.SetActive(startGameButton_, true);
							if (cubeSkins_[currentActiveSkin_].animator_ != null)
							{
								if (cubeSkins_[currentActiveSkin_].idleAnimationHash_ != 0)
								{
									cubeSkins_[currentActiveSkin_].animator_.CrossFade(cubeSkins_[currentActiveSkin_].idleAnimationHash_, 0.1f);
								}
							}
							StartState(State.CHOOSE_SKIN);
						}
					}
				}
				break;
			case State.STARTING_GAME:
				{
				}
				break;
			case State.STARTING_GAME_PRELOAD:
				{
					bool isPreloadFinished = GameSoundManager.Instance.IsPreloadSkinSoundsFinished(GetCurrentActiveSkinId());
					if (isPreloadFinished == true
						|| stateTimer_ >= 0.5f)
					{
						StartState(State.STARTING_GAME_SHOWING);
					}
				}
				break;
			case State.STARTING_GAME_SHOWING:
				{
					// The carousel keeps coasting while the game-start transition plays.
					UpdateSwipeMove(_time);

					if (stateTimer_ >= menuStartTime_)
					{
						StartState(State.START_GAME);
					}
				}
				break;
			case State.START_GAME:
				{
				}
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Maps the menu index to the config index through the skin id, then shows at most one
		/// button. A non-zero useAmount_ makes a skin playable, whether negative for bought or
		/// positive for remaining rents. Otherwise a positive value_ offers a coin price for BUY
		/// skins and a rent for the three rent types. A missing skin hides all three buttons, and
		/// an unknown cost type leaves them as they were.
		/// </summary>
		void EventChooseCurrentSkin(int _menuSkinId)
		{
			GameCubeSkinConfig cubeSkinConfig = gameRace_.gameCube_.gameCubeSkinConfig_;
			int realSkinIndex = cubeSkinConfig.GetSkinNumber(activeCubeSkinConfig_[_menuSkinId].skinId_);
			if (realSkinIndex < 0)
			{
				MassUtils.SetActive(startGameButton_, false);
				MassUtils.SetActive(rentSkinButton_, false);
				MassUtils.SetActive(buySkinForCoinsButton_, false);
				MassUtils.Log("!ERROR: EventChooseCurrentSkin. No skin in config with id: " + _menuSkinId);
				return;
			}
			GameCubeSkinConfig.CubeSkin cubeSkin = cubeSkinConfig.skins[realSkinIndex];
			switch (cubeSkin.costType_)
			{
			case GameCubeSkinConfig.SkinCostType.FREE:
				MassUtils.SetActive(startGameButton_, true);
				MassUtils.SetActive(rentSkinButton_, false);
				MassUtils.SetActive(buySkinForCoinsButton_, false);
				break;
			case GameCubeSkinConfig.SkinCostType.BUY:
				if (cubeSkin.useAmount_ != 0)
				{
					MassUtils.SetActive(startGameButton_, true);
					MassUtils.SetActive(rentSkinButton_, false);
					MassUtils.SetActive(buySkinForCoinsButton_, false);
				} else
				{
					MassUtils.SetActive(startGameButton_, false);
					if (cubeSkin.value_ > 0)
					{
						MassUtils.SetActive(rentSkinButton_, false);
						MassUtils.SetActive(buySkinForCoinsButton_, true);
						string addedCoins = String.Empty;
						// The coin price is written as text through the AddInt string extension.
						addedCoins = addedCoins.AddInt((uint)cubeSkin.value_);
						buySkinForCoinsButtonText_.text = addedCoins;
					} else
					{
						MassUtils.SetActive(rentSkinButton_, false);
						MassUtils.SetActive(buySkinForCoinsButton_, false);
					}
				}
				break;
			case GameCubeSkinConfig.SkinCostType.RENT_IN_MENU:
			case GameCubeSkinConfig.SkinCostType.RENT_IN_SUMMARY:
			case GameCubeSkinConfig.SkinCostType.RENT:
				if (cubeSkin.useAmount_ != 0)
				{
					MassUtils.SetActive(startGameButton_, true);
					MassUtils.SetActive(rentSkinButton_, false);
					MassUtils.SetActive(buySkinForCoinsButton_, false);
				} else
				{
					MassUtils.SetActive(startGameButton_, false);
					if (cubeSkin.value_ > 0)
					{
						MassUtils.SetActive(rentSkinButton_, true);
						MassUtils.SetActive(buySkinForCoinsButton_, false);
					} else
					{
						MassUtils.SetActive(rentSkinButton_, false);
						MassUtils.SetActive(buySkinForCoinsButton_, false);
					}
				}
				break;
			default:
				break;
			}
		}
		/// <summary>
		/// A negative useAmount_ means unlimited use, so nothing changes. A positive one is lowered
		/// and saved; for example, 3 becomes 2. Zero is left as is.
		/// </summary>
		void EventStartGameWithSkin(int _menuSkinId)
		{
			GameCubeSkinConfig cubeSkinConfig = gameRace_.gameCube_.gameCubeSkinConfig_;
			int realSkinIndex = cubeSkinConfig.GetSkinNumber(activeCubeSkinConfig_[_menuSkinId].skinId_);
			if (realSkinIndex < 0)
			{
				MassUtils.Log("!ERROR: EventStartGameWithSkin " + _menuSkinId);
				return;
			}
			GameCubeSkinConfig.CubeSkin cubeSkin = cubeSkinConfig.skins[realSkinIndex];
			if (cubeSkin.useAmount_ < 0)
			{
				return;
			}
			if (cubeSkin.useAmount_ > 0)
			{
				cubeSkin.useAmount_--;
				GameSave.SetSkinUseNumber(cubeSkin.id_, cubeSkin.useAmount_);
			}
		}
		public void RentActiveSkin()
		{
		}

		/// <summary>
		/// Searches the configured menu list. The order of the search does not change the result.
		/// </summary>
		public bool IsSkinAvailableInMenu(int _skinId)
		{
			for (int i = cubeSkinConfig_.Count - 1; i >= 0; --i)
			{
				if (cubeSkinConfig_[i].skinId_ == _skinId)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Shows a connecting popup and starts the free-coins ad. Success only sets a flag; the
		/// rent is applied on close, so it happens after the ad has finished.
		/// </summary>
		void RentActiveSkinAction()
		{
			if (isTapping_ == false)
			{
				return;
			}
			MenuFlow.Instance.EventMenuButtonPressed();
			rentActiveSkinSuccess_ = false;
			ShowRentSkinConnecting();
			MassPack.FreeCoinsShow(EventMassPackFreeCoinsShowSuccess, EventMassPackFreeCoinsShowError, EventMassPackFreeCoinsShowClose);
		}
		void EventMassPackFreeCoinsShowSuccess(int _coinsAdded)
		{
			MassUtils.Log("EventMassPackFreeCoinsShowSuccess");
			rentActiveSkinSuccess_ = true;
		}
		void EventMassPackFreeCoinsShowError(int _errorCode)
		{
			MassUtils.Log("EventMassPackFreeCoinsShowError");
			HideRentSkinConnectingAndShowError();
		}
		/// <summary>
		/// Applies the rent if success was reported, then hides the connecting popup. That popup's
		/// hide callback turns input back on.
		/// </summary>
		void EventMassPackFreeCoinsShowClose(int _closeCode)
		{
			MassUtils.Log("EventMassPackFreeCoinsShowClose");
			if (rentActiveSkinSuccess_ == true)
			{
				EventRentSkin(currentActiveSkin_);
			}
			HideRentSkinConnecting();
		}
		void ShowRentSkinConnecting()
		{
			DisableMenu();
			MenuFlow.Instance.ShowPopupMenuNoButtons(
				MassText.Text("RentSkin"),
				MassText.Text("ConnectingProgress"),
				null,
				null,
				null);
		}
		void HideRentSkinConnecting()
		{
			MenuFlow.Instance.HidePopupMenuNoButtons(_popupMenu =>
			{
				EnableMenu();
			});
		}
		void HideRentSkinConnectingAndShowError()
		{
			MenuFlow.Instance.HidePopupMenuNoButtons(_popupMenu =>
			{
				ShowRentSkinErrorPopup();
			});
		}
		/// <summary>
		/// The message depends on whether there is an internet connection. In both cases, input
		/// returns once the OK popup has finished hiding.
		/// </summary>
		void ShowRentSkinErrorPopup()
		{
			DisableMenu();
			if (MassPack.IsInternetConnection() == true)
			{
				MenuFlow.Instance.ShowPopupMenuOneButton(
					MassText.Text("RentSkin"),
					MassText.Text("RewardedAdError"),
					null,
					null,
					MassText.Text("OkButton"),
					_popupMenu =>
					{
						_popupMenu.HideMenu(_popupMenu2 =>
						{
							EnableMenu();
						});
					},
					null);
			} else
			{
				MenuFlow.Instance.ShowPopupMenuOneButton(
					MassText.Text("RentSkin"),
					MassText.Text("RewardedAdNoInternet"),
					null,
					null,
					MassText.Text("OkButton"),
					_popupMenu =>
					{
						_popupMenu.HideMenu(_popupMenu2 =>
						{
							EnableMenu();
						});
					},
					null);
			}
		}

		public void BuyActiveSkinForCoins()
		{
		}
		/// <summary>
		/// Coin buying also runs only from a tap on the visible buy button.
		/// </summary>
		void BuyActiveSkinForCoinsAction()
		{
			if (isTapping_ == false)
			{
				return;
			}
			MenuFlow.Instance.EventMenuButtonPressed();
			EventBuySkinForCoinsSkin(currentActiveSkin_);
		}

		public void BuyActiveSkinForIap()
		{
		}

		/// <summary>
		/// Only the "Ad Free" product has an effect here. Any other id is ignored.
		/// </summary>
		void PurchaseIap(string _id)
		{
			switch (_id)
			{
				case "Ad Free":
					{
						GameSave.SetAdFree(true);
						RefreshAdFreeButton();
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Adds value_ uses to a rentable skin, for example 0 plus 3 gives 3, and saves the result.
		/// A negative useAmount_ marks an owned skin and is left unchanged. The buttons are then
		/// refreshed and the unlock sequence starts.
		/// </summary>
		void EventRentSkin(int _menuSkinId)
		{
			GameCubeSkinConfig cubeSkinConfig = gameRace_.gameCube_.gameCubeSkinConfig_;
			int realSkinIndex = cubeSkinConfig.GetSkinNumber(activeCubeSkinConfig_[_menuSkinId].skinId_);
			if (realSkinIndex < 0)
			{
				MassUtils.Log("!ERROR: EventRentSkin " + _menuSkinId);
				return;
			}
			GameCubeSkinConfig.CubeSkin cubeSkin = cubeSkinConfig.skins[realSkinIndex];
			int rentValue = cubeSkin.value_;
			if (cubeSkin.useAmount_ >= 0)
			{
				cubeSkin.useAmount_ += rentValue;
				GameSave.SetSkinUseNumber(cubeSkin.id_, cubeSkin.useAmount_);
			}
			EventChooseCurrentSkin(_menuSkinId);
			StartState(State.UNLOCK_SKIN);
		}
		/// <summary>
		/// value_ is the coin price. With too few coins, a popup blocks input until it is
		/// dismissed. Otherwise the skin is marked owned (-1), saved and paid for; for example, 120
		/// coins and a price of 100 leave 20. A price of zero or less does nothing beyond
		/// refreshing the buttons.
		/// </summary>
		void EventBuySkinForCoinsSkin(int _menuSkinId)
		{
			GameCubeSkinConfig cubeSkinConfig = gameRace_.gameCube_.gameCubeSkinConfig_;
			int realSkinIndex = cubeSkinConfig.GetSkinNumber(activeCubeSkinConfig_[_menuSkinId].skinId_);
			if (realSkinIndex < 0)
			{
				MassUtils.Log("!ERROR: EventRentSkin " + _menuSkinId);
				return;
			}
			GameCubeSkinConfig.CubeSkin cubeSkin = cubeSkinConfig.skins[realSkinIndex];
			int coinsAmount = GameSave.GetCoins();
			int coinsAdded = cubeSkin.value_;
			bool skinUnlocked = false;
			if (coinsAdded > 0)
			{
				if (coinsAmount < coinsAdded)
				{
					DisableMenu();
					MenuFlow.Instance.ShowPopupMenuOneButton(
						MassText.Text("MainMenuUnlockSkinTitle"),
						MassText.Text("UnlockSkinNoCoins"),
						null,
						null,
						MassText.Text("OkButton"),
						_popupMenu =>
						{
							_popupMenu.HideMenu(_popupMenu2=>
							{
								EnableMenu();
							});
						},
						null);
				}
				else
				{
					cubeSkin.useAmount_ = -1;
					GameSave.SetSkinUseNumber(cubeSkin.id_, cubeSkin.useAmount_);
					GameSave.RemoveCoins(coinsAdded);
					skinUnlocked = true;
				}
			}
			EventChooseCurrentSkin(_menuSkinId);
			if (skinUnlocked == true)
			{
				StartState(State.UNLOCK_SKIN);
			}
		}

		public void ShowGameCenterButton()
		{
			MassPack.GameCenterShowLeaderboards(
				EventMassPackGameCenterShowLeaderboardSuccess,
				EventMassPackGameCenterShowLeaderboardError);
		}

		void EventMassPackGameCenterShowLeaderboardSuccess(string _id)
		{
		}

		/// <summary>
		/// Picks the platform name text for Android, then Amazon, otherwise iOS, and substitutes it
		/// into the popup title and text. The popup's start callback disables input, and OK
		/// re-enables it after hiding.
		/// </summary>
		void EventMassPackGameCenterShowLeaderboardError(int _errorCode)
		{
			string socialPlatformTextId;
			if (MassPack.IsDevicePlatformAndroid() == true)
			{
				socialPlatformTextId = "SocialPlatformAndroid";
			} else if (MassPack.IsDevicePlatformAmazon() == true)
			{
				socialPlatformTextId = "SocialPlatformAmazon";
			} else
			{
				socialPlatformTextId = "SocialPlatformIos";
			}
			string socialPlatformName = MassText.Text(socialPlatformTextId);
			string title = MassText.Text("PopupSocialPlatformErrorTitle");
			title = title.Replace("$SocialPlatform$", socialPlatformName);
			string text = MassText.Text("PopupSocialPlatformErrorDescription");
			text = text.Replace("$SocialPlatform$", socialPlatformName);
			MenuFlow.Instance.ShowPopupMenuOneButton(
				title,
				text,
				GameCenterErrorPopupStarted,
				null,
				MassText.Text("OkButton"),
				GameCenterErrorPopupOkButtonPressed,
				null);
		}

		void GameCenterErrorPopupStarted(PopupMenu _popupMenu)
		{
			DisableMenu();
		}

		void GameCenterErrorPopupHidden(PopupMenu _popupMenu)
		{
			EnableMenu();
		}

		void GameCenterErrorPopupOkButtonPressed(PopupMenu _popupMenu)
		{
			_popupMenu.HideMenu(GameCenterErrorPopupHidden);
		}

		public void RateUsButton()
		{
			MassGameCustom.ShowRateUs();
		}

		void RefreshAdFreeButton()
		{
			bool isAdFree = GameSave.IsAdFree();
			// The button stays pressable until the ad-free flag is saved.
			adFreeButton_.interactable = !isAdFree;
		}

		public void AdFreeButton()
		{
			StartAdFreePurchase();
		}

		/// <summary>
		/// Purchase chain: a connecting popup, then IAPBuyProduct, then hiding the popup, then a
		/// verifying popup and server verification. Success applies the product through
		/// PurchaseIap; a failed verification offers Retry, which verifies again, or Cancel, which
		/// ends the chain and restores input.
		/// </summary>
		void StartAdFreePurchase()
		{
			DisableMenu();
			MenuFlow.Instance.ShowPopupMenuNoButtons(
				MassText.Text("AdFree"),
				MassText.Text("ConnectingProgress"),
				null,
				null,
				null);
			MassPack.IAPBuyProduct("Ad Free", AdFreeEventMassPackIAPBuyProductSuccess, AdFreeEventMassPackIAPBuyProductError);
		}

		void AdFreeEventMassPackIAPBuyProductSuccess(string _id)
		{
			MenuFlow.Instance.HidePopupMenuNoButtons(AdFreeBuyConnectingSuccessHidden);
		}
		void AdFreeEventMassPackIAPBuyProductError(string _id, int _errorCode)
		{
			MenuFlow.Instance.HidePopupMenuNoButtons(AdFreeBuyConnectingFailureHidden);
		}
		void AdFreeBuyConnectingSuccessHidden(PopupMenu _popupMenu)
		{
			MassUtils.Log("AdFreeBuyConnectingSuccessHidden");
			StartAdFreePurchaseVerification();
		}
		void AdFreeBuyConnectingFailureHidden(PopupMenu _popupMenu)
		{
			MassUtils.Log("AdFreeBuyConnectingFailureHidden");
			EnableMenu();
		}
		void StartAdFreePurchaseVerification()
		{
			DisableMenu();
			MenuFlow.Instance.ShowPopupMenuNoButtons(
				MassText.Text("AdFree"),
				MassText.Text("VerifyingProgress"),
				null,
				null,
				null);
			MassPack.ServerVerifyIapPurchase(AdFreeEventMassPackVerifyIapPurchaseSuccess, AdFreeEventMassPackVerifyIapPurchaseError);
		}
		void AdFreeEventMassPackVerifyIapPurchaseSuccess(string _id)
		{
			MassUtils.Log("AdFree EventMassPackVerifyIapPurchaseSuccess _id: " + _id);
			PurchaseIap(_id);
			MenuFlow.Instance.HidePopupMenuNoButtons(AdFreeBuyVerifyConnectingSuccessHidden);
		}
		void AdFreeEventMassPackVerifyIapPurchaseError(string _id, int _errorCode, string _errorText)
		{
			MassUtils.Log("AdFree EventMassPackVerifyIapPurchaseError _id: " + _id + " _errorCode: " + _errorCode + " _errorText: " + _errorText);
			MenuFlow.Instance.HidePopupMenuNoButtons(AdFreeBuyVerifyConnectingFailureHidden);
		}
		void AdFreeBuyVerifyConnectingSuccessHidden(PopupMenu _popupMenu)
		{
			EnableMenu();
		}
		void AdFreeBuyVerifyConnectingFailureHidden(PopupMenu _popupMenu)
		{
			StartAdFreePurchaseVerificationRetry();
		}
		void StartAdFreePurchaseVerificationRetry()
		{
			DisableMenu();
			MenuFlow.Instance.ShowPopupMenuTwoButtons(
				MassText.Text("AdFree"),
				MassText.Text("PopupPurchaseVerificationRetryDescription"),
				null,
				null,
				MassText.Text("RetryButton"),
				AdFreePurchaseVerificationRetryOkButtonPressed,
				MassText.Text("CancelButton"),
				AdFreePurchaseVerificationRetryCancelButtonPressed,
				null);
		}
		void AdFreePurchaseVerificationRetryOkButtonPressed(PopupMenu _popupMenu)
		{
			_popupMenu.HideMenu(AdFreePurchaseVerificationRetryOkHidden);
		}
		void AdFreePurchaseVerificationRetryCancelButtonPressed(PopupMenu _popupMenu)
		{
			_popupMenu.HideMenu(AdFreePurchaseVerificationRetryCancelHidden);
		}
		void AdFreePurchaseVerificationRetryOkHidden(PopupMenu _popupMenu)
		{
			StartAdFreePurchaseVerification();
		}
		void AdFreePurchaseVerificationRetryCancelHidden(PopupMenu _popupMenu)
		{
			EnableMenu();
		}

		public void SoundOnOffButton()
		{
			// Toggles the saved flag first, so that the notification and the icons read the new
			// value.
			GameSave.SetSoundOn(!GameSave.IsSoundOn());
			GameSave.Instance.EventSetSoundOn(GameSave.IsSoundOn());
			RefreshSoundOnOffButtons();
		}
		void RefreshSoundOnOffButtons()
		{
			bool isSoundOn = GameSave.IsSoundOn();
			MassUtils.SetActive(soundOnImage_, isSoundOn);
			MassUtils.SetActive(soundOffImage_, !isSoundOn);
		}

		/// <summary>
		/// Restore chain: after the connecting popup, products are verified one at a time by
		/// restoreProductId_, starting at 0. A false return from SetActiveIAPRestore is treated as
		/// no more products, which ends the chain and restores input.
		/// </summary>
		public void RestorePurchasesButton()
		{
			DisableMenu();
			MenuFlow.Instance.ShowPopupMenuNoButtons(
				MassText.Text("RestorePurchase"),
				MassText.Text("ConnectingProgress"),
				null,
				null,
				null);
			MassPack.IAPRestoreProducts(EventMassPackIAPRestoreProductSuccess, EventMassPackIAPRestoreProductError);
		}
		void EventMassPackIAPRestoreProductSuccess()
		{
			restoreProductId_ = 0;
			MenuFlow.Instance.HidePopupMenuNoButtons(RestorePurchaseConnectingSuccessHidden);
		}
		void EventMassPackIAPRestoreProductError(int _errorCode)
		{
			MassUtils.Log("MassPackTest EventMassPackIAPRestoreProductError _errorCode: " + _errorCode);
			MenuFlow.Instance.HidePopupMenuNoButtons(RestorePurchaseConnectingFailureHidden);
		}
		void RestorePurchaseConnectingSuccessHidden(PopupMenu _popupMenu)
		{
			bool hasRestoreProduct = MassPack.SetActiveIAPRestore(restoreProductId_);
			if (hasRestoreProduct == false)
			{
				EnableMenu();
				return;
			}
			MenuFlow.Instance.ShowPopupMenuNoButtons(
				MassText.Text("RestorePurchase"),
				MassText.Text("VerifyingProgress"),
				null,
				null,
				null);
			MassPack.ServerVerifyIapPurchase(EventMassPackRestoreVerifyIapPurchaseSuccess, EventMassPackRestoreVerifyIapPurchaseError);
		}

		void RestorePurchaseConnectingFailureHidden(PopupMenu _popupMenu)
		{
			MassUtils.Log("RestorePurchaseConnectingFailureHidden");
			EnableMenu();
		}

		/// <summary>
		/// Applies the verified product, moves to the next index and verifies it while the
		/// verifying popup stays up. The popup is hidden only after the last product.
		/// </summary>
		void EventMassPackRestoreVerifyIapPurchaseSuccess(string _id)
		{
			MassUtils.Log("MassPackTest EventMassPackRestoreVerifyIapPurchaseSuccess _id: " + _id);
			PurchaseIap(_id);
			restoreProductId_++;
			bool hasNextRestoreProduct = MassPack.SetActiveIAPRestore(restoreProductId_);
			if (hasNextRestoreProduct == false)
			{
				MenuFlow.Instance.HidePopupMenuNoButtons(RestorePurchaseVerifyingEndHidden);
			} else
			{
				MassPack.ServerVerifyIapPurchase(EventMassPackRestoreVerifyIapPurchaseSuccess, EventMassPackRestoreVerifyIapPurchaseError);
			}
		}
		void EventMassPackRestoreVerifyIapPurchaseError(string _id, int _errorCode, string _errorText)
		{
			MassUtils.Log("MassPackTest EventMassPackRestoreVerifyIapPurchaseError _id: " + _id + " _errorCode: " + _errorCode + " _errorText: " + _errorText);
			MenuFlow.Instance.HidePopupMenuNoButtons(RestorePurchaseVerifyingFailHidden);
		}
		void RestorePurchaseVerifyingEndHidden(PopupMenu _popupMenu)
		{
			MassUtils.Log("RestorePurchaseVerifyingEndHidden");
			EnableMenu();
		}
		void RestorePurchaseVerifyingFailHidden(PopupMenu _popupMenu)
		{
			MassUtils.Log("RestorePurchaseVerifyingFailHidden");
			StartRestorePurchaseVerificationRetry();
		}
		void StartRestorePurchaseVerificationRetry()
		{
			DisableMenu();
			MenuFlow.Instance.ShowPopupMenuTwoButtons(
				MassText.Text("RestorePurchase"),
				MassText.Text("PopupRestorePurchaseVerificationRetryDescription"),
				null,
				null,
				MassText.Text("RetryButton"),
				RestorePurchaseVerificationRetryOkButtonPressed,
				MassText.Text("SkipButton"),
				RestorePurchaseVerificationRetryCancelButtonPressed,
				null);
		}
		void RestorePurchaseVerificationRetryOkButtonPressed(PopupMenu _popupMenu)
		{
			_popupMenu.HideMenu(RestorePurchaseVerificationRetryOkHidden);
		}
		void RestorePurchaseVerificationRetryCancelButtonPressed(PopupMenu _popupMenu)
		{
			_popupMenu.HideMenu(RestorePurchaseVerificationRetryCancelHidden);
		}
		/// <summary>
		/// Retry verifies the same product again by re-entering the step that shows the verifying
		/// popup.
		/// </summary>
		void RestorePurchaseVerificationRetryOkHidden(PopupMenu _popupMenu)
		{
			RestorePurchaseConnectingSuccessHidden(_popupMenu);
		}
		void RestorePurchaseVerificationRetryCancelHidden(PopupMenu _popupMenu)
		{
			// Skip moves past the product that failed and continues with the next one.
			restoreProductId_++;
			RestorePurchaseConnectingSuccessHidden(_popupMenu);
		}
	}
}
