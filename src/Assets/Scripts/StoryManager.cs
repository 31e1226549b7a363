/*
 * Wraps an ink Story built from a JSON text asset and steps through it. Each Continue takes one
 * line: lines containing ">>>>" go to InkParser, other lines go to DialogView, and the line's tags
 * go to ParseTag, which turns them into StageManager calls. When the story can't continue it shows
 * choices or an error line. StartStory must run before anything touches the story; it raises
 * OnCreateStory and the StoryInitialized event so listeners such as StageManager can attach
 * variable observers.
 */
using Ink.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StoryManager : MonoBehaviour
{
	private static StoryManager _instance;

	private Story _story;

	/// <summary>
	/// Lowercased, trimmed speaker of the last spoken line, or empty after narration; tags that
	/// name no character act on it.
	/// </summary>
	private string currentSpeaker = "";

	[SerializeField]
	private TextAsset inkJSONAsset;

	public static StoryManager Instance
	{
		get => _instance;
	}

	public Story story => _story;

	public static event Action<Story> OnCreateStory;

	private void Awake()
	{
		_instance = this;
	}

	public void StartStory()
	{
		_story = new Story(inkJSONAsset.text);
		StoryManager.OnCreateStory?.Invoke(story);
		EventManager.TriggerEvent("StoryInitialized", null);
		Continue();
	}

	public void ObserveVariable(string variable, Story.VariableObserver OnChange)
	{
		_story.ObserveVariable(variable, OnChange);
	}

	public void StopObservingVariable(string variable, Story.VariableObserver OnChange)
	{
		_story.RemoveVariableObserver(OnChange, variable);
	}

	public object GetVariableState(string variable)
	{
		return story.variablesState[variable];
	}

	public string GetPlayerName()
	{
		return (string)story.variablesState["PLAYER_NAME"];
	}

	public void GoToKnot(string knotIn)
	{
		story.ChoosePathString(knotIn);
		Continue();
	}

	/// <summary>
	/// The argument is passed as the knot's single parameter and the call stack is reset before
	/// continuing.
	/// </summary>
	public void GoToKnot(string knotIn, object arguments)
	{
		story.ChoosePathString(knotIn, resetCallstack: true, new object[1] { arguments });
		Continue();
	}

	public void EvaluateFunction(string function, string param)
	{
		story.EvaluateFunction(function, new object[1] { param });
	}

	public void SetVariable(string variable, object value)
	{
		story.variablesState[variable] = value;
	}

	/// <summary>
	/// A line that InkParser handles as a function is consumed and the next line fetched at once by
	/// recursion, so runs of command lines advance in one call and their tags are not parsed here.
	/// A "&gt;&gt;&gt;&gt;" line that fails to parse shows no text but still has its tags parsed,
	/// as does empty text.
	/// </summary>
	public void Continue()
	{
		string text = "";
		if (story.canContinue)
		{
			text = story.Continue();
			if (!string.IsNullOrEmpty(text))
			{
				if (text.Contains(">>>>"))
				{
					if (InkParser.ParseAsFunction(text))
					{
						Continue();
						return;
					}
				}
				else
				{
					DialogView.Instance.ToggleClickInput(flag: true);
					UpdateDialog(text);
				}
			}
			ParseAllCurrentTags();
		}
		else if (story.currentChoices.Count > 0)
		{
			DialogView.Instance.ToggleClickInput(flag: true);
			DialogView.Instance.ShowChoices();
		}
		else
		{
			DialogView.Instance.ToggleClickInput(flag: true);
			DialogView.Instance.UpdateDialog("ERROR: Story cannot continue and has no dialog choices");
		}
	}

	/// <summary>
	/// "Guard:: Halt" shows "Halt" spoken by "Guard", stores "guard" as currentSpeaker and
	/// highlights that character on stage. Any text without exactly one "::" is shown as narration
	/// and clears the speaker.
	/// </summary>
	private void UpdateDialog(string text)
	{
		text = text.Trim();
		string[] parts = text.Split("::");
		if (parts.Length == 2)
		{
			DialogView.Instance.UpdateDialog(parts[0].Trim(), parts[1].Trim());
			currentSpeaker = SanitizeString(parts[0]);
			StageManager.Instance.CharacterSpeaks(currentSpeaker);
		}
		else
		{
			DialogView.Instance.UpdateDialog(text);
			currentSpeaker = "";
		}
	}

	/// <summary>
	/// Pauses progression and captures a GameManager snapshot, so the delayed continue is dropped
	/// if the game state changed meanwhile.
	/// </summary>
	public void DelayedContinue(float delay)
	{
		EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object>
		{
			{
				"pauseStoryProgression",
				true
			}
		});
		StartCoroutine(WaitThenContinue(delay, GameManager.Instance.GetCurrentStateSnapshot()));
	}

	private IEnumerator WaitThenContinue(float delay, GameManager.GameStateSnapshot gameStateSnapshot)
	{
		DialogView.Instance.ToggleClickInput(flag: false);
		yield return new WaitForSeconds(delay);
		// With a stale snapshot, neither the pause nor the click block is lifted here.
		if (GameManager.Instance.IsStateSnapshotUpToDate(gameStateSnapshot))
		{
			DialogView.Instance.ToggleClickInput(flag: true);
			EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object>
			{
				{
					"pauseStoryProgression",
					false
				}
			});
			Continue();
		}
	}

	public void ParseAllCurrentTags()
	{
		if (story.currentTags.Count <= 0)
		{
			return;
		}
		foreach (string currentTag in story.currentTags)
		{
			ParseTag(currentTag);
		}
	}

	/// <summary>
	/// Tags are colon-separated, and the first part names the command, compared lowercased and
	/// trimmed. Commands with a parameter accept "character_value" or just "value", the latter
	/// applying to currentSpeaker. For example, "expression: guard_angry" sets the guard's
	/// expression, while "expression: angry" sets the speaker's. Unrecognized tags are logged as
	/// errors.
	/// </summary>
	private void ParseTag(string tag)
	{
		Debug.Log("Found Tag " + tag);
		bool parsed = false;
		string[] parts = tag.Split(':');
		string log = "Parse as command: " + SanitizeString(parts[0]) + "  parameters: ";
		for (int i = 1; i < parts.Length; i++)
		{
			log = log + SanitizeString(parts[i]) + ", ";
		}
		Debug.Log(log);
		if (parts.Length >= 2)
		{
			if (SanitizeString(parts[0]) == "expression")
			{
				string[] expressionParts = SanitizeString(parts[1]).Split("_");
				if (expressionParts.Length == 2)
				{
					StageManager.Instance.SetExpression(SanitizeString(expressionParts[0]), SanitizeString(expressionParts[1]));
				}
				else
				{
					StageManager.Instance.SetExpression(currentSpeaker, SanitizeString(parts[1]));
				}
				parsed = true;
			}
			else if (SanitizeString(parts[0]) == "face")
			{
				string[] faceParts = SanitizeString(parts[1]).Split("_");
				if (faceParts.Length == 2)
				{
					StageManager.Instance.FaceDirection(SanitizeString(faceParts[0]), SanitizeString(faceParts[1]));
				}
				else
				{
					StageManager.Instance.FaceDirection(currentSpeaker, SanitizeString(parts[1]));
				}
				parsed = true;
			}
			else if (SanitizeString(parts[0]) == "enter")
			{
				StageManager.Instance.EnterCharacter(SanitizeString(parts[1]));
				parsed = true;
			}
			else if (SanitizeString(parts[0]) == "animateinfrom")
			{
				string characterName = currentSpeaker;
				string direction = "";
				if (parts.Length > 1)
				{
					string[] animateParts = SanitizeString(parts[1]).Split("_");
					if (animateParts.Length > 1)
					{
						characterName = SanitizeString(animateParts[0]);
						direction = SanitizeString(animateParts[1]);
					}
					else
					{
						direction = SanitizeString(animateParts[0]);
					}
				}
				StageManager.Instance.AnimateCharacterIn(characterName, direction);
				parsed = true;
			}
			else if (SanitizeString(parts[0]) == "exit")
			{
				string[] exitParts = SanitizeString(parts[1]).Split("_");
				string exitTarget = SanitizeString(exitParts[0]);
				string direction = ((exitParts.Length > 1) ? SanitizeString(exitParts[1]) : "");
				// "allinstant" destroys all characters at once, "all" plays each character's exit,
				// and any other word is a single character name.
				if (exitTarget == "allinstant")
				{
					StageManager.Instance.ClearCharacters();
				}
				else if (exitTarget == "all")
				{
					StageManager.Instance.ExitAllCharacters(direction);
				}
				else
				{
					StageManager.Instance.ExitCharacter(exitTarget, direction);
				}
				parsed = true;
			}
			else if (SanitizeString(parts[0]) == "move")
			{
				// Reparses the whole lowercased tag by spaces, so names must touch their keys:
				// "move:guard to:left from:right" moves guard from the left mark's opposite, the
				// right mark, to left. Position names are therefore looked up lowercased.
				string[] words = SanitizeString(tag).Split(' ');
				string fromStagePosition = "";
				string toStagePosition = "";
				string characterName = "";
				foreach (string word in words)
				{
					if (word.Contains("from:"))
					{
						fromStagePosition = word.Replace("from:", "").Trim();
					}
					else if (word.Contains("to:"))
					{
						toStagePosition = word.Replace("to:", "").Trim();
					}
					else if (word.Contains("move:"))
					{
						characterName = word.Replace("move:", "").Trim();
					}
				}
				if (string.IsNullOrWhiteSpace(characterName))
				{
					characterName = currentSpeaker;
				}
				StageManager.Instance.EnterCharacter(characterName);
				StageManager.Instance.MoveCharacter(characterName, toStagePosition, fromStagePosition);
				parsed = true;
				Debug.Log("move " + characterName + " to " + toStagePosition + ", from " + fromStagePosition);
			}
			else if (SanitizeString(parts[0]) == "stage")
			{
				// "stage: guard_left" places the guard on the left mark immediately; a single
				// value positions currentSpeaker.
				string[] stageParts = parts[1].Trim().Split("_");
				if (stageParts.Length == 2)
				{
					StageManager.Instance.EnterCharacter(SanitizeString(stageParts[0]));
					StageManager.Instance.PositionCharacter(SanitizeString(stageParts[0]), SanitizeString(stageParts[1]));
				}
				else
				{
					StageManager.Instance.PositionCharacter(currentSpeaker, SanitizeString(parts[1].Trim()));
				}
				parsed = true;
			}
			else if (SanitizeString(parts[0]) == "bringfront")
			{
				if (parts.Length == 2)
				{
					StageManager.Instance.BringToFront(SanitizeString(parts[1]));
				}
				parsed = true;
			}
		}
		else if (SanitizeString(parts[0]) == "animatein")
		{
			StageManager.Instance.AnimateCharacterIn(currentSpeaker);
			parsed = true;
		}
		else if (SanitizeString(parts[0]) == "bringfront")
		{
			StageManager.Instance.BringToFront(currentSpeaker);
			parsed = true;
		}
		if (!parsed)
		{
			Debug.LogError("Failed to parse tag[" + tag + "]");
		}
	}

	private string GetTagParam(string tagIn)
	{
		string result = "";
		string[] parts = tagIn.Split(":");
		if (parts.Length == 2)
		{
			result = parts[1].Trim();
		}
		return result;
	}

	private string SanitizeString(string stringIn)
	{
		return stringIn.ToLower().Trim();
	}

	/// <summary>
	/// Replaces the story's runtime state with the saved ink JSON.
	/// </summary>
	public void LoadStoryState(string inkJson, bool inConversation)
	{
		story.state.LoadJson(inkJson);
	}
}
