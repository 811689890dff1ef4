/*
 * Drives the store, restore, leaderboard, web view ad, developer menu and remote config flows
 * through menu clicks. Results are read from GameSave, from the lines in EngineHost.Log and from
 * the text of scene_.State(). MenuAnswersBack checks whether the main menu takes input by sending
 * the back key and looking for a new quit dialog line. The network tests point the game's requests
 * at a loopback port through the UNITY_WWW_REDIRECT variable and clear it afterwards. Some serve
 * that port with a separate config server process, and some with an HttpListener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CubeTube;
using UnityEngine;
using Xunit;

/// <summary>
/// Ad-free purchase, restore, leaderboard and rate-us, the web view ad,
/// the developer menu and the server config.
/// </summary>
public class ServicesTests : SceneTest
{
	/// <summary>
	/// The last test stores this in PlayerPrefs before activation. With it, the first summary shows
	/// an interstitial.
	/// </summary>
	const string SAVED_CONFIG = "{\"config\":{\"mopub\":{\"ad\":[{\"id\":\"Summary\",\"time\":0,\"time_from_start\":0}]}}}";

	void RunToSummary()
	{
		scene_.Tap(360, 640);
		// Waits at most 1800 frames, and unlike the run helpers it never fails if the summary does
		// not appear.
		for (int i = 0; i < 1800 && !scene_.summaryMenu_.gameObject.activeSelf; i++)
		{
			scene_.Frame();
		}
		scene_.Wait(1f);
	}

	void Home()
	{
		scene_.Click("MenuFlow.StartSummaryMenuToMainMenuTransition");
		scene_.Wait(2f);
	}

	/// <summary>
	/// The back key opens the quit dialog only while the main menu takes input; the dialog is cancelled.
	/// </summary>
	bool MenuAnswersBack()
	{
		// Only lines logged after the back key are searched, so an earlier quit dialog does not
		// count.
		int count = EngineHost.Log.Count;
		scene_.Back();
		bool dialog = EngineHost.Log.FindIndex(count, _line => _line.StartsWith("Dialog: Quit")) >= 0;
		// The dialog is dismissed so the next steps see the main menu again.
		scene_.Dialog(false);
		return dialog;
	}

	void Corners()
	{
		// Taps the four corners in a fixed order. Tapping them a second time closes the developer
		// menu again.
		scene_.Tap(100, 1200);
		scene_.Tap(620, 1200);
		scene_.Tap(620, 100);
		scene_.Tap(100, 100);
	}

	/// <summary>
	/// Points the game's requests at a free loopback port and returns it.
	/// </summary>
	static int Redirect()
	{
		// Port 0 lets the system pick a free port. The listener is stopped so the server or
		// HttpListener can bind that port afterwards.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		Environment.SetEnvironmentVariable("UNITY_WWW_REDIRECT", "http://127.0.0.1:" + port);
		return port;
	}

	void WaitFor(Func<bool> _done)
	{
		// Sleeps 10 ms after each frame, for up to 500 frames, so network replies can arrive. It
		// does not assert; the callers check the result.
		for (int i = 0; i < 500 && !_done(); i++)
		{
			scene_.Frame();
			Thread.Sleep(10);
		}
	}

	string Popup()
	{
		return scene_.popupMenu_.titleText_.text + " - " + scene_.popupMenu_.descriptionText_.text;
	}

	//*******************************************************************************************
	// Ad-free purchase

	[Fact]
	public void UnpaidAdFreeBringsTheMenuBack()
	{
		Start();
		scene_.Click("MainMenu.AdFreeButton");
		Assert.Equal("Remove ads - Connecting...", Popup());
		scene_.Wait(1f);
		// The first line of State lists the menus on screen.
		Assert.Equal("menus: MainMenu", scene_.State().Split('\n')[0]);
		Assert.False(GameSave.IsAdFree());
		Assert.True(MenuAnswersBack());
	}

	[Fact]
	public void PaidAdFreeIsVerifiedAndDisablesTheButton()
	{
		Start();
		// Marks the product as paid, so the purchase goes on to verification.
		MassPack.MarkProductPaid(MassGameCustom.AD_FREE);
		scene_.Click("MainMenu.AdFreeButton");
		scene_.Wait(1f);
		Assert.Equal("Remove ads - Verifying...", Popup());
		Assert.True(GameSave.IsAdFree());
		Assert.Contains("button AdFreeButton [Ad free] (disabled)", scene_.State());
		Assert.True(MenuAnswersBack());
	}

	[Fact]
	public void FailedAdFreeVerificationOffersRetryOrCancel()
	{
		Start();
		MassPack.MarkProductPaid(MassGameCustom.AD_FREE);
		MassPack.internetConnection_ = false;
		scene_.Click("MainMenu.AdFreeButton");
		scene_.Wait(1f);
		Assert.Contains("popup: Remove ads - The purchase could not be verified. Try again?", scene_.State());
		// While the retry popup is up, the main menu does not answer the back key.
		Assert.False(MenuAnswersBack());
		// Button 2 cancels. Later, Button 1 retries, which succeeds once the connection is back.
		scene_.Click("PopupMenu.Button2Pressed");
		scene_.Wait(1f);
		Assert.DoesNotContain("popup:", scene_.State());
		Assert.False(GameSave.IsAdFree());
		Assert.True(MenuAnswersBack());

		scene_.Click("MainMenu.AdFreeButton");
		scene_.Wait(1f);
		MassPack.internetConnection_ = true;
		scene_.Click("PopupMenu.Button1Pressed");
		scene_.Wait(1f);
		Assert.True(GameSave.IsAdFree());
		Assert.DoesNotContain("popup:", scene_.State());
	}

	//*******************************************************************************************
	// Restore purchases

	[Fact]
	public void RestoreWithNothingBoughtBringsTheMenuBack()
	{
		Start();
		scene_.Click("MainMenu.RestorePurchasesButton");
		Assert.Equal("Restore purchases - Connecting...", Popup());
		scene_.Wait(1f);
		Assert.DoesNotContain("popup:", scene_.State());
		Assert.False(Logged("RestoreVerifyIapPurchase"));
		Assert.True(MenuAnswersBack());
	}

	[Fact]
	public void RestoreVerifiesEachProductWithRetryOrSkip()
	{
		Start();
		MassPack.MarkProductPaid(MassGameCustom.AD_FREE);
		MassPack.MarkProductPaid("Coins");
		MassPack.internetConnection_ = false;
		scene_.Click("MainMenu.RestorePurchasesButton");
		scene_.Wait(1f);
		Assert.Contains("popup: Restore purchases - A restored purchase could not be verified. Try again?", scene_.State());
		Assert.Contains("button Button2 [Skip]", scene_.State());
		// Button 1 retries the failing Ad Free check, and Button 2 then skips it. Coins is checked
		// next and, once online, passes on retry. Ad Free was skipped, so it stays off until the
		// second restore verifies both.
		scene_.Click("PopupMenu.Button1Pressed");
		scene_.Wait(1f);
		scene_.Click("PopupMenu.Button2Pressed");
		scene_.Wait(1f);
		MassPack.internetConnection_ = true;
		scene_.Click("PopupMenu.Button1Pressed");
		scene_.Wait(1f);
		Assert.False(GameSave.IsAdFree());
		Assert.DoesNotContain("popup:", scene_.State());
		Assert.True(MenuAnswersBack());

		scene_.Click("MainMenu.RestorePurchasesButton");
		scene_.Wait(1f);
		Assert.True(GameSave.IsAdFree());
		// Keeps the text between "VerifyIapPurchase" and " _errorCode", for example "Success _id:
		// Coins".
		List<string> verified = EngineHost.Log.FindAll(_line => _line.Contains("RestoreVerifyIapPurchase")).ConvertAll(_line => _line.Split("VerifyIapPurchase")[1].Split(" _errorCode")[0]);
		Assert.Equal(new[] { "Error _id: Ad Free", "Error _id: Ad Free", "Error _id: Coins", "Success _id: Coins", "Success _id: Ad Free", "Success _id: Coins" }, verified);
		Assert.True(MenuAnswersBack());
	}

	//*******************************************************************************************
	// Leaderboard and rate-us

	[Fact]
	public void LeaderboardErrorNamesThePlatformAndRateUsOpensTheStore()
	{
		Start();
		scene_.Click("MainMenu.ShowGameCenterButton");
		scene_.Wait(1f);
		Assert.Contains("popup: Android games service sign-in - Please sign in to Android games service to see the leaderboards.", scene_.State());
		Assert.False(MenuAnswersBack());
		scene_.Click("PopupMenu.Button1Pressed");
		scene_.Wait(1f);
		Assert.True(MenuAnswersBack());
		scene_.Click("MainMenu.RateUsButton");
		Assert.True(Logged("Application.OpenURL https://play.google.com/store/apps/details?id=com.example.kuberush"));
	}

	//*******************************************************************************************
	// Web view ad

	[Fact]
	public void WebViewAdShowsWhenTheMainMenuComesBack()
	{
		Start();
		RunToSummary();
		// Reaching the summary shows no web view; only the return to the main menu does.
		Assert.False(Logged("WebView:"));
		Home();
		Assert.True(Logged("WebView: https://config.example/ad"));
		Assert.True(MenuAnswersBack());
	}

	[Fact]
	public void WebViewAdIsRetriedUntilPreloaded()
	{
		Start();
		scene_.Click("MassWebViewExample.ShowWebView");
		Assert.True(Logged("ShowWebView start") && Logged("ShowWebView end"));
		RunToSummary();
		Home();
		scene_.Wait(2f);
		// Exactly one web view line exists before the preload. The preload then shows the
		// preloaded ad.
		Assert.Single(EngineHost.Log.FindAll(_line => _line.StartsWith("WebView:")));
		scene_.Click("MassWebViewExample.PreloadWebView");
		Assert.True(Logged("PreloadWebView success: https://ads.example/ad"));
		scene_.Wait(1f);
		Assert.True(Logged("WebView: https://ads.example/ad"));
	}

	//*******************************************************************************************
	// Developer menu

	[Fact]
	public void FourCornerTapsOpenAndCloseTheDeveloperMenu()
	{
		Start(_scene => _scene.developerModeMenu_.isDeveloperMode_ = true);
		Corners();
		Assert.True(scene_.developerModeMenu_.developerMenu_.activeSelf);
		Assert.True(GameCube.IsGamePaused());
		Corners();
		Assert.False(scene_.developerModeMenu_.developerMenu_.activeSelf);
		Assert.False(GameCube.IsGamePaused());
	}

	[Fact]
	public void DeveloperMenuButtonsPassThePurchase()
	{
		Start(_scene =>
		{
			_scene.developerModeMenu_.isDeveloperMode_ = true;
			// Removing config entry 4 lets ShowAllConfigSkins be seen bringing ids 0 to 4 back.
			_scene.mainMenu_.cubeSkinConfig_.RemoveAt(4);
			GameSave.RaiseBestScore(25);
		});
		scene_.Click("DeveloperModeMenu.ResetBestScore");
		Assert.Equal(0, GameSave.GetBestScore());
		scene_.Click("DeveloperModeMenu.AddCoins", 100);
		Assert.Equal(100, GameSave.GetCoins());
		scene_.Click("DeveloperModeMenu.ResetCoins");
		Assert.Equal(0, GameSave.GetCoins());
		scene_.Click("DeveloperModeMenu.BuyAllSkins");
		Assert.All(new[] { 0, 1, 2, 3, 4 }, _id => Assert.Equal(-1, GameSave.GetSkinUseNumber(_id)));
		scene_.Click("DeveloperModeMenu.ResetAllSkins");
		Assert.All(new[] { 0, 1, 2, 3, 4 }, _id => Assert.Equal(0, GameSave.GetSkinUseNumber(_id)));
		scene_.Click("DeveloperModeMenu.ShowAllConfigSkins");
		Assert.Equal(new[] { 0, 1, 2, 3, 4 }, scene_.mainMenu_.cubeSkinConfig_.ConvertAll(_skin => _skin.skinId_));

		Assert.Equal("God Mode is OFF", scene_.developerModeMenu_.godModeText_.text);
		scene_.Click("DeveloperModeMenu.GodModeOnOff");
		Assert.Equal("God Mode is ON", scene_.developerModeMenu_.godModeText_.text);
		Assert.True(scene_.gameCube_.IsGodMode());
		scene_.Click("DeveloperModeMenu.GodModeOnOff");
		Assert.False(scene_.gameCube_.IsGodMode());

		scene_.Click("DeveloperModeMenu.BuyAdFree");
		Assert.True(GameSave.IsAdFree());
		scene_.Click("DeveloperModeMenu.ResetAdFree");
		Assert.False(GameSave.IsAdFree());
		// The optimize level in the main menu, at the next start and during a run: the tube goes on with its tiles.
		scene_.Click("DeveloperModeMenu.ForceOptimizeLevel", 1);
		Assert.Same(scene_.gameOptimization_.gameTerrainConfigs_[1], scene_.gameTerrain_.gameTerrainConfig_);
		scene_.gameCube_.SetGodMode(true);
		scene_.Tap(360, 640);
		scene_.Wait(3f);
		// Ring + 34 is the farthest ring built, so it was laid after the change.
		AssertRingAheadHoldsTilesOf("Level1");
		// Restart keeps the saved data, so the forced level carries into the new start.
		Restart(_scene => _scene.developerModeMenu_.isDeveloperMode_ = true);
		AssertRingAheadHoldsTilesOf("Level1");
		scene_.gameCube_.SetGodMode(true);
		scene_.Tap(360, 640);
		scene_.Wait(2f);
		// The level is switched during a run. Three seconds later the farthest ring is built from
		// level 0 tiles.
		scene_.Click("DeveloperModeMenu.ForceOptimizeLevel", 0);
		scene_.Wait(3f);
		AssertRingAheadHoldsTilesOf("Level0");
	}

	void AssertRingAheadHoldsTilesOf(string _level)
	{
		GameTerrain.TerrainRingElement ring = scene_.gameTerrain_.GetTerrainRingElement(scene_.gameCube_.ringPosition_ + 34);
		Assert.All(ring.gameTerrainElements_, _tile => Assert.StartsWith(_level, _tile.name));
	}

	//*******************************************************************************************
	// Server config

	[Fact]
	public void SummaryFetchesTheServerConfig()
	{
		// The server gets the redirected port as its argument. Reading its first output line waits
		// until it is up before the scene starts.
		Process server = Process.Start(new ProcessStartInfo("dotnet", "ConfigServer.dll " + Redirect()) { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true });
		try
		{
			server.StandardOutput.ReadLine();
			Start();
			// 120 is the time before any fetch.
			Assert.Equal(120, MassGameCustom.GetConfigMopubTime(MassGameCustom.MOPUB_SUMMARY));
			RunToSummary();
			WaitFor(() => MassGameCustom.GetConfigMopubTime(MassGameCustom.MOPUB_SUMMARY) != 120);
			Assert.Equal(30, MassGameCustom.GetConfigMopubTime(MassGameCustom.MOPUB_SUMMARY));
			Assert.Equal(60, MassGameCustom.GetConfigMopubTimeFromStart(MassGameCustom.MOPUB_SUMMARY));
			Assert.Equal(new[] { "ADMOB 0", "UNITYADS 1" }, MassGameCustom.GetConfig().watchMovie_.ad_.ConvertAll(_ad => _ad.type_ + " " + _ad.position_));
			int error = -1;
			// The callback gets code 0 when a fetch succeeds.
			MassGameCustom.ServerConfig(MassGameCustom.CONFIG_REFRESH_TIME, null, (_code, _text) => error = _code);
			Assert.Equal(0, error);
		}
		finally
		{
			// Killing the server and clearing the redirect happen even if an assertion fails, so
			// later tests are not affected.
			server.Kill();
			Environment.SetEnvironmentVariable("UNITY_WWW_REDIRECT", null);
		}
		// After a restart, the fetched time of 30 is still read, so the fetched config was saved.
		Restart();
		Assert.Equal(30, MassGameCustom.GetConfigMopubTime(MassGameCustom.MOPUB_SUMMARY));
	}

	[Fact]
	public void FailedFetchesKeepTheConfig()
	{
		Start();
		List<int> errors = new List<int>();
		// Nothing listens on the new port, so this fetch fails with code 10.
		Redirect();
		MassGameCustom.ServerConfig(MassGameCustom.CONFIG_REFRESH_TIME, null, (_code, _text) => errors.Add(_code));
		WaitFor(() => errors.Count == 1);

		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + Redirect() + "/");
		listener.Start();
		listener.GetContextAsync().ContinueWith(_context =>
		{
			_context.Result.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"status\":\"ok\"}"));
			_context.Result.Response.Close();
		});
		// The reply has no config in it, so this fetch fails with code 20.
		MassGameCustom.ServerConfig(MassGameCustom.CONFIG_REFRESH_TIME, null, (_code, _text) => errors.Add(_code));
		WaitFor(() => errors.Count == 2);
		listener.Close();
		Environment.SetEnvironmentVariable("UNITY_WWW_REDIRECT", null);

		Assert.Equal(new[] { 10, 20 }, errors);
		// After both failures the defaults stand: 120 and 180 for the summary, and 600 for an
		// unknown id.
		Assert.Equal(120, MassGameCustom.GetConfigMopubTime(MassGameCustom.MOPUB_SUMMARY));
		Assert.Equal(180, MassGameCustom.GetConfigMopubTimeFromStart(MassGameCustom.MOPUB_SUMMARY));
		Assert.Equal(600, MassGameCustom.GetConfigMopubTime("Other"));
		Assert.Equal(600, MassGameCustom.GetConfigMopubTimeFromStart("Other"));
	}

	[Fact]
	public void SavedConfigTimesTheSummaryInterstitialAndAdFreeStopsTheAds()
	{
		Start(_scene => PlayerPrefs.SetString(MassGameCustom.CONFIG_SAVE_NAME, SAVED_CONFIG));
		RunToSummary();
		Assert.True(Logged("Interstitial ad: Summary"));
		Home();
		// With ad-free set, neither the interstitial nor the preloaded web view shows. The log is
		// cleared so only the second run is checked.
		GameSave.SetAdFree(true);
		scene_.Click("MassWebViewExample.PreloadWebView");
		EngineHost.Log.Clear();
		RunToSummary();
		Home();
		Assert.False(Logged("Interstitial ad"));
		Assert.False(Logged("WebView:"));
	}
}
