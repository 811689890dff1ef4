/*
 * Plays whole runs of the game through the scene harness and checks the cube, the tube, the menus
 * and the saved data. Each test builds the scene with an optional setup hook, taps to start, then
 * steps frames. The helpers build on one another in order: Until counts frames, StartRun waits for
 * the cube to run, RunToDeath waits for the death animation, and RunToSummary waits for the
 * summary menu. Each of these waits is bounded and fails the test if the state never comes.
 * GameSave and MassPack are static, so setup hooks seed coins, best score or connectivity before
 * the scene activates.
 */
using System;
using System.IO;
using CubeTube;
using UnityEngine;
using Xunit;

/// <summary>
/// The run and its summary, started by a tap in the main menu.
/// </summary>
public class RunTests : SceneTest
{
	/// <summary>
	/// Runs frames until _done or _seconds pass; returns _done().
	/// </summary>
	bool Until(Func<bool> _done, float _seconds = 20f)
	{
		// The frame budget assumes 60 frames a second, so the default 20 seconds gives 1200
		// frames. _done is checked before each frame, so the loop can stop early, and a budget
		// under one frame (0.01 s casts to 0) runs no frame at all.
		for (int i = (int)(_seconds * 60f); i > 0 && !_done(); i--)
		{
			scene_.Frame();
		}
		// _done is checked once more so the effect of the last frame counts. A lambda with side
		// effects, like the one in RunToDeath, therefore runs one extra time.
		return _done();
	}

	/// <summary>
	/// A tap in the main menu, then frames until the cube runs.
	/// </summary>
	GameCube StartRun()
	{
		scene_.Tap(360, 640);
		// The cube must be alive within 5 seconds (300 frames), or the test fails here.
		Assert.True(Until(() => scene_.gameCube_.IsAlive(), 5f));
		return scene_.gameCube_;
	}

	/// <summary>
	/// Runs until the death animation starts; true when the cube fell first.
	/// </summary>
	bool RunToDeath()
	{
		StartRun();
		bool fell = false;
		Assert.True(Until(() =>
		{
			// The state goes from FALLING to DEATH_ANIMATION between frames, so the flag is
			// latched with |= on every frame. Checking only at the end would miss the fall.
			fell |= scene_.CubeState() == "FALLING";
			return scene_.CubeState() == "DEATH_ANIMATION";
		}));
		return fell;
	}

	/// <summary>
	/// A run to its end, then frames until the summary is fully shown (its back key on).
	/// </summary>
	SummaryMenu RunToSummary()
	{
		RunToDeath();
		// The menu is allowed 3 seconds to activate, then half a second more for its transition.
		Assert.True(Until(() => scene_.summaryMenu_.gameObject.activeSelf, 3f));
		scene_.Wait(0.5f);
		return scene_.summaryMenu_;
	}

	bool OnScreen(Component _menu)
	{
		// menusOnScreen_ holds transforms, so the menu's transform is looked up rather than the
		// component.
		return scene_.menuFlow_.menusOnScreen_.Contains(_menu.transform);
	}

	/// <summary>
	/// Static with the Action&lt;Scene&gt; shape, so it can be passed straight to Start as a method
	/// group.
	/// </summary>
	static void GodMode(Scene _scene)
	{
		_scene.gameCube_.SetGodMode(true);
	}

	//*******************************************************************************************
	// The run

	[Fact]
	public void RunBuildsTubeAheadRecyclesBehindAndCameraAndTrailFollow()
	{
		Start(_scene =>
		{
			GodMode(_scene);
			// Setting min and max to the same value fixes every ring's bend target at ±4 degrees,
			// as checked further down.
			_scene.gameTerrain_.tubeAngleMin_ = _scene.gameTerrain_.tubeAngleMax_ = 4f;
		});
		GameCube cube = StartRun();
		GameTerrain terrain = scene_.gameTerrain_;
		Transform camera = cube.gameCamera_.transform;
		// The trail mesh of the first trail renderer. Vertices 0 and 1 form its front edge, and 2
		// and 3 the next pair back.
		Mesh trail = scene_.root_.GetComponentsInChildren<RealTrailRenderer>()[0].GetComponent<MeshFilter>().mesh;
		int ring = 0;
		for (int pass = 0; pass < 2; pass++)
		{
			// The first pass waits 1 second and the second waits 10 seconds. That longer wait is
			// why the second pass needs more than 90 new rings.
			scene_.Wait(pass == 0 ? 1f : 10f);
			Assert.Equal("ALIVE", scene_.CubeState());
			// On pass 0 this only needs ringPosition_ above 0. On pass 1 it needs more than 90
			// past the ring recorded on pass 0.
			Assert.True(cube.ringPosition_ > ring + pass * 90, ring + " then " + cube.ringPosition_);
			ring = cube.ringPosition_;
			// 40 rings: five behind the cube, the rest ahead, each one where the last ends.
			Assert.Null(terrain.GetTerrainRingElement(ring - 6));
			Assert.Null(terrain.GetTerrainRingElement(ring + 35));
			for (int i = ring - 4; i <= ring + 34; i++)
			{
				GameTerrain.TerrainRingElement element = terrain.GetTerrainRingElement(i);
				Assert.Equal(terrain.GetTerrainRingElement(i - 1).positionEnd_, element.positionStart_);
				// The third argument is decimal precision, so each ring's length must round to
				// 4.000.
				Assert.Equal(4f, Vector3.Distance(element.positionStart_, element.positionEnd_), 3);
				Assert.Equal(4f, Math.Abs(element.currentAngleTarget_));
				Assert.True(Math.Abs(element.currentAngle_) <= 4f);
			}
			// 16 tiles a ring, reused rather than made anew (100 rings on, 1600 more).
			Assert.Equal(640, terrain.GetComponentsInChildren<GameTerrainElement>().Length);
			Assert.InRange(terrain.GetComponentsInChildren<GameTerrainElement>(true).Length, 640, 900);
			// The camera stays behind the cube, the trail starts at it and runs behind it.
			Vector3 position = cube.transform.position;
			Assert.True(Vector3.Distance(camera.position, position) < 15f);
			// The cube must lie more than 5 units ahead of the camera along the cube's own forward
			// axis.
			Assert.True(Vector3.Dot(cube.transform.forward, position - camera.position) > 5f);
			// The midpoint of the trail's first two vertices must sit on the cube, to 2 decimals.
			Assert.Equal(0f, Vector3.Distance((trail.vertices[0] + trail.vertices[1]) * 0.5f, position), 2);
			Assert.True(Vector3.Dot(cube.transform.forward, position - (trail.vertices[2] + trail.vertices[3]) * 0.5f) > 0.3f);
		}
		// With the tube straight, the current ring's end would sit near (0, 0, distance_). Being
		// more than 50 units from that point shows the tube bent.
		Assert.True(Vector3.Distance(terrain.GetTerrainRingElement(cube.ringPosition_).positionEnd_, new Vector3(0f, 0f, cube.distance_)) > 50f, "the tube bends");
	}

	[Fact]
	public void SwipeTurnsCube60DegreesLeftOrRightOnly()
	{
		Start(GodMode);
		GameCube cube = StartRun();
		// positionInRing_.x is the cube's angle around the ring, in degrees.
		float angle = cube.positionInRing_.x;
		Assert.Equal(0f, angle, 3);
		scene_.Swipe(200, 640, 500, 640);
		scene_.Wait(0.5f);
		Assert.Equal(60f, cube.positionInRing_.x, 2);
		scene_.Swipe(500, 640, 200, 640);
		scene_.Wait(0.5f);
		Assert.Equal(angle, cube.positionInRing_.x, 2);
		// Left past 0 wraps round to 300 and stops there.
		scene_.Swipe(500, 640, 200, 640);
		scene_.Wait(0.5f);
		// Turning left from 0 by 60 wraps round to 300.
		Assert.Equal(300f, cube.positionInRing_.x, 2);
		// Up or down, a slow drag or a tap: no turn.
		scene_.Swipe(360, 300, 360, 900);
		// The 3-pixel drag is too short to count as a swipe.
		scene_.Swipe(300, 640, 303, 640);
		scene_.Tap(360, 640);
		scene_.Wait(0.5f);
		Assert.Equal(300f, cube.positionInRing_.x, 2);
	}

	[Fact]
	public void TapReversesCubeInMoveAlways()
	{
		Start(_scene =>
		{
			GodMode(_scene);
			_scene.gameCube_.gameType_ = GameCube.GameType.TYPE_MOVE_ALWAYS;
		});
		GameCube cube = StartRun();
		// Measures the sine of the angle change over half a second. A wrap such as 350 to 10 then
		// keeps the same sign as a plain +20 turn, so the sign gives the direction.
		Func<float> turn = () =>
		{
			float angle = cube.positionInRing_.x;
			scene_.Wait(0.5f);
			return Mathf.Sin((cube.positionInRing_.x - angle) * Mathf.PI / 180f);
		};
		float first = turn();
		Assert.True(Math.Abs(first) > 0.5f, "turns by itself");
		scene_.Tap(360, 640);
		// A negative product means the direction reversed. The tap at another point reverses it
		// back.
		Assert.True(turn() * first < 0f);
		scene_.Tap(100, 100);
		Assert.True(turn() * first > 0f);
	}

	//*******************************************************************************************
	// Coins

	[Fact]
	public void TouchedCoinAddsItsAmountHidesAndPlaysCollectEffectThatReturnsToPool()
	{
		Start(_scene =>
		{
			GodMode(_scene);
			// Setting the amount on the prefab before activation means each coin spawned from it
			// is worth 5.
			_scene.gameOptimization_.gameTerrainConfigs_[0].collectablePrefab_.GetComponent<GameCollectable>().amount_ = 5;
		});
		GameCube cube = StartRun();
		Assert.True(Until(() => GameSave.GetCoins() > 0));
		Assert.Equal(5, GameSave.GetCoins());
		// Exactly one collectable is inactive: the coin just taken.
		Assert.Single(scene_.gameTerrain_.GetComponentsInChildren<GameCollectable>(true), _coin => !_coin.gameObject.activeSelf);
		GameCubeCollect effect = cube.GetComponentsInChildren<GameCubeCollect>()[0];
		Assert.True(effect.GetComponent<ParticleSystem>().isPlaying);
		// After 0.6 seconds the effect is deactivated, which returns it to the pool.
		scene_.Wait(0.6f);
		Assert.False(effect.gameObject.activeSelf);
		// The next coin plays the same effect again.
		Assert.True(Until(() => GameSave.GetCoins() > 5));
		// Only one effect exists under the cube, so the second coin reused the same instance.
		Assert.Equal(new[] { effect }, cube.GetComponentsInChildren<GameCubeCollect>(true));
		Assert.True(effect.gameObject.activeSelf);
	}

	//*******************************************************************************************
	// Death

	[Fact]
	public void HoleMakesCubeFallAndRunEndsAfterFallAnimation()
	{
		Start();
		// With the default seed 1, the first death is a fall, so RunToDeath returns true.
		Assert.True(RunToDeath());
		GameCube cube = scene_.gameCube_;
		Assert.True(cube.cubeSkinDeathFallScript_.gameObject.activeSelf);
		Assert.False(cube.cubeSkinDeathHitScript_.gameObject.activeSelf);
		Assert.False(cube.activeCubeSkin_.activeSelf);
		// The summary is not up 0.9 seconds after the death animation starts, but it is by 1.3
		// seconds.
		scene_.Wait(0.9f);
		Assert.False(scene_.summaryMenu_.gameObject.activeSelf);
		scene_.Wait(0.4f);
		Assert.True(OnScreen(scene_.summaryMenu_));
	}

	[Fact]
	public void EnemyTileEndsRunAfterHitAnimation()
	{
		// Seed 3 makes the first death an enemy tile, so no FALLING state is seen.
		Start(_scene => UnityEngine.Random.InitState(3));
		Assert.False(RunToDeath());
		GameCube cube = scene_.gameCube_;
		Assert.True(cube.cubeSkinDeathHitScript_.gameObject.activeSelf);
		Assert.False(cube.cubeSkinDeathFallScript_.gameObject.activeSelf);
		scene_.Wait(0.9f);
		Assert.False(scene_.summaryMenu_.gameObject.activeSelf);
		scene_.Wait(0.4f);
		Assert.True(OnScreen(scene_.summaryMenu_));
	}

	[Fact]
	public void GodModeFromDeveloperMenuSurvivesHolesAndEnemies()
	{
		// Developer mode must be on before activation for the god mode button to work.
		Start(_scene => _scene.developerModeMenu_.isDeveloperMode_ = true);
		scene_.Click("DeveloperModeMenu.GodModeOnOff");
		Assert.Equal("God Mode is ON", scene_.developerModeMenu_.godModeText_.text);
		GameCube cube = StartRun();
		float lowest = 0f;
		// Until returns false only if the cube stayed alive for the full 20 seconds.
		Assert.False(Until(() =>
		{
			lowest = Math.Min(lowest, cube.positionInRing_.y);
			return !cube.IsAlive();
		}, 20f));
		Assert.True(cube.distance_ > 700f);
		// Over a hole it sank and was held.
		Assert.InRange(lowest, -4.6f, -4.1f);
	}

	//*******************************************************************************************
	// Summary

	[Fact]
	public void SummaryShowsScoreNewBestShareTextEventAndRentOfferAndBackKeyLeads()
	{
		Start();
		SummaryMenu summary = RunToSummary();
		// The score is distance_ divided by 4 with the fraction dropped; for example, 403.9 gives
		// 100.
		int score = (int)(scene_.gameCube_.distance_ / 4f);
		Assert.Equal(score.ToString(), summary.scoreText_.text);
		Assert.Equal(score.ToString(), summary.bestScoreText_.text);
		Assert.Equal(score, GameSave.GetBestScore());
		Assert.True(summary.newBestScore_.activeSelf);
		Assert.Equal("I scored " + score + "!", scene_.menuFlow_.summaryText_.text);
		Assert.True(Logged("Analytics gameOver: score=" + score + " area=a0 skinId=s0 prefab=p"));
		// No coins: a skin to rent by an ad, shown beside the button.
		Assert.True(summary.rentSkinButton_.activeSelf);
		Assert.False(summary.buySkinButton_.activeSelf);
		// The rent offer picks skin 3 or skin 4.
		Assert.Contains(summary.activeSkinId_, new[] { 3, 4 });
		Assert.Equal(summary.rentSkinPositionInMenu_, summary.cubeSkin_.gameObject_.transform.parent);
		scene_.Back();
		scene_.Wait(1f);
		Assert.Equal(new[] { scene_.mainMenu_.transform }, scene_.menuFlow_.menusOnScreen_);
		// Leaving the summary destroys the skin preview it showed.
		Assert.Null(summary.cubeSkin_.gameObject_);
	}

	[Fact]
	public void SummaryKeepsHigherBestScoreAndHomeButtonLeadsToMainMenu()
	{
		Start(_scene => GameSave.RaiseBestScore(100));
		SummaryMenu summary = RunToSummary();
		Assert.Equal("100", summary.bestScoreText_.text);
		Assert.Equal(100, GameSave.GetBestScore());
		Assert.False(summary.newBestScore_.activeSelf);
		Assert.Empty(scene_.Click("MenuFlow.StartSummaryMenuToMainMenuTransition"));
		scene_.Wait(1f);
		Assert.Equal(new[] { scene_.mainMenu_.transform }, scene_.menuFlow_.menusOnScreen_);
		Assert.True(scene_.mainMenu_.startGameButton_.activeSelf);
	}

	[Fact]
	public void SummaryOffersSaleAt10Then15PercentThenAlternatesWithRent()
	{
		// With 100 coins a sale can be offered in place of a rent.
		Start(_scene => GameSave.AddCoins(100));
		string[] offers = new string[5];
		for (int i = 0; i < offers.Length; i++)
		{
			SummaryMenu summary = RunToSummary();
			// Each summary is reduced to "id sale cost", "rent id" or "none", so the sequence can
			// be compared.
			offers[i] = summary.buySkinButton_.activeSelf ? summary.activeSkinId_ + " " + summary.buySkinSaleText_.text + " " + summary.buySkinCostText_.text : summary.rentSkinButton_.activeSelf ? "rent " + summary.activeSkinId_ : "none";
			scene_.Back();
			scene_.Wait(1f);
		}
		// Skin 1 has a value of 50. 10% off gives 45, and 15% off gives 42.5, shown as 42.
		Assert.Equal("1 10% off 45", offers[0]);
		Assert.Equal("1 10% off 45", offers[1]);
		Assert.Equal("1 15% off 42", offers[2]);
		Assert.StartsWith("rent ", offers[3]);
		Assert.Equal("1 15% off 42", offers[4]);
	}

	//*******************************************************************************************
	// Buy or rent the offered skin

	[Fact]
	public void BuyingOfferedSaleSkinUnlocksItInMainMenu()
	{
		Start(_scene => GameSave.AddCoins(100));
		RunToSummary();
		int coins = GameSave.GetCoins();
		// With a sale on offer, this same button buys the skin; the coins drop by the 45 sale
		// price.
		scene_.Click("SummaryMenu.RentSkinButton");
		scene_.Wait(2f);
		Assert.Equal(coins - 45, GameSave.GetCoins());
		Assert.True(OnScreen(scene_.mainMenu_));
		Assert.True(Logged("MenuFlow EventMainMenuUnlockSkin 1"));
		Assert.Contains("selected skin: 1 (BUY, value 50, uses -1)", scene_.State());
		Assert.True(scene_.mainMenu_.startGameButton_.activeSelf);
		Assert.Equal(1, GameSave.GetActiveSkinId());
	}

	[Fact]
	public void RentingOfferedSkinByAdUnlocksItInMainMenuAndOfflineShowsError()
	{
		Start();
		SummaryMenu summary = RunToSummary();
		int skin = summary.activeSkinId_;
		// Offline, the rented skin gets no uses and the summary stays up.
		MassPack.internetConnection_ = false;
		scene_.Click("SummaryMenu.RentSkinButton");
		scene_.Wait(1f);
		Assert.Contains("popup: Rent skin - No internet connection", scene_.State());
		scene_.Click("PopupMenu.Button1Pressed");
		scene_.Wait(1f);
		Assert.True(OnScreen(summary));
		Assert.Equal(0, GameSave.GetSkinUseNumber(skin));
		MassPack.internetConnection_ = true;
		scene_.Click("SummaryMenu.RentSkinButton");
		scene_.Wait(2f);
		Assert.True(Logged("Rewarded ad"));
		Assert.True(OnScreen(scene_.mainMenu_));
		Assert.True(Logged("MenuFlow EventMainMenuUnlockSkin " + skin));
		// A rental grants uses equal to the skin's value_ in the cube's skin config.
		int uses = scene_.gameCube_.gameCubeSkinConfig_.skins[skin].value_;
		Assert.Equal(uses, GameSave.GetSkinUseNumber(skin));
		Assert.Contains("selected skin: " + skin + " (" + (skin == 3 ? "RENT_IN_SUMMARY" : "RENT") + ", value " + uses + ", uses " + uses + ")", scene_.State());

		// Skin ids that differ from the skins' places in the config: the rental is saved and selected by id.
		Restart(_scene =>
		{
			// Each skin id is set to 10 plus its index, so ids and places in the config no longer
			// match.
			for (int i = 0; i < _scene.mainMenu_.cubeSkinConfig_.Count; i++)
			{
				_scene.gameCube_.gameCubeSkinConfig_.skins[i].id_ = 10 + i;
				_scene.mainMenu_.cubeSkinConfig_[i] = new MainMenu.MenuCubeSkinConfig { skinId_ = 10 + i };
			}
		});
		// activeSkinId_ is the config index, so the saved and selected id is 10 plus it.
		skin = RunToSummary().activeSkinId_;
		scene_.Click("SummaryMenu.RentSkinButton");
		scene_.Wait(2f);
		Assert.True(Logged("MenuFlow EventMainMenuUnlockSkin " + (10 + skin)));
		Assert.Equal(scene_.gameCube_.gameCubeSkinConfig_.skins[skin].value_, GameSave.GetSkinUseNumber(10 + skin));
		Assert.Contains("selected skin: " + (10 + skin), scene_.State());
		StartRun();
		Assert.Equal(10 + skin, GameSave.GetActiveSkinId());
	}

	//*******************************************************************************************
	// Share

	[Fact]
	public void ShareButtonSharesScoreTextWithSavedScreenshot()
	{
		Start();
		SummaryMenu summary = RunToSummary();
		// Exactly one screenshot was saved when the summary came up. The share below relies on it.
		Assert.Single(Directory.GetFiles(Application.persistentDataPath, "*.jpg"));
		scene_.Click("SummaryMenu.ShareButton");
		Assert.True(Logged("Share: I scored " + summary.scoreText_.text + "! Can you beat it?"));
	}

	//*******************************************************************************************
	// Pause on focus

	[Fact]
	public void FocusDuringRunPausesCubeInputAndCoinsUntilResume()
	{
		Start(GodMode);
		GameCube cube = StartRun();
		scene_.Focus();
		scene_.Wait(0.5f);
		Assert.Contains("popup: Paused - The game is paused.", scene_.State());
		// The coin farthest ahead.
		RotateCubeAround coin = null;
		// Picks the spinning coin with the largest z, the one farthest ahead.
		foreach (RotateCubeAround spinning in scene_.gameTerrain_.GetComponentsInChildren<RotateCubeAround>())
		{
			if (coin == null || spinning.transform.position.z > coin.transform.position.z)
			{
				coin = spinning;
			}
		}
		Quaternion spin = coin.transform.rotation;
		float distance = cube.distance_;
		float angle = cube.positionInRing_.x;
		scene_.Swipe(200, 640, 500, 640);
		scene_.Wait(1f);
		// Exact equality holds because nothing moves while paused, even with a swipe and a second
		// of frames.
		Assert.Equal(distance, cube.distance_);
		Assert.Equal(angle, cube.positionInRing_.x);
		Assert.Equal(spin, coin.transform.rotation);
		scene_.Click("PopupMenu.Button1Pressed");
		scene_.Wait(0.5f);
		Assert.False(scene_.popupMenu_.gameObject.activeSelf);
		// After resuming, half a second moves the cube more than 10 units, and the coin spins
		// again.
		Assert.True(cube.distance_ > distance + 10f);
		Assert.NotEqual(spin, coin.transform.rotation);
		scene_.Swipe(200, 640, 500, 640);
		scene_.Wait(0.5f);
		Assert.Equal(angle + 60f, cube.positionInRing_.x, 2);
	}

	[Fact]
	public void FocusPausesOnlyDuringRun()
	{
		Start();
		scene_.Focus();
		Assert.False(scene_.popupMenu_.gameObject.activeSelf);
		// The start of the run, before the cube runs on its own, counts.
		scene_.Tap(360, 640);
		// IsMenuStart marks the start of the run, before the cube runs on its own.
		Assert.True(Until(() => scene_.gameCube_.IsMenuStart(), 2f));
		scene_.Focus();
		Assert.True(GameCube.IsGamePaused());
		scene_.Wait(0.5f);
		scene_.Click("PopupMenu.Button1Pressed");
		scene_.Wait(0.5f);
		Assert.False(GameCube.IsGamePaused());
		// The death animation, the HUD still up, does not; nor does the summary.
		Assert.True(Until(() => scene_.CubeState() == "DEATH_ANIMATION"));
		scene_.Focus();
		Assert.True(Until(() => scene_.summaryMenu_.gameObject.activeSelf, 3f));
		scene_.Wait(0.5f);
		scene_.Focus();
		scene_.Back();
		scene_.Wait(1f);
		scene_.Focus();
		Assert.False(GameCube.IsGamePaused());
		Assert.False(scene_.popupMenu_.gameObject.activeSelf);
		Assert.True(OnScreen(scene_.mainMenu_));
	}
}
