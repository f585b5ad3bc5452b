// The scenes the game loads, built in code as Unity's scene loader would build them from the scene files:
// `Boot` (the persistent objects), `MainMenus` and `Gameplay`. Each builder sets the serialized fields the jobs
// need; every reference it leaves unset gets a blank placeholder (Placeholders.Fill).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using static Placeholders;

/// <summary>
/// Builds each scene as a tree of GameObjects whose components are wired by chained Set calls. Each
/// Set names a serialized field and returns the same component, so calls can follow one another.
/// Register hands Host one builder per scene, each wrapped in Build. Build notes the objects
/// already in the scene, runs the builder, then passes only the objects it created to Fill. Within
/// a builder, an object is made before any field that points at it, and links running both ways are
/// closed afterwards with a second Set.
/// </summary>
public static class Scenes
{
	/// <summary>Base URL of the scores service, set on ScoresBackEnd when Boot is built.</summary>
	public static string ScoresUrl = "http://127.0.0.1:1";

	/// <summary>Registers the three scene builders and the Resources prefabs (again after a Host.Reset).</summary>
	public static void Register()
	{
		// Both resets come before any registration. The lambdas below only run when Host loads
		// their scene.
		Placeholders.Reset();
		Prefabs.Forget();
		// Because the builder runs at load time, Boot reads ScoresUrl and Resources when the scene
		// is built, not when Register is called.
		Host.RegisterScene("Boot", () => Build(Boot));
		Host.RegisterScene("MainMenus", () => Build(MainMenus));
		Host.RegisterScene("Gameplay", () => Build(Gameplay));
		Prefabs.RegisterResources();
		// An empty path with the GameObject type loads every GameObject under Resources. Each
		// comes back typed as Object and is cast so Fill gets a GameObject array.
		Fill(Array.ConvertAll(Resources.LoadAll("", typeof(GameObject)), o => (GameObject)o));
	}

	static void Build(Action build)
	{
		// The snapshot compares by identity through ReferenceEqualityComparer, not through any
		// Equals the objects override. Only objects the builder itself adds count as new, so ones
		// already in the scene, such as Boot's persistent objects, are not filled a second time.
		var kept = new HashSet<object>(Host.SceneObjects, ReferenceEqualityComparer.Instance);
		build();
		Fill(Host.SceneObjects.FindAll(g => !kept.Contains(g)));
	}

	// ---------- helpers ----------

	static GameObject UI(string name, Transform parent, bool active = true, params Type[] components)
	{
		// The RectTransform goes on before the listed components, so a Text or Image added next
		// finds one already there.
		var g = Obj(name, parent);
		g.AddComponent<RectTransform>();
		foreach (var t in components) g.AddComponent(t);
		// Deactivation comes last, once every component is on. The object and all its children
		// stay hidden until game code turns it on.
		if (!active) g.SetActive(false);
		return g;
	}

	static Text Txt(string name, Transform parent, string text = "")
	{
		// Text is the only component the UI call adds, so GetComponent returns the new one.
		var t = UI(name, parent, true, typeof(Text)).GetComponent<Text>();
		t.text = text;
		return t;
	}

	static Image Img(string name, Transform parent) { return UI(name, parent, true, typeof(Image)).GetComponent<Image>(); }
	/// <summary>
	/// Btn adds an Image next to the Button so the button has a graphic on the same object.
	/// </summary>
	static Button Btn(string name, Transform parent) { return UI(name, parent, true, typeof(Image), typeof(Button)).GetComponent<Button>(); }
	static Animation Anim(string name, Transform parent, bool active = true) { return UI(name, parent, active, typeof(Animation)).GetComponent<Animation>(); }
	static T Add<T>(GameObject g) where T : Component { return g.AddComponent<T>(); }

	/// <summary>
	/// The sample count is seconds times 44100, truncated to an int. For example, 32 seconds gives
	/// 1,411,200 samples per channel, in 2 channels at 44100 Hz, not streamed.
	/// </summary>
	static AudioClip Clip(string name, float seconds) { return AudioClip.Create(name, (int)(44100 * seconds), 2, 44100, false); }

	static MissionsList Missions(string name, Transform parent, bool active = true)
	{
		// Each mission list gets three Text rows, Mission1 to Mission3 in that order, plus a
		// multiplier text, all children of the list object.
		var g = UI(name, parent, active);
		return Add<MissionsList>(g)
			.Set("missionTexts", new[] { Txt("Mission1", g.transform), Txt("Mission2", g.transform), Txt("Mission3", g.transform) })
			.Set("multiplierText", Txt("Multiplier", g.transform));
	}

	static HighScoresList Scores(string name, Transform parent)
	{
		var g = UI(name, parent);
		// The single PlayerEntry row is given both as playerEntry and as highScoreEntryPrefab, so
		// the two fields hold one object.
		var row = UI("PlayerEntry", g.transform);
		var entry = Add<HighScoreEntry>(row);
		entry.m_place = Txt("Place", row.transform);
		entry.m_profilePic = Obj("Picture", row.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		entry.m_name = Txt("Name", row.transform);
		entry.m_highScore = Txt("HighScore", row.transform);
		var invite = UI("InviteFriend", g.transform);
		return Add<HighScoresList>(g).Set("playerEntry", entry).Set("inviteFriend", invite).Set("highScoreEntryPrefab", row);
	}

	static CurrencyUI Currency(Transform parent)
	{
		// The Animation sits on the Currency object itself. The coin text, key text and coin
		// background are its children.
		var g = UI("Currency", parent, true, typeof(Animation));
		return Add<CurrencyUI>(g).Set("coins", Txt("CoinText", g.transform)).Set("keys", Txt("KeyText", g.transform)).Set("coinBG", Img("CoinBG", g.transform));
	}

	static void Audio2D()
	{
		// Audio2D stands at the scene root, and its AudioSource2D is handed the AudioSource on the
		// same object.
		var g = Obj("Audio2D", null, typeof(AudioSource));
		Add<AudioSource2D>(g).Set("audioSource", g.GetComponent<AudioSource>());
	}

	// ---------- Boot ----------

	/// <summary>The game's persistent objects; GameData's Start then loads MainMenus.</summary>
	static void Boot()
	{
		Obj("GameData", null, typeof(GameData));
		var music = Obj("MusicManager", null, typeof(AudioSource), typeof(AudioLowPassFilter));
		Add<MusicManager>(music)
			.Set("audioSource", music.GetComponent<AudioSource>())
			.Set("introLoop", new[] { Clip("IntroLoop", 32f) })
			.Set("introTransition", new[] { Clip("IntroTransition", 4f) })
			.Set("gameplayLoop", new[] { Clip("GameplayLoop", 64f) })
			.Set("outro", new[] { Clip("Outro", 8f) })
			.Set("lowPassFilter", music.GetComponent<AudioLowPassFilter>());
		// The clips last 32, 4, 64 and 8 seconds, each in a one-element array. The volume is set
		// on the same source MusicManager was given.
		music.GetComponent<AudioSource>().volume = 0.8f;
		Obj("MissionsManager", null, typeof(MissionsManager));
		Obj("AdController", null, typeof(AdController));
		Obj("FaceBookManager", null, typeof(FaceBookManager));
		Obj("Purchaser", null, typeof(Purchaser));
		// ScoresUrl is copied when Boot is built, so changing it later reaches no ScoresBackEnd
		// that already exists.
		Add<ScoresBackEnd>(Obj("ScoresBackEnd")).Set("serverUrl", ScoresUrl);
		Obj("WizTimer", null, typeof(WizTimer));
		// The table LoadedObject looks its items up in before Resources: "path/prefab name" to the prefab.
		var directory = new List<PrefabDirectory.PrefabDirectoryEntry>();
		// These two paths match the loadPaths the MainMenus carousels use, and the first is the
		// one GameController passes to LoadedObject.Create. An id is the path, a slash and the
		// prefab's name. Two prefabs with one name under a path give two entries with the same id.
		foreach (var path in new[] { "Prefabs/Characters", "Prefabs/Vehicles/Menu" })
			foreach (GameObject prefab in Resources.LoadAll(path, typeof(GameObject)))
				directory.Add(new PrefabDirectory.PrefabDirectoryEntry { prefabId = path + "/" + prefab.name, prefabObject = prefab });
		// Entries keep the order Resources.LoadAll returns, with all characters before all
		// vehicles.
		Add<PrefabDirectory>(Obj("PrefabDirectory")).Set("prefabDirectory", directory.ToArray());
	}

	// ---------- MainMenus ----------

	static void MainMenus()
	{
		Audio2D();
		var camera = Obj("MenuCamera", null, typeof(Camera), typeof(AudioListener));
		// The tag lets Camera.main find this camera.
		camera.tag = "MainCamera";
		var characterSpot = Obj("CharacterSpot").transform;
		// CharacterSpot at x -1.5, z 6 and VehicleSpot at x 2, z 8 put the two models side by
		// side, with the vehicle 2 units further along z. MenusManager receives both transforms.
		characterSpot.position = new Vector3(-1.5f, 0f, 6f);
		var vehicleSpot = Obj("VehicleSpot").transform;
		vehicleSpot.position = new Vector3(2f, 0f, 8f);

		var canvas = UI("MenuCanvas", null).transform;
		Currency(canvas);

		var intro = UI("IntroMenu", canvas);
		Btn("PlayButton", intro.transform);
		var fbLogin = UI("FacebookLogin", intro.transform, true, typeof(Button));
		var scores = Scores("FriendsScores", intro.transform);
		var cooler = UI("Cooler", intro.transform, true, typeof(Animator));
		Add<Cooler>(cooler)
			.Set("anim", cooler.GetComponent<Animator>())
			.Set("coinCountText", new[] { Obj("CoolerCoins", cooler.transform, typeof(TextMesh)).GetComponent<TextMesh>() })
			.Set("button", Btn("CoolerButton", cooler.transform))
			.Set("timerText", Txt("CoolerTimer", cooler.transform))
			.Set("lightBeams", UI("LightBeams", cooler.transform));
		Add<OpenURL>(UI("WebsiteLink", intro.transform, true, typeof(Button))).Set("url", "https://example.com/").Set("url_and", "https://example.com/");
		Add<OpenURL>(UI("FacebookPage", intro.transform, true, typeof(Button))).Set("url", "examplepage").Set("url_and", "examplepage").Set("isFacebook", true);

		var menu = UI("CharacterMenu", canvas, true, typeof(Animation), typeof(CanvasGroup));
		// Alpha 0 makes the character menu invisible while it stays active, unlike the menus
		// elsewhere that start inactive.
		menu.GetComponent<CanvasGroup>().alpha = 0f;
		var characterMenu = Add<CharacterMenu>(menu);
		// Carousel builds one scrolling list: a hidden submenu holding a ScrollRect, a Content
		// object carrying the DynamicLoader, and an inactive Entry prototype inside Content. The
		// loader gets that prototype as entryProto and the Resources folder as loadPath.
		DynamicLoader Carousel(string name, string path)
		{
			var sub = UI(name, menu.transform, false, typeof(Animation), typeof(ScrollRect));
			var content = UI("Content", sub.transform);
			// The prototype is inactive so it never shows as an entry itself. Its focus frame
			// starts inactive too, and obj and curEntry are set explicitly to null rather than
			// left unset.
			var proto = UI("Entry", content.transform, false);
			Add<LoaderEntry>(proto).Set("title", Txt("EntryTitle", proto.transform)).Set("lockIcon", UI("Locked", proto.transform))
				.Set("focusFrame", UI("Focus", proto.transform, false)).Set("obj", null);
			return Add<DynamicLoader>(content).Set("entryProto", proto.GetComponent<LoaderEntry>()).Set("loadPath", path)
				.Set("initalizeMessageReceiver", menu).Set("curEntry", null);
		}
		var characters = Carousel("CharacterSubmenu", "Prefabs/Characters");
		var vehicles = Carousel("VehicleSubmenu", "Prefabs/Vehicles/Menu");
		// The loaders sit on Content, so each submenu object is reached through Content's parent.
		characterMenu.Set("characterSubmenu", characters.transform.parent.gameObject).Set("vehicleSubmenu", vehicles.transform.parent.gameObject)
			.Set("vehicleButton", Btn("VehicleTab", menu.transform)).Set("characterButton", Btn("CharacterTab", menu.transform))
			.Set("vehicleCarousel", vehicles).Set("characterCarousel", characters)
			.Set("countText", Txt("UnlockCount", menu.transform));

		// The reward menu and both frames start inactive. FreeKeysSign is parented to the canvas
		// instead, so it stays visible while the menu is hidden.
		var reward = UI("RewardAdMenu", canvas, false);
		var earned = UI("FrameEarned", reward.transform, false);
		var noMore = UI("FrameNoMore", reward.transform, false);
		Txt("NoMoreKeys", noMore.transform, "No more free keys");
		Add<RewardAdMenu>(reward)
			.Set("frame2", UI("Frame2", reward.transform, false)).Set("frame3", UI("Frame3", reward.transform, false))
			.Set("watchAdButton", UI("WatchAdButton", reward.transform, true, typeof(Button)))
			.Set("frameNoMore", noMore).Set("frameEarned", earned).Set("numKeys", Txt("EarnedKeys", earned.transform))
			.Set("freeKeysSign", UI("FreeKeysSign", canvas)).Set("backButton", UI("BackButton", reward.transform, true, typeof(Button)));

		// MenusManager is made last, once everything it points at exists, and the same statement
		// gives it to characterMenu as mainMenu. CharacterMenu and MenusManager thus refer to each
		// other. The two "not enough" animations sit directly on the canvas.
		characterMenu.Set("mainMenu", Add<MenusManager>(Obj("MenusManager"))
			.Set("characterSpot", characterSpot).Set("vehicleSpot", vehicleSpot)
			.Set("introMenu", intro).Set("characterMenu", characterMenu).Set("rewardAdMenu", reward)
			.Set("fbLogin", fbLogin).Set("highScoresList", scores)
			.Set("notEnoughCoinsAnim", Anim("NotEnoughCoins", canvas)).Set("notEnoughKeysAnim", Anim("NotEnoughKeys", canvas)));
	}

	// ---------- Gameplay ----------

	static void Gameplay()
	{
		// The sun is pitched 50 degrees down and turned -30 degrees about y.
		Obj("Sun", null, typeof(Light)).transform.rotation = Quaternion.Euler(50f, -30f, 0f);
		Audio2D();

		// The first track node: CreateNext copies it, prefabs and all, for every node after it.
		var node = Obj("Node0", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider), typeof(TrackNode));
		node.layer = Prefabs.L("Track");
		Prefabs.TrackPieces(node.GetComponent<TrackNode>());
		// nextNode stays null here because GameController.Start makes the following nodes with
		// CreateNext. With nodesAhead at 5, the run starts with six nodes including Node0.
		node.GetComponent<TrackNode>().Set("crossingType", 10).Set("nextNode", null);

		var tornado = Obj("Tornado", null, typeof(AudioSource));
		Add<TornadoEffect>(tornado).Set("tornadoSound", tornado.GetComponent<AudioSource>());

		// Camera rig
		var rig = Obj("CameraRig");
		var cameraParent = Obj("CameraParent", rig.transform, typeof(Animation));
		// The camera parent sits 5 up and 11 back from the rig, and the tornado target 15 up and
		// 30 back, both in the rig's local space.
		cameraParent.transform.localPosition = new Vector3(0f, 5f, -11f);
		var camera = Obj("MainCamera", cameraParent.transform, typeof(Camera), typeof(Light), typeof(AudioListener), typeof(CameraShake), typeof(BlurOptimized));
		camera.tag = "MainCamera";
		// Blur starts off. This same component is handed to DeathMenu as its blur.
		camera.GetComponent<BlurOptimized>().enabled = false;
		var skyboxParent = Obj("SkyboxParent", rig.transform, typeof(Animation));
		var skyboxCamera = Obj("SkyboxCamera", skyboxParent.transform, typeof(Camera));
		// The screenshots' camera: CameraFollow takes it along with the car; it draws only when ScreenshotManager asks.
		var screenshotCamera = Obj("ScreenshotCamera", rig.transform, typeof(Camera)).GetComponent<Camera>();
		screenshotCamera.enabled = false;
		var tornadoTarget = Obj("TornadoCarTarget", rig.transform);
		tornadoTarget.transform.localPosition = new Vector3(0f, 15f, -30f);
		var cameraFollow = Add<CameraFollow>(rig)
			.Set("skyboxCameraParent", skyboxParent.transform).Set("skyboxCamera", skyboxCamera.transform)
			.Set("cameraParent", cameraParent.transform).Set("tornadoCarTarget", tornadoTarget.transform)
			.Set("screenshotTrans", screenshotCamera.transform);

		// GameController copies these settings into TrackNode's statics in Start. The contour
		// curve is 1 at both 0 and 1 and 0 from 0.3 to 0.7. Setting maxLocalPitch to 2 and
		// maxGlobalPitch to 5 replaces the class defaults of 0.
		Add<GameController>(Obj("GameController"))
			.Set("firstNode", node.GetComponent<TrackNode>()).Set("nodesAhead", 5).Set("cameraFollow", cameraFollow)
			.Set("nodeSpacing", 30f).Set("width", 30f).Set("segmentDivisions", 12).Set("contourDivisions", 10)
			.Set("maxLocalPitch", 2f).Set("maxGlobalPitch", 5f).Set("maxLocalYaw", 3f).Set("maxRoll", 2f).Set("maxHeight", 0.5f)
			.Set("mainContour", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.3f, 0f), new Keyframe(0.7f, 0f), new Keyframe(1f, 1f)));

		// HUD
		var canvas = UI("GameCanvas", null).transform;
		var hud = UI("HUD", canvas, true, typeof(Animation));
		var hudAnim = hud.GetComponent<Animation>();
		var meterCar = Img("MeterCar", hud.transform);
		// The meter car starts 200 units along x from the HUD's origin.
		meterCar.transform.localPosition = new Vector3(200f, 0f, 0f);
		var pausePanel = UI("PausePanel", canvas, false);
		var missionSign = Anim("MissionSign", hud.transform);
		var powerups = new List<PowerupUIElement>();
		// One inactive meter is made per pickup type, named from the enum value, such as
		// SHIELDMeter. The array keeps the order shield, rocket, magnet.
		foreach (var type in new[] { Pickup.PickupType.SHIELD, Pickup.PickupType.ROCKET, Pickup.PickupType.MAGNET })
		{
			var element = UI(type + "Meter", hud.transform, false, typeof(Animation));
			var p = Add<PowerupUIElement>(element).Set("anim", element.GetComponent<Animation>()).Set("meter", Img("Meter", element.transform));
			// pickupType is a public field, so it is assigned directly instead of through Set.
			p.pickupType = type;
			powerups.Add(p);
		}
		// missionsText goes into the inactive pause panel, while the other texts sit on the HUD.
		// Of the three tutorial animators, only the tornado one starts active.
		Add<PlayerHud>(hud)
			.Set("coins", Txt("CoinsText", hud.transform)).Set("coinBG", Img("CoinBG", hud.transform))
			.Set("score", Txt("ScoreText", hud.transform)).Set("tornadoMeter", Img("TornadoMeter", hud.transform)).Set("car", meterCar)
			.Set("farColor", Color.green).Set("closeColor", Color.red)
			.Set("missionsText", Txt("MissionsText", pausePanel.transform)).Set("multiplierText", Txt("MultiplierText", hud.transform))
			.Set("missionSignAnim", missionSign).Set("missionText", Txt("MissionText", missionSign.transform))
			.Set("missionsTutorial", UI("MissionsTutorial", hud.transform, false, typeof(Animator)).GetComponent<Animator>())
			.Set("powerupUIElements", powerups.ToArray())
			.Set("tutorialAnim", UI("Tutorial", hud.transform, false, typeof(Animator)).GetComponent<Animator>())
			.Set("tornadoTutorialAnim", UI("TornadoTutorial", hud.transform, true, typeof(Animator)).GetComponent<Animator>())
			.Set("tutorialText", Txt("TutorialText", hud.transform));
		// The pause button's mission list is built inside the pause panel, so it shows only when
		// that panel is turned on.
		Add<PauseButton>(UI("PauseButton", hud.transform, true, typeof(Button)))
			.Set("pausePanel", pausePanel).Set("missionsList", Missions("PauseMissions", pausePanel.transform));

		// Death sequence: the character splatted on the camera, then the continue and death menus.
		var death = Obj("DeathScene", null, typeof(Animation));
		// The death sequence starts inactive, and everything built under it is hidden with it.
		death.SetActive(false);
		var charRig = Obj("CharacterRig", death.transform);
		var holder = Obj("CharacterHolder", charRig.transform);
		var splat = Obj("SplatCharacter", holder.transform, typeof(CharacterSplatRig));
		Obj("Main_CTRL", splat.transform);
		var twister = Obj("Twister", death.transform);
		var falling = Obj("FallingCharacter", death.transform, typeof(Animation));

		// DeathMenu must exist before ContinueMenu, which takes its GameObject. ContinueMenu in
		// turn must exist before DeathScene, which takes it as continueMenu.
		var deathMenu = DeathMenu(canvas, camera.GetComponent<BlurOptimized>());
		var cont = UI("ContinueMenu", canvas, false, typeof(Animation));
		// waitTime is 5. Flash is made on the canvas rather than inside the continue menu, so
		// hiding the menu does not hide it.
		Add<ContinueMenu>(cont)
			.Set("keyText", Txt("KeyCount", cont.transform)).Set("keyCostText", Txt("KeyCost", cont.transform))
			.Set("keyButton", Btn("KeyButton", cont.transform)).Set("vidButton", Btn("VideoButton", cont.transform))
			.Set("withVidSpot", UI("WithVideoSpot", cont.transform).transform).Set("withoutVidSpot", UI("WithoutVideoSpot", cont.transform).transform)
			.Set("waitTime", 5f).Set("meter", Img("CountdownMeter", cont.transform))
			.Set("deathMenu", deathMenu.gameObject).Set("deathSequenceObj", death)
			.Set("flash", UI("Flash", canvas, true, typeof(CanvasGroup)).GetComponent<CanvasGroup>())
			.Set("tornado", twister).Set("playerHUD", hudAnim).Set("characterFall", falling.GetComponent<Animation>())
			.Set("countdownAudio", Obj("Countdown", cont.transform, typeof(AudioSource)).GetComponent<AudioSource>())
			.Set("letters", UI("HighScoreLetters", cont.transform));
		// DeathScene and ContinueMenu both receive the HUD's Animation. DeathScene's character is
		// the FallingCharacter object.
		Add<DeathScene>(death)
			.Set("characterTransform", splat.transform).Set("cameraTransform", camera.transform)
			.Set("characterSplat", Obj("SplatPose", death.transform).transform).Set("continueMenu", cont)
			.Set("twister", twister.transform).Set("playerHud", hudAnim).Set("character", falling);
		// The rig's CameraFollow was made before the death scene existed, so its deathScene link
		// is set only now.
		cameraFollow.Set("deathScene", death);
		Add<KeepInside>(camera);   // the camera held to the middle of the track

		// ScreenshotManager reads the Screenshot image back from DeathMenu's screenShot field and
		// puts the PolaroidScore text under it, so the score is a child of that picture.
		Add<ScreenshotManager>(Obj("ScreenshotManager")).Set("screenshotCamera", screenshotCamera)
			.Set("polaroid", Get(deathMenu, "screenShot")).Set("scoreText", Txt("PolaroidScore", ((Image)Get(deathMenu, "screenShot")).transform));
	}

	static DeathMenu DeathMenu(Transform canvas, BlurOptimized blur)
	{
		// The whole death menu starts inactive, with its Currency block and score widgets as
		// direct children of its transform.
		var g = UI("DeathMenu", canvas, false);
		var t = g.transform;
		Currency(t);
		var scoreTitle = Txt("ScoreTitle", t);
		// ScoreTitle gets an Animation added next to its Text.
		Add<Animation>(scoreTitle.gameObject);
		var polaroid = Anim("Polaroid", t);
		var scoresView = UI("ScoresView", t, true, typeof(CanvasGroup));
		// The friends list goes under ScoresView, so the CanvasGroup given to DeathMenu as
		// scoresView applies to the list as well.
		Scores("FriendsScores", scoresView.transform);

		var prize = UI("PrizeBox", t, true, typeof(Animation), typeof(Animator));
		// DeathMenu is added before PrizeBox is set up because PrizeBox takes it as deathMenu.
		// DeathMenu's own fields are set at the end.
		var menu = Add<DeathMenu>(g);
		Add<PrizeBox>(prize)
			.Set("charTrans", Obj("CharacterSpot", prize.transform).transform).Set("vehicleTrans", Obj("VehicleSpot", prize.transform).transform)
			.Set("prizeStuff", Anim("PrizeStuff", prize.transform)).Set("prizeTitle", Txt("PrizeTitle", prize.transform))
			.Set("keys", UI("PrizeKeys", prize.transform, false)).Set("deathMenu", menu).Set("prizeBox", prize.GetComponent<Animator>())
			.Set("radialLight", UI("RadialLight", prize.transform));
		// The crate's explode animation calls smokeOn and soundOn.
		Add<AudioSource>(prize).clip = Clip("CrateOpen", 1f);
		// The crate's AudioSource holds a one-second clip, and Smoke starts inactive with its
		// ParticleFix told to play on awake. CrateSmoke receives the Smoke GameObject, not its
		// ParticleSystem component.
		var smoke = UI("Smoke", prize.transform, false, typeof(ParticleSystem));
		Add<ParticleFix>(smoke).Set("particleSystem", smoke.GetComponent<ParticleSystem>()).Set("playOnAwake", true);
		Add<CrateSmoke>(prize).Set("particleSystem", smoke);

		// The chain ends on the DeathMenu component itself, which is what the caller gets back.
		// Gameplay then reads its screenShot field from it.
		return menu
			.Set("titleScores", Anim("TitleScores", t)).Set("polaroid", polaroid)
			.Set("prizeBoxAnim", prize.GetComponent<Animation>()).Set("prizeBoxMenuAnim", Anim("PrizeMenu", t))
			.Set("screenShot", Img("Screenshot", polaroid.transform)).Set("scoresSign", Anim("ScoresSign", t))
			.Set("scoreTitle", scoreTitle).Set("gameScore", Txt("GameScore", t)).Set("gameCoins", Txt("GameCoins", t))
			.Set("coinDoubleText", Txt("CoinDoubleText", t)).Set("multiplierText", Txt("CoinMultiplier", t))
			.Set("coinDoublerText", UI("CoinDoubler", t)).Set("coinDoubleButton", UI("DoubleCoinsButton", t, true, typeof(Button)))
			.Set("canvasGroup", Anim("Fade", t)).Set("fbLogin", UI("FacebookLogin", t, true, typeof(Button)))
			.Set("loadingObj", UI("Loading", t, false))
			.Set("blur", blur)
			.Set("highScoreBG", Img("HighScoreBG", t)).Set("scoresView", scoresView.GetComponent<CanvasGroup>())
			.Set("missions", Missions("DeathMissions", t, false))
			.Set("prizeArrow", UI("PrizeArrow", t)).Set("shareArrow", UI("ShareArrow", t)).Set("rewardedVideo", UI("RewardedVideo", t))
			.Set("noAds", UI("NoAdsButton", t, true, typeof(Button))).Set("adsRemovedText", UI("AdsRemoved", t))
			.Set("coin20Anim", Anim("Coin50", t)).Set("leftButtons", UI("LeftButtons", t).transform).Set("rightbuttons", UI("RightButtons", t).transform)
			.Set("prizeCoinImage", UI("PrizeCoin", t)).Set("prizePriceText", Txt("PrizePrice", t));
	}
}
