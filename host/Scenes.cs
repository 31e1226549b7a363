// Stand-in for the game's Unity scenes (Splash, Main, RunnerWorkbench, Prototype), built in build order.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class Scenes
{
	public static readonly string[] Environments = { "Name_Entry", "Lounge", "Final_Push" };
	static List<GameObject> roots;

	/// <summary>
	/// Maps each of four scene names to its builder; RunnerWorkbench and Prototype share Workbench,
	/// which adds the prototype menus only when it is passed true.
	/// </summary>
	public static void Register()
	{
		Host.RegisterScene("Splash", Splash);
		Host.RegisterScene("Main", MainScene);
		Host.RegisterScene("RunnerWorkbench", () => Workbench(false));
		Host.RegisterScene("Prototype", () => Workbench(true));
	}

	// scene roots are built asleep and wake together in order, as a loaded scene does
	static Transform Root(string name, bool rect = false)
	{
		var go = B.Go(name, null, false, rect);
		// Recording the root lets Wake activate it later, in the same order the roots were
		// created.
		roots.Add(go);
		return go.transform;
	}

	/// <summary>
	/// Starts a fresh root list; Splash, MainScene and Workbench call it before their first Root
	/// call, because Root adds to this list and would throw a NullReferenceException on a null one.
	/// </summary>
	static void Begin() => roots = new List<GameObject>();

	/// <summary>
	/// Runs last in each scene builder, so every root and every field set on its components exists
	/// before any root is activated and its components' Awake and OnEnable run.
	/// </summary>
	static void Wake()
	{
		foreach (var r in roots) r.SetActive(true);
		// Clearing the list means any Root call made outside a Begin/Wake pair fails instead of
		// adding to a finished scene.
		roots = null;
	}

	static Camera MainCamera(string shakeEvent)
	{
		// Splash passes null as shakeEvent; MainScene and Workbench pass "RunnerCameraShake",
		// which is written into ScreenShake's EventToListenTo.
		var cam = Root("Main Camera");
		var c = cam.gameObject.AddComponent<Camera>();
		cam.gameObject.AddComponent<AudioListener>();
		var shake = cam.gameObject.AddComponent<ScreenShake>();
		B.Set(shake, "EventToListenTo", shakeEvent);
		return c;
	}

	static void Splash()
	{
		// The splash scene holds only a camera and a canvas with SplashScreenFX. Its audio source,
		// jingle clip and logo image are set before Wake, so they are in place when the component
		// wakes.
		Begin();
		MainCamera(null);
		var canvas = Root("Canvas", true);
		canvas.gameObject.AddComponent<Canvas>();
		var fx = B.Add<SplashScreenFX>("SplashScreen", canvas);
		B.Set(fx, "splashAudioSrc", fx.gameObject.AddComponent<AudioSource>());
		B.Set(fx, "splashSound", B.Sfx("splash_jingle", 2.5f));
		B.Set(fx, "logo", B.Img("Logo", fx.transform, "splash_logo", false));
		Wake();
	}

	static void MainScene()
	{
		Begin();
		Root("EventManager").gameObject.AddComponent<EventManager>();
		var cam = MainCamera("RunnerCameraShake");
		var canvasT = Root("Canvas", true);
		// The canvas renders through the main camera built just above and is sized to 1920 by
		// 1080, the same size the environment view and stage use.
		canvasT.gameObject.AddComponent<Canvas>().worldCamera = cam;
		((RectTransform)canvasT).sizeDelta = new Vector2(1920, 1080);

		// The canvas children are created in this order, and later siblings draw over earlier
		// ones, so the environment sits beneath the stage, dialog, HUD and the screens that
		// follow.
		var env = Environment(canvasT);
		Stage(canvasT);
		var dialog = Dialog(canvasT);
		// Hud returns the inventory button through its out parameter, because the inventory screen
		// its click must reach is only built a few steps later.
		var hud = Hud(canvasT, out var invButton);
		var screensRoot = B.Go("Screens", canvasT).transform;
		Map(canvasT);
		// Inventory builds the inventory screen here, after Map, and its OnClickInventoryButton
		// becomes a persistent listener of the HUD button.
		Host.AddPersistentListener(invButton.onClick, Inventory(canvasT).OnClickInventoryButton);
		var settings = Settings(canvasT);
		// Pause gets the settings screen so that its Settings button can call settings.Open. Pause
		// also stores the quit-to-title button in quitToTitle, which must happen before the
		// GameManager wiring near the end.
		Pause(canvasT, settings);
		settings.transform.SetAsLastSibling(); // drawn over the pause menu that opens it
		Saves(canvasT);
		var oss = B.Screen("OSSCopyrightScreen", canvasT);
		var ossC = oss.AddComponent<OSSCopyrightScreen>();
		B.Text("Licenses", oss.transform, "Licenze open source: ink (MIT), inkjs (MIT), DOTween, TextMeshPro.");
		B.Btn("CloseOSS", oss.transform, ossC.Close, "Chiudi");
		var loading = B.Screen("LoadingScreen", canvasT);
		loading.AddComponent<LoadingScreen>();
		B.Text("LoadingText", loading.transform, "Caricamento...");
		// The DreamGear gets the main camera as its render camera.
		DreamGear(canvasT, cam);

		// The managers are created after the canvas, so their fields can point at views that
		// already exist. The story text comes from Ink/Story.json through HostProgram.Asset and is
		// wrapped in a TextAsset.
		var story = Root("StoryManager").gameObject.AddComponent<StoryManager>();
		B.Set(story, "inkJSONAsset", new TextAsset(HostProgram.Asset("Ink/Story.json")));
		Audio();
		Root("InventoryDB").gameObject.AddComponent<InventoryDB>();
		Root("CurrentDisplayObserver").gameObject.AddComponent<CurrentDisplayObserver>();
		// GameManager is the last root created, so Wake activates it after the other managers. It
		// gets the Screens container, the HUD group and the environment view.
		var gm = Root("GameManager").gameObject.AddComponent<GameManager>();
		B.Set(gm, "asyncScreensRoot", screensRoot);
		B.Set(gm, "HUD", hud);
		gm.currentEnvironment = env;
		// The quit-to-title button now has two listeners: p.Close, set when the button was
		// created, and GameManager.QuitToTitle, added here.
		Host.AddPersistentListener(quitToTitle.onClick, gm.QuitToTitle);
		Wake();
	}

	static EnvironmentView Environment(Transform canvas)
	{
		// Builds the full-screen environment view. A 2D ScreenShake is kept on the view itself,
		// the pan buttons sit inside the SceneUI group, and the room-name title is created with
		// its active flag false and holds five decorative images plus the title text.
		var go = B.Go("EnvironmentView", canvas, 1920, 1080);
		var ev = go.AddComponent<EnvironmentView>();
		var shake = go.AddComponent<ScreenShake>();
		B.Set(shake, "is2D", true);
		ev.screenShake = shake;
		var ui = B.Group("SceneUI", go.transform);
		B.Set(ev, "sceneUI", ui);
		B.Set(ev, "panLeft", B.Btn("PanLeft", ui.transform, ev.PanLeft, "<"));
		B.Set(ev, "panRight", B.Btn("PanRight", ui.transform, ev.PanRight, ">"));
		B.Set(ev, "frameRect", (RectTransform)go.transform);
		var title = B.Go("RoomName", go.transform, false);
		foreach (var n in new[] { "DarkBacking", "LightBacking", "LightStarLeft", "DarkCircle", "LightStarRight" }) B.Img(n, title.transform);
		B.Set(ev, "roomNameRoot", title);
		B.Set(ev, "roomNameText", B.Text("RoomTitle", title.transform));
		return ev;
	}

	/// <summary>
	/// Pairs each stage image key with the component type that Stage adds for it. Every type listed
	/// must be StageShowImage or derive from it, because Stage casts each added component to
	/// StageShowImage.
	/// </summary>
	static readonly (string key, System.Type type)[] ShowImages =
	{
		("closeup", typeof(StageShowImage)), ("comic", typeof(StageShowComic)), ("standalonecomic", typeof(StageShowStandaloneComic)),
		("whiteboard", typeof(StageShowWhiteboard)), ("tempbg", typeof(StageShowTempEnvironment))
	};

	static void Stage(Transform canvas)
	{
		// Builds the stage that StageManager drives. Its children, in order, are a
		// half-transparent darkening layer, one view per ShowImages entry, the speakers group, the
		// speaker anchors, the letterbox, the curtains and three overlays.
		var go = B.Go("Stage", canvas, 1920, 1080);
		var sm = go.AddComponent<StageManager>();
		var darken = B.Group("DarkenBG", go.transform);
		darken.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0.5f);
		B.Set(sm, "darkenBg", darken);
		foreach (var (key, type) in ShowImages)
		{
			var v = B.Go("ShowImage-" + key, go.transform, 1200, 800, 0, 0, false);
			var s = (StageShowImage)v.AddComponent(type);
			// tempbg becomes the stage's first child, so it draws beneath the darkening layer and
			// every other stage element, including those added after it.
			if (key == "tempbg") v.transform.SetAsFirstSibling();
			B.Set(s, "image", B.Img(key + "Image", v.transform));
			// StageShowComic gets three panel images besides its main image; this type check also
			// matches any subclass of StageShowComic.
			if (s is StageShowComic)
				B.Set(s, "images", new[] { B.Img(key + "Panel1", v.transform), B.Img(key + "Panel2", v.transform), B.Img(key + "Panel3", v.transform) });
			// The standalone comic view becomes clickable: a Button on the view itself calls
			// OnClickContinue, and a next-arrow image is added next to it.
			if (s is StageShowStandaloneComic sc)
			{
				v.AddComponent<Button>();
				Host.AddPersistentListener(v.GetComponent<Button>().onClick, sc.OnClickContinue);
				B.Set(s, "nextArrow", B.Img(key + "Next", v.transform, "next_arrow"));
			}
		}
		var speakers = B.Group("Speakers", go.transform);
		B.Set(sm, "speakersRoot", (RectTransform)speakers.transform);
		B.Set(sm, "charactersCanvasGroup", speakers);
		// A single character view, starting on the empty portrait sprite, is given to StageManager
		// as its template.
		var ch = B.Go("Character", speakers.transform, 600, 900);
		var sc2 = ch.AddComponent<StageCharacter>();
		B.Set(sc2, "characterImage", B.Img("Portrait", ch.transform, "portrait_empty"));
		B.Set(sm, "characterTemplate", sc2);
		var pos = B.Obj("SpeakerPositions", go.transform);
		// Five anchors named by position, at x of -700, -450, 0, 450 and 700. For example, farleft
		// lies 250 units beyond left. StageManager receives only their parent transform.
		foreach (var (n, x) in new[] { ("farleft", -700f), ("left", -450f), ("center", 0f), ("right", 450f), ("farright", 700f) })
			B.Obj(n, pos.transform).transform.localPosition = new Vector3(x, 0, 0);
		sm.speakerPositions = pos.transform;
		var lb = B.Go("Letterbox", go.transform);
		var lba = lb.AddComponent<LetterboxAnimator>();
		B.Set(lba, "topBar", B.Add<Image>("LetterboxTop", lb.transform));
		// The two resizes that follow use GetChild(0) and GetChild(1), so the top and bottom bars
		// must stay the letterbox's only children, in this order. Each bar becomes 1920 by 130.
		B.Set(lba, "bottomBar", B.Add<Image>("LetterboxBottom", lb.transform));
		((RectTransform)lba.transform.GetChild(0)).sizeDelta = new Vector2(1920, 130);
		((RectTransform)lba.transform.GetChild(1)).sizeDelta = new Vector2(1920, 130);
		var cu = B.Go("Curtains", go.transform);
		var ca = cu.AddComponent<CurtainAnimator>();
		B.Set(ca, "leftCurtain", B.Img("CurtainLeft", cu.transform, "curtain"));
		// As with the letterbox, the resizes that follow depend on the left and right curtains
		// being child 0 and child 1. Each curtain becomes 700 by 1080.
		B.Set(ca, "rightCurtain", B.Img("CurtainRight", cu.transform, "curtain"));
		((RectTransform)ca.transform.GetChild(0)).sizeDelta = new Vector2(700, 1080);
		((RectTransform)ca.transform.GetChild(1)).sizeDelta = new Vector2(700, 1080);
		B.Set(sm, "letterbox", lba);
		B.Set(sm, "curtains", ca);
		B.Set(sm, "overlaySepia", B.Img("OverlaySepia", go.transform, null, false));
		B.Set(sm, "overlayBlack", B.Img("OverlayBlack", go.transform, null, false));
		B.Set(sm, "overlayWhite", B.Img("OverlayWhite", go.transform, null, false));
		// Only the black overlay is tinted here. Transform.Find matches the name among the stage's
		// direct children, so the name "OverlayBlack" must stay unique there.
		sm.transform.Find("OverlayBlack").GetComponent<Image>().color = Color.black;
	}

	static DialogView Dialog(Transform canvas)
	{
		// Builds the dialog box and hands DialogView each part it drives. DialogView and the
		// TooManyChoices panel take the same Prefabs.Choice template, and the panel keeps its own
		// list root.
		var go = B.Go("DialogView", canvas, 1920, 400, 0, -340);
		var dv = go.AddComponent<DialogView>();
		B.Set(dv, "canvasGroup", go.AddComponent<CanvasGroup>());
		B.Set(dv, "fullscreenSkipButton", B.Btn("ClickToContinue", go.transform));
		B.Set(dv, "mcPortrait", B.Img("PlayerPortrait", go.transform, "portrait_barry_default").gameObject);
		var tag = B.Go("NameTag", go.transform);
		B.Set(dv, "nameTagRoot", tag);
		B.Set(dv, "nameTagText", B.Text("Speaker", tag.transform));
		var text = B.Text("Dialog", go.transform);
		B.Set(dv, "mainText", text);
		B.Set(dv, "textAnimator", text.gameObject.AddComponent<DialogTextAnimator>());
		B.Set(dv, "nextArrow", B.Img("NextArrow", go.transform, "next_arrow").gameObject);
		var choices = B.Go("Choices", go.transform);
		B.Set(dv, "choicesRoot", choices.AddComponent<VerticalLayoutGroup>());
		B.Set(dv, "choicesCanvasGroup", choices.AddComponent<CanvasGroup>());
		B.Set(dv, "inventoryChoiceSprite", B.Spr("choice_inventory"));
		B.Set(dv, "choicePrefab", Prefabs.Choice);
		// The overflow choices panel is created with its active flag false, so it starts hidden.
		var tmc = B.Go("TooManyChoices", go.transform, false);
		var tm = tmc.AddComponent<TooManyChoices>();
		B.Set(tm, "choicesRoot", B.Go("TooManyChoicesList", tmc.transform).transform);
		B.Set(tm, "choicePrefab", Prefabs.Choice);
		B.Set(dv, "tooManyChoicesView", tm);
		return dv;
	}

	static CanvasGroup Hud(Transform canvas, out Button inv)
	{
		// The HUD is a CanvasGroup that GameManager receives as a whole. It holds the map and
		// inventory buttons and two indicators that follow game state.
		var hud = B.Group("HUD", canvas);
		var map = B.Btn("MapButton", hud.transform, null, "Mappa");
		map.gameObject.AddComponent<OpenMapButton>();
		inv = B.Btn("InventoryButton", hud.transform, null, "Inventario");
		var ib = inv.gameObject.AddComponent<InventoryButton>();
		// The inventory button's own CanvasGroup is passed in. GetComponent gives null if B.Btn
		// did not add one.
		B.Set(ib, "_canvasGroup", inv.GetComponent<CanvasGroup>());
		var ping = B.Img("InventoryHighlightPing", inv.transform, "highlight_ping");
		ping.gameObject.AddComponent<InventoryHighlightPing>();
		B.Set(ping.gameObject.AddComponent<ConstantFlickerSprite>(), "switchRate", 0.25f);
		var sfx = hud.gameObject.AddComponent<PlaySFX>();
		// A map click plays the ui_map clip through the HUD's PlaySFX UIPlay method.
		B.Wire(map.onClick, map.gameObject, sfx, "UIPlay", B.Sfx("ui_map", 0.3f));
		var interrogation = B.Go("InterrogationIndicator", hud.transform);
		var badge = B.Img("InterrogationBadge", interrogation.transform, "badge_interrogation", false);
		// The interrogation badge follows the ink variable IN_INTERROGATION: OnTrue activates the
		// badge and OnFalse deactivates it.
		var lb = interrogation.AddComponent<InkVariableListenerBoolean>();
		B.Set(lb, "InkVariable", "IN_INTERROGATION");
		B.Wire(lb.OnTrue, interrogation, badge.gameObject, "SetActive", true);
		B.Wire(lb.OnFalse, interrogation, badge.gameObject, "SetActive", false);
		var clue = B.Go("LetterClue", hud.transform);
		var clueIcon = B.Img("LetterClueIcon", clue.transform, "item_letterastrappata", false);
		// In the same way, the letter clue icon is active only while the inventory contains the
		// item letterastrappata.
		var il = clue.AddComponent<InventoryListener>();
		B.Set(il, "doesInventoryContain", "letterastrappata");
		B.Wire(il.OnTrue, clue, clueIcon.gameObject, "SetActive", true);
		B.Wire(il.OnFalse, clue, clueIcon.gameObject, "SetActive", false);
		return hud;
	}

	static void Map(Transform canvas)
	{
		var go = B.Screen("MapScreen", canvas);
		var ms = go.AddComponent<MapScreen>();
		// One ChangeEnvironmentButton per destination. The label replaces underscores with spaces,
		// so Final_Push is shown as "Final Push", while Destination keeps the underscore form.
		foreach (var e in new[] { "Lounge", "Final_Push" })
		{
			var b = B.Btn("GoTo" + e, go.transform, null, e.Replace("_", " "));
			B.Set(b.gameObject.AddComponent<ChangeEnvironmentButton>(), "Destination", e);
		}
		B.Btn("CloseMap", go.transform, ms.Close, "Chiudi");
	}

	static InventoryScreen Inventory(Transform canvas)
	{
		// Builds the inventory screen. It includes a zoom overlay, a tutorial ping for the zoom
		// button, and a single item button in the grid layout that InventoryScreen uses as its
		// item template.
		var go = B.Screen("InventoryScreen", canvas);
		var s = go.AddComponent<InventoryScreen>();
		B.Set(s, "nameText", B.Text("ItemName", go.transform));
		B.Set(s, "descriptionText", B.Text("ItemDescription", go.transform));
		B.Set(s, "showItemButton", B.Btn("ShowItem", go.transform, null, "Mostra"));
		B.Set(s, "itemCloseup", B.Img("ItemCloseup", go.transform));
		B.Set(s, "closeButton", B.Btn("CloseInventory", go.transform, s.Close, "Chiudi").gameObject);
		B.Set(s, "zoomButton", B.Btn("Zoom", go.transform, s.OnClickZoom, "Ingrandisci"));
		B.Set(s, "zoomTutorialPing", B.Img("ZoomTutorialPing", go.transform, "highlight_ping").gameObject);
		// The zoom root is created with its active flag false and holds the backing and the zoomed
		// image. Its close button calls OnCloseZoom.
		var zoom = B.Go("ZoomRoot", go.transform, false);
		var backing = B.Go("ZoomBacking", zoom.transform, 800, 800);
		B.Set(s, "zoomRoot", zoom);
		B.Set(s, "zoomBacking", backing);
		B.Set(s, "zoomView", B.Img("ZoomView", backing.transform));
		B.Btn("CloseZoom", zoom.transform, s.OnCloseZoom, "Chiudi");
		var items = B.Go("Items", go.transform);
		B.Set(s, "itemsLayout", items.AddComponent<GridLayoutGroup>());
		// The template item gets its thumbnail view, with image, border, Animator and the button
		// itself set on it.
		var item = B.Btn("Item", items.transform);
		var tv = item.gameObject.AddComponent<InventoryItemThumbnailView>();
		B.Set(tv, "_thumbnailImage", B.Img("Thumbnail", item.transform));
		B.Set(tv, "_thumbnailBorder", B.Img("Border", item.transform));
		B.Set(tv, "_animator", item.gameObject.AddComponent<Animator>());
		B.Set(tv, "_button", item);
		B.Set(s, "itemTemplate", tv);
		return s;
	}

	static SettingsScreen Settings(Transform canvas)
	{
		var go = B.Screen("SettingsScreen", canvas);
		var s = go.AddComponent<SettingsScreen>();
		var tabs = new List<SettingsScreen.TabNavigationData>();
		var contents = new Dictionary<SettingsScreen.NavigationTabType, Transform>();
		// Tabs are built in the order General, GraphicsAudio, Assist, and the indexed assignments
		// below rely on that order. Only General's content starts active.
		foreach (var (type, label) in new[] { (SettingsScreen.NavigationTabType.General, "Generale"), (SettingsScreen.NavigationTabType.GraphicsAudio, "Video e audio"), (SettingsScreen.NavigationTabType.Assist, "Assist") })
		{
			var b = B.Btn("Tab" + type, go.transform, null, label);
			var swap = b.gameObject.AddComponent<ImageBooleanStateSwap>();
			B.Set(swap, "spriteOn", B.Spr("tab_on"));
			B.Set(swap, "spriteOff", B.Spr("tab_off"));
			var content = B.Go(type + "Content", go.transform, type == SettingsScreen.NavigationTabType.General);
			contents[type] = content.transform;
			tabs.Add(new SettingsScreen.TabNavigationData { Type = type, Button = b, Content = content, SpriteSwap = swap });
		}
		B.Set(s, "tabs", tabs);
		B.Set(s, "buttonGeneralTab", tabs[0].Button);
		B.Set(s, "buttonGraphicsAudioTab", tabs[1].Button);
		B.Set(s, "buttonAssistTab", tabs[2].Button);
		// The Assist tab's first child gets AssistModeActiveToggle, pointed at the tab's label.
		// Passing true lets the search also find an inactive label.
		B.Set(tabs[2].Button.transform.GetChild(0).gameObject.AddComponent<AssistModeActiveToggle>(), "tabText", tabs[2].Button.GetComponentInChildren<TextMeshProUGUI>(true));
		var general = contents[SettingsScreen.NavigationTabType.General];
		SettingToggle(general, "TextAnimation", 1, "Animazione del testo");
		var av = contents[SettingsScreen.NavigationTabType.GraphicsAudio];
		var res = B.Drop("Resolution", av);
		// Changing the resolution dropdown calls SettingsScreen.SetResolution as a persistent
		// listener.
		Host.AddPersistentListener(res.onValueChanged, s.SetResolution);
		B.Set(s, "resolutionDropdown", res);
		SettingToggle(av, "FullscreenMode", 1, "Schermo intero");
		// Each volume slider starts at 1 without firing onValueChanged, which matches the default
		// of 1 given to its SettingsSlider.
		foreach (var (key, label) in new[] { ("MusicVolume", "Musica"), ("SFXVolume", "Effetti") })
		{
			var sl = B.Sld(key, av, label);
			sl.SetValueWithoutNotify(1f);
			var ss = sl.gameObject.AddComponent<SettingsSlider>();
			B.Set(ss, "playerPrefKey", key);
			B.Set(ss, "defaultValue", 1f);
		}
		var assist = contents[SettingsScreen.NavigationTabType.Assist];
		// Each assist incrementer gets minus and plus buttons wired to Decrement and Increment,
		// and a value text that starts at "100%", matching its default of 1.
		foreach (var (key, label) in new[] { ("MinigameSpeed", "Velocità"), ("MinigameRingsRequired", "Anelli richiesti") })
		{
			var inc = B.Go(key, assist);
			B.Text(key + "Label", inc.transform, label);
			var pi = inc.AddComponent<SettingsPercentageIncrementer>();
			B.Set(pi, "playerPrefKey", key);
			B.Set(pi, "defaultValue", 1f);
			B.Set(pi, "btnLess", B.Btn(key + "Less", inc.transform, pi.Decrement, "-"));
			B.Set(pi, "btnMore", B.Btn(key + "More", inc.transform, pi.Increment, "+"));
			B.Set(pi, "displayText", B.Text(key + "Value", inc.transform, "100%"));
		}
		// Both assist toggles default to off, while text animation and fullscreen default to on.
		SettingToggle(assist, "MinigameInvincibility", 0, "Invincibilità");
		SettingToggle(assist, "MinigameNoFloorGaps", 0, "Niente buchi");
		B.Btn("CloseSettings", go.transform, s.Close, "Chiudi");
		return s;
	}

	static void SettingToggle(Transform parent, string key, int def, string label)
	{
		// Creates a toggle whose first state is def > 0, set without notifying listeners, and
		// gives SettingsToggle the same key and default. For example, def 1 starts on and def 0
		// starts off.
		var t = B.Tog(key, parent, label);
		t.SetIsOnWithoutNotify(def > 0);
		var st = t.gameObject.AddComponent<SettingsToggle>();
		B.Set(st, "playerPrefKey", key);
		B.Set(st, "defaultValue", def);
	}

	static void Pause(Transform canvas, SettingsScreen settings)
	{
		// Builds the pause menu. Save, Load and Licenses raise named events through
		// TriggerEventButton, Settings opens the screen it was given, and Help spawns
		// Prefabs.HelpPopup under the pause screen.
		var go = B.Screen("PauseScreen", canvas);
		var p = go.AddComponent<PauseScreen>();
		B.Set(p, "_canvasGroup", go.AddComponent<CanvasGroup>());
		B.Btn("Resume", go.transform, p.Close, "Riprendi");
		B.Set(p, "saveLoadButton", EventButton("Save", go.transform, "OpenSaveMenu", "Salva"));
		EventButton("Load", go.transform, "OpenLoadMenu", "Carica");
		B.Set(p, "settingsMenuButton", B.Btn("Settings", go.transform, settings.Open, "Impostazioni"));
		EventButton("Licenses", go.transform, "OpenOSS", "Crediti e licenze");
		var help = B.Btn("Help", go.transform, null, "Aiuto");
		var at = help.gameObject.AddComponent<InstantiatePrefabAt>();
		B.Set(at, "Prefab", Prefabs.HelpPopup);
		B.Set(at, "Parent", go.transform);
		Host.AddPersistentListener(help.onClick, at.InstantiatePrefab);
		var debug = B.Go("DebugTools", go.transform);
		debug.AddComponent<DebugGameObject>();
		var spawn = B.Btn("DebugSpawn", debug.transform, null, "Debug");
		Host.AddPersistentListener(spawn.onClick, spawn.gameObject.AddComponent<InstantiatePrefabAt>().InstantiatePrefab);
		// This button only closes the pause menu when created; MainScene adds the GameManager call
		// later through quitToTitle.
		var toTitle = B.Btn("QuitToTitle", go.transform, p.Close, "Torna al titolo");
		var quit = B.Btn("Quit", go.transform, null, "Esci");
		Host.AddPersistentListener(quit.onClick, quit.gameObject.AddComponent<QuitButton>().Quit);
		B.Set(p, "quitButton", quit);
		quitToTitle = toTitle;
	}

	/// <summary>
	/// Carries the quit-to-title button from Pause to MainScene; each new pause menu that is built
	/// overwrites it.
	/// </summary>
	static Button quitToTitle;

	static Button EventButton(string name, Transform parent, string ev, string label)
	{
		// Creates a button whose TriggerEventButton raises the event named ev, and returns it so
		// that callers can store it on a screen.
		var b = B.Btn(name, parent, null, label);
		B.Set(b.gameObject.AddComponent<TriggerEventButton>(), "_eventName", ev);
		return b;
	}

	static void Saves(Transform canvas)
	{
		// Builds the save and load screen with one slot template. The slot's button raises
		// OnLoadingSave, and its view gets separate lists of elements for slots with data and for
		// empty slots.
		var go = B.Screen("SaveDataManager", canvas);
		var s = go.AddComponent<SaveDataManager>();
		B.Set(s, "titleText", B.Text("SaveTitle", go.transform));
		B.Set(s, "descriptionText", B.Text("SaveDescription", go.transform));
		var slots = B.Go("Slots", go.transform);
		var slot = B.Btn("Slot", slots.transform, null, null, false);
		var v = slot.gameObject.AddComponent<SaveFileView>();
		B.Set(slot.gameObject.AddComponent<TriggerEventButton>(), "_eventName", "OnLoadingSave");
		B.Set(v, "_slotNumber", B.Text("SlotNumber", slot.transform));
		// withData holds player name, date, location and thumbnail, in that order, and the indexed
		// assignments below rely on it.
		var withData = new List<Graphic> { B.Text("PlayerName", slot.transform), B.Text("DateTime", slot.transform), B.Text("Location", slot.transform) };
		var thumb = B.Img("Thumbnail", slot.transform);
		withData.Add(thumb);
		B.Set(v, "_playerName", withData[0]);
		B.Set(v, "_dateTime", withData[1]);
		B.Set(v, "_locationName", withData[2]);
		B.Set(v, "_playerEnvironmentThumb", thumb);
		B.Set(v, "_capsuleBacking", B.Img("Capsule", slot.transform));
		B.Set(v, "_fileWithDataElements", withData);
		B.Set(v, "_noFileDataElements", new List<Graphic> { B.Text("Empty", slot.transform, "Vuoto") });
		B.Set(v, "buttonElements", new List<Graphic> { B.Img("SlotArrow", slot.transform, "next_arrow") });
		B.Set(v, "_button", slot);
		B.Set(v, "_locationThumbSprites", Prefabs.SaveThumbs);
		B.Set(s, "saveFileTemplate", v);
		B.Btn("CloseSaves", go.transform, s.OnclickToggleMenuButton, "Chiudi");
	}

	// progress bar, ring counter and runner SFX: the DreamGear's UI, the final push's and the workbench's
	public static void RunnerHud(Transform parent, string prefix)
	{
		// prefix starts the name of each object created here, so several of these HUDs can share a
		// parent without duplicate names.
		var bar = B.Go(prefix + "ProgressBar", parent);
		var pb = bar.AddComponent<RunnerProgressBar>();
		B.Set(pb, "fillBar", (RectTransform)B.Img(prefix + "ProgressFill", bar.transform).transform);
		B.Set(pb, "sonicIcon", B.Img(prefix + "ProgressIcon", bar.transform));
		B.Set(pb, "defaultSprite", B.Spr("progress_icon"));
		B.Set(pb, "outfitSprite", B.Spr("progress_icon_outfit"));
		var rings = B.Go(prefix + "RingsCounter", parent);
		B.Set(rings.AddComponent<RunnerRingsCounter>(), "text", B.Text(prefix + "Rings", rings.transform));
		var ra = B.Obj(prefix + "RunnerAudio", parent).AddComponent<RunnerAudioManager>();
		var sfx = new List<RunnerAudioManager.RunnerSFXKey>();
		// Each of the eleven runner sound names maps to the clip named runner_ followed by that
		// name, all built with the same 0.5 argument. For example, Jump maps to runner_Jump.
		foreach (var n in new[] { "Ring", "Destroy", "BossHit", "Spring", "Crusher", "LoseRings", "Jump", "Hurt", "Emerald", "Exit_SS", "LedgeBreak" })
			sfx.Add(new RunnerAudioManager.RunnerSFXKey { name = n, clip = B.Sfx("runner_" + n, 0.5f) });
		B.Set(ra, "sfxList", sfx);
	}

	static void DreamGear(Transform canvas, Camera cam)
	{
		// Builds the minigame frame. Its Animator gets a boot clip and two named clips, PlayerWon
		// and Hide, and the Hide clip names OnDreamGearHidden, which DreamGearHideClip answers by
		// deactivating the frame.
		var go = B.Go("DreamGear", canvas);
		var rgm = go.AddComponent<RunnerGameManager>();
		var anim = go.AddComponent<Animator>();
		go.AddComponent<DreamGearHideClip>();
		Host.SetAnimatorClips(anim, Host.Clip("DreamGearBoot", 2f, "BootAnimationFinished"), new Dictionary<string, AnimationClip>
		{
			{ "PlayerWon", Host.Clip("DreamGearWin", 3f, "WinAnimationFinished") },
			{ "Hide", Host.Clip("DreamGearHide", 0.5f, "OnDreamGearHidden") }
		});
		B.Set(rgm, "levelsDB", Prefabs.LevelsDB);
		B.Set(rgm, "renderCamera", cam);
		B.Set(rgm, "animator", anim);
		B.Set(rgm, "levelIDText", B.Text("LevelID", go.transform));
		B.Set(rgm, "playerName", B.Text("DreamGearPlayer", go.transform));
		// The music clip is set directly along with its address "dreamgear", and the start sound
		// is set the same way.
		rgm.minigameMusic = B.Sfx("dreamgear", 120f);
		rgm.minigameMusicAddress = "dreamgear";
		rgm.dreamGearStartSfx = B.Sfx("dreamgear_start");
		// Retry, CheatWin and CheatLose call RestartLevel, OnWin and OnLose on the
		// RunnerGameManager directly.
		B.Btn("Retry", go.transform, rgm.RestartLevel, "Riprova");
		B.Btn("CheatWin", go.transform, rgm.OnWin, "Vinci");
		B.Btn("CheatLose", go.transform, rgm.OnLose, "Perdi");
	}
}

static partial class Scenes
{
	// RunnerWorkbench: the level editor over a track from the runner prefab; Prototype: the same with PrototypeManager's menus
	static void Audio()
	{
		// Three child sources are created: general effects, UI effects, and a music source set to
		// loop.
		var audio = Root("AudioManager");
		var am = audio.gameObject.AddComponent<AudioManager>();
		B.Set(am, "sfxSource", B.Obj("SFXSource", audio).AddComponent<AudioSource>());
		B.Set(am, "UIsfxSource", B.Obj("UISFXSource", audio).AddComponent<AudioSource>());
		var music = B.Obj("MusicSource", audio).AddComponent<AudioSource>();
		music.loop = true;
		B.Set(am, "musicSource", music);
	}

	static void Workbench(bool prototype)
	{
		Begin();
		Root("EventManager").gameObject.AddComponent<EventManager>();
		MainCamera("RunnerCameraShake");
		Audio();
		// Prefabs.Runner builds the runner under the Runner root and returns its track. Later the
		// editor's runnerGameRoot is taken from that track's parent.
		var track = Prefabs.Runner(Root("Runner"));
		var level = Root("Level");
		var tiles = B.Obj("LevelTiles", level);
		var projectiles = B.Obj("LevelProjectiles", level);
		var preview = Root("TilePreview");

		var canvas = Root("EditorCanvas", true);
		canvas.gameObject.AddComponent<Canvas>();
		var ed = B.Add<RunnerLevelEditor>("LevelEditor", canvas);
		B.Set(ed, "levelsDB", Prefabs.LevelsDB);
		var edit = B.Tog("EditMode", canvas, "Modifica");
		// Edit mode starts on and is set without notifying listeners.
		edit.SetIsOnWithoutNotify(true);
		B.Set(ed, "editMode", edit);
		var ui = B.Go("EditorUI", canvas);
		B.Set(ed, "editorUI", ui);
		var levels = B.Drop("LevelSelect", ui.transform);
		// Both dropdowns pass themselves as the argument when B.Wire calls the editor's change
		// methods.
		B.Wire(levels.onValueChanged, levels.gameObject, ed, "LevelSelectDropdownChanged", levels);
		B.Set(ed, "levelSelectDropDown", levels);
		var types = B.Drop("TileType", ui.transform);
		B.Wire(types.onValueChanged, types.gameObject, ed, "TileDropdownChanged", types);
		B.Set(ed, "tileTypeDropDown", types);
		B.Set(ed, "levelName", B.Input("LevelName", ui.transform));
		B.Set(ed, "speed", B.Input("Speed", ui.transform));
		B.Set(ed, "ringsToWin", B.Input("RingsToWin", ui.transform));
		B.Set(ed, "dbIdText", B.Text("DBID", ui.transform));
		B.Set(ed, "rowsText", B.Text("Rows", ui.transform));
		B.Set(ed, "timeEstText", B.Text("TimeEstimate", ui.transform));
		B.Set(ed, "saveBtn", B.Btn("Save", ui.transform, null, "Salva"));
		B.Set(ed, "saveAsNewBtn", B.Btn("SaveAsNew", ui.transform, null, "Salva come nuovo"));
		var game = B.Go("GameUI", canvas);
		B.Text("PlayModeLabel", game.transform, "Gioco");
		B.Set(ed, "gameUI", game);
		B.Set(ed, "levelRoot", level);
		B.Set(ed, "levelTileRoot", tiles.transform);
		B.Set(ed, "levelProjectileRoot", projectiles.transform);
		B.Set(ed, "tileTypePreview", preview);
		B.Set(ed, "runnerGameRoot", track.transform.parent.gameObject);
		B.Set(ed, "runnerGameTrack", track);
		B.Set(ed, "tileColor1", new Color(0.67f, 0.53f, 0.24f));
		B.Set(ed, "tileColor2", new Color(0.42f, 0.31f, 0.09f));
		// Prototype adds its root before Wake, so it is activated together with the others and
		// after them.
		if (prototype) Prototype();
		Wake();
	}

	static void Prototype()
	{
		// Adds a root with three minigame start buttons plus retry and quit, and a train sprite
		// that starts on the back sprite. doTrain is switched on and RingsToWin is fixed at 15.
		var root = Root("PrototypeManager", true);
		var pm = root.gameObject.AddComponent<PrototypeManager>();
		var menu = B.Go("PrototypeMenu", root);
		B.Btn("Survival", menu.transform, pm.StartSurvivalMiniGame, "Sopravvivi");
		B.Btn("Collect", menu.transform, pm.StartCollectMiniGame, "Raccogli anelli");
		B.Btn("Race", menu.transform, pm.StartRaceMiniGame, "Corsa");
		// sceneRoots holds only the menu.
		B.Set(pm, "sceneRoots", new List<GameObject> { menu });
		B.Btn("RetryPrototype", root, pm.RetryMinigame, "Riprova");
		B.Btn("QuitPrototype", root, pm.Quit, "Esci");
		var train = B.Obj("PrototypeTrain", root).AddComponent<SpriteRenderer>();
		train.sprite = B.Spr("train_back");
		B.Set(pm, "trainRenderer", train);
		B.Set(pm, "trainBack", B.Spr("train_back"));
		B.Set(pm, "trainFront", B.Spr("train_front"));
		pm.doTrain = true;
		pm.RingsToWin = 15;
	}
}

// Stand-in for the DreamGear hide clip's active-state curve: the clip ends with the DreamGear switched off.
public class DreamGearHideClip : MonoBehaviour
{
	/// <summary>
	/// Deactivates the whole DreamGear object, including its RunnerGameManager and Animator.
	/// </summary>
	void OnDreamGearHidden() => gameObject.SetActive(false);
}
