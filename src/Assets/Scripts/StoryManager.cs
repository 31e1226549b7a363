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

	private void UpdateDialog(string text)
	{
		text = text.Trim();
		string[] array = text.Split("::");
		if (array.Length == 2)
		{
			DialogView.Instance.UpdateDialog(array[0].Trim(), array[1].Trim());
			currentSpeaker = SanitizeString(array[0]);
			StageManager.Instance.CharacterSpeaks(currentSpeaker);
		}
		else
		{
			DialogView.Instance.UpdateDialog(text);
			currentSpeaker = "";
		}
	}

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

	private void ParseTag(string tag)
	{
		Debug.Log("Found Tag " + tag);
		bool flag = false;
		string[] array = tag.Split(':');
		string text = "Parse as command: " + SanitizeString(array[0]) + "  parameters: ";
		for (int i = 1; i < array.Length; i++)
		{
			text = text + SanitizeString(array[i]) + ", ";
		}
		Debug.Log(text);
		if (array.Length >= 2)
		{
			if (SanitizeString(array[0]) == "expression")
			{
				string[] array2 = SanitizeString(array[1]).Split("_");
				if (array2.Length == 2)
				{
					StageManager.Instance.SetExpression(SanitizeString(array2[0]), SanitizeString(array2[1]));
				}
				else
				{
					StageManager.Instance.SetExpression(currentSpeaker, SanitizeString(array[1]));
				}
				flag = true;
			}
			else if (SanitizeString(array[0]) == "face")
			{
				string[] array3 = SanitizeString(array[1]).Split("_");
				if (array3.Length == 2)
				{
					StageManager.Instance.FaceDirection(SanitizeString(array3[0]), SanitizeString(array3[1]));
				}
				else
				{
					StageManager.Instance.FaceDirection(currentSpeaker, SanitizeString(array[1]));
				}
				flag = true;
			}
			else if (SanitizeString(array[0]) == "enter")
			{
				StageManager.Instance.EnterCharacter(SanitizeString(array[1]));
				flag = true;
			}
			else if (SanitizeString(array[0]) == "animateinfrom")
			{
				string text2 = currentSpeaker;
				string direction = "";
				if (array.Length > 1)
				{
					string[] array4 = SanitizeString(array[1]).Split("_");
					if (array4.Length > 1)
					{
						text2 = SanitizeString(array4[0]);
						direction = SanitizeString(array4[1]);
					}
					else
					{
						direction = SanitizeString(array4[0]);
					}
				}
				StageManager.Instance.AnimateCharacterIn(text2, direction);
				flag = true;
			}
			else if (SanitizeString(array[0]) == "exit")
			{
				string[] array5 = SanitizeString(array[1]).Split("_");
				string text3 = SanitizeString(array5[0]);
				string direction2 = ((array5.Length > 1) ? SanitizeString(array5[1]) : "");
				if (text3 == "allinstant")
				{
					StageManager.Instance.ClearCharacters();
				}
				else if (text3 == "all")
				{
					StageManager.Instance.ExitAllCharacters(direction2);
				}
				else
				{
					StageManager.Instance.ExitCharacter(text3, direction2);
				}
				flag = true;
			}
			else if (SanitizeString(array[0]) == "move")
			{
				string[] array6 = SanitizeString(tag).Split(' ');
				string text4 = "";
				string text5 = "";
				string text6 = "";
				string[] array7 = array6;
				foreach (string text7 in array7)
				{
					if (text7.Contains("from:"))
					{
						text4 = text7.Replace("from:", "").Trim();
					}
					else if (text7.Contains("to:"))
					{
						text5 = text7.Replace("to:", "").Trim();
					}
					else if (text7.Contains("move:"))
					{
						text6 = text7.Replace("move:", "").Trim();
					}
				}
				if (string.IsNullOrWhiteSpace(text6))
				{
					text6 = currentSpeaker;
				}
				StageManager.Instance.EnterCharacter(text6);
				StageManager.Instance.MoveCharacter(text6, text5, text4);
				flag = true;
				Debug.Log("move " + text6 + " to " + text5 + ", from " + text4);
			}
			else if (SanitizeString(array[0]) == "stage")
			{
				string[] array8 = array[1].Trim().Split("_");
				if (array8.Length == 2)
				{
					StageManager.Instance.EnterCharacter(SanitizeString(array8[0]));
					StageManager.Instance.PositionCharacter(SanitizeString(array8[0]), SanitizeString(array8[1]));
				}
				else
				{
					StageManager.Instance.PositionCharacter(currentSpeaker, SanitizeString(array[1].Trim()));
				}
				flag = true;
			}
			else if (SanitizeString(array[0]) == "bringfront")
			{
				if (array.Length == 2)
				{
					StageManager.Instance.BringToFront(SanitizeString(array[1]));
				}
				flag = true;
			}
		}
		else if (SanitizeString(array[0]) == "animatein")
		{
			string characterName = currentSpeaker;
			string direction3 = "";
			StageManager.Instance.AnimateCharacterIn(characterName, direction3);
			flag = true;
		}
		else if (SanitizeString(array[0]) == "bringfront")
		{
			StageManager.Instance.BringToFront(currentSpeaker);
			flag = true;
		}
		if (!flag)
		{
			Debug.LogError("Failed to parse tag[" + tag + "]");
		}
	}

	private string GetTagParam(string tagIn)
	{
		string result = "";
		string[] array = tagIn.Split(":");
		if (array.Length == 2)
		{
			result = array[1].Trim();
		}
		return result;
	}

	private string SanitizeString(string stringIn)
	{
		return stringIn.ToLower().Trim();
	}

	public void LoadStoryState(string inkJson, bool inConversation)
	{
		story.state.LoadJson(inkJson);
	}
}
