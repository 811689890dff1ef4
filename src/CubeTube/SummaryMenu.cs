/*
 * Runs the end-of-run summary screen. ShowMenu writes the scores, picks one skin offer, builds the
 * share text and screenshot, and sends a gameOver analytics event; HideMenu removes the
 * back-button listener and the skin preview. SetRentOrBuySkinButton chooses between a discounted
 * buy offer and a rent offer, using counters that persist across summaries, and stores the pick in
 * activeSkinId_ and saleAmount_ for RentSkinButton and PurchaseActiveSkin to read later. Renting
 * runs a free-coins video flow: its success, error and close callbacks drive a connecting popup.
 * ShowingMenu is the transition hook that slides the offer button in and scales the skin preview.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Analytics;
using SolvaVo;
using SolvaVo.Collections;

namespace CubeTube
{
public class SummaryMenu : MonoBehaviour
{
	public Text scoreText_;
	public Text bestScoreText_;
	public Text buySkinSaleText_;
	public Text buySkinCostText_;
	public Transform rentSkinPositionInMenu_;

	public GameObject rentOrBuySkinButton_;
	public GameObject rentSkinButton_;
	public GameObject buySkinButton_;

	/// <summary>
	/// Discount percentages. 10 is the default, and 15 applies once counterWithoutSale_ reaches 2.
	/// FIRST_SALE_AMOUNT also sets the number of random draws used to avoid repeating the last
	/// offered skin.
	/// </summary>
	private const int FIRST_SALE_AMOUNT = 10;
	private const int THIRD_SALE_AMOUNT = 15;

	[HideInInspector]
	public MainMenu.MenuCubeSkin cubeSkin_;
	public PosInUiSpace positionSkinScript_;

	/// <summary>
	/// -1 differs from any real score, so the first SetScoreText or SetBestScoreText call always
	/// writes the text.
	/// </summary>
	private int previousScore_ = -1;
	private int previousBestScore_ = -1;

	private Vector3 startButtonPosition_;
	private RectTransform startButtonRectTransform_;

	public GameObject newBestScore_;

	/// <summary>
	/// Set only by the free-coins success callback and read when the connecting popup closes; reset
	/// before each new request.
	/// </summary>
	private bool rentActiveSkinSuccess_ = false;
	private int saleAmount_ = 0;

	[HideInInspector]
	public int activeSkinId_ = 0;
	private int previousActiveSkinId_ = -1;
	/// <summary>
	/// Counts summaries since the last discounted purchase. It is reset to 0 by a BUY purchase or
	/// when no sale candidate exists at 2 or more.
	/// </summary>
	private int counterWithoutSale_ = 0;
	/// <summary>
	/// Parity of this counter alternates buy and rent offers once both are possible.
	/// </summary>
	private int counterSummary_ = 0;

	private List<int> rentAvailableSkinsList_ = new List<int>();
	private List<int> buySaleAvailableSkinsList_ = new List<int>();


	void Start()
	{
		InitButtonRectTransform();
	}


	/// <summary>
	/// Lazily caches the button transform and its resting position, because ShowingMenu can run
	/// before Start.
	/// </summary>
	void InitButtonRectTransform()
	{
		if(startButtonRectTransform_ == null)
		{
			startButtonRectTransform_ = rentOrBuySkinButton_.GetComponent<RectTransform>();
			startButtonPosition_ = startButtonRectTransform_.localPosition;
		}

	}

	public void ShowMenu(int _score, int _scoreMax)
	{
		Singleton<MassPack>.Instance.AddBackButtonPressedListener(EventBackButtonPressed);

		MenuFlow.Instance.ShowMenuUI(transform);

		MassUtils.SetActive(gameObject, true);
		gameObject.transform.SetAsLastSibling();

	    SetScoreText(_score);
	    SetBestScoreText(_scoreMax);

		SetRentOrBuySkinButton();

		string score = MassUtils.CreateString(_score);
		string shareText =  MassText.Text("ShareScoreText");
		shareText = shareText.Replace("$Score$", score);
		MenuFlow.Instance.summaryText_.text = shareText;
		// The screenshot is saved under GAME_SCREENSHOT_NAME now, so ShareButton can later share
		// that same file.
		MassPackShare.AddHudToScreenshotAndSaveToDisc(MenuFlow.Instance.summaryCamera_, MassGameCustom.GAME_SCREENSHOT_NAME);

		MassUtils.SetActive(newBestScore_, _score == _scoreMax);

		Dictionary<string, object> customEvent = new Dictionary<string, object>();
		customEvent.Add("score", _score);
		// Buckets the score by 25: a score of 57 gives 57/25 = 2, then 2*25 = 50, so "a50".
		customEvent.Add("area", "a" + (_score / 25) * 25);
		customEvent.Add("skinId", "s" + MenuFlow.Instance.mainMenu_.GetCurrentActiveSkinId());
		customEvent.Add("prefab", "p" + GameTerrain.activeGameTerrainPrefabId_);
		MassPack.AnalyticsTrackCustomEvent("gameOver", customEvent);
	}


	public void HideMenu()
	{
		Singleton<MassPack>.Instance.RemoveBackButtonPressedListener(EventBackButtonPressed);

		MenuFlow.Instance.HideMenuUI(transform);
		RemoveCubeSkinPrefab();

		MassUtils.SetActive(gameObject, false);
	}


	private void EventBackButtonPressed()
	{
		MenuFlow.Instance.StartSummaryMenuToMainMenuTransition();
		MenuFlow.Instance.EventMenuButtonPressed();
	}


	public void ShowingMenu(float _progress)
	{
		// cubeSkin_ is a struct, always there; only the object it holds may be null.
		if(cubeSkin_.gameObject_ != null)
		{
			InitButtonRectTransform();
			Vector3 pos = startButtonPosition_;
			float width_ = startButtonRectTransform_.rect.width;
			// Slides the button in from -width to its resting x. With width 200, rest x 50 and
			// progress 0.5, x is -100 + 25 = -75; progress 1 gives exactly 50.
			pos.x = (-(1f - _progress) * width_) + (_progress * startButtonPosition_.x);
			startButtonRectTransform_.localPosition = pos;
			positionSkinScript_.Refresh();

			cubeSkin_.gameObject_.transform.localPosition = Vector3.zero;
			cubeSkin_.gameObject_.transform.localScale = Vector3.one * _progress;
		}

		// The listener is added or removed only at the exact end points 1 and 0, so in-between
		// progress values leave it unchanged.
		if(_progress == 1f)
		{
			Singleton<MassPack>.Instance.AddBackButtonPressedListener(EventBackButtonPressed);
		}
		else if(_progress == 0f)
		{
			Singleton<MassPack>.Instance.RemoveBackButtonPressedListener(EventBackButtonPressed);
		}
	}


	void SetScoreText(int _score)
	{
		if(previousScore_ != _score)
		{
			previousScore_ = _score;
	        string str = string.Empty;
	        str = StringBuilderExtensions.AddInt(str, (uint)this.previousScore_);

	        scoreText_.text = str;
		}
	}

	void SetBestScoreText(int _bestScore)
	{
		if(previousBestScore_ != _bestScore)
		{
			previousBestScore_ = _bestScore;
	        string str = string.Empty;
	        str = StringBuilderExtensions.AddInt(str, (uint)this.previousBestScore_);

	        bestScoreText_.text = str;
		}
	}

	public void ShareButton()
	{
		string score = MassUtils.CreateString(previousScore_);

		string shareText = string.Empty;

		shareText = MassText.Text("ShareTextAndroid");
		shareText = shareText.Replace("$Score$", score);

		bool success = MassPackShare.ShareImage(shareText, MassGameCustom.GAME_SCREENSHOT_NAME);
		if(success == true)
		{
			MassGameCustomActions.EventShare();
		}
	}

	public void RentSkinButton()
	{
		if(activeSkinId_ < 0)
		{
			return;
		}

		GameCubeSkinConfig cubeSkinConfig = MenuFlow.Instance.gameRace_.gameCube_.gameCubeSkinConfig_;
		GameCubeSkinConfig.CubeSkin currentSkin = cubeSkinConfig.skins[activeSkinId_];


		// BUY skins are paid for with coins right away, with no video step.
		if(currentSkin.costType_ == GameCubeSkinConfig.SkinCostType.BUY)
		{
			PurchaseActiveSkin();
			MenuFlow.Instance.StartSummaryMenuToMainMenuTransition();

			return;
		}



		RentActiveSkinAction();
	}

	private void RentActiveSkinAction()
	{
		// Cleared first so that a success from an earlier request cannot apply the skin after this
		// one fails.
		rentActiveSkinSuccess_ = false;
		ShowRentSkinConnecting();


		MassPack.FreeCoinsShow(EventMassPackFreeCoinsShowSuccess,
		                                    EventMassPackFreeCoinsShowError,
		                                    EventMassPackFreeCoinsShowClose);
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

	void EventMassPackFreeCoinsShowClose(int _closeCode)
	{
		MassUtils.Log("EventMassPackFreeCoinsShowClose");
		HideRentSkinConnecting();
	}

	void ShowRentSkinConnecting()
	{
		// The popup reports its own show progress, which is passed through inverted, so the
		// summary shrinks out as the popup grows in.
		MenuFlow.Instance.ShowPopupMenuNoButtons(MassText.Text("RentSkin"),
		                                         MassText.Text("ConnectingProgress"),
		                                         null,
		                                         null,
		                (_progress) => {ShowingMenu(1f - _progress);});
	}

	void HideRentSkinConnecting()
	{
		// The skin is applied only after the popup has finished hiding and only if the success
		// callback ran first; a plain close without success just returns to the summary.
		MenuFlow.Instance.HidePopupMenuNoButtons((_popupMenu) => {
			if(rentActiveSkinSuccess_ == true)
			{
				PurchaseActiveSkin();
				MenuFlow.Instance.StartSummaryMenuToMainMenuTransition();
			}

		});
	}

	void HideRentSkinConnectingAndShowError()
	{
		MenuFlow.Instance.HidePopupMenuNoButtons((_popupMenu) => {
			ShowRentSkinErrorPopup();
		});
	}

	void ShowRentSkinErrorPopup()
	{
		// The error text depends on whether a connection exists, separating a failed video from
		// having no network.
		if(MassPack.IsInternetConnection() == true)
		{
			MenuFlow.Instance.ShowPopupMenuOneButton(MassText.Text("RentSkin"),
			                                         MassText.Text("RewardedAdError"),
			                                         null,
			                                         null,
			                                         MassText.Text("OkButton"),
			                (_popupMenu) => {
				                                         _popupMenu.HideMenu(null);
			                },
			                (_progress) => {ShowingMenu(1f - _progress);});
		}
		else
		{
			MenuFlow.Instance.ShowPopupMenuOneButton(MassText.Text("RentSkin"),
			                                         MassText.Text("RewardedAdNoInternet"),
			                                         null,
			                                         null,
			                                         MassText.Text("OkButton"),
			                (_popupMenu) => {
				_popupMenu.HideMenu(null);
			                },
			                (_progress) => {ShowingMenu(1f - _progress);});
		}
	}


	void RemoveCubeSkinPrefab()
	{
		GameCubeSkinConfig cubeSkinConfig = MenuFlow.Instance.gameRace_.gameCube_.gameCubeSkinConfig_;
        cubeSkinConfig.HideSummaryMenuSkin(this);
	}

	/// <summary>
	/// Hiding first makes sure the config never shows two summary previews at once when the offer
	/// is refreshed.
	/// </summary>
	void AddCubeSkinPrefab()
	{
		GameCubeSkinConfig cubeSkinConfig = MenuFlow.Instance.gameRace_.gameCube_.gameCubeSkinConfig_;

		cubeSkinConfig.HideSummaryMenuSkin(this);
		cubeSkinConfig.ShowSummaryMenuSkin(this);
	}

	void ShowCubeSkinPrefab()
	{

	}

	void HideCubeSkinPrefab()
	{

	}



	void SetRentOrBuySkinButton()
	{
		// The discount is fixed before the candidate loops, so affordability checks and the
		// displayed price use the same percentage.
		saleAmount_ = FIRST_SALE_AMOUNT;

		if(counterWithoutSale_ >= 2)
		{
			saleAmount_ = THIRD_SALE_AMOUNT;
		}

		activeSkinId_ = -1;
		rentAvailableSkinsList_.Clear();
		buySaleAvailableSkinsList_.Clear();

		GameCubeSkinConfig cubeSkinConfig = MenuFlow.Instance.gameRace_.gameCube_.gameCubeSkinConfig_;

		MainMenu mainMenu = MenuFlow.Instance.mainMenu_;
		int coins = GameSave.GetCoins();
		int price = 0;

		// Sale candidates are unused (useAmount_ == 0) BUY skins that are still affordable after
		// the discount and available in the menu. Array indices are stored, not skin ids.
		for(int i = 0; i < cubeSkinConfig.skins.Length; i++)
		{
			if(cubeSkinConfig.skins[i].useAmount_ == 0 &&
			   cubeSkinConfig.skins[i].costType_ == GameCubeSkinConfig.SkinCostType.BUY)
			{
				price = GetSkinCostAfterSale(cubeSkinConfig.skins[i], saleAmount_);
				if(coins >= price && mainMenu.IsSkinAvailableInMenu(cubeSkinConfig.skins[i].id_) == true)
				{
					buySaleAvailableSkinsList_.Add(i);
				}
			}
		}


		// Rent candidates are unused RENT or RENT_IN_SUMMARY skins that are available in the menu;
		// RENT_IN_MENU skins are not offered here.
		for(int i = 0; i < cubeSkinConfig.skins.Length; i++)
		{
			if(cubeSkinConfig.skins[i].useAmount_ == 0)
			{
				if(cubeSkinConfig.skins[i].costType_ == GameCubeSkinConfig.SkinCostType.RENT_IN_SUMMARY || cubeSkinConfig.skins[i].costType_ == GameCubeSkinConfig.SkinCostType.RENT)
				{
					if(mainMenu.IsSkinAvailableInMenu(cubeSkinConfig.skins[i].id_) == true)
					{
						rentAvailableSkinsList_.Add(i);
					}
				}
			}
		}

		if(buySaleAvailableSkinsList_.Count == 0 && counterWithoutSale_ >= 2)
		{
			counterWithoutSale_ = 0;
		}

		int button = -1;
		// Trace with sale candidates present: counter 0 and 1 offer 10% off, counter 2 offers 15%
		// off, and from 3 on the buy and rent offers alternate by counterSummary_ parity if both
		// exist. With no sale candidates at counter 2 or more, the counter is reset to 0 and rent
		// is offered if available.
		if(counterWithoutSale_ < 3 && buySaleAvailableSkinsList_.Count > 0)
		{
			button = 0;
		}
		else if(buySaleAvailableSkinsList_.Count > 0 && rentAvailableSkinsList_.Count > 0)
		{
			if(counterSummary_ % 2 == 0)
			{
				button = 0;
			}
			else
			{
				button = 1;
			}
		}
		else if(rentAvailableSkinsList_.Count > 0)
		{
			button = 1;
		}
		else if(buySaleAvailableSkinsList_.Count > 0)
		{
			button = 0;
		}

		if(button == 0)                                                                //show button propose sale
		{
			// Up to 10 random picks try to differ from the last offer; with a single candidate the
			// same skin comes back.
			for(int i = 0; i < FIRST_SALE_AMOUNT; i++)
			{
				activeSkinId_ = buySaleAvailableSkinsList_[UnityEngine.Random.Range(0, buySaleAvailableSkinsList_.Count)];

				if(activeSkinId_ != previousActiveSkinId_)
				{
					break;
				}
			}

			MassUtils.SetActive(rentOrBuySkinButton_, true);
			MassUtils.SetActive(rentSkinButton_, false);
			MassUtils.SetActive(buySkinButton_, true);


			GameCubeSkinConfig.CubeSkin skin = cubeSkinConfig.skins[activeSkinId_];
			GameSoundManager.Instance.PreloadSkinSounds(skin.id_);

			int cost = GetSkinCostAfterSale(skin, saleAmount_);
			string strBuySale = MassUtils.CreateString(saleAmount_);
			string textBuySkinSale = MassText.Text("SummaryBuySkinSale");
			textBuySkinSale = textBuySkinSale.Replace("$SalePercent$", strBuySale);

			buySkinSaleText_.text = textBuySkinSale;
			buySkinCostText_.text = MassUtils.CreateString(cost);
		}
		else if(button == 1)                 // show button rent
		{
			for(int i = 0; i < FIRST_SALE_AMOUNT; i++)
			{
				activeSkinId_ = rentAvailableSkinsList_[UnityEngine.Random.Range(0, rentAvailableSkinsList_.Count)];

				if(activeSkinId_ != previousActiveSkinId_)
				{
					break;
				}
			}


			GameCubeSkinConfig.CubeSkin skin = cubeSkinConfig.skins[activeSkinId_];
			GameSoundManager.Instance.PreloadSkinSounds(skin.id_);

			MassUtils.SetActive(rentOrBuySkinButton_, true);
			MassUtils.SetActive(rentSkinButton_, true);
			MassUtils.SetActive(buySkinButton_, false);
		}
		else
		{
			MassUtils.SetActive(rentOrBuySkinButton_, false);
		}

		// Both counters advance on every call, even when no offer button is shown.
		counterWithoutSale_++;
		counterSummary_++;
		previousActiveSkinId_ = activeSkinId_;

		AddCubeSkinPrefab();
	}


	/// <summary>
	/// Integer math truncates: value 250 at 15% gives 250*85/100 = 21250/100 = 212. Non-BUY skins
	/// and values of 0 or less cost 0.
	/// </summary>
	int GetSkinCostAfterSale(GameCubeSkinConfig.CubeSkin _cubeSkin, int _saleAmount)
	{
		if(_cubeSkin.value_ <= 0)
		{
			return 0;
		}

		if(_cubeSkin.costType_ == GameCubeSkinConfig.SkinCostType.BUY)
		{
			int cost = (_cubeSkin.value_ * (100 - _saleAmount)) / 100;
			if(cost < 0)
			{
				cost = 0;
			}
			return cost;
		}

		return 0;
	}


	void PurchaseActiveSkin()
	{
		GameCubeSkinConfig cubeSkinConfig = MenuFlow.Instance.gameRace_.gameCube_.gameCubeSkinConfig_;

		if(activeSkinId_ < 0)
		{
			return;
		}

	  	GameCubeSkinConfig.CubeSkin skin = cubeSkinConfig.skins[activeSkinId_];

		switch(skin.costType_)
		{

		case GameCubeSkinConfig.SkinCostType.FREE:
			break;



		case GameCubeSkinConfig.SkinCostType.BUY:
			int coins = GameSave.GetCoins();
			// The price uses the saleAmount_ chosen for the current offer, matching the cost text
			// shown on the button.
			int price = GetSkinCostAfterSale(skin, saleAmount_);

			// A zero price applies nothing, and too few coins also leave the skin unchanged.
			if(price > 0)
			{
				if(coins < price)
				{
					break;
				}

				counterWithoutSale_ = 0;

				// useAmount_ of -1 marks the skin as owned, which also keeps it out of the offer
				// lists, since those need 0.
				skin.useAmount_ = -1;
				GameSave.SetSkinUseNumber(skin.id_, skin.useAmount_);
				GameSave.RemoveCoins(price);


				int lastSkinId = MenuFlow.Instance.mainMenu_.GetCurrentActiveSkinId();
				MenuFlow.Instance.mainMenu_.SetCurrentActiveSkinId(skin.id_);
				GameSave.SetActiveSkinId(skin.id_);
				MenuFlow.Instance.mainMenu_.StartWithUnlock(lastSkinId, skin.id_);
			}
			break;


		case GameCubeSkinConfig.SkinCostType.RENT_IN_MENU:
		case GameCubeSkinConfig.SkinCostType.RENT_IN_SUMMARY:
		case GameCubeSkinConfig.SkinCostType.RENT:
			int useAmount = skin.value_;

			// Owned skins, at -1, are skipped; otherwise the rent adds value_ uses to the saved
			// count and makes the skin active.
			if(skin.useAmount_ >= 0)
			{
				skin.useAmount_ += useAmount;


				int lastSkinId = MenuFlow.Instance.mainMenu_.GetCurrentActiveSkinId();
				GameSave.SetSkinUseNumber(skin.id_, skin.useAmount_);
				MenuFlow.Instance.mainMenu_.SetCurrentActiveSkinId(skin.id_);
				GameSave.SetActiveSkinId(skin.id_);
				MenuFlow.Instance.mainMenu_.StartWithUnlock(lastSkinId, skin.id_);
			}
			break;
		}
	}
}
}
