/*
 * Plays the runner minigame from the story: the DreamGear lesson reached through its knot and the
 * Final_Push chase reached from the map. Tests hold and release keys, use the Retry, CheatWin and
 * CheatLose buttons, wait for printed dialog lines and then check the rings, sounds, story tags
 * and which game objects remain.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RunnerTests : Play
{
	// the Conductor's knot starts lesson 5, which waits for the arrows and Space
	void DreamGear()
	{
		NewGame();
		Free();
		Knot("DreamGear");
		Next();
		Wait(3);
	}

	[Fact] // job 15
	public void LessonWaitsForInputThenAWinReturnsTrueToTheKnot()
	{
		DreamGear();
		Assert.Equal("5", Text("DreamGear/LevelID"));
		// The label joins "di" and the player's name with a non-breaking space (U+00A0), not a
		// plain one.
		Assert.Equal("di\u00A0Mario", Text("DreamGearPlayer"));
		Wait(3);
		Assert.NotNull(Obj("InputCheck/ReadyText"));
		Do("hold RightArrow", "wait 0.5", "release RightArrow", "hold Space", "wait 0.3", "release Space");
		Reached("Incredibile! Sei pronto", 40);
		Saw("Rings: 3/3");
		Saw("SFXSource: ♪ runner_Ring");
		Wait(6);
		// Since the knot's Mark, the happy tag must be found exactly once, so a win is reported
		// only once.
		Assert.Single(Regex.Matches(Since, "Found Tag expression: happy"));
		NotSaw("Peccato");
	}

	[Fact]
	public void RetryRestartsTheLevelCheatLoseReturnsFalseAndTheStoryRetries()
	{
		DreamGear();
		Do("click Retry", "wait 4");
		Assert.True(Obj("ProgressFill").GetComponent<RectTransform>().anchorMax.x > 0);
		Do("click CheatLose");
		Reached("Peccato. Riprovi?", 5);
		Wait(1);
		Assert.Null(Obj("DreamGear"));
		Next();
		Mark();
		// Picks the first choice after the loss, which must send the story back to the lesson.
		Do("click Choice(Clone)[0]");
		Next();
		Wait(3);
		Saw("Per fermare la locomotiva");
		Assert.NotNull(Obj("InputCheck/ReadyText"));
		Do("click CheatWin");
		Reached("Incredibile! Sei pronto", 10);
	}

	// the map's Final_Push: the chase (level 7) starts a second after the Conductor's line
	void FinalPush()
	{
		NewGame();
		Free();
		Do("click MapButton", "click GoToFinal_Push");
		Reached("La locomotiva scappa con l'assassino!", 10);
		Next();
	}

	[Fact] // job 16
	public void ChaseKickflipAndTrainBattleWinReturnToTheStory()
	{
		FinalPush();
		Reached("Ora, un kickflip!", 40);
		Assert.NotNull(Obj("TrainBack"));
		Next();
		Reached("Intruso a bordo. Attivo le difese.", 20);
		Assert.NotNull(Obj("TrainFront"));
		Next();
		Reached("Sono sulla locomotiva.", 40);
		Assert.Null(Obj("RunnerGame(Clone)"));
	}

	[Fact]
	public void FinalPushLossRestartsTheLevelBehindAFade()
	{
		FinalPush();
		Do("hold LeftArrow");
		// Holding LeftArrow until the fade is opaque, then waiting for it to clear, covers a loss
		// and the restart behind the fade.
		Assert.True(Until(() => Obj("CameraFade").GetComponent<Image>().color.a > 0.99f, 20));
		Do("release LeftArrow");
		Assert.True(Until(() => Obj("CameraFade").GetComponent<Image>().color.a < 0.01f, 10));
		// Nothing was marked since boot, so the kickflip line must be absent from the whole log.
		NotSaw("Ora, un kickflip!");
	}
}
