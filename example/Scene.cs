using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using CubeTube;
using SolvaVo.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the engine and the scene file would do: builds the game's objects inactive, sets their inspector
/// values (skins, tube patterns, prefabs as blank placeholder objects), activates them and runs frames.
/// The tests build this same scene.
/// </summary>
public class Scene
{
	/// <summary>
	/// Length of one frame at 60 per second; Wait turns seconds into a frame count with it, so 0.5
	/// seconds becomes 30 frames.
	/// </summary>
	public const float FRAME_TIME = 1f / 60f;

	/// <summary>
	/// Root of everything built here; Click and State search only its children, so anything outside
	/// it cannot be clicked or reported.
	/// </summary>
	public GameObject root_;
	public MenuFlow menuFlow_;
	public MainMenu mainMenu_;
	public SummaryMenu summaryMenu_;
	public DeveloperModeMenu developerModeMenu_;
	public PopupMenu popupMenu_;
	public GameCube gameCube_;
	public GameTerrain gameTerrain_;
	public GameOptimization gameOptimization_;
	/// <summary>
	/// Parent of every placeholder prefab; it is itself inactive, so the prefabs stay inactive even
	/// after root_ is switched on.
	/// </summary>
	Transform prefabs_;

	/// <summary>
	/// Builds the scene; _setUp runs on it before it is activated (a test may turn the developer mode on).
	/// </summary>
	public static Scene Build(Action<Scene> _setUp = null)
	{
		// Create runs with root_ still inactive, so none of the new components are active yet.
		Scene scene = new Scene();
		scene.Create();
		// A null _setUp skips straight to activation.
		if (_setUp != null)
		{
			// The callback sees the fully wired but inactive scene, so anything it changes is in
			// place before the components start.
			_setUp(scene);
		}
		// The root is switched on only after set-up, so components start with the set-up values.
		scene.root_.SetActive(true);
		// One frame runs so the scene has already been updated once when Build returns.
		scene.Frame();
		return scene;
	}

	void Create()
	{
		root_ = new GameObject("Scene");
		// The root is deactivated before any child is made, so every object created below starts
		// inactive in the hierarchy.
		root_.SetActive(false);
		prefabs_ = Make("Prefabs", root_.transform).transform;
		// This second deactivation keeps the prefabs inactive after Build activates the root.
		prefabs_.gameObject.SetActive(false);

		menuFlow_ = Make("MenuFlow", root_.transform).AddComponent<MenuFlow>();
		Make("GameSoundManager", root_.transform).AddComponent<GameSoundManager>();
		Make("MassWebViewExample", root_.transform).AddComponent<MassWebViewExample>();

		// The race: swipe controller, cube, tube, camera, trail.
		GameObject race = Make("GameRace", root_.transform);
		// This single swipe controller is shared: the cube gets it here and the main menu gets it
		// in CreateMenus.
		PageSwipeController swipeController = race.AddComponent<PageSwipeController>();
		GameRace gameRace = race.AddComponent<GameRace>();
		gameCube_ = Make("GameCube", race.transform).AddComponent<GameCube>();
		gameTerrain_ = Make("GameTerrain", race.transform).AddComponent<GameTerrain>();
		// The Camera is passed to the constructor, so it exists on the object before GameCamera is
		// added.
		GameCamera gameCamera = Make("GameCamera", race.transform, typeof(Camera)).AddComponent<GameCamera>();
		RealTrailRenderer trail = Make("Trail", race.transform).AddComponent<RealTrailRenderer>();
		gameRace.gameCube_ = gameCube_;
		gameRace.gameTerrain_ = gameTerrain_;

		gameCube_.gameCamera_ = gameCamera;
		gameCube_.swipeController_ = swipeController;
		gameCube_.gameTerrain_ = gameTerrain_;
		gameCube_.realTrailRenderer_ = trail;
		gameCube_.radius_ = 1f;
		// The skin config lives on the cube's own object and is built from placeholder prefabs.
		gameCube_.gameCubeSkinConfig_ = CreateSkins(gameCube_.gameObject);

		gameTerrain_.terrainBackground_ = Make("TerrainBackground", race.transform).transform;
		gameTerrain_.tubeAngleMin_ = 2f;
		gameTerrain_.tubeAngleMax_ = 6f;
		gameTerrain_.tubeAngleStep_ = 1f;
		gameTerrain_.tubeAngleLength_ = 8;

		gameCamera.target_ = gameCube_;
		gameCamera.gameTerrain_ = gameTerrain_;
		gameCamera.cameraDistance_ = 10f;
		gameCamera.cameraAngleX_ = 10f;
		gameCamera.cameraPositionX_ = 2f;
		gameCamera.menuCameraPosition_ = new Vector3(0f, -1f, -12f);
		gameCamera.menuCameraRotationAngles_ = new Vector3(10f, 0f, 0f);

		trail.target_ = gameCube_.transform;
		// The trail gets a fresh material of its own.
		trail.config_ = new RealTrailRenderer.RealTrailRendererConfig { material_ = new Material { name = "Trail" } };
		// Each slot of the config's existing colors array is set to white; the array's length
		// comes from the config itself.
		for (int i = 0; i < trail.config_.colors.Length; i++)
		{
			trail.config_.colors[i] = Color.white;
		}

		// GameOptimization is created before the terrain configs, because CreateTerrainConfig
		// parents each config under it.
		gameOptimization_ = Make("GameOptimization", root_.transform).AddComponent<GameOptimization>();
		// An optimize level changes the tiles' prefabs, not the tube's patterns.
		string[][] patterns = new string[][]
		{
			new string[] { "################", "cccccccccccccccc", "################" },
			new string[] { "################", "################", "################", "################" },
			new string[] { "################", "..##..##..##..##", "################", "##XX##XX##XX##XX", "################" },
		};
		// GameOptimization indexes this array by the saved optimize level, so entry i is level i.
		// Both levels share the same patterns and differ in collectable type and first collectable
		// distance (0 versus 10).
		gameOptimization_.gameTerrainConfigs_ = new GameTerrainConfig[]
		{
			CreateTerrainConfig(0, GameTerrainConfig.CollectableType.ALL, 0, patterns),
			CreateTerrainConfig(1, GameTerrainConfig.CollectableType.FIRST_RING, 10, patterns),
		};

		// The menus come last because they read the cube's skin list and the race's swipe
		// controller.
		CreateMenus(gameRace);
	}

	/// <summary>
	/// Builds five skins, one for each cost type in order, with each id equal to its index in
	/// skins.
	/// </summary>
	GameCubeSkinConfig CreateSkins(GameObject _cube)
	{
		GameCubeSkinConfig config = _cube.AddComponent<GameCubeSkinConfig>();
		GameCubeSkinConfig.SkinCostType[] costTypes =
		{
			GameCubeSkinConfig.SkinCostType.FREE,
			GameCubeSkinConfig.SkinCostType.BUY,
			GameCubeSkinConfig.SkinCostType.RENT_IN_MENU,
			GameCubeSkinConfig.SkinCostType.RENT_IN_SUMMARY,
			GameCubeSkinConfig.SkinCostType.RENT,
		};
		// These run parallel to costTypes. They give a price of 50 coins for the BUY skin, and 3,
		// 2 and 5 runs for the three RENT kinds.
		int[] values = { 0, 50, 3, 2, 5 };
		config.skins = new GameCubeSkinConfig.CubeSkin[costTypes.Length];
		for (int i = 0; i < costTypes.Length; i++)
		{
			// Every skin prefab has an Animator, so SetMenuSkinObject sets an idle animation hash
			// for each carousel copy.
			GameObject skin = Prefab("Skin" + i, typeof(Animator), typeof(MeshRenderer));
			GameCubeSkin gameCubeSkin = skin.AddComponent<GameCubeSkin>();
			gameCubeSkin.quadPosition_ = Make("Quad", skin.transform).transform;
			gameCubeSkin.particleSystem_ = Make("Particles", skin.transform).AddComponent<ParticleSystem>();
			config.skins[i] = new GameCubeSkinConfig.CubeSkin { id_ = i, costType_ = costTypes[i], value_ = values[i], prefab_ = skin, material_ = new Material { name = "Skin" + i } };
		}
		// The unknown box has an Animator but no GameCubeSkin, so a carousel entry showing it gets
		// a null gameCubeSkinScript_.
		config.unknownSkinPrefab_ = Prefab("UnknownSkin", typeof(Animator));
		config.menuBottomPrefab_ = Prefab("MenuBottom");
		config.deathHitPrefab_ = DeathPrefab("DeathHit", 1f);
		config.deathFallPrefab_ = DeathPrefab("DeathFall", 1f);
		// The unlock particles are built like a death prefab because SetMenuSkins reads a
		// GameCubeDeath component from them.
		config.unlockParticlesPrefab_ = DeathPrefab("UnlockParticles", 1f);
		return config;
	}

	/// <summary>
	/// Builds a prefab with one MeshRenderer and lists that renderer in renderers_, so
	/// GameCubeDeath.SetMaterial recolours exactly that one.
	/// </summary>
	GameObject DeathPrefab(string _name, float _time)
	{
		GameObject death = Prefab(_name, typeof(MeshRenderer));
		GameCubeDeath gameCubeDeath = death.AddComponent<GameCubeDeath>();
		gameCubeDeath.deathAnimationTime_ = _time;
		gameCubeDeath.particleSystem_ = death.AddComponent<ParticleSystem>();
		gameCubeDeath.renderers_ = new MeshRenderer[] { death.GetComponent<MeshRenderer>() };
		return death;
	}

	GameTerrainConfig CreateTerrainConfig(int _level, GameTerrainConfig.CollectableType _collectableType, int _firstCollectableDistance, string[][] _types)
	{
		string name = "Level" + _level;
		// The config is named after the level and parented under gameOptimization_, which must
		// already exist.
		GameTerrainConfig config = Make(name, gameOptimization_.transform).AddComponent<GameTerrainConfig>();
		config.collectableType_ = _collectableType;
		config.firstCollectableDistance_ = _firstCollectableDistance;
		// The distance to the next collectable is the same, 30, for every level.
		config.nextCollectableDistance_ = 30;
		config.terrainTypes_ = new GameTerrainConfig.TerrainType[_types.Length];
		for (int i = 0; i < _types.Length; i++)
		{
			// hasCollectables_ is true when any line of the pattern contains a 'c'; with the
			// patterns in Create, only the first pattern qualifies.
			config.terrainTypes_[i] = new GameTerrainConfig.TerrainType { lines_ = _types[i], hasCollectables_ = string.Join("", _types[i]).Contains("c") };
		}
		// Ids are 3 × level plus 0, 1 or 2, so each level's three tiles get distinct ids: level 0
		// gets 0, 1, 2 and level 1 gets 3, 4, 5.
		config.rockPrefab_ = TilePrefab(name + "Rock", GameTerrainElement.ElementType.ROCK, 3 * _level);
		config.holePrefab_ = TilePrefab(name + "Hole", GameTerrainElement.ElementType.EMPTY, 3 * _level + 1);
		config.enemyPrefab_ = TilePrefab(name + "Enemy", GameTerrainElement.ElementType.ENEMY, 3 * _level + 2);

		// Each call makes its own CollectEffect and Coin prefabs, so every level has a separate
		// pair under prefabs_ with the same names.
		GameObject collect = Prefab("CollectEffect");
		GameCubeCollect gameCubeCollect = collect.AddComponent<GameCubeCollect>();
		gameCubeCollect.deathAnimationTime_ = 0.5f;
		gameCubeCollect.particleSystem_ = collect.AddComponent<ParticleSystem>();

		GameObject coin = Prefab("Coin");
		GameCollectable collectable = coin.AddComponent<GameCollectable>();
		collectable.type_ = GameCollectable.Type.COINS;
		collectable.amount_ = 1;
		collectable.radius_ = 0.5f;
		collectable.position_ = new Vector3(0.5f, 1f, 0.5f);
		// The coin's collect prefab is the effect made just above for the same level.
		collectable.collectPrefab_ = collect;
		collectable.rotateCubeAround_ = coin.AddComponent<RotateCubeAround>();
		config.collectablePrefab_ = coin;
		return config;
	}

	GameObject TilePrefab(string _name, GameTerrainElement.ElementType _type, int _id)
	{
		GameObject tile = Prefab(_name, typeof(MeshRenderer));
		GameTerrainElement element = tile.AddComponent<GameTerrainElement>();
		element.elementType_ = _type;
		element.id_ = _id;
		return tile;
	}

	/// <summary>
	/// Every menu is made under one canvas object and starts inactive through Menu&lt;T&gt;.
	/// MenuFlow is given the menu references only after all of them are built.
	/// </summary>
	void CreateMenus(GameRace _gameRace)
	{
		Transform canvas = Make("Canvas", root_.transform).transform;
		menuFlow_.gameRace_ = _gameRace;
		menuFlow_.menuCamera_ = Make("MenuCamera", root_.transform).AddComponent<Camera>();
		menuFlow_.summaryCamera_ = Make("SummaryCamera", root_.transform).AddComponent<Camera>();

		mainMenu_ = Menu<MainMenu>("MainMenu", canvas);
		mainMenu_.canvasGroup_ = mainMenu_.gameObject.AddComponent<CanvasGroup>();
		// This is the same controller that Create gave the cube.
		mainMenu_.swipeController_ = _gameRace.GetComponent<PageSwipeController>();
		mainMenu_.cubeSkinConfig_ = new List<MainMenu.MenuCubeSkinConfig>();
		// Adds one menu entry for each skin id from 0 to 4, so CreateActiveCubeSkinConfig keeps
		// all of them.
		for (int i = 0; i < gameCube_.gameCubeSkinConfig_.skins.Length; i++)
		{
			mainMenu_.cubeSkinConfig_.Add(new MainMenu.MenuCubeSkinConfig { skinId_ = i });
		}
		mainMenu_.startGameButton_ = Button("StartGameButton", mainMenu_.transform, "Tap to start");
		mainMenu_.rentSkinButton_ = Button("RentSkinButton", mainMenu_.transform, "Watch an ad to rent");
		mainMenu_.buySkinForCoinsButton_ = Button("BuySkinForCoinsButton", mainMenu_.transform, "");
		// The button object has no Text of its own, so the first Text among its children, inactive
		// included, is the "Text" label that Button made.
		mainMenu_.buySkinForCoinsButtonText_ = mainMenu_.buySkinForCoinsButton_.GetComponentsInChildren<Text>(true)[0];
		// This is a plain text, not a button, so State lists it as text whenever it is non-empty.
		mainMenu_.buySkinForIapButtonText_ = Make("BuySkinForIapText", mainMenu_.transform).AddComponent<Text>();
		// This field takes the Button component itself, unlike the other button fields, which hold
		// GameObjects.
		mainMenu_.adFreeButton_ = Button("AdFreeButton", mainMenu_.transform, "Ad free").GetComponent<Button>();
		GameObject soundButton = Button("SoundOnOffButton", mainMenu_.transform, "Sound");
		mainMenu_.soundOnImage_ = Make("SoundOnImage", soundButton.transform);
		mainMenu_.soundOffImage_ = Make("SoundOffImage", soundButton.transform);
		// No field holds these three buttons; they appear only in State's button list.
		Button("ShowGameCenterButton", mainMenu_.transform, "Leaderboard");
		Button("RateUsButton", mainMenu_.transform, "Rate us");
		Button("RestorePurchasesButton", mainMenu_.transform, "Restore purchases");

		summaryMenu_ = Menu<SummaryMenu>("SummaryMenu", canvas);
		summaryMenu_.scoreText_ = Label("ScoreText", summaryMenu_.transform);
		summaryMenu_.bestScoreText_ = Label("BestScoreText", summaryMenu_.transform);
		summaryMenu_.newBestScore_ = Label("NewBestScore", summaryMenu_.transform, "New best!").gameObject;
		// This is an empty container with a RectTransform; the rent and buy buttons sit under it,
		// and PosInUiSpace targets it.
		summaryMenu_.rentOrBuySkinButton_ = Make("RentOrBuySkinButton", summaryMenu_.transform, typeof(RectTransform));
		summaryMenu_.rentSkinButton_ = Button("RentSkinButton", summaryMenu_.rentOrBuySkinButton_.transform, "Watch an ad to rent this skin");
		summaryMenu_.buySkinButton_ = Button("BuySkinButton", summaryMenu_.rentOrBuySkinButton_.transform, "Buy");
		summaryMenu_.buySkinSaleText_ = Label("BuySkinSaleText", summaryMenu_.buySkinButton_.transform);
		summaryMenu_.buySkinCostText_ = Label("BuySkinCostText", summaryMenu_.buySkinButton_.transform);
		// ShowSummaryMenuSkin spawns the offered skin under this transform.
		summaryMenu_.rentSkinPositionInMenu_ = Make("RentSkinPosition", summaryMenu_.transform).transform;
		summaryMenu_.positionSkinScript_ = summaryMenu_.rentSkinPositionInMenu_.gameObject.AddComponent<PosInUiSpace>();
		summaryMenu_.positionSkinScript_.target_ = summaryMenu_.rentOrBuySkinButton_.transform;
		Button("ShareButton", summaryMenu_.transform, "Share");
		Button("HomeButton", summaryMenu_.transform, "Home");
		// MenuFlow owns this label, but it is placed under the summary menu, so it is shown and
		// hidden with that menu.
		menuFlow_.summaryText_ = Label("SummaryText", summaryMenu_.transform);

		menuFlow_.fadeMenu_ = Menu<FadeMenu>("FadeMenu", canvas);
		menuFlow_.fadeMenu_.canvasGroup_ = menuFlow_.fadeMenu_.gameObject.AddComponent<CanvasGroup>();
		menuFlow_.gameHud_ = Menu<GameHud>("GameHud", canvas);
		menuFlow_.gameHud_.canvasGroup_ = menuFlow_.gameHud_.gameObject.AddComponent<CanvasGroup>();

		developerModeMenu_ = Menu<DeveloperModeMenu>("DeveloperModeMenu", canvas);
		developerModeMenu_.developerMenu_ = Make("DeveloperMenu", developerModeMenu_.transform);
		developerModeMenu_.godModeText_ = Label("GodModeText", developerModeMenu_.developerMenu_.transform);
		// This button sits directly under the canvas rather than under the developer menu, so it
		// does not depend on that menu being active.
		developerModeMenu_.inGameMenuButton_ = Button("InGameMenuButton", canvas, "Developer");

		popupMenu_ = Menu<PopupMenu>("PopupMenu", canvas);
		popupMenu_.canvasGroup_ = popupMenu_.gameObject.AddComponent<CanvasGroup>();
		popupMenu_.titleText_ = Label("Title", popupMenu_.transform);
		popupMenu_.descriptionText_ = Label("Description", popupMenu_.transform);
		popupMenu_.button1_ = Button("Button1", popupMenu_.transform, "");
		// As with the coin button, the first child Text is the label made by Button.
		popupMenu_.button1Text_ = popupMenu_.button1_.GetComponentsInChildren<Text>(true)[0];
		popupMenu_.button2_ = Button("Button2", popupMenu_.transform, "");
		popupMenu_.button2Text_ = popupMenu_.button2_.GetComponentsInChildren<Text>(true)[0];

		// MenuFlow gets its references last, once every menu and its children exist.
		menuFlow_.mainMenu_ = mainMenu_;
		menuFlow_.summaryMenu_ = summaryMenu_;
		menuFlow_.developerModeMenu_ = developerModeMenu_;
		menuFlow_.popupMenu_ = popupMenu_;
	}

	static GameObject Make(string _name, Transform _parent, params Type[] _components)
	{
		// The GameObject constructor adds the listed component types before the object is
		// parented.
		GameObject gameObject = new GameObject(_name, _components);
		gameObject.transform.SetParent(_parent);
		return gameObject;
	}

	/// <summary>
	/// A blank placeholder prefab, kept under the inactive prefab root.
	/// </summary>
	GameObject Prefab(string _name, params Type[] _components)
	{
		// Prefabs share prefabs_ as parent and so stay inactive; only copies spawned from them are
		// used in play.
		return Make(_name, prefabs_, _components);
	}

	static T Menu<T>(string _name, Transform _canvas) where T : Component
	{
		// The RectTransform is given at construction, so the menu has one before its component is
		// added.
		GameObject menu = Make(_name, _canvas, typeof(RectTransform));
		// The object is deactivated before T is added, so each menu starts hidden.
		menu.SetActive(false);
		return menu.AddComponent<T>();
	}

	static Text Label(string _name, Transform _parent, string _text = "")
	{
		// Labels start empty unless given text; State skips empty ones.
		Text text = Make(_name, _parent, typeof(RectTransform)).AddComponent<Text>();
		text.text = _text;
		return text;
	}

	static GameObject Button(string _name, Transform _parent, string _text)
	{
		// The Button component sits on the object and its label on a child named "Text". State
		// relies on that shape to filter out button labels and to read each button's caption.
		GameObject button = Make(_name, _parent, typeof(RectTransform), typeof(Button));
		Label("Text", button.transform, _text);
		return button;
	}

	//*******************************************************************************************
	// The engine's and the player's part.

	public void Frame()
	{
		EngineHost.RunFrame(FRAME_TIME);
	}

	public void Wait(float _seconds)
	{
		// Rounds to the nearest whole frame and stops early once a quit is requested. For example,
		// 0.5 s runs 30 frames, 0.008 s rounds to 0 frames, and a negative time runs none.
		for (int i = (int)Math.Round(_seconds / FRAME_TIME); i > 0 && !EngineHost.QuitRequested; i--)
		{
			Frame();
		}
	}

	static Touch TouchAt(Vector2 _position, TouchPhase _phase)
	{
		// All simulated input uses finger 0.
		return new Touch { fingerId = 0, position = _position, phase = _phase };
	}

	public void Tap(float _x, float _y)
	{
		// A tap takes two frames, one with the touch beginning and one with it ending at the same
		// point.
		EngineHost.SetTouches(TouchAt(new Vector2(_x, _y), TouchPhase.Began));
		Frame();
		EngineHost.SetTouches(TouchAt(new Vector2(_x, _y), TouchPhase.Ended));
		Frame();
	}

	/// <summary>
	/// A finger down at the first point, moved to the second over six frames, then lifted.
	/// </summary>
	public void Swipe(float _x1, float _y1, float _x2, float _y2)
	{
		// Vector3 is used for Lerp; the conversion to the Touch's Vector2 position drops z.
		Vector3 from = new Vector3(_x1, _y1, 0f);
		Vector3 to = new Vector3(_x2, _y2, 0f);
		EngineHost.SetTouches(TouchAt(from, TouchPhase.Began));
		Frame();
		// Moves in sixths, so a swipe from x = 0 to x = 60 reports 10, 20 … 60. The last Moved
		// touch is already at the end point, and the whole swipe takes 8 frames.
		for (int i = 1; i <= 6; i++)
		{
			EngineHost.SetTouches(TouchAt(Vector3.Lerp(from, to, i / 6f), TouchPhase.Moved));
			Frame();
		}
		EngineHost.SetTouches(TouchAt(to, TouchPhase.Ended));
		Frame();
	}

	/// <summary>
	/// A UI button: calls that public method of the scene's component on screen, as a Button's OnClick would.
	/// </summary>
	public string Click(string _target, params object[] _arguments)
	{
		// The target is "Component.Method"; with no dot, parts[1] throws IndexOutOfRangeException,
		// which the command loop reports.
		string[] parts = _target.Split('.');
		// Only active components are returned, which is what makes "not on screen" true; the first
		// component whose type name matches is used.
		foreach (MonoBehaviour component in root_.GetComponentsInChildren<MonoBehaviour>())
		{
			if (component.GetType().Name == parts[0])
			{
				MethodInfo method = component.GetType().GetMethod(parts[1], BindingFlags.Instance | BindingFlags.Public);
				if (method == null)
				{
					return "? no button " + _target + "\n";
				}
				method.Invoke(component, _arguments);
				// One frame follows the call so its effects are processed before the next command.
				Frame();
				return string.Empty;
			}
		}
		return "? " + parts[0] + " is not on screen\n";
	}

	public void Back()
	{
		EngineHost.PressKey(KeyCode.Escape);
		Frame();
	}

	public void Dialog(bool _ok)
	{
		// Answers the pending native alert through the MassPack singleton, then advances a frame.
		Singleton<MassPack>.Instance.PressNativeAlertDialogButton(_ok);
		Frame();
	}

	public void Focus()
	{
		// Focus is lost and regained before a single frame, as when the app goes to the background
		// and comes back.
		EngineHost.SendApplicationFocus(false);
		EngineHost.SendApplicationFocus(true);
		Frame();
	}

	public string CubeState()
	{
		// Reads the cube's private state_ field through reflection and prints its ToString.
		return typeof(GameCube).GetField("state_", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gameCube_).ToString();
	}

	/// <summary>
	/// The menus on screen, coins, best score, the cube, the selected skin, the visible texts and buttons, the popup.
	/// </summary>
	public string State()
	{
		StringBuilder state = new StringBuilder();
		// Menu names are printed in the order of MenuFlow's on-screen list.
		List<string> menus = menuFlow_.menusOnScreen_.ConvertAll(_menu => _menu.name);
		state.AppendLine("menus: " + string.Join(", ", menus));
		state.AppendLine("coins: " + GameSave.GetCoins() + "  best score: " + GameSave.GetBestScore() + "  sound: " + (GameSave.IsSoundOn() ? "on" : "off") + "  ad free: " + GameSave.IsAdFree());
		state.AppendLine("cube: " + CubeState() + (GameCube.IsGamePaused() ? " (paused)" : "") + "  distance: " + gameCube_.distance_.ToString("F1", CultureInfo.InvariantCulture) + "  ring: " + gameCube_.ringPosition_ + "  angle: " + gameCube_.positionInRing_.x.ToString("F0", CultureInfo.InvariantCulture));
		int skinId = mainMenu_.GetCurrentActiveSkinId();
		// GetSkinNumber gives -1 for an id it does not know, such as -1 when no skin has been
		// chosen, and Math.Max then falls back to skin 0.
		GameCubeSkinConfig.CubeSkin skin = gameCube_.gameCubeSkinConfig_.skins[Math.Max(gameCube_.gameCubeSkinConfig_.GetSkinNumber(skinId), 0)];
		state.AppendLine("selected skin: " + skinId + " (" + skin.costType_ + ", value " + skin.value_ + ", uses " + skin.useAmount_ + ")");
		foreach (Text text in root_.GetComponentsInChildren<Text>())
		{
			// Texts on a button, or on a button's child, are skipped because the button loop below
			// prints them as labels.
			if (text.text.Length > 0 && text.GetComponent<Button>() == null && text.transform.parent.GetComponent<Button>() == null)
			{
				state.AppendLine("text " + text.name + ": " + text.text);
			}
		}
		foreach (Button button in root_.GetComponentsInChildren<Button>())
		{
			// Joins every child label of the button, so the sound button shows as [Sound].
			string label = string.Join(" ", Array.ConvertAll(button.GetComponentsInChildren<Text>(), _text => _text.text)).Trim();
			state.AppendLine("button " + button.name + (label.Length > 0 ? " [" + label + "]" : "") + (button.interactable ? "" : " (disabled)"));
		}
		// activeSelf checks only the popup's own flag, not its parents.
		if (popupMenu_.gameObject.activeSelf)
		{
			state.AppendLine("popup: " + popupMenu_.titleText_.text + " - " + popupMenu_.descriptionText_.text);
		}
		return state.ToString();
	}

	/// <summary>
	/// One command of the start's input; returns what it prints besides the game's log.
	/// </summary>
	public string Command(string _line)
	{
		// Repeated spaces collapse. The command loop has already skipped blank lines, so words[0]
		// always exists.
		string[] words = _line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (words[0])
		{
			case "tap":
				// Missing words throw IndexOutOfRangeException and bad numbers throw
				// FormatException; the command loop catches and prints both.
				Tap(Program.Number(words[1]), Program.Number(words[2]));
				break;
			case "swipe":
				Swipe(Program.Number(words[1]), Program.Number(words[2]), Program.Number(words[3]), Program.Number(words[4]));
				break;
			case "wait":
				Wait(Program.Number(words[1]));
				break;
			case "click":
				// A third word is parsed as an int and passed as the method's only argument, as in
				// "click MainMenu.Method 2".
				return words.Length > 2 ? Click(words[1], int.Parse(words[2], CultureInfo.InvariantCulture)) : Click(words[1]);
			case "back":
				Back();
				break;
			case "dialog":
				// Any word other than "ok" answers cancel.
				Dialog(words[1] == "ok");
				break;
			case "focus":
				Focus();
				break;
			case "state":
				return State();
			default:
				// Unknown commands return a usage line instead of throwing.
				return "? commands: tap X Y, swipe X1 Y1 X2 Y2, wait SECONDS, click Component.Method [int], back, dialog ok|cancel, focus, state\n";
		}
		return string.Empty;
	}
}
