/*
 * Boots the Splash or Main scene, walks the title, name entry, pause, settings and credits screens
 * with host commands, and checks the active scene, time scale, audio pause, PlayerPrefs values,
 * labels and printed refusals. Helpers from Play supply the title screen and a new game with a
 * typed name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : Play
{
	[Fact] // job 1
	public void SplashShowsLogoThenMainStartsStoryOnTitleWithMusic()
	{
		Boot("Splash");
		Wait(0.5f);
		Assert.NotNull(Obj("SplashScreen/Logo"));
		// A total of five seconds after boot the splash must have handed over to Main.
		Wait(4.5f);
		Assert.Equal("Main", SceneManager.GetActiveScene().name);
		Do("click SkipIntro");
		// Mark was never called, so these checks search the whole log; no refusal or other line
		// ending in ": SkipIntro" may appear.
		NotSaw(": SkipIntro");
		Assert.Contains("♪title playing", Shown);
		Do("click PanLeft", "click MapButton");
		// The title screen clone lies over the map and pan buttons, so clicks on them are refused.
		Saw("Refused: PanLeft is covered by TitleScreen(Clone)");
		Saw("Refused: MapButton is covered by TitleScreen(Clone)");
	}

	[Fact] // job 2
	public void NewGameMovesToNameEntryAndTypedNameGoesOn()
	{
		NewGame("Mario");
		Assert.Equal("Name_Entry", GameManager.Instance.GetEnvironmentName());
		Assert.Equal("Mario", Var("PLAYER_NAME"));
		Reached("Benvenuto a bordo dell'Espresso Stellare, Mario.");
	}

	[Fact]
	public void EmptyNameIsRefused()
	{
		Title();
		Do("click NewGame", "wait 1", "set NameInput   ", "click Submit", "wait 1");
		// A name of only spaces is not accepted: the Ink variable keeps its default and the Submit
		// button stays on screen.
		Assert.Equal("Barry", Var("PLAYER_NAME"));
		Assert.NotNull(Obj("NameEntryScreen(Clone)/Submit"));
	}

	[Fact]
	public void FailedScreenLoadIsLoggedAndTitleStays()
	{
		Title();
		Mark();
		// A screen name with no matching asset must log an error and leave the title screen in
		// place.
		GameManager.Instance.MoveToScreen("Missing");
		Wait(0.2f);
		Saw("Error: Failed to load screen");
		Assert.NotNull(Obj("TitleScreen(Clone)"));
	}

	[Fact] // job 11
	public void EscapePausesUntilClosedButNotWhileAChildScreenIsOpen()
	{
		NewGame();
		Do("press Escape", "wait 0.2");
		Assert.Equal(0f, Time.timeScale);
		Assert.True(AudioListener.pause);
		Do("click MapButton");
		Saw("Refused: MapButton is covered by PauseScreen");
		// With Settings open over the pause screen, Escape leaves the game paused; after
		// CloseSettings, Escape resumes it.
		Do("click PauseScreen/Settings", "press Escape", "wait 0.5");
		Assert.Equal(0f, Time.timeScale);
		Do("click CloseSettings", "press Escape", "wait 0.5");
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void PauseMenuOpensLicencesQuitsAndQuitsToTitle()
	{
		NewGame();
		Do("press Escape", "wait 0.2", "click PauseScreen/Licenses");
		Assert.NotNull(Obj("OSSCopyrightScreen"));
		Do("click CloseOSS", "click PauseScreen/Quit");
		// Quit only raises Host.QuitRequested, so the pause screen is still there for QuitToTitle,
		// which must also restore time scale 1.
		Assert.True(Host.QuitRequested);
		Do("click QuitToTitle", "wait 0.5");
		Assert.NotNull(Obj("TitleScreen(Clone)"));
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact] // job 13
	public void SettingsAreKeptInPlayerPrefsAcrossRuns()
	{
		Title();
		// Resolution entry 0 sets a width of 1280; each value must still hold after Main is loaded
		// again.
		Do("click TitleScreen(Clone)/Settings", "click TabGraphicsAudio", "set Resolution 0", "set MusicVolume 0.5", "set FullscreenMode false");
		Assert.Equal(1280, Screen.width);
		Do("scene Main", "wait 0.5");
		Assert.Equal(1280, Screen.width);
		Title();
		Assert.Equal(0.5f, AudioManager.Instance.musicVolume);
		Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
	}

	[Fact]
	public void AssistOptionsMarkTheTabActivated()
	{
		Title();
		Do("click TitleScreen(Clone)/Settings", "click TabAssist", "click MinigameSpeedLess");
		// One "less" click leaves MinigameSpeed at 0.9, compared to three decimal places.
		Assert.Equal(0.9f, PlayerPrefs.GetFloat("MinigameSpeed"), 3);
		Assert.Contains("ATTIVATO", Text("TabAssistLabel"));
		Assert.Equal("tab_on", Obj("TabAssist").GetComponent<Image>().sprite.name);
		Do("click MinigameSpeedMore", "set MinigameInvincibility true");
		// The label stays activated while invincibility is on even though the speed is back to
		// normal; it reads "Assist" only once every option is off.
		Assert.Contains("ATTIVATO", Text("TabAssistLabel"));
		Do("set MinigameInvincibility false", "set MinigameNoFloorGaps true");
		Assert.Equal(1, PlayerPrefs.GetInt("MinigameNoFloorGaps"));
		Do("set MinigameNoFloorGaps false");
		Assert.Equal("Assist", Text("TabAssistLabel"));
	}

	[Fact] // job 19
	public void CreditsScrollFasterWhileHeldThenTitleReturns()
	{
		NewGame();
		Knot("Titoli");
		Assert.NotNull(Obj("Credits(Clone)"));
		// Holding the mouse for seven seconds and two more without it must be enough for the
		// credits to finish and the title to come back.
		Do("hold mouse", "wait 7", "release mouse", "wait 2");
		Assert.Null(Obj("Credits(Clone)"));
		Assert.NotNull(Obj("TitleScreen(Clone)"));
	}
}
