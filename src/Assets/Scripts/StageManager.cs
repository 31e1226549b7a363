/*
 * Runs the visual stage for the ink story. One scene-wide instance keeps characters cloned from a
 * template, keyed by name, and close-up image views found among its children, keyed by a
 * normalized object name. StoryManager's tag parser calls into it to enter, move, pose and remove
 * characters. Story variables drive the letterbox and curtains through observers. Full-screen
 * color overlays fade around scene changes, switching dialog click input and the HUD and raising
 * IsAnimatingFade while a fade runs. GetState and LoadState capture and rebuild characters, shown
 * images and overlay toggles for saving.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

public class StageManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; the last StageManager to wake replaces any earlier one.
	/// </summary>
	private static StageManager _instance;

	/// <summary>
	/// Characters currently spawned, keyed by the name given to EnterCharacter; names coming from
	/// StoryManager tags are lowercased and trimmed.
	/// </summary>
	private Dictionary<string, StageCharacter> charactersOnStage;

	/// <summary>
	/// Close-up views keyed by child object name with "ShowImage-" removed, then trimmed and
	/// lowercased, so "ShowImage-TempBG" becomes "tempbg".
	/// </summary>
	private Dictionary<string, StageShowImage> closeupImageViews;

	/// <summary>
	/// Hidden prototype that is cloned under speakersRoot for each new character.
	/// </summary>
	[SerializeField]
	private StageCharacter characterTemplate;

	private string currentSpeaker;

	[SerializeField]
	[Header("UI Elements")]
	private CanvasGroup darkenBg;

	[SerializeField]
	private Image overlayBlack;

	[SerializeField]
	private Image overlayWhite;

	[SerializeField]
	private Image overlaySepia;

	[SerializeField]
	private LetterboxAnimator letterbox;

	[SerializeField]
	private CurtainAnimator curtains;

	[Header("Speaking Characters")]
	public Transform speakerPositions;

	[SerializeField]
	private RectTransform speakersRoot;

	[SerializeField]
	private CanvasGroup charactersCanvasGroup;

	/// <summary>
	/// CanvasGroup on this object, which ToggleStage uses to fade, enable and block the whole
	/// stage.
	/// </summary>
	private CanvasGroup _canvasGroup;

	public static StageManager Instance
	{
		get => _instance;
	}

	/// <summary>
	/// True from the start of an overlay fade until its tween completes; the zero-duration path of
	/// FadeToColor never sets it.
	/// </summary>
	public bool IsAnimatingFade
	{
		get;
		private set;
	}

	private void Awake()
	{
		_instance = this;
		charactersOnStage = new Dictionary<string, StageCharacter>();
		// The template is deactivated so only its clones appear on stage.
		characterTemplate.gameObject.SetActive(false);
		_canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
		closeupImageViews = new Dictionary<string, StageShowImage>();
		// Includes inactive children so views hidden at load are still registered; two children
		// with the same normalized name make Dictionary.Add throw.
		StageShowImage[] componentsInChildren = GetComponentsInChildren<StageShowImage>(true);
		foreach (StageShowImage stageShowImage in componentsInChildren)
		{
			closeupImageViews.Add(stageShowImage.gameObject.name.Replace("ShowImage-", "").Trim().ToLower(), stageShowImage);
		}
		// When no StoryManager has set its instance yet, observer setup waits for the
		// StoryInitialized event that StartStory raises.
		if (StoryManager.Instance == null)
		{
			EventManager.StartListening("StoryInitialized", delegate
			{
				StartListeningForVariableChanges();
			});
		}
		else
		{
			StartListeningForVariableChanges();
		}
	}

	/// <summary>
	/// Subscribes to both mode variables, then applies their current values at once so the stage
	/// matches the story before any change fires.
	/// </summary>
	private void StartListeningForVariableChanges()
	{
		StoryManager.Instance.ObserveVariable("IN_INTERROGATION", OnInterrogationModeChanged);
		StoryManager.Instance.ObserveVariable("POETRY_CURTAINS_ACTIVE", OnCurtainModeChanged);
		OnInterrogationModeChanged("IN_INTERROGATION", StoryManager.Instance.GetVariableState("IN_INTERROGATION"));
		OnCurtainModeChanged("POETRY_CURTAINS_ACTIVE", StoryManager.Instance.GetVariableState("POETRY_CURTAINS_ACTIVE"));
	}

	/// <summary>
	/// The story value is cast to bool: true shows the interrogation letterbox, false hides the
	/// letterbox, both over 0.5 seconds.
	/// </summary>
	private void OnInterrogationModeChanged(string varName, object value)
	{
		if ((bool)value)
		{
			letterbox.ActivateInterrogationLetterbox(0.5f);
		}
		else
		{
			letterbox.ToggleLetterbox(flag: false, 0.5f);
		}
	}

	/// <summary>
	/// Curtains animate in over 0.6 seconds and out over 0.5.
	/// </summary>
	private void OnCurtainModeChanged(string varName, object value)
	{
		if ((bool)value)
		{
			curtains.ToggleCurtain(flag: true, 0.6f);
		}
		else
		{
			curtains.ToggleCurtain(flag: false, 0.5f);
		}
	}

	/// <summary>
	/// Ensures the speaker is on stage, re-entering it if present, then marks it speaking and every
	/// other character not speaking.
	/// </summary>
	public void CharacterSpeaks(string name)
	{
		EnterCharacter(name);
		foreach (KeyValuePair<string, StageCharacter> item in charactersOnStage)
		{
			item.Value.SetSpeaking(item.Key == name);
			if (item.Key == name)
			{
				currentSpeaker = name;
			}
		}
	}

	public void SetExpression(string character, string expression)
	{
		if (charactersOnStage.ContainsKey(character))
		{
			charactersOnStage[character].SetExpression(expression);
		}
	}

	public void FaceDirection(string character, string direction)
	{
		if (charactersOnStage.ContainsKey(character))
		{
			charactersOnStage[character].FaceDirection(direction);
		}
	}

	/// <summary>
	/// An existing character is re-entered rather than duplicated; otherwise a template clone is
	/// created under speakersRoot, initialized with "default" and registered under its name.
	/// </summary>
	public void EnterCharacter(string name)
	{
		if (charactersOnStage.ContainsKey(name))
		{
			charactersOnStage[name].ReEnter();
			return;
		}
		StageCharacter stageCharacter = GameObject.Instantiate(characterTemplate, speakersRoot);
		stageCharacter.gameObject.SetActive(true);
		stageCharacter.Initialize(name, "default");
		charactersOnStage.Add(name, stageCharacter);
	}

	/// <summary>
	/// Unlike EnterCharacter, this and ExitCharacter index the dictionary directly, so a name not
	/// on stage throws KeyNotFoundException.
	/// </summary>
	public void AnimateCharacterIn(string name, string direction = "")
	{
		charactersOnStage[name].AnimateIn(direction);
	}

	public void ExitCharacter(string name, string direction = "")
	{
		charactersOnStage[name].Exit(direction);
	}

	public void ExitAllCharacters(string direction = "")
	{
		foreach (KeyValuePair<string, StageCharacter> item in charactersOnStage)
		{
			item.Value.Exit(direction);
		}
	}

	/// <summary>
	/// Empty positions are skipped. fromStagePosition snaps the character there first, then
	/// toStagePosition sets the target, so passing both starts at one mark and heads to the other.
	/// </summary>
	public void MoveCharacter(string characterName, string toStagePosition = "", string fromStagePosition = "")
	{
		EnterCharacter(characterName);
		if (fromStagePosition != "")
		{
			charactersOnStage[characterName].SetPosition(GetStagePositionX(fromStagePosition));
		}
		if (toStagePosition != "")
		{
			charactersOnStage[characterName].SetTargetPosition(GetStagePositionX(toStagePosition));
		}
	}

	public void PositionCharacter(string characterName, string stagePosition)
	{
		EnterCharacter(characterName);
		charactersOnStage[characterName].SetPosition(GetStagePositionX(stagePosition));
	}

	public void BringToFront(string characterName)
	{
		EnterCharacter(characterName);
		charactersOnStage[characterName].BringToFront();
	}

	/// <summary>
	/// With a positive duration, interactivity and clearing wait until the fade ends, so a hiding
	/// stage keeps its characters visible while fading; otherwise everything switches at once.
	/// </summary>
	public void ToggleStage(bool flag = true, float fadeDuration = 0f)
	{
		if (fadeDuration > 0f)
		{
			_canvasGroup.DOFade(flag ? 1 : 0, fadeDuration).OnComplete(delegate
			{
				_canvasGroup.interactable = flag;
				_canvasGroup.blocksRaycasts = flag;
				if (!flag)
				{
					ClearStage();
				}
			});
			return;
		}
		_canvasGroup.alpha = (flag ? 1 : 0);
		_canvasGroup.interactable = flag;
		_canvasGroup.blocksRaycasts = flag;
		if (!flag)
		{
			ClearStage();
		}
	}

	/// <summary>
	/// onComplete follows the characters group's tween; the darkening background fades alongside on
	/// its own tween. With zero or negative duration both snap and the callback runs immediately.
	/// </summary>
	public void FadeOutCharacters(float duration = 0.5f, Action onComplete = null)
	{
		if (duration > 0f)
		{
			charactersCanvasGroup.DOFade(0f, duration).OnComplete(delegate
			{
				onComplete?.Invoke();
			});
			darkenBg.DOFade(0f, duration);
		}
		else
		{
			charactersCanvasGroup.alpha = 0f;
			darkenBg.alpha = 0f;
			onComplete?.Invoke();
		}
	}

	public void FadeInCharacters(float duration = 0.5f, Action onComplete = null)
	{
		if (duration > 0f)
		{
			charactersCanvasGroup.DOFade(1f, duration).OnComplete(delegate
			{
				onComplete?.Invoke();
			});
			darkenBg.DOFade(1f, duration);
		}
		else
		{
			charactersCanvasGroup.alpha = 1f;
			darkenBg.alpha = 1f;
			onComplete?.Invoke();
		}
	}

	/// <summary>
	/// Also hides the sepia, black and white overlays, which ClearStage leaves alone.
	/// </summary>
	public void ClearStageForNewGame()
	{
		ClearStage();
		ToggleSepiaFilter(flag: false);
		overlayBlack.gameObject.SetActive(value: false);
		overlayWhite.gameObject.SetActive(value: false);
	}

	public void ClearStage()
	{
		ClearCharacters();
		ClearCloseups();
	}

	public void ClearCharacters()
	{
		foreach (KeyValuePair<string, StageCharacter> item in charactersOnStage)
		{
			UnityEngine.Object.Destroy(item.Value.gameObject);
		}
		charactersOnStage.Clear();
	}

	/// <summary>
	/// Only active views are hidden, and immediately, so no fade runs.
	/// </summary>
	public void ClearCloseups()
	{
		foreach (KeyValuePair<string, StageShowImage> item in closeupImageViews)
		{
			if (item.Value.gameObject.activeSelf)
			{
				item.Value.HideImage(immediate: true);
			}
		}
	}

	/// <summary>
	/// Looks up a child of speakerPositions by name and returns its local x; an unknown name falls
	/// back to the fixed 1470.
	/// </summary>
	private float GetStagePositionX(string pos)
	{
		Transform transform = speakerPositions.Find(pos);
		if (transform == null)
		{
			return 1470f;
		}
		return transform.localPosition.x;
	}

	/// <summary>
	/// Requires a registered view and a non-blank asset key; otherwise it logs a warning and
	/// continues the story so it doesn't stall. Click input is turned off before the image shows.
	/// </summary>
	public void ShowImage(string dictionaryKey, string assetKey, float fadeImgDuration = 0.3f, bool continueOnFadeIn = true, bool overridePrefix = false)
	{
		if (closeupImageViews.ContainsKey(dictionaryKey) && !string.IsNullOrWhiteSpace(assetKey))
		{
			DialogView.Instance.ToggleClickInput(flag: false);
			// Deferred so that when the stage is hidden (alpha below 1), the image shows only
			// after the stage is switched on and the characters fade in over 0.3 seconds.
			Action onComplete = delegate
			{
				if (!continueOnFadeIn)
				{
					closeupImageViews[dictionaryKey].PreventContinue();
				}
				closeupImageViews[dictionaryKey].ShowImage(assetKey, overridePrefix, fadeImgDuration);
				// The "tempbg" view is cast to StageShowTempEnvironment and its Show is called
				// after the image is set.
				if (dictionaryKey == "tempbg")
				{
					StageShowTempEnvironment stageShowTempEnvironment = closeupImageViews[dictionaryKey] as StageShowTempEnvironment;
					stageShowTempEnvironment.Show();
				}
			};
			if (_canvasGroup.alpha < 1f)
			{
				ToggleStage(flag: true);
				FadeInCharacters(0.3f, onComplete);
			}
			else
			{
				onComplete();
			}
		}
		else
		{
			Debug.LogWarning($"Stage tried to show image {assetKey} inside {dictionaryKey}, but {dictionaryKey} doesn't exist on the stage");
			StoryManager.Instance.Continue();
		}
	}

	public void HideImage(string dictionaryKey)
	{
		if (closeupImageViews.ContainsKey(dictionaryKey))
		{
			closeupImageViews[dictionaryKey].HideImage();
		}
		else
		{
			Debug.LogWarning($"Stage tried to hide StageShowImage {dictionaryKey}, but it doesn't exist");
		}
	}

	/// <summary>
	/// Any fadeColor other than "white" uses the black overlay. Clicks, HUD interaction and story
	/// progression are paused before the coroutine starts; the coroutine lifts the progression
	/// pause.
	/// </summary>
	public void FadeToTempBG(string assetKey, string fadeColor = "black")
	{
		Image overlay = ((fadeColor == "white") ? overlayWhite : overlayBlack);
		DialogView.Instance.ToggleClickInput(flag: false);
		GameManager.Instance.ToggleHUDInteractable(flag: false);
		EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object>
		{
			{
				"pauseStoryProgression",
				true
			}
		});
		StartCoroutine(AnimateTransitionToTempBG(assetKey, overlay));
	}

	/// <summary>
	/// The overlay fades from 0 to 1 over one second while the temp view loads beneath it. The loop
	/// then waits frame by frame until loading ends, the view shows, clicks return and the story
	/// continues. The overlay is left active and opaque.
	/// </summary>
	public IEnumerator AnimateTransitionToTempBG(string assetKey, Image overlay)
	{
		// The as cast yields null when the view isn't a StageShowTempEnvironment, while a missing
		// "tempbg" key throws instead.
		StageShowTempEnvironment tempBGView = closeupImageViews["tempbg"] as StageShowTempEnvironment;
		if (tempBGView == null)
		{
			Debug.LogError("Tried to access the tempBG controller, but StageManager doesn't have it");
			yield break;
		}
		// PreventContinue precedes ShowImage, matching the order in ShowImage's deferred callback.
		tempBGView.PreventContinue();
		tempBGView.ShowImage(assetKey, true, 0.3f);
		overlay.gameObject.SetActive(value: true);
		yield return overlay.DOFade(1f, 1f).SetEase(Ease.Linear).From(0f)
			.WaitForCompletion();
		while (tempBGView.isLoading)
		{
			yield return null;
		}
		tempBGView.Show();
		DialogView.Instance.ToggleClickInput(flag: true);
		EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object>
		{
			{
				"pauseStoryProgression",
				false
			}
		});
		StoryManager.Instance.Continue();
	}

	public void FadeToWhite(float duration, Action onComplete = null)
	{
		FadeToColor(overlayWhite, Color.white, duration, onComplete);
	}

	public void FadeFromWhite(float duration, Action onComplete = null)
	{
		FadeFromColor(overlayWhite, duration, onComplete);
	}

	public void FadeToBlack(float duration, Action onComplete = null)
	{
		FadeToColor(overlayBlack, Color.black, duration, onComplete);
	}

	public void FadeFromBlack(float duration, Action onComplete = null)
	{
		FadeFromColor(overlayBlack, duration, onComplete);
	}

	/// <summary>
	/// Unlike FadeFromColor, this fades only the black overlay, leaves dialog, clicks and HUD
	/// untouched, and deactivates the overlay when done.
	/// </summary>
	public void FadeFromBlackOnly(float duration, Action onComplete = null)
	{
		Image img = overlayBlack;
		overlayBlack.gameObject.SetActive(value: true);
		IsAnimatingFade = true;
		img.DOFade(0f, duration).SetEase(Ease.Linear).From(1f)
			.OnComplete(delegate
			{
				IsAnimatingFade = false;
				img.gameObject.SetActive(value: false);
				onComplete?.Invoke();
			});
	}

	/// <summary>
	/// Fades the overlay from transparent to opaque, then fades out and clears the dialog and hides
	/// the HUD over 0.25 seconds; click input stays off. With zero or negative duration the overlay
	/// color is set directly and everything switches at once.
	/// </summary>
	public void FadeToColor(Image overlay, Color color, float duration, Action onComplete = null)
	{
		DialogView.Instance.ToggleClickInput(flag: false);
		overlay.gameObject.SetActive(value: true);
		if (duration > 0f)
		{
			IsAnimatingFade = true;
			GameManager.Instance.ToggleHUDInteractable(flag: false);
			overlay.DOFade(1f, duration).SetEase(Ease.Linear).From(0f)
				.OnComplete(delegate
				{
					IsAnimatingFade = false;
					DialogView.Instance.FadeOut(0.25f, clearDialog: true);
					GameManager.Instance.ToggleHUD(flag: false, 0.25f);
					onComplete?.Invoke();
				});
			return;
		}
		overlay.color = color;
		DialogView.Instance.FadeOut(0f, clearDialog: true);
		GameManager.Instance.ToggleHUD(flag: false, 0f);
		onComplete?.Invoke();
	}

	/// <summary>
	/// The reverse of FadeToColor: the overlay goes from opaque to clear, then the dialog fades in
	/// over 0.2 seconds. Only after that are clicks, HUD and IsAnimatingFade restored and
	/// onComplete called.
	/// </summary>
	public void FadeFromColor(Image overlay, float duration, Action onComplete = null)
	{
		DialogView.Instance.ToggleClickInput(flag: false);
		overlay.gameObject.SetActive(value: true);
		IsAnimatingFade = true;
		overlay.DOFade(0f, duration).SetEase(Ease.Linear).From(1f)
			.OnComplete(delegate
			{
				DialogView.Instance.FadeIn(0.2f, delegate
				{
					DialogView.Instance.ToggleClickInput(flag: true);
					GameManager.Instance.ToggleHUD(flag: true, 0.2f);
					IsAnimatingFade = false;
					onComplete?.Invoke();
				});
				// Deactivated right away, while the dialog fade-in is still running.
				overlay.gameObject.SetActive(value: false);
			});
	}

	public void ToggleLetterBox(bool flag = true, float duration = 0f)
	{
		letterbox.ToggleLetterbox(flag, duration);
	}

	public void ToggleSepiaFilter(bool flag)
	{
		overlaySepia.gameObject.SetActive(flag);
	}

	/// <summary>
	/// Clears the stage, then replays each saved image entry and character. Letterbox and curtains
	/// snap to the current story variables rather than to the State. Overlay toggles come from the
	/// State.
	/// </summary>
	public void LoadState(State state)
	{
		ClearStage();
		foreach (string imageEntry in state.StageShowImagesActive)
		{
			// Entries are "view,asset" pairs as GetState writes them; others are skipped. They
			// show with zero fade and overridePrefix true, and continueOnFadeIn false makes the
			// view call PreventContinue first. An unregistered view makes ShowImage log and
			// continue the story.
			string[] parts = imageEntry.Split(",");
			if (parts.Length == 2)
			{
				ShowImage(parts[0].Trim(), parts[1].Trim(), 0f, continueOnFadeIn: false, overridePrefix: true);
			}
		}
		foreach (StageCharacter.State characterState in state.StageCharacters)
		{
			EnterCharacter(characterState.Name);
			charactersOnStage[characterState.Name].LoadState(characterState);
		}
		if ((bool)StoryManager.Instance.GetVariableState("IN_INTERROGATION"))
		{
			letterbox.ActivateInterrogationLetterbox(0f);
		}
		else
		{
			letterbox.ToggleLetterbox(flag: false, 0f);
		}
		if ((bool)StoryManager.Instance.GetVariableState("POETRY_CURTAINS_ACTIVE"))
		{
			curtains.ToggleCurtain(flag: true, 0f);
		}
		else
		{
			curtains.ToggleCurtain(flag: false, 0f);
		}
		ToggleSepiaFilter(state.isSepia);
		overlayBlack.gameObject.SetActive(state.hasBlackOverlay);
		overlayWhite.gameObject.SetActive(state.hasWhiteOverlay);
	}

	/// <summary>
	/// Records each close-up view with a non-blank AssetKey as "key,asset", each character's own
	/// state, and whether each overlay is active.
	/// </summary>
	public State GetState()
	{
		State state = new State();
		List<string> imageEntries = new List<string>();
		Dictionary<string, StageShowImage>.Enumerator imageEnumerator = closeupImageViews.GetEnumerator();
		while (imageEnumerator.MoveNext())
		{
			KeyValuePair<string, StageShowImage> current = imageEnumerator.Current;
			if (!string.IsNullOrWhiteSpace(current.Value.AssetKey))
			{
				imageEntries.Add(current.Key + "," + current.Value.AssetKey);
			}
		}
		state.StageShowImagesActive = imageEntries.ToArray();
		List<StageCharacter.State> characterStates = new List<StageCharacter.State>();
		Dictionary<string, StageCharacter>.Enumerator characterEnumerator = charactersOnStage.GetEnumerator();
		while (characterEnumerator.MoveNext())
		{
			KeyValuePair<string, StageCharacter> current = characterEnumerator.Current;
			characterStates.Add(current.Value.GetState());
		}
		state.StageCharacters = characterStates.ToArray();
		state.isSepia = overlaySepia.gameObject.activeSelf;
		state.hasBlackOverlay = overlayBlack.gameObject.activeSelf;
		state.hasWhiteOverlay = overlayWhite.gameObject.activeSelf;
		return state;
	}

	/// <summary>
	/// Serializable snapshot written by GetState and read by LoadState.
	/// </summary>
	[Serializable]
	public class State
	{
		public string[] StageShowImagesActive;

		public StageCharacter.State[] StageCharacters;

		public bool isSepia;

		public bool hasBlackOverlay;

		public bool hasWhiteOverlay;
	}
}
