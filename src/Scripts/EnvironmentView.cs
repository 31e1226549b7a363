using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using Ink.Runtime;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;

public partial class EnvironmentView : MonoBehaviour
{
	//Host environment key we're tracking
	private string environmentKey = "";
	/// <summary>
	/// Handle of the environment currently on screen. It is released when the next environment
	/// replaces it.
	/// </summary>
	private AsyncOperationHandle<GameObject> environmentHandle;

	//Components, instances, prefabs
	[Header("Groups")]
	[SerializeField] private CanvasGroup characters;
	[SerializeField] private CanvasGroup sceneUI;

	[Header("View Panning")]
	[SerializeField] private Button panLeft;
	[SerializeField] private Button panRight;
	/// <summary>
	/// Pan range along x is [-width + frame width + frameBleed, -frameBleed]. For example, width
	/// 3000, frame 1920 and bleed 30 give [-1050, -30].
	/// </summary>
	[SerializeField] private RectTransform fullEnvironment;
	[SerializeField] private RectTransform frameRect;
	[SerializeField] private float frameBleed = 30;
	[SerializeField] private float maxPanPercent = 0.9f;
	private float originalPanX;

	[Header("References")]
	public ScreenShake screenShake;

	#region UI
	[Header("UI")]
	[SerializeField] private TextMeshProUGUI roomNameText;
	[SerializeField] private GameObject roomNameRoot;
	#endregion

	/// <summary>
	/// Bounds are set before originalPanX is captured. PanLeft/PanRight use originalPanX as a
	/// resting stop so a pan never skips over it.
	/// </summary>
	private void Awake()
	{
		if (fullEnvironment != null)
		{
			UpdatePanningBounds();
			originalPanX = fullEnvironment.anchoredPosition.x;
		}
	}

	#region Listeners
	void OnEnable()
	{
		EventManager.StartListening("MoveToEnvironment", OnMoveToEnvironment);
		EventManager.StartListening("DoEstablishingShot", DoEstablishingShot);
	}

	void OnDisable()
	{
		EventManager.StopListening("MoveToEnvironment", OnMoveToEnvironment);
		EventManager.StopListening("DoEstablishingShot", DoEstablishingShot);
	}
	#endregion

	#region Environment Management
	void OnMoveToEnvironment(Dictionary<string, object> message)
	{
		EventManager.TriggerEvent("ShowLoadingScreen", null);

		string assetKey = "Environments/" + (string)message["DestinationKey"];
		bool goToTopKnot = (bool)message["GoToTopKnot"];
		bool inConversation = message.ContainsKey("InConversation") && (bool)message["InConversation"];

		// The callback captures the message values. The handle is only stored once
		// SwitchEnvironmentsCoroutine runs after a successful load.
		Addressables.LoadAssetAsync<GameObject>(assetKey).Completed += handle => OnEnvironmentLoaded(handle, assetKey, goToTopKnot, inConversation);
	}

	void OnEnvironmentLoaded(AsyncOperationHandle<GameObject> handleToCheck, string assetKey, bool goToTopKnot, bool inConversation)
	{
		if (handleToCheck.Status == AsyncOperationStatus.Succeeded)
		{
			StartCoroutine(SwitchEnvironmentsCoroutine(handleToCheck, assetKey, goToTopKnot, inConversation));
		}
		else
		{
			Debug.LogError("Failed to load " + assetKey);
		}
	}

	IEnumerator SwitchEnvironmentsCoroutine(AsyncOperationHandle<GameObject> handleToCheck, string assetKey, bool goToTopKnot, bool inConversation)
	{
		StageManager.Instance.ToggleStage(true);
		GameManager.Instance.UnloadActiveScreen();

		//releases memory / destroys old environment, then spawns new environment
		UnloadCurrentEnvironment();
		GameObject newEnv = Instantiate(handleToCheck.Result, transform);
		environmentHandle = handleToCheck;
		// First sibling draws first, so the environment sits behind the other UI children of this
		// view.
		newEnv.transform.SetAsFirstSibling();

		environmentKey = assetKey;
		// The prefab needs a direct child named "Characters" that has a CanvasGroup. Otherwise
		// this throws.
		characters = newEnv.transform.Find("Characters").GetComponent<CanvasGroup>();
		// The prefab root must be a RectTransform, and it has to be assigned before
		// UpdatePanningBounds reads it.
		fullEnvironment = newEnv.transform as RectTransform;
		UpdatePanningBounds();

		EventManager.TriggerEvent("HideLoadingScreen", null);

		//If this is just thereason for a page turn, we want to go ot the top knot
		if (goToTopKnot)
		{
			//make sure we're at the top of the file 
			StoryManager.Instance.GoToKnot(environmentKey.Replace("Environments/", ""));
			ToggleCharacters(false, 0);
		}

		//If we don't need to go to the top knot, we're MOST LIKELY in a conversation. FORCE characters OFF,
		//make conversations remain revealed when we next flip back on, then toggle clicking on DIALOG
		if (inConversation)
		{
			ToggleCharacters(false, 0);
			DialogView.Instance.ToggleClickInput(true);
		}
		else
		{
			//Toggle off the stage, then toggle characters on
			StageManager.Instance.ToggleStage(false);
			ToggleCharacters(true, 0);
		}
		yield break;
	}
	#endregion

	#region Nugget Callback Events
	private void DoEstablishingShot(Dictionary<string, object> message)
	{
		roomNameText.text = (string)message["Title"];
		StartCoroutine(IntroAnimationCoroutine());
	}

	IEnumerator IntroAnimationCoroutine()
	{
		EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object>() { { "pauseStoryProgression", true } });

		StageManager.Instance.ToggleStage();

		///Get Ready...
		float minPoint = -frameBleed;
		// This is the far right end of the pan range. Width 3000, frame 1920 and bleed 30 give
		// -1050.
		float maxPoint = -fullEnvironment.rect.width + frameRect.rect.width + frameBleed;

		//first, determine if we're reading left to right or right to left
		float rootPoint = fullEnvironment.anchoredPosition.x;
		float targetPoint = rootPoint;
		float fadeIn = 3;

		// These are distances from the current position to each end. A pan only happens toward the
		// farther end, and only when it is more than 400 units away.
		float minPointTotal = Mathf.Abs(targetPoint - minPoint);
		float maxPointTotal = Mathf.Abs(targetPoint - maxPoint);
		float minimumScrollDelta = 400;

		//see if the total delta is further at the left point or the right point. ignore a pan if it's too close on either side
		if (minPointTotal > maxPointTotal && minPointTotal > minimumScrollDelta)
		{
			//scroll LTR
			targetPoint = minPoint;
		}
		else if (maxPointTotal > minPointTotal && maxPointTotal > minimumScrollDelta)
		{
			//scroll RTL
			targetPoint = maxPoint;
		}

		//let's lock the environment immediately
		fullEnvironment.anchoredPosition = new Vector2(targetPoint, fullEnvironment.anchoredPosition.y);

		///Establish Gameplay
		sceneUI.interactable = false;
		sceneUI.alpha = 0;

		//turn off game stuff
		GameManager.Instance.ToggleHUD(false);

		//as we do each part of the animation, change the UI and camera
		Sequence seq = DOTween.Sequence();
		// With no pan, a 1s interval keeps the sequence from being empty, and the fade from black
		// is shortened to 2s.
		if (Mathf.Approximately(rootPoint, targetPoint))
		{
			seq.AppendInterval(1);
			fadeIn = 2;
		}
		else
		{
			//find target X
			seq.Insert(0, DOTweenModuleUI.DOAnchorPosX(fullEnvironment, rootPoint, 5).SetEase(Ease.OutQuad));
		}

		///Environment Title
		//first, determine the room title colors. if these conditionals get hire than two, structural change
		List<Transform> environmentShapesList = new List<Transform>();
		List<Transform> environmentBackingList = new List<Transform>();
		roomNameRoot.SetActive(true);

		Color darkTitleColor = GetDarkRoomTitleColor(roomNameText.text);
		Color lightTitleColor = GetLightRoomTitleColor(roomNameText.text);

		foreach (Transform t in roomNameRoot.transform)
		{
			string name = t.name.ToLower();

			//on setup, just change the colors of relevant objects without animation
			if (name.Contains("dark"))
			{
				t.gameObject.GetComponent<Image>().color = darkTitleColor;
			}
			else if (name.Contains("light"))
			{
				t.gameObject.GetComponent<Image>().color = lightTitleColor;
			}

			//sort the gameobjects so we have shapes, and backing animations
			if (name.Contains("star") || name.Contains("circle"))
			{
				environmentShapesList.Add(t);
			}
			else if (name.Contains("backing"))
			{
				environmentBackingList.Add(t);
			}
		}

		//order the list of shapes
		environmentShapesList = environmentShapesList.OrderBy(x => x.GetSiblingIndex()).ThenBy(x => x.localPosition.x).ToList();

		//once shapes are in the right order, animate in
		float headingDelay = 1;
		for (int i = 0; i < environmentShapesList.Count; i++)
		{
			environmentShapesList[i].localScale = Vector3.zero;
			// Shape starts are spread across headingDelay from 2.5s. With 4 shapes they start at
			// 2.5, 2.75, 3.0 and 3.25. An empty list skips the loop, so nothing is divided by
			// zero.
			seq.Insert(2.5f + ((headingDelay / environmentShapesList.Count) * i), environmentShapesList[i].DOScale(1, 0.25f).SetEase(Ease.OutBack));
		}
		for (int j = 0; j < environmentBackingList.Count; j++)
		{
			environmentBackingList[j].localScale = Vector3.zero;
			seq.Insert(3, environmentBackingList[j].DOScale(1, 0.25f).SetEase(Ease.OutBack));
		}

		// The title fades in at 3.5s and out at 7s, and the shapes and backings scale out at
		// 7.25s.
		seq.Insert(2.5f + headingDelay, roomNameText.DOFade(1, 0.5f).From(0));

		seq.Insert(7, roomNameText.DOFade(0, 0.25f));

		//reverse everything after it's done
		for (int i = 0; i < environmentBackingList.Count; i++)
		{
			environmentBackingList[i].localScale = Vector3.zero;
			seq.Insert(7.25f, environmentBackingList[i].DOScale(0, 0.25f).SetEase(Ease.OutBack));
		}
		for (int i = 0; i < environmentShapesList.Count; i++)
		{
			environmentShapesList[i].localScale = Vector3.zero;
			seq.Insert(7.25f, environmentShapesList[i].DOScale(0, 0.4f).SetEase(Ease.InBack));
		}

		//At last, we're ready for immersion! Turn off our letterbox and fade to game
		StageManager.Instance.ToggleLetterBox();
		// The fade runs alongside the sequence rather than inside it, so it is not awaited below.
		StageManager.Instance.FadeFromBlackOnly(fadeIn);

		// Story progression, paused at the start, resumes only in the FadeIn callback after the
		// sequence completes.
		yield return seq.Play().WaitForCompletion();

		roomNameRoot.SetActive(false);

		///Start The Game
		DialogView.Instance.FadeIn(0.2f, delegate ()
		 {
			 StageManager.Instance.ToggleLetterBox(false, 0.5f);
			 GameManager.Instance.ToggleHUD(true, 0.5f);
			 StoryManager.Instance.DelayedContinue(0.5f);
			EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object>() { { "pauseStoryProgression", false } });

		 });
	}
	#endregion

	#region Running / Train management
	public void PanLeft()
	{
		float minPoint = -frameBleed;
		
		// Each press moves by maxPanPercent of the frame width, e.g. 0.9 * 1920 = 1728 units,
		// clamped to the left end.
		float targetPoint = fullEnvironment.anchoredPosition.x + (frameRect.rect.width * maxPanPercent);
		if(targetPoint > minPoint)
		{
			targetPoint = minPoint;
		}

		//if we're BETWEEN the points now, just clamp us directly
		//this prevents us from snapping
		if(fullEnvironment.anchoredPosition.x < originalPanX && targetPoint > originalPanX)
		{
			targetPoint = originalPanX;
		}

		DoPan(targetPoint);
	}

	public void PanRight()
	{
		float maxPoint = -fullEnvironment.rect.width + frameRect.rect.width + frameBleed;

		float targetPoint = fullEnvironment.anchoredPosition.x - (frameRect.rect.width * maxPanPercent);
		if(targetPoint < maxPoint)
		{
			targetPoint = maxPoint;
		}

		//if we're BETWEEN the points now, just clamp us directly
		//this prevents us from snapping
		if(fullEnvironment.anchoredPosition.x > originalPanX && targetPoint < originalPanX)
		{
			targetPoint = originalPanX;
		}

		DoPan(targetPoint);
	}

	void DoPan(float targetX)
	{
		ToggleUI(false);

		//O LIVE R DIE BY DA EAZE CURVEEEEEEEEEEEEEEE
		float scrollSpeed = 0.00040f;
		// Positions in range are non-positive, so this is the travel distance. Duration is 0.0004s
		// per unit, e.g. 1000 units take 0.4s.
		float distanceDivisor = Mathf.Abs(Mathf.Abs(targetX) - Mathf.Abs(fullEnvironment.anchoredPosition.x));

		DOTweenModuleUI.DOAnchorPosX(fullEnvironment, targetX, distanceDivisor * scrollSpeed).SetEase(Ease.InOutQuad).OnComplete(OnPanComplete);
	}

	void OnPanComplete()
	{
		// Button visibility is recomputed only after the tween settles, because it depends on the
		// final position.
		UpdatePanningBounds();
		ToggleUI(true);
	}

	void UpdatePanningBounds()
	{
		float minDeltaToPan = 50;

		//hide either panning button if we're at min/max
		if (fullEnvironment == null)
		{
			panLeft.gameObject.SetActive(false);
			panRight.gameObject.SetActive(false);
			return;
		}

		// Environments narrower than 1.8:1 never pan. For example, 3000x1080 (2.78) pans and
		// 1920x1080 (1.78) does not.
		if (fullEnvironment.rect.width / fullEnvironment.rect.height < 1.8f)
		{
			panLeft.gameObject.SetActive(false);
			panRight.gameObject.SetActive(false);
			return;
		}

		// A button is hidden once we are within 50 units of its end.
		panLeft.gameObject.SetActive(fullEnvironment.anchoredPosition.x < -frameBleed - minDeltaToPan);
		panRight.gameObject.SetActive(fullEnvironment.anchoredPosition.x > -fullEnvironment.rect.width + frameRect.rect.width + frameBleed + minDeltaToPan);
	}
	#endregion

	#region Public Methods
	public void UnloadCurrentEnvironment()
	{
		if (fullEnvironment != null)
		{
			environmentKey = "";
			Addressables.Release(environmentHandle);
			Destroy(fullEnvironment.gameObject);
			//unload the game
			RunnerGameManager.Instance.TurnOffGame();
		}
	}

	public void ToggleCharacters(bool flag, float fadeDuration = 0.3f)
	{
		// Without a characters group this is a no-op.
		if (characters == null) return;

		characters.interactable = flag;

		// A zero or negative duration sets alpha immediately, with no tween.
		if (fadeDuration > 0)
		{
			characters.DOFade(flag ? 1 : 0, fadeDuration);
		}
		else
		{
			characters.alpha = flag ? 1 : 0;
		}
	}

	public void ToggleUI(bool flag)
	{
		sceneUI.interactable = flag;
		sceneUI.DOFade(flag ? 1 : 0, 0.3f);
	}

	public string GetEnvironmentKey()
	{
		return environmentKey;
	}
	#endregion
	
	#region Room Theming

	// hardcoding room theme colors
	Color GetDarkRoomTitleColor(string roomname)
	{
		switch (roomname)
		{
			case "Saloon Car":
				return new Color(0.8396226f, 0.2545685f, 0.1148541f, 1f);
			case "Library Car":
				return new Color(0.4811321f, 0.4783368f, 0.2519135f, 1f);
			case "Casino Car":
				return new Color(0.8113208f, 0f, 0.4588161f, 1f);
			case "Lounge Car":
				return new Color(0.6415094f, 0.09051973f, 0f, 1f);
			case "Conductor Car":
				// Written as 0-255 channels and divided by 255 into the 0-1 range Color expects.
				return new Color(16, 37, 42, 255) / 255;
			default:
				return new Color(155, 138, 90, 255) / 255;
		}
	}

	Color GetLightRoomTitleColor(string roomname)
	{
		switch (roomname)
		{
			case "Saloon Car":
				return new Color(0.9245283f, 0.7411949f, 0.6148986f, 1f);
			case "Library Car":
				return new Color(0.8679245f, 0.8502642f, 0.6427554f, 1f);
			case "Casino Car":
				return new Color(0.8867924f, 0.748754f, 0.8126778f, 1f);
			case "Lounge Car":
				return new Color(0.8773585f, 0.7532311f, 0.7076807f, 1f);
			case "Conductor Car":
				return new Color(0.8032296f, 0.9150943f, 0.7294856f, 1f);
			default:
				return new Color(221, 213, 175, 255) / 255;
		}
	}


	#endregion
}
