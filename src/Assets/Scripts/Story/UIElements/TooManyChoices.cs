/*
 * Rebuilds the panel's buttons from the Ink story's current choices on each call; clicking one
 * chooses that index, runs onComplete, then continues the story.
 */
using System;
using Ink.Runtime;
using UnityEngine;


public class TooManyChoices : MonoBehaviour {
	[SerializeField] private Transform choicesRoot;
	[SerializeField] private DialogChoiceButton choicePrefab;

	public void ShowChoices(Action onComplete) {
		gameObject.SetActive(true);

		foreach (Transform child in choicesRoot) {
			Destroy(child.gameObject);
		}

		foreach (Choice choice in StoryManager.Instance.story.currentChoices) {
			DialogChoiceButton choiceView = Instantiate(choicePrefab, choicesRoot);
			choiceView.gameObject.SetActive(true);
			choiceView.Initialize(choice.text.Trim(), () => {
				// A click while the story has no current choices does nothing, for instance after
				// another button already made the pick.
				if (StoryManager.Instance.story.currentChoices.Count <= 0) {
					return;
				}
				StoryManager.Instance.story.ChooseChoiceIndex(choice.index);
				onComplete?.Invoke();
				StoryManager.Instance.Continue();
			});
		}
	}
}
