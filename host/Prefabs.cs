// Stand-in for the game's prefabs, ScriptableObject assets and addressable groups; art and audio are blank placeholders.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.UI;

static partial class Prefabs
{
	/// <summary>
	/// Filled in Build from Data/RunnerLevelsDB.json before the environments are made, because
	/// Environment hands it to the Final_Push manager.
	/// </summary>
	public static RunnerLevelsDB LevelsDB;
	public static DialogChoiceButton Choice;
	public static SpriteAtlas SaveThumbs;
	public static GameObject HelpPopup;
	static Transform holder;

	/// <summary>
	/// Combined with Expressions, these give one atlas per character with sprites named like
	/// "portrait_arm_happy".
	/// </summary>
	public static readonly string[] Portraits = { "conductor", "arm", "contessa", "train" };
	public static readonly string[] Expressions = { "default", "happy", "sad", "angry", "surprised" };
	public static readonly string[] StageImages = { "foto_vittima", "vignetta_1", "vignetta_2", "fumetto_1", "fumetto_2", "lavagna_indizi", "binari_notte" };
	public static readonly string[] Music = { "notte", "salone", "inseguimento", "titoli", "dreamgear" };
	public static readonly string[] Sfx = { "oggetto", "fischio" };

	// templates live under an inactive holder, so they never wake; only their clones do
	public static void Build()
	{
		// Every template below is parented under this holder, so it has to exist before any helper
		// runs; Boot calls Build after clearing B's caches and before loading a scene.
		var h = new GameObject("Prefabs");
		h.SetActive(false);
		Object.DontDestroyOnLoad(h);
		holder = h.transform;

		LevelsDB = ScriptableObject.CreateInstance<RunnerLevelsDB>();
		// FromJsonOverwrite fills the existing instance, so fields missing from the JSON keep
		// their defaults.
		JsonUtility.FromJsonOverwrite(HostProgram.Asset("Data/RunnerLevelsDB.json"), LevelsDB);
		var thumbs = new List<Sprite>();
		// One thumbnail per entry of Scenes.Environments, named "save_thumb_" plus the entry.
		foreach (var e in Scenes.Environments) thumbs.Add(B.Spr("save_thumb_" + e));
		SaveThumbs = Host.SpriteAtlas(thumbs.ToArray());
		SaveThumbs.name = "SaveThumbnails";
		Choice = ChoiceButton();
		HelpPopup = B.Go("HelpPopup", holder, 800, 600);
		B.Text("HelpText", HelpPopup.transform, "Clicca o premi Spazio per andare avanti. Esc apre la pausa.");
		// The close button calls Close on a PopupScreenBehavior added to the popup root, not to
		// the button.
		Host.AddPersistentListener(B.Btn("ClosePopup", HelpPopup.transform, null, "Chiudi").onClick, HelpPopup.AddComponent<PopupScreenBehavior>().Close);

		Host.RegisterAddressable("Screens/TitleScreen", Title());
		Host.RegisterAddressable("Screens/Credits", Credits());
		Host.RegisterAddressable("Screens/NameEntryScreen", NameEntry());
		Host.RegisterAddressable("Screens/ArcadeScreen", ChoiceScreen<ArcadeScreen>("ArcadeScreen", "Flipper", "CorsaSpaziale", "Tetramino"));
		Host.RegisterAddressable("Screens/WhoDunnitScreen", ChoiceScreen<WhoDunnitScreen>("WhoDunnitScreen", "Capotreno", "Contessa", "Braccio"));
		Host.RegisterAddressable("Screens/LibraryMapScreen", ChoiceScreen<LibraryMapScreen>("LibraryMapScreen", "Gialli", "Poesia", "Atlanti"));
		Host.RegisterAddressable("Environments/Name_Entry", Environment("Name_Entry", 1920));
		Host.RegisterAddressable("Environments/Lounge", Environment("Lounge", 3840, ("Conductor", "DreamGear"), ("Contessa", "Lounge.contessa"), ("Arm", "Errori"), ("Window", "")));
		Host.RegisterAddressable("Environments/Final_Push", Environment("Final_Push", 1920));
		// Runner returns the TrackManager on "Track", whose parent is the "RunnerGame" root, so
		// the whole runner hierarchy is what gets registered.
		Host.RegisterAddressable("Minigames/Runner", Runner(holder).transform.parent.gameObject);

		foreach (var c in Portraits)
		{
			var sprites = new List<Sprite>();
			foreach (var e in Expressions) sprites.Add(B.Spr("portrait_" + c + "_" + e));
			var atlas = Host.SpriteAtlas(sprites.ToArray());
			atlas.name = "portraits_" + c;
			Host.RegisterAddressable("portraits/" + c, atlas);
		}
		foreach (var s in StageImages) Host.RegisterAddressable("StageImages/" + s, B.Spr(s));
		// Music placeholders are 120 seconds long and effects 1 second.
		foreach (var m in Music) Host.RegisterAddressable("Music/" + m, B.Sfx(m, 120f));
		foreach (var s in Sfx) Host.RegisterAddressable("SFX/" + s, B.Sfx(s, 1f));

		// The file must hold a top-level "items" array; each entry is applied to a fresh
		// InventoryItem.
		foreach (var json in (JArray)JObject.Parse(HostProgram.Asset("Data/InventoryItems.json"))["items"])
		{
			var item = ScriptableObject.CreateInstance<InventoryItem>();
			JsonUtility.FromJsonOverwrite(json.ToString(), item);
			// NameSafe names the asset and, when the JSON gave no close-up thumbnail, the fallback
			// sprite "item_" plus NameSafe.
			item.name = item.NameSafe;
			if (item.ThumbnailCloseup == null) item.ThumbnailCloseup = B.Spr("item_" + item.NameSafe);
			Host.RegisterAddressableLabel("InventoryItem", item);
		}
	}

	static GameObject Screen(string name)
	{
		var go = B.Screen(name, holder);
		// A CanvasGroup starts with blocksRaycasts on, so adding it does not keep the screen from
		// counting as covering in HostProgram.BlocksScreen.
		go.AddComponent<CanvasGroup>();
		return go;
	}

	static DialogChoiceButton ChoiceButton()
	{
		var b = B.Btn("Choice", holder);
		var c = b.gameObject.AddComponent<DialogChoiceButton>();
		B.Set(c, "_button", b);
		B.Set(c, "_backing", b.GetComponent<Image>());
		B.Set(c, "_text", B.Text("ChoiceText", b.transform));
		// Each type string is paired with its icon sprite, while the button's own Image starts
		// with "choice_default".
		B.Set(c, "availableTypes", new List<DialogChoiceButton.ChoiceType>
		{
			new DialogChoiceButton.ChoiceType { Type = "Inventory", Sprite = B.Spr("choice_inventory") },
			new DialogChoiceButton.ChoiceType { Type = "Ask", Sprite = B.Spr("choice_ask") },
			new DialogChoiceButton.ChoiceType { Type = "Accuse", Sprite = B.Spr("choice_accuse") }
		});
		b.GetComponent<Image>().sprite = B.Spr("choice_default");
		return c;
	}

	static GameObject Title()
	{
		var go = Screen("TitleScreen");
		var t = go.AddComponent<TitleScreen>();
		var anim = go.AddComponent<Animator>();
		// The animator gets a 4-second intro clip and a zero-length "Skip" clip.
		Host.SetAnimatorClips(anim, Host.Clip("TitleIntro", 4f), new Dictionary<string, AnimationClip> { { "Skip", Host.Clip("TitleSkipped", 0f) } });
		B.Set(t, "_animator", anim);
		t.titleScreenMusic = B.Sfx("title", 120f);
		B.Btn("SkipIntro", go.transform, t.SkipIntro);
		var logo = B.Img("Logo", go.transform, "title_logo").gameObject.AddComponent<OscillateScale>();
		B.Set(logo, "range", new Vector3(0.03f, 0.03f, 0));
		B.Set(logo, "speed", new Vector3(2f, 2f, 0));
		var newGame = B.Btn("NewGame", go.transform, null, "Nuova partita");
		// The confirm sound goes through an InspectorCall with the clip as object argument and is
		// registered before OnClickNewGame on the same event.
		B.Wire(newGame.onClick, newGame.gameObject, go.AddComponent<PlaySFX>(), "UIPlay", B.Sfx("ui_confirm", 0.5f));
		Host.AddPersistentListener(newGame.onClick, t.OnClickNewGame);
		// No click listener is added; the TriggerEventButton holds only the event name
		// "OpenLoadMenu".
		B.Set(B.Btn("LoadGame", go.transform, null, "Carica").gameObject.AddComponent<TriggerEventButton>(), "_eventName", "OpenLoadMenu");
		B.Btn("Settings", go.transform, t.OnClickSettings, "Impostazioni");
		B.Btn("QuitGame", go.transform, t.OnClickApplicationQuit, "Esci");
		return go;
	}

	static GameObject Credits()
	{
		var go = Screen("Credits");
		var c = go.AddComponent<CreditsScreen>();
		var roll = B.Go("CreditsRoll", go.transform, 1200, 1500);
		B.Text("CreditsText", roll.transform, "Un delitto sull'Espresso Stellare\nScritto e programmato dal team\nGrazie per aver giocato!");
		B.Set(c, "creditsRect", (RectTransform)roll.transform);
		return go;
	}

	static GameObject NameEntry()
	{
		var go = Screen("NameEntryScreen");
		var n = go.AddComponent<NameEntryScreen>();
		B.Text("NamePrompt", go.transform, "Come ti chiami?");
		B.Set(n, "nameInput", B.Input("NameInput", go.transform));
		B.Set(n, "submitButton", B.Btn("Submit", go.transform, null, "Conferma"));
		return go;
	}

	static GameObject ChoiceScreen<T>(string name, params string[] items) where T : MonoBehaviour
	{
		var go = Screen(name);
		var s = go.AddComponent<T>();
		var list = B.Go(name + "Items", go.transform);
		Transform arrow = null;
		// Only ArcadeScreen gets an arrow, and only then do its buttons get hover triggers.
		if (s is ArcadeScreen) B.Set(s, "arrowAnchor", arrow = B.Img("Arrow", go.transform, "arcade_arrow").transform);
		for (int k = 0; k < items.Length; k++)
		{
			var b = B.Btn(items[k], list.transform, null, null);
			((RectTransform)b.transform).anchoredPosition = new Vector2(-400 + 400 * k, -200);
			// The sprite is the screen name without "Screen", lowercased, plus the item:
			// "ArcadeScreen" and "Flipper" give "arcade_flipper".
			b.GetComponent<Image>().sprite = B.Spr(name.Replace("Screen", "").ToLower() + "_" + items[k].ToLower());
			if (arrow != null)
			{
				var enter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
				b.gameObject.AddComponent<EventTrigger>().triggers.Add(enter);
				// An EventTrigger callback is a UnityEvent<BaseEventData>, so Wire uses that
				// overload; HostProgram.Hover fires it through OnPointerEnter.
				B.Wire(enter.callback, b.gameObject, s, "OnLineItemHover", b.transform);
			}
			// Both hover and click handlers get the button's own Transform as object argument.
			B.Wire(b.onClick, b.gameObject, s, "OnLineItemClicked", b.transform);
		}
		return go;
	}

	static GameObject Environment(string name, float width, params (string who, string knot)[] characters)
	{
		// Wider environments shift left by 600: the 3840-wide Lounge sits at x -600, the 1920-wide
		// ones at 0.
		var go = B.Go(name, holder, width, 1080, width > 1920 ? -600 : 0, 0);
		B.Img("Background", go.transform, "env_" + name.ToLower());
		var chars = B.Group("Characters", go.transform);
		foreach (var (who, knot) in characters)
		{
			var b = B.Btn(who, chars.transform);
			b.GetComponent<Image>().sprite = B.Spr("env_character_" + who.ToLower());
			// The knot is StartDialogAt's argument; an empty knot such as the Window's still
			// counts as one, so the one-parameter method is called with "".
			B.Wire(b.onClick, b.gameObject, b.gameObject.AddComponent<StartDialog>(), "StartDialogAt", knot);
			b.gameObject.AddComponent<HoverEffect>();
		}
		if (name == "Lounge")
		{
			var poster = B.Btn("Poster", go.transform);
			var cycle = poster.gameObject.AddComponent<CycleScreenAssets>();
			poster.GetComponent<Image>().sprite = B.Spr("poster_0");
			B.Set(cycle, "image", poster.GetComponent<Image>());
			B.Set(cycle, "screenAssets", new[] { B.Spr("poster_0"), B.Spr("poster_1"), B.Spr("poster_2") });
			// Each poster click calls UpdateImage on a CycleScreenAssets that holds the three
			// poster sprites.
			Host.AddPersistentListener(poster.onClick, cycle.UpdateImage);
		}
		if (name == "Final_Push")
		{
			var fpm = B.Go("FinalPush", go.transform).AddComponent<FinalPushManager>();
			// LevelsDB is already loaded here because Build fills it before making environments.
			B.Set(fpm, "_runnerLevelsDB", LevelsDB);
			B.Set(fpm, "debugLevelNameText", B.Text("FinalPushLevel", fpm.transform));
		}
		return go;
	}
}
