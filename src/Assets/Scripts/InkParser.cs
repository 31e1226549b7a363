/*
 * Turns a story line that carries a function-call marker into a call on one of the game's
 * singletons or into an EventManager event. ParseAsFunction takes the text after the first ">>>>",
 * splits it into a name and comma-separated arguments, and then dispatches on the name; its return
 * value tells the caller whether to continue the story at once. ParseInt and ParseFloat read
 * numbers with the invariant culture.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class InkParser
{
	// Runs a ">>>>Name(arg, arg)" line; returns true when the story should continue at once
	public static bool ParseAsFunction(string line)
	{
		// Expects the line to contain ">>>>"; the call is everything after its first occurrence,
		// trimmed.
		string call = line.Substring(line.IndexOf(">>>>") + 4).Trim();
		string name = call;
		string argString = "";
		int open = call.IndexOf('(');
		if (open >= 0)
		{
			name = call.Substring(0, open).Trim();
			// The last ')' closes the argument list, and if none follows '(' everything after '('
			// is taken. For example, ShowImage(closeup, "door", 0.5) gives the name ShowImage and
			// the arguments closeup, door and 0.5.
			int close = call.LastIndexOf(')');
			argString = (close > open ? call.Substring(open + 1, close - open - 1) : call.Substring(open + 1)).Trim();
		}
		// Empty parentheses, or none at all, yield no arguments. Splitting ignores quotes, so a
		// comma inside quoted text still splits.
		string[] args = argString.Length > 0 ? argString.Split(',') : new string[0];
		for (int i = 0; i < args.Length; i++)
		{
			// Spaces are trimmed first, then double quotes, from both ends of each argument.
			args[i] = args[i].Trim().Trim('"');
		}

		// Cases that return false leave the story to be resumed elsewhere: the fades pass
		// StoryManager.Continue as their callback. A required argument that is missing throws
		// IndexOutOfRangeException.
		switch (name)
		{
			case "MoveToScreen":
				GameManager.Instance.MoveToScreen(args[0]);
				return false;
			case "EndConversation":
				GameManager.Instance.EndConversation(args.Length > 0 ? args[0] : "");
				return false;
			case "StartMinigame":
				GameManager.Instance.StartMinigame(ParseInt(args[0]), args[1]);
				return false;
			case "StartFinalPushMinigame":
				GameManager.Instance.StartFinalPushMinigame(ParseInt(args[0]), args[1]);
				return false;
			case "StartFinalPushMinigameWithDelay":
				GameManager.Instance.StartFinalPushMinigameWithDelay(ParseInt(args[0]), args[1], ParseFloat(args[2]));
				return false;
			case "InitFinalPushMinigame":
				EventManager.TriggerEvent("InitFinalPushMinigame", new Dictionary<string, object>
				{
					{ "levelID", ParseInt(args[0]) }
				});
				return false;
			case "KickflipTrain":
				EventManager.TriggerEvent("KickflipTrain", null);
				return false;
			case "DoEstablishingShot":
				EventManager.TriggerEvent("DoEstablishingShot", new Dictionary<string, object>
				{
					{ "Title", argString.Trim('"') }
				});
				return false;
			case "ShowImage":
				// The image key is lowercased, and the fade time defaults to 0.3 when there is no
				// third argument.
				StageManager.Instance.ShowImage(args[0].ToLower(), args[1], args.Length > 2 ? ParseFloat(args[2]) : 0.3f);
				return false;
			case "FadeToTempBG":
				StageManager.Instance.FadeToTempBG(args[0], args.Length > 1 ? args[1] : "black");
				return false;
			case "FadeToBlack":
				StageManager.Instance.FadeToBlack(ParseFloat(args[0]), StoryManager.Instance.Continue);
				return false;
			case "FadeFromBlack":
				StageManager.Instance.FadeFromBlack(ParseFloat(args[0]), StoryManager.Instance.Continue);
				return false;
			case "FadeToWhite":
				StageManager.Instance.FadeToWhite(ParseFloat(args[0]), StoryManager.Instance.Continue);
				return false;
			case "FadeFromWhite":
				StageManager.Instance.FadeFromWhite(ParseFloat(args[0]), StoryManager.Instance.Continue);
				return false;
			case "DoInventoryTutorial":
				InventoryScreen.Instance.DoInventoryTutorial();
				// Dialog clicks are switched off when the inventory tutorial starts.
				DialogView.Instance.ToggleClickInput(false);
				return false;
			case "SetTrainChaseStartEnd":
				EventManager.TriggerEvent("SetTrainChaseStartEnd", new Dictionary<string, object>
				{
					{ "start", ParseFloat(args[0]) },
					{ "end", ParseFloat(args[1]) }
				});
				return true;
			case "UnloadFinalPushMinigame":
				EventManager.TriggerEvent("UnloadFinalPushMinigame", null);
				return true;
			case "HighlightInventoryButton":
				EventManager.TriggerEvent("HighlightInventoryButton", null);
				return true;
			case "ScreenShake":
				// The second value defaults to -1 when only one is given.
				GameManager.Instance.ScreenShake(ParseFloat(args[0]), args.Length > 1 ? ParseFloat(args[1]) : -1.0f);
				return true;
			case "HideImage":
				StageManager.Instance.HideImage(args[0].ToLower());
				return true;
			case "ToggleSepiaFilter":
				StageManager.Instance.ToggleSepiaFilter(bool.Parse(args[0]));
				return true;
			case "PlayAddressableMusic":
				AudioManager.Instance.PlayAddressableMusic(args[0], args.Length > 1 ? ParseFloat(args[1]) : 0f);
				return true;
			case "PlayMusicAfterDelay":
				AudioManager.Instance.PlayMusicAfterDelay(args[0], ParseFloat(args[1]), args.Length > 2 ? ParseFloat(args[2]) : 0f);
				return true;
			case "PlayAddressableSFX":
				AudioManager.Instance.PlayAddressableSFX(args[0]);
				return true;
			case "StopMusic":
				AudioManager.Instance.StopMusic(args.Length > 0 ? ParseFloat(args[0]) : 0f);
				return true;
			case "TestLog":
				DialogView.Instance.TestLog(argString);
				return true;
			case "PrepareForTooManyChoices":
				DialogView.Instance.PrepareForTooManyChoices();
				return true;
			case "UnloadTooManyChoices":
				DialogView.Instance.UnloadTooManyChoices();
				return true;
			case "PrepareForArcadeScreenChoices":
				DialogView.Instance.PrepareForArcadeScreenChoices();
				return true;
			case "HideArcadeScreenChoices":
				DialogView.Instance.HideArcadeScreenChoices();
				return true;
			case "PrepareForNameEntry":
				DialogView.Instance.PrepareForNameEntry();
				return true;
			case "CloseNameEntry":
				DialogView.Instance.CloseNameEntry();
				return true;
			case "PrepareForWhoDunnitScreenChoices":
				DialogView.Instance.PrepareForWhoDunnitScreenChoices();
				return true;
			case "HideWhoDunnitScreenChoices":
				DialogView.Instance.HideWhoDunnitScreenChoices();
				return true;
			case "PrepareForLibraryMapScreenChoices":
				DialogView.Instance.PrepareForLibraryMapScreenChoices();
				return true;
			case "HideLibraryMapScreenChoices":
				DialogView.Instance.HideLibraryMapScreenChoices();
				return true;
			default:
				// An unknown name is logged with the whole call text, and the story still
				// continues.
				Debug.LogError("Unknown story function: " + call);
				return true;
		}
	}

	private static int ParseInt(string value)
	{
		// Throws FormatException for text that is not a whole number.
		return int.Parse(value, CultureInfo.InvariantCulture);
	}

	private static float ParseFloat(string value)
	{
		// Invariant culture reads "1.5" as 1.5 on every system locale, including those that use a
		// decimal comma.
		return float.Parse(value, CultureInfo.InvariantCulture);
	}
}
