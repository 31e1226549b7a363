/*
 * Drives a new game through named story knots with simulated clicks, key presses and waits, then
 * asserts on the text shown, logged errors, scene objects and stage state. Most tests call NewGame
 * and then Free before jumping to a knot. Several call Mark just before the steps whose output Saw
 * and NotSaw then check. ThroughInventory is a shared opening for the choice tests, which continue
 * with Next from where the inventory tutorial ends.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoryTests : Play
{
	/// <summary>
	/// Finds a character in the current stage state by Name; FirstOrDefault yields null when no
	/// character matches, so reading a field of a missing actor throws instead of failing an
	/// assertion.
	/// </summary>
	static StageCharacter.State Actor(string name) => StageManager.Instance.GetState().StageCharacters.FirstOrDefault(c => c.Name == name);

	[Fact] // job 3
	public void DialogRevealsTextSkipsOnClickAdvancesByClickOrSpaceWithNameTags()
	{
		// The range check below depends on TextAnimation being 1, so that 0.2 seconds into the
		// knot only part of the line is visible.
		PlayerPrefs.SetInt("TextAnimation", 1);
		NewGame();
		Wait(3);
		Mark();
		StoryManager.Instance.GoToKnot("Dialogo");
		Wait(0.2f);
		var text = Obj("DialogView/Dialog").GetComponent<TMP_Text>();
		// At this point between 1 and 20 characters are visible. One click must then show the
		// whole line, over 100 characters, without advancing, which is why the Capotreno speaker
		// must not appear yet.
		Assert.InRange(text.maxVisibleCharacters, 1, 20);
		Do("click ClickToContinue", "wait 0.2");
		Assert.True(text.maxVisibleCharacters > 100);
		NotSaw("Speaker: Capotreno");
		// The first click moves past the completed line, and each Space press after a 3-second
		// wait advances once more; the Saw checks below cover every speaker met along the way.
		Do("click ClickToContinue", "wait 3", "press Space", "wait 3", "press Space", "wait 3", "press Space", "wait 3", "press Space");
		// The trailing newline makes the match end right after the name Mario.
		Saw("Speaker: Mario\n");
		Saw("Speaker: Capotreno\nDialog: Mia moglie");
		Saw("Speaker: Moglie del Capotreno");
		Saw("Speaker: Tutti");
		Saw("Speaker: Braccio");
	}

	[Fact]
	public void DialogAdvancesOnlyWhenTheStoryMayAndTrainSpeaksInItsFont()
	{
		NewGame();
		Free();
		// After jumping to NoKnot the name tag object must not exist.
		Knot("NoKnot");
		Assert.Null(Obj("DialogView/NameTag"));
		Knot("Dialogo");
		// Space is pressed while the map is open and must not advance the dialog; the same press
		// after closing the map does.
		Do("click MapButton", "press Space", "wait 1");
		NotSaw("Speaker: Capotreno");
		Do("click CloseMap", "press Space", "wait 1");
		Saw("Speaker: Capotreno");
		Next(); Next(); Next(); Next();
		// Lines spoken by Treno carry a TMP font tag naming the ShareTechMono asset.
		Saw("Speaker: Treno\nDialog: <font=\"ShareTechMono-Regular SDF\">Prossima fermata");
	}

	[Fact] // job 4
	public void StageDirectionsPlaceFaceExpressAndClearCharacters()
	{
		NewGame();
		Free();
		Knot("Palco");
		// The expected positions and facing are the ones the Palco knot's stage directions set.
		Assert.Equal(-450f, Actor("conductor").xPosition);
		Assert.Equal(-1f, Actor("conductor").FaceDirection);
		Assert.Equal(450f, Actor("arm").xPosition);
		Next();
		Wait(0.5f);
		// After one more line the arm's expression is sad, the conductor is not talking, and Shown
		// carries the matching portrait tag.
		Assert.Equal("sad", Actor("arm").Expression);
		Assert.False(Actor("conductor").IsTalking);
		Assert.Contains("<portrait_arm_sad>", Shown);
		// Six more lines reach the end of the scene, where the stage character list must be empty.
		for (int i = 0; i < 6; i++) Next();
		Wait(0.5f);
		Saw("Nel salone restano solo le tazze vuote.");
		Assert.Empty(StageManager.Instance.GetState().StageCharacters);
	}

	[Fact] // job 7, and the tag rule of job 4
	public void UnknownCommandAndUnknownTagAreLoggedAndTheStoryGoesOn()
	{
		NewGame();
		Free();
		Knot("Errori");
		// The unknown command and the unparsable tag are both logged as errors, yet the tagged
		// line is still shown, and one Next closes the dialog view.
		Saw("Error: Unknown story function: NotACommand");
		Saw("Error: Failed to parse tag[inchino]");
		Saw("Dialog: Questa riga ha un segno sconosciuto.");
		Next();
		Assert.Null(Obj("DialogView"));
	}

	[Fact]
	public void EachStoryCommandGoesOnAtOnceOrWaitsAsListed()
	{
		NewGame();
		Free();
		// Every command in this list must make ParseAsFunction return true, going on at once;
		// those in the second list must return false and wait. The call string is the assertion
		// message, so a failure names the command.
		foreach (var call in new[] { "SetTrainChaseStartEnd(0.1, 0.9)", "UnloadFinalPushMinigame", "HighlightInventoryButton", "ScreenShake(0.4, 0.5)",
			"HideImage(closeup)", "ToggleSepiaFilter(false)", "PlayAddressableMusic(notte, 1)", "PlayMusicAfterDelay(salone, 1)", "PlayAddressableSFX(oggetto)",
			"StopMusic(1)", "TestLog(prova)", "PrepareForTooManyChoices", "UnloadTooManyChoices" })
			Assert.True(InkParser.ParseAsFunction(">>>>" + call), call);
		foreach (var call in new[] { "DoEstablishingShot(Prova)", "ShowImage(closeup, foto_vittima)", "FadeToTempBG(StageImages/binari_notte, white)",
			"FadeToBlack(0.1)", "FadeFromBlack(0.1)", "FadeToWhite(0.1)", "FadeFromWhite(0.1)", "InitFinalPushMinigame(7)", "KickflipTrain",
			"StartFinalPushMinigame(7, Titoli)", "StartFinalPushMinigameWithDelay(7, Titoli, 1)", "DoInventoryTutorial", "StartMinigame(5, DreamGear_Esito)",
			"EndConversation", "MoveToScreen(Credits)" })
			Assert.False(InkParser.ParseAsFunction(">>>>" + call), call);
	}

	// the Inventario knot: its tutorial waits for the inventory to be opened and closed
	void ThroughInventory()
	{
		Knot("Inventario");
		Next();
		Next();
		Do("click InventoryButton", "click CloseInventory");
		Reached("Prendi anche la chiave d'ottone e la lettera strappata.");
	}

	[Fact] // job 10
	public void InventoryShowsItemsZoomsAndItsTutorialContinuesOnClose()
	{
		NewGame();
		Free();
		Knot("Inventario");
		// Before the first line the inventory button is fully transparent and the letter clue icon
		// is absent; one Next makes the button opaque with its highlight ping.
		Assert.Equal(0f, Obj("InventoryButton").GetComponent<CanvasGroup>().alpha);
		Assert.Null(Obj("LetterClueIcon"));
		Next();
		Assert.Equal(1f, Obj("InventoryButton").GetComponent<CanvasGroup>().alpha);
		Assert.NotNull(Obj("InventoryButton/InventoryHighlightPing"));
		Next();
		Mark();
		// While the tutorial waits, opening the inventory must show the ticket item without
		// advancing the story, and the ping must be gone.
		Do("click ClickToContinue", "wait 1", "click InventoryButton");
		NotSaw("Prendi anche");
		Saw("ItemName: Biglietto");
		Assert.Null(Obj("InventoryHighlightPing"));
		Do("click Zoom");
		Assert.NotNull(Obj("ZoomRoot"));
		Do("click CloseZoom", "click CloseInventory");
		Reached("Prendi anche la chiave d'ottone e la lettera strappata.");
		Assert.NotNull(Obj("LetterClueIcon"));
		// Quitting to title and starting again must restore the transparent button and remove the
		// clue icon, so inventory state does not carry into a new game.
		Do("press Escape", "wait 0.2", "click QuitToTitle", "wait 1", "click NewGame", "wait 1");
		Assert.Equal(0f, Obj("InventoryButton").GetComponent<CanvasGroup>().alpha);
		Assert.Null(Obj("LetterClueIcon"));
	}

	[Fact] // job 5
	public void ChoicesShowAsButtonsWithTypedBackingsAndTooManyChoices()
	{
		NewGame();
		Free();
		ThroughInventory();
		Next();
		Next();
		// Choice buttons are picked by index among the Choice clones; Reached then confirms which
		// branch was taken.
		Do("click Choice(Clone)[1]");
		Reached("L'ha sigillata la polizia ferroviaria.");
		Next();
		Next();
		var shown = Shown;
		// Each choice is expected to bring its typed backing tag, ask or accuse, besides its
		// quoted text.
		Assert.Contains("<choice_ask>", shown);
		Assert.Contains("<choice_accuse>", shown);
		Assert.Contains("\"Dov'era a mezzanotte?\"", shown);
		Do("click Choice(Clone)[0]");
		Reached("Al bar, naturalmente.");
		Next();
		Next();
		// This prompt has seven options, placed in the TooManyChoices list; index 6, the last one,
		// is clicked.
		Assert.Equal(7, Obj("TooManyChoicesList").transform.childCount);
		Do("click Choice(Clone)[6]");
		Reached("Non ricordo. Era buio.");
	}

	[Fact]
	public void InventoryChoiceShowsTheSelectedItem()
	{
		NewGame();
		Free();
		ThroughInventory();
		Next();
		Next();
		Do("click Choice(Clone)[0]");
		Next();
		Next();
		// Choice 2 opens the inventory without a close button. Picking Item(Clone)[2] and ShowItem
		// must store its key in the INVENTORY_SELECTED_ITEM story variable.
		Do("click Choice(Clone)[2]", "wait 0.5");
		Assert.Null(Obj("CloseInventory"));
		Do("click Item(Clone)[2]", "click ShowItem");
		Assert.Equal("letterastrappata", Var("INVENTORY_SELECTED_ITEM"));
		Reached("La mia lettera! Dove l'ha trovata?");
	}

	[Fact] // job 6
	public void ArcadeWhoDunnitAndLibraryScreensTakeAClickAsTheChoiceAndTheArcadeArrowFollowsTheHover()
	{
		NewGame();
		Free();
		Knot("Schermate");
		Next();
		Wait(1);
		var arrow = Obj("ArcadeScreen(Clone)/Arrow").transform;
		var corsa = Obj("CorsaSpaziale").transform.position;
		Do("hover CorsaSpaziale");
		// Hovering puts the arrow on the hovered entry's world position; clicking another entry
		// must leave the arrow's local position where the hover put it.
		Assert.Equal(corsa, arrow.position);
		var hovered = arrow.localPosition;
		Do("click Tetramino", "wait 1");
		Assert.Equal(hovered, arrow.localPosition);
		Reached("Il record è suo.");
		// Each screen takes a click as its choice and is removed afterwards; the one-second waits
		// come before each click and check.
		Assert.Null(Obj("ArcadeScreen(Clone)"));
		Next();
		Wait(1);
		Do("click Contessa", "wait 1");
		Reached("Troppo presto per dirlo.");
		Next();
		Wait(1);
		Do("click Atlanti", "wait 1");
		Reached("Dietro i libri c'è una fotografia.");
		Wait(1);
		Assert.Null(Obj("LibraryMapScreen(Clone)"));
	}

	[Fact] // job 8
	public void StageImagesComicsWhiteboardFadesSepiaLetterboxAndCurtains()
	{
		NewGame();
		Free();
		Knot("Effetti");
		Reached("Il signor Bianchi, la sera prima.");
		Assert.Contains("<foto_vittima>", Shown);
		Next();
		Reached("Così lo abbiamo trovato.");
		Next();
		Wait(2);
		Do("click ShowImage-standalonecomic", "wait 2", "click ShowImage-standalonecomic");
		Reached("Mettiamo gli indizi sulla lavagna.");
		Next();
		Reached("Contessa, perché la sua lettera");
		Wait(1);
		// These layout values are read after one-second waits, once the letterbox and curtain
		// transitions have run.
		Assert.Equal(265f, Obj("LetterboxBottom").GetComponent<RectTransform>().anchoredPosition.y);
		Assert.NotNull(Obj("InterrogationBadge"));
		Next();
		Next();
		Reached("Sui binari corre la notte");
		Wait(1);
		Assert.Equal(333f, Obj("Curtains/CurtainLeft").GetComponent<RectTransform>().anchoredPosition.x);
		// Saving while the curtains are shown, going to the title and loading the slot must bring
		// them back at full alpha.
		Do("press Escape", "wait 0.2", "click PauseScreen/Save", "click Slot(Clone)");
		Title();
		Do("click TitleScreen(Clone)/LoadGame", "click Slot(Clone)", "wait 1");
		Assert.Equal(1f, Obj("Curtains").GetComponent<CanvasGroup>().alpha);
		Next();
		Reached("Vent'anni fa", 10);
		// The sepia overlay is present on this line and gone by the next one reached.
		Assert.NotNull(Obj("OverlaySepia"));
		Next();
		Reached("Dal finestrino si vedono solo binari.", 10);
		Assert.Null(Obj("OverlaySepia"));
		Assert.Contains("<binari_notte>", Shown);
		Next();
		Next();
		Reached("Parlami quando sei pronto, Mario.");
	}

	[Fact]
	public void ImagesThatFailToLoadAreLoggedAndTheStoryGoesOn()
	{
		NewGame();
		Free();
		Knot("Dialogo");
		// A missing image still makes ShowImage return false and wait; the failed load is logged
		// and the dialog goes on to the next line.
		Assert.False(InkParser.ParseAsFunction(">>>>ShowImage(closeup, mancante)"));
		Reached("Mia moglie, alle sei.");
		Saw("Error: Asset load unsuccessful: StageImages/mancante");
		Assert.False(InkParser.ParseAsFunction(">>>>ShowImage(comic, mancante)"));
		Reached("Ho urlato così forte");
	}

	[Fact]
	public void ANewGameStartsAfterQuittingWhileBespokeScreensArePreparedButNotShown()
	{
		NewGame();
		Free();
		Knot("Dialogo");
		// Return values are ignored: these calls only prepare screens that are never shown before
		// quitting.
		foreach (var call in new[] { "PrepareForArcadeScreenChoices", "PrepareForWhoDunnitScreenChoices", "PrepareForNameEntry" })
			InkParser.ParseAsFunction(">>>>" + call);
		Do("press Escape", "wait 0.2", "click QuitToTitle", "wait 1", "click NewGame", "wait 1");
		// Even with those screens prepared, the new game must reach name entry with its Submit
		// button.
		Assert.NotNull(Obj("NameEntryScreen(Clone)/Submit"));
	}

	[Fact] // job 9
	public void MapMovesToLoungeWithEstablishingShotPanningAndCharacters()
	{
		NewGame();
		Free();
		Do("click MapButton", "click GoToLounge", "wait 4");
		Assert.Equal("Lounge", GameManager.Instance.GetEnvironmentName());
		Assert.Equal("Lounge Car", Text("RoomTitle"));
		// The room title and backing colour belong to the Lounge; screen shake is checked once the
		// arrival line is reached.
		Assert.Equal(new Color(0.6415094f, 0.09051973f, 0f, 1f), Obj("RoomName/DarkBacking").GetComponent<Image>().color);
		Reached("Il treno sobbalza su uno scambio.");
		Assert.True(GameManager.Instance.currentEnvironment.screenShake.shake_intensity > 0);
		Knot("NoKnot");
		Next();
		Do("wait 1", "click PanRight", "wait 2");
		// The precision argument of 1 compares to one decimal place after panning right.
		Assert.Equal(-1890f, Obj("Lounge(Clone)").GetComponent<RectTransform>().anchoredPosition.x, 1);
		Mark();
		Do("click Contessa", "wait 1");
		Saw("Non ho nulla da dirle, Mario.");
	}

	[Fact] // job 14
	public void MusicPlaysByKeyWithFadeAndFollowsTheVolume()
	{
		NewGame();
		// NewGame is expected to have played the UI confirm sound and started the notte music.
		Assert.Contains("UISFXSource: ♪ ui_confirm", Log);
		Assert.Contains("♪notte playing", Shown);
		Mark();
		AudioManager.Instance.PlayAddressableSFX("oggetto");
		AudioManager.Instance.PlayAddressableSFX("oggetto");
		Wait(2);
		// Two immediate requests for the same effect must give exactly one SFXSource line since
		// Mark; (?m) lets ^ match at each line start.
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(Since, "(?m)^SFXSource: ♪ oggetto"));
		Do("press Escape", "wait 0.2", "click PauseScreen/Settings", "click TabGraphicsAudio", "set MusicVolume 0.3");
		// Setting the music volume slider to 0.3 must be applied to the track already playing.
		Assert.Contains("♪notte playing vol 0.3", Shown);
	}

	[Fact]
	public void DelayedMusicPlaysOnlyIfStillInTheSameEnvironment()
	{
		NewGame();
		Free();
		Knot("Lounge");
		Reached("Il treno sobbalza");
		// Returning to the Lounge within the music delay must drop the pending salone music, so
		// notte keeps playing; the delay started by the second visit does play salone.
		Do("wait 0.5", "click MapButton", "click GoToLounge", "wait 3");
		Assert.Contains("♪notte playing", Shown);
		Mark();
		Reached("Il treno sobbalza");
		Wait(3);
		Assert.Contains("♪salone playing", Shown);
	}
}
