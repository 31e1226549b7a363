/*
 * Runs the conversation panel for an Ink story: it shows speaker name tags and body text, animates
 * the text, advances the story on a click or the Space key, and presents the story's choices.
 * Choices appear either as plain buttons built from the story's current choices or as one of
 * several bespoke screens loaded through Addressables. Which bespoke screen appears is decided by
 * awaiting flags that the Prepare methods set before the next ShowChoices call. Opening the panel
 * fades in the panel and then the characters through StageManager, and only then allows input. The
 * awaiting flags plus the last speaker and text can be saved and restored through DialogState.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Ink.Runtime;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;


public partial class DialogView : MonoBehaviour {
	/// <summary>
	/// Singleton accessor filled in Awake, so reading it before any instance has awoken gives null;
	/// the last instance to wake replaces any earlier one.
	/// </summary>
	public static DialogView Instance => _instance;

	private static DialogView _instance;


	[Header("UI Elements")]
	[SerializeField] private Button fullscreenSkipButton;
	[SerializeField] private CanvasGroup canvasGroup;
	[SerializeField] private GameObject mcPortrait;


	[Header("Name Tag")]
	[SerializeField] private GameObject nameTagRoot;
	[SerializeField] private TextMeshProUGUI nameTagText;


	[Header("Choices")]
	[SerializeField] private VerticalLayoutGroup choicesRoot;
	[SerializeField] private CanvasGroup choicesCanvasGroup;
	[SerializeField] private Sprite inventoryChoiceSprite;
	[SerializeField] private TooManyChoices tooManyChoicesView;


	[Header("Dialog")]
	[SerializeField] private TextMeshProUGUI mainText;
	[SerializeField] private DialogTextAnimator textAnimator;
	[SerializeField] private GameObject nextArrow;


	[Header("Prefabs and templates")]
	[SerializeField] private DialogChoiceButton choicePrefab;

	/// <summary>
	/// Hold the speaker and text most recently passed to UpdateDialog so GetState can save them;
	/// ClearDialog empties currentDialog but leaves currentSpeaker.
	/// </summary>
	private string currentDialog = "";
	private string currentSpeaker = "";


	/// <summary>
	/// True while WriteText runs; OnClickContinue uses it to choose between finishing the animation
	/// and advancing the story.
	/// </summary>
	private bool textAnimating;
	private bool textAnimationEnabled = true;
	private float timeBetweenCharacters = 0.03f;
	private bool skipCalled;
	/// <summary>
	/// Awaiting flags are set by the Prepare methods and read by ShowChoices;
	/// isShowingBespokeChoices records that a bespoke screen is up, and it is saved so LoadState
	/// can reopen choices.
	/// </summary>
	private bool awaitingTooManyChoices;
	private bool awaitingArcadeChoices;
	private bool awaitingWhoDunnitChoices;
	private bool awaitingLibraryChoices;
	private bool awaitingNameEntry;
	private bool isShowingBespokeChoices;

	//arcade screen addressable handle
	private AsyncOperationHandle<GameObject> ArcadeScreenAsynchOperationHandle;
	//store arcade screen prefab when instantiated
	private GameObject arcadeScreenChoices;

	//name entry screen addressable handle
	private AsyncOperationHandle<GameObject> NameInputScreenAsynchOperationHandle;
	//store name input prefab instance
	private GameObject nameInputScreen;

	//whodunnit screen addressable handle
	private AsyncOperationHandle<GameObject> WhoDunnitScreenAsynchOperationHandle;

	//store whodunnit prefab when instantiated
	private GameObject whoDunnitScreenChoices;

	//library screen addressable handle
	private AsyncOperationHandle<GameObject> LibraryMapScreenAsynchOperationHandle;

	//store library prefab instantiated
	private GameObject libraryMapScreenChoices;





	#region Unity Functions

	/// <summary>
	/// Clears any choice children already placed under choicesRoot in the scene.
	/// </summary>
	private void Awake() {
		_instance = this;
		ClearChoices();
	}

	/// <summary>
	/// The whole panel starts hidden and stays that way until Open activates it.
	/// </summary>
	private void Start() {
		fullscreenSkipButton.onClick.AddListener(OnClickContinue);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Listening stops in OnDisable, so the preference is read again here to catch changes made
	/// while the panel was hidden; a missing key defaults to 1, which means animation is on.
	/// </summary>
	private void OnEnable() {
		EventManager.StartListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
		textAnimationEnabled = PlayerPrefs.GetInt("TextAnimation", 1) > 0;
	}

	private void OnDisable() {
		EventManager.StopListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
	}

	/// <summary>
	/// Messages without a PlayerPrefKey entry, or naming any other key, are ignored.
	/// </summary>
	private void OnPlayerPrefUpdated(Dictionary<string, object> message) {
		if (message.ContainsKey("PlayerPrefKey")) {
			if ((string)message["PlayerPrefKey"] == "TextAnimation") {
				textAnimationEnabled = PlayerPrefs.GetInt("TextAnimation", 1) > 0;
			}
		}
	}

	#endregion





	#region Choices

	/// <summary>
	/// Hides the skip button and arrow so a click cannot advance the story past a pending choice.
	/// Only the first true flag is honoured, in this order: too-many, arcade, name entry,
	/// whodunnit, library. For example, if the arcade and library flags are both true, only the
	/// arcade screen loads. Open does nothing when the panel is already active.
	/// </summary>
	public void ShowChoices() {
		Open();

		ClearChoices();
		fullscreenSkipButton.gameObject.SetActive(false);
		nextArrow.SetActive(false);

		//instantiate bespoke Screen Choices
		if (awaitingTooManyChoices) {
			isShowingBespokeChoices = true;
			// The view's completion callback clears the bespoke marker once that view is finished.
			tooManyChoicesView.ShowChoices(() => { isShowingBespokeChoices = false; });
		}
		else if (awaitingArcadeChoices) {
			//instantiate ArcadeScreenChoices if awaitingChoice == true
			ShowArcadeScreenChoices();

		}
		else if (awaitingNameEntry) {
			ShowNameEntryScreen();
		}
		else if (awaitingWhoDunnitChoices) {
			//show whodunnit screen when awaiting whodunnit choices
			ShowWhoDunnitScreenChoices();
		}
		else if (awaitingLibraryChoices) {
			//shwo library map when awaiting arm path screen
			ShowLibraryMapScreenChoices();
		}
		else {
		// The group is switched on inside the loop, so it stays hidden when the story has no
		// current choices.
		choicesCanvasGroup.gameObject.SetActive(false);
		foreach (Choice choice in StoryManager.Instance.story.currentChoices) {
				choicesCanvasGroup.gameObject.SetActive(true);
				// A choice with this marker opens the inventory first and commits the choice only
				// from the inventory's callback; the button receives the whole trimmed text,
				// marker included.
				if (choice.text.Contains(">>>>InventoryChoice")) {
					CreateChoiceView(choice.text.Trim(), () => {
						InventoryScreen.Instance.Open(false, () => {
							OnClickChoiceButton(choice);
						});
					});
				}
				else {
					CreateChoiceView(choice.text.Trim(), () => {
						OnClickChoiceButton(choice);
					});
				}
			}
		}
	}

	public void RefreshView() {
		ClearChoices();
	}

	public void OpenEmptyDialog() {
		UpdateDialog("");
	}

	/// <summary>
	/// The count check ignores a click after the story has no pending choices. The Ink choice's own
	/// index is what gets chosen.
	/// </summary>
	private void OnClickChoiceButton(Choice choice) {
		if (StoryManager.Instance.story.currentChoices.Count > 0) {
			StoryManager.Instance.story.ChooseChoiceIndex(choice.index);
			StoryManager.Instance.Continue();
		}
	}

	#endregion



		#region Continue and Skip Dialog

	/// <summary>
	/// When both calls pass CanAdvanceStory, the first press during an animation only skips it, and
	/// the next press continues the story.
	/// </summary>
	private void OnClickContinue() {
		if (GameManager.Instance.CanAdvanceStory()) {
			if (textAnimating) {
				skipCalled = true;
				textAnimator.Skip();
			} else {
				StoryManager.Instance.Continue();
			}
		}
	}

	/// <summary>
	/// Keeps the skip button's interactable state and the arrow's visibility in step.
	/// </summary>
	public void ToggleClickInput(bool flag) {
		fullscreenSkipButton.interactable = flag;
		nextArrow.gameObject.SetActive(flag);
	}



	/// <summary>
	/// Space works only while the skip button is interactable, so the keyboard obeys the same lock
	/// as the mouse.
	/// </summary>
	private void Update() {
		if (
	        fullscreenSkipButton.interactable &&
	        Input.GetKeyUp(KeyCode.Space) &&
	        GameManager.Instance.CanAdvanceStory()
		) {
			OnClickContinue();
		}
	}

	#endregion




	#region Display Dialog

	public void UpdateDialog(string text) {
		UpdateDialog("", text);
	}

	/// <summary>
	/// When the panel is inactive, the text is written only after the fade-in finishes, which is
	/// after Open's ClearDialog. Speaker and text are recorded at once, so GetState already reports
	/// the new line during the fade.
	/// </summary>
	public void UpdateDialog(string speaker, string text) {
		ClearChoices();

		if (!gameObject.activeSelf) {
			Open(() => {
				OnDialogReadyToUpdate(speaker, text);
				StartCoroutine(WriteText());
			});
		}
		else {
			OnDialogReadyToUpdate(speaker, text);
			StartCoroutine(WriteText());
		}

		currentSpeaker = speaker;
		currentDialog = text;
	}

	private void OnDialogReadyToUpdate(string speaker, string text) {
		// A null or empty speaker, or "namelessmc" in any letter case, hides the name tag.
		if (string.IsNullOrEmpty(speaker) || speaker.ToLower() == "namelessmc") {
			nameTagRoot.SetActive(false);
		}
		else {
			nameTagRoot.SetActive(true);

			// Known speaker keys are shown as fixed labels, and "Barry" shows the player's name
			// from StoryManager; any other speaker is shown as written.
			if (speaker == "Barry") {
				nameTagText.text = StoryManager.Instance.GetPlayerName();
			} else if (speaker == "Conductor") {
				nameTagText.text = "Capotreno";
			}
			else if (speaker == "Arm") {
				nameTagText.text = "Braccio";
			}
			else if (speaker == "Conductor’s Wife" || speaker == "Conductor's Wife") {
				nameTagText.text = "Moglie del Capotreno";
			}
			else if (speaker == "Everyone") {
				nameTagText.text = "Tutti";
			}
			else {
				nameTagText.text = speaker;
			}
		}

		// The main-character portrait is shown only for the "Barry" speaker.
		mcPortrait.SetActive(speaker == "Barry");



		// Brings back the skip button that ShowChoices hid; the arrow stays off until WriteText
		// ends.
		fullscreenSkipButton.gameObject.SetActive(true);
		nextArrow.SetActive(false);
		// "Train" first falls through to the default label branch, then its label is replaced here
		// and its body is wrapped in a TextMeshPro font tag.
		if (speaker == "Train") {
			nameTagText.text = "Treno";
			mainText.text = "<font=\"ShareTechMono-Regular SDF\">" + text + "</font>";
		}
		else {
			mainText.text = text;
		}
	}

	/// <summary>
	/// With animation off, the text appears at once and the flags reset in the same frame. The
	/// arrow reappears only if click input is currently enabled.
	/// </summary>
	IEnumerator WriteText() {
		textAnimating = true;
		nextArrow.SetActive(false);
		if (textAnimationEnabled) {
			yield return StartCoroutine(textAnimator.AnimateTextCoroutine());
		}

		textAnimating = false;
		skipCalled = false;
		nextArrow.SetActive(fullscreenSkipButton.interactable);
	}

	/// <summary>
	/// Parenting the button under choicesRoot lets ClearChoices remove it.
	/// </summary>
	private DialogChoiceButton CreateChoiceView(string text, UnityAction onClick) {
		DialogChoiceButton dialogChoice = Instantiate(choicePrefab, choicesRoot.transform);
		dialogChoice.Initialize(text, onClick);
		return dialogChoice;
	}

	public void TestLog(string parameters = "")
    {
        Debug.Log("TestLog printing with: " + parameters);
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, so the destroyed children are still present
	/// until then. choicesRoot is the only reference here without a null check.
	/// </summary>
	private void ClearChoices() {
		foreach (Transform child in choicesRoot.transform) {
			Destroy(child.gameObject);
		}
		if (tooManyChoicesView != null) {
			tooManyChoicesView.gameObject.SetActive(false);
		}

		if(choicesCanvasGroup != null)
		{
			choicesCanvasGroup.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Reads the current awaiting flags to tear down the matching bespoke screens, so LoadState
	/// must call it before overwriting them. The name entry screen also closes when an instance
	/// exists with no flag set.
	/// </summary>
	private void ResetAndClearChoices() {
		ClearChoices();

		if(awaitingWhoDunnitChoices)
		{
			HideWhoDunnitScreenChoices();
		}

		if(awaitingLibraryChoices)
		{
			HideLibraryMapScreenChoices();
		}

		if (awaitingArcadeChoices) {
			HideArcadeScreenChoices();
		}

		if (awaitingNameEntry || nameInputScreen != null) {
			CloseNameEntry();
		}
	}

	private void ClearDialog() {
		mainText.text = "";
		currentDialog = "";
		nameTagRoot.SetActive(false);
		nextArrow.SetActive(false);
		mcPortrait.SetActive(false);
	}

	/// <summary>
	/// Acts only when the panel is inactive; otherwise OnComplete is never invoked, which is why
	/// UpdateDialog checks activeSelf itself. Input stays locked until FadeIn finishes.
	/// </summary>
	private void Open(System.Action OnComplete = null) {
		if (!gameObject.activeSelf) {
			gameObject.SetActive(true);
			ToggleClickInput(false);
			ClearDialog();
			GameManager.Instance.StartingConversation();
			FadeIn(0.25f, () => {
				if (OnComplete != null) {
					OnComplete.Invoke();
				}
			});
		}
	}

	/// <summary>
	/// Hides the panel immediately with no fade; GameManager is told only if the panel was active.
	/// </summary>
	public void Close() {
		if (gameObject.activeSelf) {
			GameManager.Instance.EndingConversation();
			ClearDialog();
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// With a positive duration, the characters fade over 0.25 s and then the panel fades. For
	/// example, FadeOut(0.5f) takes about 0.75 s in total. The text is cleared immediately, before
	/// either fade ends.
	/// </summary>
	public void FadeOut(float duration = 0.25f, bool clearDialog = true) {
		if (duration > 0) {
			ToggleClickInput(false);
			StageManager.Instance.FadeOutCharacters(0.25f, () => {
				canvasGroup.DOFade(0f, duration);	
			});
		} else {
			StageManager.Instance.FadeOutCharacters(0f);
			canvasGroup.alpha = 0f;
			ToggleClickInput(false);
		}

		if (clearDialog) {
			ClearDialog();
		}
	}

	/// <summary>
	/// The panel fades from 0 to 1, then the characters fade in over 0.25 s, and only then is input
	/// enabled. For example, FadeIn(0.25f) blocks clicks for about 0.5 s. With a zero duration, the
	/// alpha is set at once.
	/// </summary>
	public void FadeIn(float duration = 0.25f, System.Action onComplete = null) {
		ToggleClickInput(false);
		System.Action onCompleteAndReadyToContinue = () => {
			ToggleClickInput(true);
			if (onComplete != null) {
				onComplete.Invoke();
			}
		};
		if (duration > 0) {
			canvasGroup.DOFade(1f, duration).From(0f).OnComplete(() => {
				StageManager.Instance.FadeInCharacters(0.25f, onCompleteAndReadyToContinue);
			});
		}
		else {
			StageManager.Instance.FadeInCharacters(0f, onCompleteAndReadyToContinue);
			canvasGroup.alpha = 1f;
		}
	}

	#endregion


	#region Bespoke Choices
	/// <summary>
	/// The flag is consumed by the next ShowChoices.
	/// </summary>
	public void PrepareForTooManyChoices() {
		awaitingTooManyChoices = true;
	}

	/// <summary>
	/// Only resets the flags; ClearChoices is what hides tooManyChoicesView.
	/// </summary>
	public void UnloadTooManyChoices() {
		awaitingTooManyChoices = false;
		isShowingBespokeChoices = false;
	}

	public void PrepareForArcadeScreenChoices() {
		awaitingArcadeChoices = true;
	}

	/// <summary>
	/// Flags clear even when no screen exists. DOKill stops a fade-in still in progress so the
	/// fade-out starts from 1. After 0.3 s, the instance is destroyed and its load handle released.
	/// </summary>
	public void HideArcadeScreenChoices() {
		awaitingArcadeChoices = false;
		isShowingBespokeChoices = false;

		if (arcadeScreenChoices == null) {
			return;
		}

		CanvasGroup group = arcadeScreenChoices.GetOrAddComponent<CanvasGroup>();

		group.DOKill();

		group.DOFade(0, 0.3f).SetEase(Ease.InOutCubic).From(1f).OnComplete(() =>
		{
			Destroy(arcadeScreenChoices);
			Addressables.Release(ArcadeScreenAsynchOperationHandle);
		});
	}

	//load a bespoke choice screen once, however often the choices are shown
	private void LoadScreen(ref AsyncOperationHandle<GameObject> handle, string screenName, System.Action<AsyncOperationHandle<GameObject>> onLoaded) {
		// A still-valid handle means the screen was already loaded, so no new load starts and
		// onLoaded is not subscribed again.
		if (handle.IsValid()) {
			return;
		}
		// The asset key is the screen name prefixed with "Screens/", for example
		// "Screens/ArcadeScreen".
		handle = Addressables.LoadAssetAsync<GameObject>("Screens/" + screenName);
		handle.Completed += onLoaded;
	}

	private void ShowArcadeScreenChoices() {
		LoadScreen(ref ArcadeScreenAsynchOperationHandle, "ArcadeScreen", ArcadeScreenLoaded);
	}

	private void ArcadeScreenLoaded(AsyncOperationHandle<GameObject> obj) {
		// A Failed status logs an error; any other non-success status logs a warning, and nothing
		// is shown.
		if (obj.Status != AsyncOperationStatus.Succeeded) {
			if (obj.Status == AsyncOperationStatus.Failed) {
				Debug.LogError("Failed to load arcade screen choices");
			} else {
				Debug.LogWarning("Tried to load addressable arcade screen choices, but nothing happened?");
			}
		} else if (obj.Result != null) {
			
			isShowingBespokeChoices = true;

			GameObject go = Instantiate(obj.Result, transform);
			// Placed just after choicesRoot in sibling order, so it draws above the choice
			// buttons; the prefab root needs a CanvasGroup for the fade.
			go.transform.SetSiblingIndex(choicesRoot.transform.GetSiblingIndex() + 1);
			arcadeScreenChoices = go;

			go.GetComponent<CanvasGroup>().DOFade(1f, 0.3f).SetEase(Ease.InOutCubic).From(0f);
		}
	}

	public void PrepareForNameEntry() {
		awaitingNameEntry = true;
	}

	/// <summary>
	/// Destroys the screen at once with no fade. awaitingNameEntry is left as it is; it is cleared
	/// by the screen's submit callback.
	/// </summary>
	public void CloseNameEntry() {
		Destroy(nameInputScreen);
		if (NameInputScreenAsynchOperationHandle.IsValid()) {
			Addressables.Release(NameInputScreenAsynchOperationHandle);
		}
	}

	private void ShowNameEntryScreen() {
		LoadScreen(ref NameInputScreenAsynchOperationHandle, "NameEntryScreen", NameEntryScreenLoaded);
	}

	private void NameEntryScreenLoaded(AsyncOperationHandle<GameObject> obj) {
		if (obj.Status != AsyncOperationStatus.Succeeded) {
			if (obj.Status == AsyncOperationStatus.Failed) {
				Debug.LogError("Failed to load name input");
			} else {
				Debug.LogWarning("Tried to load addressable NameEntryInput, but nothing happened?");
			}
		} else if (obj.Result != null) {
			GameObject go = Instantiate(obj.Result, transform);
			// Takes choicesRoot's sibling index, which pushes choicesRoot one place later, so this
			// screen draws beneath the choices. It does not set isShowingBespokeChoices.
			go.transform.SetSiblingIndex(choicesRoot.transform.GetSiblingIndex());
			nameInputScreen = go;
			go.GetComponent<CanvasGroup>().DOFade(1f, 0.3f).SetEase(Ease.InOutCubic).From(0f);

			NameEntryScreen nameEntryScreen = go.GetComponent<NameEntryScreen>();
			if (nameEntryScreen != null) {
				nameEntryScreen.SetOnSubmitAction(() => {
					awaitingNameEntry = false;
				});
			}
		}
	}

	//flag whodunnit screen to be shown with the next choices
	public void PrepareForWhoDunnitScreenChoices() {
		awaitingWhoDunnitChoices = true;
	}
	//close whodunnit screen
	public void HideWhoDunnitScreenChoices() {
		// Unlike the arcade and library hide methods, this one leaves the flags unchanged; the
		// screen's click callback clears them.
		if (whoDunnitScreenChoices == null) {
			return;
		}

		CanvasGroup group = whoDunnitScreenChoices.GetOrAddComponent<CanvasGroup>();

		group.DOKill();

		group.DOFade(0, 0.3f).SetEase(Ease.InOutCubic).From(1f).OnComplete(() =>
		{
			Destroy(whoDunnitScreenChoices);
			Addressables.Release(WhoDunnitScreenAsynchOperationHandle);
		});
	}

	private void ShowWhoDunnitScreenChoices() {
		LoadScreen(ref WhoDunnitScreenAsynchOperationHandle, "WhoDunnitScreen", WhoDunnitScreenLoaded);
	}

	//load whodunnit screen choices
	private void WhoDunnitScreenLoaded(AsyncOperationHandle<GameObject> obj) {
		if (obj.Status != AsyncOperationStatus.Succeeded) {
			if (obj.Status == AsyncOperationStatus.Failed) {
				Debug.LogError("Failed to load who dunnit screen choices");
			} else {
				Debug.LogWarning("Tried to load addressable who dunnit screen choices, but nothing happened?");
			}
		} else if (obj.Result != null) {
			
			isShowingBespokeChoices = true;

			GameObject go = Instantiate(obj.Result, transform);
			go.transform.SetSiblingIndex(choicesRoot.transform.GetSiblingIndex() + 1);
			whoDunnitScreenChoices = go;

			go.GetComponent<CanvasGroup>().DOFade(1f, 0.3f).SetEase(Ease.InOutCubic).From(0f);
			WhoDunnitScreen w = go.GetComponent<WhoDunnitScreen>();

			if(w != null)
			{
				// A click on the whodunnit screen clears both the awaiting flag and the bespoke
				// marker.
				w.SetOnClickAction(() => {
					awaitingWhoDunnitChoices = false;
					isShowingBespokeChoices = false;
				});
			}
		}
	}

	//open map screen
	public void PrepareForLibraryMapScreenChoices() {
		// Unlike the other Prepare methods, this one starts loading immediately; a later
		// ShowChoices with the flag set finds the handle valid and returns early.
		awaitingLibraryChoices = true;
		ShowLibraryMapScreenChoices();
	}

	//close map screen
	public void HideLibraryMapScreenChoices() {
		awaitingLibraryChoices = false;
		isShowingBespokeChoices = false;

		if (libraryMapScreenChoices == null) {
			return;
		}

		CanvasGroup group = libraryMapScreenChoices.GetOrAddComponent<CanvasGroup>();

		group.DOKill();

		group.DOFade(0, 0.3f).SetEase(Ease.InOutCubic).From(1f).OnComplete(() =>
		{
			Destroy(libraryMapScreenChoices);
			Addressables.Release(LibraryMapScreenAsynchOperationHandle);
		});
	}

	private void ShowLibraryMapScreenChoices() {
		LoadScreen(ref LibraryMapScreenAsynchOperationHandle, "LibraryMapScreen", LibraryMapScreenLoaded);
	}

	//load library map screen choices
	private void LibraryMapScreenLoaded(AsyncOperationHandle<GameObject> obj) {
		if (obj.Status != AsyncOperationStatus.Succeeded) {
			if (obj.Status == AsyncOperationStatus.Failed) {
				Debug.LogError("Failed to load library map screen choices");
			} else {
				Debug.LogWarning("Tried to load addressable library map screen choices, but nothing happened?");
			}
		} else if (obj.Result != null) {
			// No callback is wired here, so the library flags stay set until
			// HideLibraryMapScreenChoices runs.
			isShowingBespokeChoices = true;

			GameObject go = Instantiate(obj.Result, transform);
			go.transform.SetSiblingIndex(choicesRoot.transform.GetSiblingIndex() + 1);
			libraryMapScreenChoices = go;

			go.GetComponent<CanvasGroup>().DOFade(1f, 0.3f).SetEase(Ease.InOutCubic).From(0f);
		}
	}



	#endregion


	#region Save/Load

	/// <summary>
	/// Serializable snapshot of the choice flags and the last line; awaitingNameEntry is not
	/// included.
	/// </summary>
	[System.Serializable]
	public class DialogState {
		public bool awaitingTooManyChoices;
		public bool awaitingArcadeChoices;
		public bool awaitingWhoDunnitChoices;
		public bool awaitingLibraryChoices;
		public bool isShowingBespokeChoices;
		public string currentSpeaker;
		public string currentDialog;
	}

	public DialogState GetState() {
		return new DialogState() {
			awaitingTooManyChoices = awaitingTooManyChoices,
			awaitingArcadeChoices = awaitingArcadeChoices,
			awaitingWhoDunnitChoices = awaitingWhoDunnitChoices,
			awaitingLibraryChoices = awaitingLibraryChoices,
			isShowingBespokeChoices = isShowingBespokeChoices,
			currentSpeaker = currentSpeaker,
			currentDialog = currentDialog
		};
	}

	/// <summary>
	/// Order matters: the old screens are torn down using the old flags, the new flags are copied,
	/// the text is optionally redrawn, and then choices reopen. For example, a save with the arcade
	/// flag and the bespoke marker set loads the arcade screen again. With no choices and no
	/// conversation, input is left untouched.
	/// </summary>
	public void LoadState(DialogState state, bool inConversation) {
		ResetAndClearChoices();

		awaitingTooManyChoices = state.awaitingTooManyChoices;
		awaitingArcadeChoices = state.awaitingArcadeChoices;
		awaitingWhoDunnitChoices = state.awaitingWhoDunnitChoices;
		awaitingLibraryChoices = state.awaitingLibraryChoices;
		isShowingBespokeChoices = state.isShowingBespokeChoices;

		if (inConversation) {
			UpdateDialog(state.currentSpeaker, state.currentDialog);
		}

		if (state.isShowingBespokeChoices || StoryManager.Instance.story.currentChoices.Count > 0) {
			ToggleClickInput(false);
			ShowChoices();
		}
		else if (inConversation) {
			ToggleClickInput(true);
		}
	}

	/// <summary>
	/// Screens are torn down using the old flags first, and then every flag is reset, including
	/// awaitingNameEntry; the visible text is left unchanged.
	/// </summary>
	public void ResetState() {
		ResetAndClearChoices();

		textAnimating = false;
		timeBetweenCharacters = 0.03f;
		skipCalled = false;
		awaitingTooManyChoices = false;
		awaitingArcadeChoices = false;
		awaitingWhoDunnitChoices = false;
		awaitingLibraryChoices = false;
		awaitingNameEntry = false;
		isShowingBespokeChoices = false;
	}
	#endregion
}
