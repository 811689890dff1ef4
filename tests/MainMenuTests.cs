/*
 * Drives the main menu through the scene harness with simulated touches, taps, swipes, clicks and
 * the back key, then checks the selected skin, the visible buttons, the carousel position, the
 * popup text, log lines and the values kept by GameSave. The tests set saved values through
 * GameSave, either in the callback given to Start or before calling Restart, and then check what
 * the newly launched menu shows. Saved progress carries over Restart, so a test can change a
 * setting and confirm that it survives a relaunch.
 */
using CubeTube;
using UnityEngine;
using Xunit;

/// <summary>
/// The main menu. Skins: index = id; 0 FREE, 1 BUY (50 coins),
/// 2 RENT_IN_MENU (3 runs), 3 RENT_IN_SUMMARY (2 runs), 4 RENT (5 runs).
/// </summary>
public class MainMenuTests : SceneTest
{
	/// <summary>
	/// The menu's action buttons on screen: "start", "buy PRICE", "rent".
	/// </summary>
	string Buttons()
	{
		// Labels come out in the fixed order start, buy, rent and are then trimmed, so only the
		// buy button with text 50 gives "buy 50", and no visible button gives an empty string.
		MainMenu menu = scene_.mainMenu_;
		return ((menu.startGameButton_.activeSelf ? "start " : "")
			+ (menu.buySkinForCoinsButton_.activeSelf ? "buy " + menu.buySkinForCoinsButtonText_.text + " " : "")
			+ (menu.rentSkinButton_.activeSelf ? "rent" : "")).Trim();
	}

	int Selected()
	{
		return scene_.mainMenu_.GetCurrentActiveSkinId();
	}

	/// <summary>
	/// The selected skin stands still at the carousel's centre and shows its real model (not the unknown box).
	/// </summary>
	void AssertCentred(bool _real)
	{
		// A distance under 0.001 counts as centred; _real false passes only when
		// gameCubeSkinScript_ is null.
		MainMenu.MenuCubeSkin skin = scene_.mainMenu_.cubeSkins_[Selected()];
		Assert.True(Vector3.Distance(MainMenu.startSkinPosition_, skin.gameObject_.transform.position) < 0.001f);
		Assert.Equal(_real, skin.gameCubeSkinScript_ != null);
	}

	string Popup()
	{
		// Gives null when the popup object is inactive, so a closed popup can be told apart from
		// one whose text is empty.
		return scene_.popupMenu_.gameObject.activeSelf ? scene_.popupMenu_.descriptionText_.text : null;
	}

	/// <summary>
	/// A finger moved slowly (under the swipe speed) by _dx pixels over _frames frames, then lifted.
	/// </summary>
	void Drag(float _dx, int _frames)
	{
		// Starts at the centre of the fixed 720 by 1280 stub screen; each Moved frame adds
		// _dx/_frames, so 200 pixels over 150 frames is about 1.33 pixels a frame, and the Ended
		// touch is sent at the last position.
		Vector2 position = new Vector2(360f, 640f);
		EngineHost.SetTouches(new Touch { position = position, phase = TouchPhase.Began });
		scene_.Frame();
		for (int i = 0; i < _frames; i++)
		{
			position.x += _dx / _frames;
			EngineHost.SetTouches(new Touch { position = position, phase = TouchPhase.Moved });
			scene_.Frame();
		}
		EngineHost.SetTouches(new Touch { position = position, phase = TouchPhase.Ended });
		scene_.Frame();
	}

	//*******************************************************************************************
	// Launch

	[Fact]
	public void LaunchSelectsSavedSkinWithItsButtons()
	{
		// Skin 1 is BUY and not yet bought, so only its price button shows and its model is not
		// loaded, while free skin 0 has its real model.
		Start(_scene => GameSave.SetActiveSkinId(1));
		Assert.Contains("menus: MainMenu", scene_.State());
		Assert.Equal(1, Selected());
		Assert.Equal("buy 50", Buttons());
		Assert.Equal(5, scene_.mainMenu_.cubeSkins_.Count);
		AssertCentred(false);
		Assert.NotNull(scene_.mainMenu_.cubeSkins_[0].gameCubeSkinScript_);
	}

	[Fact]
	public void LaunchButtonsFollowCostTypeAndRuns()
	{
		Start();
		Assert.Equal(0, Selected());
		Assert.Equal("start", Buttons());

		// A RENT skin with no runs saved offers only rent.
		GameSave.SetActiveSkinId(4);
		Restart();
		Assert.Equal(4, Selected());
		Assert.Equal("rent", Buttons());

		GameSave.SetActiveSkinId(2);
		// With 3 rented runs, skin 2 shows start and its real model.
		GameSave.SetSkinUseNumber(2, 3);
		Restart();
		Assert.Equal("start", Buttons());
		AssertCentred(true);

		GameSave.SetActiveSkinId(1);
		// A use number of -1 marks a bought skin, which shows start in the same way as a free one.
		GameSave.SetSkinUseNumber(1, -1);
		Restart();
		Assert.Equal("start", Buttons());
	}

	//*******************************************************************************************
	// Carousel

	[Fact]
	public void SwipesMoveCarouselOneSkinEachWay()
	{
		Start();
		// A 20-pixel leftward swipe moves one skin forward and the reverse swipe moves one back;
		// the 2 second waits let the carousel settle before it is checked.
		scene_.Swipe(400f, 640f, 380f, 640f);
		scene_.Wait(2f);
		Assert.Equal(1, Selected());
		Assert.Equal("buy 50", Buttons());
		AssertCentred(false);

		scene_.Swipe(380f, 640f, 400f, 640f);
		scene_.Wait(2f);
		Assert.Equal(0, Selected());
		Assert.Equal("start", Buttons());
		AssertCentred(true);
	}

	[Fact]
	public void DragMovesCarouselWithoutInertia()
	{
		Start();
		// A slow 200-pixel rightward drag from skin 0 ends on skin 4, and the unchanged id after 2
		// more seconds shows that nothing carried the carousel further.
		Drag(200f, 150);
		Assert.Equal(4, Selected());
		scene_.Wait(2f);
		Assert.Equal(4, Selected());
		Assert.Equal("rent", Buttons());
		AssertCentred(false);
	}

	[Fact]
	public void FastSwipeSpinsOnAndOnlyTheSettledSkinIsPreloaded()
	{
		Start();
		// Sound preloading for the starting skin is expected between 0.9 and 1.1 seconds after
		// launch.
		scene_.Wait(0.9f);
		Assert.False(Logged("PreloadSkinSounds 0"));
		scene_.Wait(0.2f);
		Assert.True(Logged("PreloadSkinSounds 0"));

		// A fast 300-pixel swipe keeps the carousel turning after release, so the skin settled on
		// must differ from the one at release.
		scene_.Swipe(500f, 640f, 200f, 640f);
		int released = Selected();
		scene_.Wait(4f);
		Assert.NotEqual(released, Selected());
		AssertCentred(Selected() == 0);
		Assert.True(Logged("PreloadSkinSounds " + Selected()));
		// Only the settled skin's sounds may be preloaded; skin 0 is left out because it was
		// preloaded at launch.
		for (int id = 1; id < 5; id++)
		{
			Assert.Equal(id == Selected(), Logged("PreloadSkinSounds " + id));
		}
	}

	//*******************************************************************************************
	// A tap starts a run

	[Fact]
	public void TapStartsRunSpendingOneRentedRun()
	{
		Start(_scene => { GameSave.SetSkinUseNumber(2, 3); GameSave.SetActiveSkinId(2); });
		// The tap at screen centre spends one rented run, 3 becoming 2, and by 0.8 s the menu has
		// faded out and the HUD in, though the state line reports GameHud only after another
		// second.
		scene_.Tap(360f, 640f);
		scene_.Wait(0.8f);
		Assert.Equal(2, GameSave.GetSkinUseNumber(2));
		Assert.Equal("Skin2(Clone)", scene_.gameCube_.activeCubeSkin_.name);
		Assert.Equal(0f, scene_.mainMenu_.canvasGroup_.alpha);
		Assert.Equal(1f, scene_.menuFlow_.gameHud_.canvasGroup_.alpha);
		scene_.Wait(1f);
		// Carriage returns are removed so that the check on the trailing newline holds whatever
		// line ends State uses.
		Assert.Contains("menus: GameHud\n", scene_.State().Replace("\r", ""));
		Assert.Equal("ALIVE", scene_.CubeState());
	}

	[Fact]
	public void OwnedAndFreeSkinsSpendNoRun()
	{
		Start(_scene => { GameSave.SetSkinUseNumber(1, -1); GameSave.SetActiveSkinId(1); });
		scene_.Tap(360f, 640f);
		scene_.Wait(2f);
		Assert.Equal("ALIVE", scene_.CubeState());
		// A bought skin keeps -1 after a run.
		Assert.Equal(-1, GameSave.GetSkinUseNumber(1));

		GameSave.SetActiveSkinId(0);
		Restart();
		scene_.Tap(360f, 640f);
		scene_.Wait(2f);
		Assert.Equal("Skin0(Clone)", scene_.gameCube_.activeCubeSkin_.name);
		// The free skin's count stays at 0.
		Assert.Equal(0, GameSave.GetSkinUseNumber(0));
	}

	[Fact]
	public void LastRentedRunLocksSkinBackInMenu()
	{
		Start(_scene => { GameSave.SetSkinUseNumber(2, 1); GameSave.SetActiveSkinId(2); });
		scene_.Tap(360f, 640f);
		// 12 seconds lets the run end and reach the summary menu; with its last run spent, skin 2
		// shows rent and the placeholder model again.
		scene_.Wait(12f);
		Assert.Contains("menus: SummaryMenu", scene_.State());
		scene_.Back();
		scene_.Wait(1f);
		Assert.Contains("menus: MainMenu", scene_.State());
		Assert.Equal(0, GameSave.GetSkinUseNumber(2));
		Assert.Equal(2, Selected());
		Assert.Equal("rent", Buttons());
		AssertCentred(false);
	}

	//*******************************************************************************************
	// Buy a skin for coins

	[Fact]
	public void TapBuysSkinForCoins()
	{
		Start(_scene => { GameSave.AddCoins(60); GameSave.SetActiveSkinId(1); });
		scene_.Tap(360f, 640f);
		// 60 coins less the price of 50 leaves 10, taken at the tap before any wait, and all
		// buttons stay hidden while the unlock plays.
		Assert.Equal(10, GameSave.GetCoins());
		Assert.Equal(-1, GameSave.GetSkinUseNumber(1));
		Assert.Equal("", Buttons());
		scene_.Wait(2f);
		Assert.True(Logged("MenuFlow EventMainMenuUnlockSkin 1"));
		GameCubeDeath particles = scene_.mainMenu_.cubeSkins_[1].unlockParticlesScript_;
		Assert.True(particles.particleSystem_.isPlaying);
		// The unlock particles take the bought skin's material.
		Assert.Equal("Skin1", particles.renderers_[0].material.name);
		AssertCentred(true);
		Assert.Equal("start", Buttons());

		Restart();
		Assert.Equal(1, Selected());
		Assert.Equal("start", Buttons());
	}

	[Fact]
	public void TooFewCoinsOpenNoCoinsPopupThatHoldsTheMenu()
	{
		// 40 coins is below the price of 50.
		Start(_scene => { GameSave.AddCoins(40); GameSave.SetActiveSkinId(1); });
		scene_.Tap(360f, 640f);
		// Pressing the popup's first button after the tap must leave the no-coins text showing,
		// with coins and the skin's state unchanged.
		scene_.Click("PopupMenu.Button1Pressed");
		scene_.Wait(0.3f);
		Assert.Equal(MassText.Text("UnlockSkinNoCoins"), Popup());
		Assert.Equal(40, GameSave.GetCoins());
		Assert.Equal(0, GameSave.GetSkinUseNumber(1));

		// While the popup is open, the back key opens no quit dialog and the swipe leaves the
		// carousel on skin 1.
		scene_.Back();
		scene_.Swipe(400f, 640f, 380f, 640f);
		scene_.Wait(2f);
		Assert.False(Logged("Dialog:"));
		Assert.Equal(1, Selected());

		// Once the popup is closed, the buy button returns and the same swipe moves the carousel
		// again.
		scene_.Click("PopupMenu.Button1Pressed");
		scene_.Wait(0.3f);
		Assert.Null(Popup());
		Assert.Equal("buy 50", Buttons());
		scene_.Swipe(400f, 640f, 380f, 640f);
		scene_.Wait(2f);
		Assert.Equal(2, Selected());
	}

	//*******************************************************************************************
	// Rent a skin by a rewarded ad

	[Fact]
	public void TapRentsSkinByRewardedAd()
	{
		Start(_scene => GameSave.SetActiveSkinId(2));
		// The connecting popup shows at once on the tap; after 2 s the ad has run and the 3 runs
		// of RENT_IN_MENU are granted.
		scene_.Tap(360f, 640f);
		Assert.Equal(MassText.Text("ConnectingProgress"), Popup());
		scene_.Wait(2f);
		Assert.True(Logged("Rewarded ad"));
		Assert.Equal(3, GameSave.GetSkinUseNumber(2));
		Assert.Null(Popup());
		AssertCentred(true);
		Assert.Equal("start", Buttons());
	}

	[Fact]
	public void RentAdErrorOpensErrorOrNoInternetPopup()
	{
		Start(_scene => GameSave.SetActiveSkinId(2));
		// After this reset, the rent tap is expected to end in the error popup rather than an ad.
		MassPack.ResetFreeCoinsShowAd();
		scene_.Tap(360f, 640f);
		scene_.Wait(0.5f);
		Assert.Equal(MassText.Text("RewardedAdError"), Popup());
		scene_.Click("PopupMenu.Button1Pressed");
		scene_.Wait(0.3f);
		Assert.Null(Popup());

		// With no internet connection the same tap gives the no-internet text, and neither failure
		// grants any runs.
		MassPack.internetConnection_ = false;
		scene_.Tap(360f, 640f);
		scene_.Wait(0.5f);
		Assert.Equal(MassText.Text("RewardedAdNoInternet"), Popup());
		scene_.Click("PopupMenu.Button1Pressed");
		scene_.Wait(0.3f);
		Assert.Null(Popup());
		Assert.Equal(0, GameSave.GetSkinUseNumber(2));
		Assert.Equal("rent", Buttons());
	}

	//*******************************************************************************************
	// Sound on and off

	[Fact]
	public void SoundButtonFlipsSettingAndSurvivesRestart()
	{
		Start();
		Assert.Equal(1f, AudioListener.volume);
		scene_.Click("MainMenu.SoundOnOffButton");
		Assert.False(GameSave.IsSoundOn());
		Assert.Equal(0f, AudioListener.volume);
		Assert.False(scene_.mainMenu_.soundOnImage_.activeSelf);
		Assert.True(scene_.mainMenu_.soundOffImage_.activeSelf);

		// A new process starts at full volume.
		AudioListener.volume = 1f;
		// Restart must apply the saved off setting and bring the volume back to 0.
		Restart();
		Assert.Equal(0f, AudioListener.volume);
		Assert.True(scene_.mainMenu_.soundOffImage_.activeSelf);
		scene_.Click("MainMenu.SoundOnOffButton");
		Assert.True(GameSave.IsSoundOn());
		Assert.Equal(1f, AudioListener.volume);
		Assert.True(scene_.mainMenu_.soundOnImage_.activeSelf);
		Assert.False(scene_.mainMenu_.soundOffImage_.activeSelf);
	}

	//*******************************************************************************************
	// Back key

	[Fact]
	public void BackKeyOpensQuitDialog()
	{
		Start();
		scene_.Back();
		Assert.True(Logged("Dialog: " + MassText.Text("QuitAppTitle")));
		// Declining the dialog keeps the app and the menu running.
		scene_.Dialog(false);
		scene_.Wait(0.5f);
		Assert.False(EngineHost.QuitRequested);
		Assert.Contains("menus: MainMenu", scene_.State());

		scene_.Back();
		// Accepting the dialog reaches Application.Quit, which in the stub only sets the flag that
		// is checked next.
		scene_.Dialog(true);
		Assert.True(EngineHost.QuitRequested);
	}
}
