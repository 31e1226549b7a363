/*
 * Drives one character portrait on a dialogue stage: it slides the portrait toward a target
 * anchored position, fades it in or out, and shows expressions from a sprite atlas loaded through
 * Addressables. Initialize must run after Awake and sets the target to the current position. Later
 * calls (AnimateIn, Exit, SetSpeaking, SetTargetPosition) only change the target or the flags, and
 * Update does the motion each frame. GetState and LoadState turn this into a serializable State
 * and back, for restoring a scene.
 */
using System.Collections;
using Ink.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.U2D;
using UnityEngine.UI;
using DG.Tweening;
using Unity.VisualScripting;

public class StageCharacter : MonoBehaviour
{
    /// <summary>
    /// When false, Update returns at once, so no motion or fading happens.
    /// </summary>
    private bool isActiveOnStage = true;
    private string characterName = "";

    [SerializeField] private Image characterImage;
    private RectTransform characterTransform;
    /// <summary>
    /// The sprite the Image had in Awake, put back in OnDisable once the atlas is released.
    /// </summary>
    private Sprite emptySprite;
	
    /// <summary>
    /// The X, Y and fade speeds are Lerp rates per second, not distances. At 60 fps, speedX 3 gives
    /// t ≈ 0.05, so each frame covers about 5% of the remaining X distance.
    /// </summary>
    [SerializeField] private float speedX = 3f;
    [SerializeField] private float speedY = 12f;
    [SerializeField] private float fadeSpeed = 9f;

    private SpriteAtlas characterExpressions;
    private string currentExpression;

    private string assetKey;
    private AsyncOperationHandle<SpriteAtlas> asynchOperationHandle;

    /// <summary>
    /// True while FadeInPlace runs. It stops Update from snapping to the target and clearing
    /// isAnimating, so an in-place fade keeps going without any movement.
    /// </summary>
    public bool isWaiting = false;
    public bool isAnimating = false;
    public bool isExiting = false;

    /// <summary>
    /// Where Update eases the portrait toward. Only x and y are used, and y is set to 30 or 0 by
    /// SetSpeaking.
    /// </summary>
    private Vector2 targetAnchoredPosition;

    private void Awake()
    {
        characterTransform = GetComponent<RectTransform>();
        emptySprite = characterImage.sprite;
    }

    private void Start()
    {
    }

    private void Update()
    {
        if (!isActiveOnStage) return;
        // The ease is exponential, so it never lands exactly on the target. The 0.1 threshold ends
        // it, and the else branch snaps the last bit.
        if (Vector2.Distance(characterTransform.anchoredPosition, targetAnchoredPosition) > 0.1f)
        {
            isAnimating = true;
            var pos = characterTransform.anchoredPosition;
            pos.x = Mathf.Lerp(pos.x, targetAnchoredPosition.x, speedX * Time.deltaTime);
            pos.y = Mathf.Lerp(pos.y, targetAnchoredPosition.y, speedY * Time.deltaTime);
            characterTransform.anchoredPosition = pos;
        }
        else
        {
            if (!isWaiting)
            {
                characterTransform.anchoredPosition = targetAnchoredPosition;
                isAnimating = false;
                // An exit is done once the portrait has reached its slide target. Alpha is then
                // forced to 0 whatever the fade has reached.
                if (isExiting)
                {
                    if (characterImage.color.a > 0)
                        Deactivate();
                }
            }
                
        }

        // The exit fade runs only while isAnimating is true. A slide or an in-place wait ends it,
        // and then Deactivate finishes the job.
        if (isExiting && isAnimating && characterImage.color.a > 0)
        {
            var col = characterImage.color;
            col.a = Mathf.Lerp(col.a, 0f, fadeSpeed * Time.deltaTime);
            characterImage.color = col;
        }
        else if (!isExiting && characterImage.color.a < 1 && asynchOperationHandle.IsValid() && asynchOperationHandle.Status == AsyncOperationStatus.Succeeded)
        {
            var col = characterImage.color;
            col.a = Mathf.Lerp(col.a, 1f, 4 * 3 * Time.deltaTime);
            characterImage.color = col;
        }
    }

    public void Initialize(string characterName, string initialExpression = "default") 
    {
        this.characterName = characterName;
        assetKey = "portraits/" + characterName;
        currentExpression = initialExpression;
        // Taking the current position as the target keeps Update from moving a freshly placed
        // portrait.
        targetAnchoredPosition = characterTransform.anchoredPosition;

        // For these four names no atlas load is started by this call. The portrait keeps its empty
        // sprite, and Update's fade-in condition is not met by this call.
        if (characterName == "barry" || characterName == "flicky" || characterName == "conductor's wife" || characterName == "everyone")
            return;

        asynchOperationHandle = Addressables.LoadAssetAsync<SpriteAtlas>("portraits/" + this.characterName); 
        // SpriteAtlasLoaded reads currentExpression when the load finishes, so expressions set
        // before then are still applied.
        asynchOperationHandle.Completed += SpriteAtlasLoaded;
    }

    /// <summary>
    /// Starts a new atlas load, unlike LoadState, which reuses the loaded atlas. The FaceDirection
    /// value is written straight into the X scale, so its sign sets which way the portrait faces.
    /// </summary>
    public void Initialize(State state)
    {
        Initialize(state.Name, state.Expression);
        var scale = characterImage.transform.localScale;
        scale.x = state.FaceDirection;
        characterImage.transform.localScale = scale;
        SetPosition(state.xPosition);
        SetSpeaking(state.IsTalking);
    }

    /// <summary>
    /// Slides the portrait 150 units off its target. "left" slides it left, and any other non-empty
    /// string except "inplace" slides it right. With no direction, a portrait at x ≈ 0 slides the
    /// way its scale faces, and otherwise it slides away from the center. For example, a target x
    /// of -200 with no direction becomes -350.
    /// </summary>
    public void Exit(string direction = "")
    {
        var slideOffset = 6 * 25f;
        if (!string.IsNullOrEmpty(direction))
        {
            if (direction.Equals("left"))
                slideOffset *= -1f;
            else if (direction.Equals("inplace"))
            {
                StartCoroutine(FadeInPlace(isExit: true));
                return;
            }
        }
        else if (Mathf.Approximately(targetAnchoredPosition.x, 0f))
            slideOffset *= characterImage.transform.localScale.x;
        else if (targetAnchoredPosition.x < 0f)
            slideOffset *= -1f;
        targetAnchoredPosition.x += slideOffset;
        isAnimating = true;
        isExiting = true;
    }

    /// <summary>
    /// Holds isWaiting for fadeSpeed seconds (9 by default), which Update spends fading. When it
    /// clears, Update finishes the step: for an exit it then sets alpha to 0.
    /// </summary>
    IEnumerator FadeInPlace(bool isExit)
    {
        isWaiting = true;
        isAnimating = true; 
        if (isExit)
            isExiting = true;

        yield return new WaitForSeconds(fadeSpeed);

        isWaiting = false;
    }

    private void Deactivate()
    {
        var col = characterImage.color;
        col.a = 0f;
        characterImage.color = col;
    }

    /// <summary>
    /// Makes the portrait fully visible and cancels exiting at once, with no animation. The
    /// position target is left alone.
    /// </summary>
    public void ReEnter()
    {
        var col = characterImage.color;
        col.a = 1f;
        characterImage.color = col;
        isExiting = false;
    }

    /// <summary>
    /// Hides the portrait and moves it 150 units off its unchanged target. Update then slides it
    /// back and fades it in. With no startFrom, the offset follows the X scale, so a portrait with
    /// scale -1 starts at -150.
    /// </summary>
    public void AnimateIn(string startFrom = "") 
    { 
        var col = characterImage.color;
        col.a = 0f;
        characterImage.color = col;
        float slideOffset = 6 * 25f;
        if (!string.IsNullOrEmpty(startFrom))
        {
            if (startFrom.Equals("left"))
                slideOffset *= -1f;
            else if (startFrom.Equals("inplace"))
            {
                StartCoroutine(FadeInPlace(isExit: false));
                return;
            }
        }
        else
            slideOffset *= characterImage.transform.localScale.x;

        var pos = characterTransform.anchoredPosition;
        pos.x += slideOffset;
        characterTransform.anchoredPosition = pos;
        isAnimating = true;
    }

    private void SpriteAtlasLoaded(AsyncOperationHandle<SpriteAtlas> obj)
    {
        switch (obj.Status)
        {
            case AsyncOperationStatus.Succeeded:
                characterExpressions = obj.Result;
                // The sprite names take the form "portrait_<name>_<expression>", which
                // SetExpression also builds.
                characterImage.sprite = characterExpressions.GetSprite("portrait_" + characterName + "_" + currentExpression);
                break;
            case AsyncOperationStatus.Failed:
                Debug.LogError("Failed to load addressable sprite atlas: " + assetKey);
                break;
            default:
                Debug.LogWarning("Tried to load addressable sprite atlas, but nothing happened?");
                break;
        }
    }

    public void SetExpression(string expressionIn)
    {
        // Before the atlas arrives, the expression is only stored. SpriteAtlasLoaded applies it
        // later.
        if (characterExpressions == null)
        {
            currentExpression = expressionIn;
            return;
        }
        Sprite expression = characterExpressions.GetSprite("portrait_" + characterName + "_" + expressionIn);

        // An unknown expression keeps both the current sprite and currentExpression as they were.
        if (expression != null)
        {
            characterImage.sprite = expression;
            currentExpression = expressionIn;
        }
        else
        {
            Debug.LogError("Could not find portrait_" + characterName + "_" + expressionIn  + " in " + characterExpressions.name);
        }
    }

    /// <summary>
    /// Slides the portrait to x through Update. SetPosition below jumps there instead and stops the
    /// animation.
    /// </summary>
    public void SetTargetPosition(float x)
    {
        targetAnchoredPosition.x = x;
        isAnimating = true;
    }

    public void SetPosition(float x)
    {
        Vector2 pos = characterTransform.anchoredPosition;
        pos.x = x;
        characterTransform.anchoredPosition = pos;
        targetAnchoredPosition.x = x;
        isAnimating = false;
    }

    public void BringToFront() 
    { 
        characterTransform.SetAsLastSibling();
    }

    public void FaceDirection(string direction)
    {
        var scale = characterImage.transform.localScale;

        // The check ignores case. Any word other than right or left leaves the scale unchanged.
        if (direction.ToLower() == "right")
        {
            scale.x = -1f;
        }
        else if (direction.ToLower() == "left")
        {
            scale.x = 1f;
        }
        characterImage.transform.localScale = scale;
    }

    /// <summary>
    /// A speaker gets a full white tint and is raised to y 30. Others are dimmed to 0.8 grey at y
    /// 0. Alpha is kept, so a fade already running is not disturbed.
    /// </summary>
    public void SetSpeaking(bool flag)
    {
        if (flag)
        {
            characterImage.color = new Color(1f, 1f, 1f, characterImage.color.a);
            targetAnchoredPosition.y = 30f;
            isAnimating = true;
        }
        else
        {
            characterImage.color = new Color(.8f, .8f, .8f, characterImage.color.a);
            targetAnchoredPosition.y = 0f;
            isAnimating = true;
        }
    }

    /// <summary>
    /// Releasing the handle here frees the atlas. The empty sprite goes back first so the Image
    /// does not keep a sprite from the released atlas.
    /// </summary>
    void OnDisable()
    { 
        characterImage.sprite = emptySprite;
        if (asynchOperationHandle.IsValid())
            Addressables.Release(asynchOperationHandle);
    }

    public void LoadState(State state)
    {
        var scale = characterImage.transform.localScale;
        scale.x = state.FaceDirection;
        characterImage.transform.localScale = scale;
        SetPosition(state.xPosition);
        SetSpeaking(state.IsTalking);
        SetExpression(state.Expression);
        // An exited character is restored as invisible and flagged as exiting, with no slide.
        if (state.Exited)
        {
            isExiting = true;
            Deactivate();
        }
    }

    /// <summary>
    /// The saved x is the target rather than the current position, so a portrait saved mid-slide
    /// comes back where it was headed. IsTalking is read back from the exact red value 1 that
    /// SetSpeaking writes.
    /// </summary>
    public State GetState()
    {
        return new State
        {
            Name = characterName,
            Expression = currentExpression,
            FaceDirection = characterImage.transform.localScale.x,
            xPosition = targetAnchoredPosition.x,
            IsTalking = characterImage.color.r == 1f,
            Exited = isExiting
        };
    }

    [System.Serializable]
    public class State
    {
        public string Name;
        public string Expression;
        public float FaceDirection;
        public float xPosition;
        public bool Exited;
        public bool IsTalking;
    }
}
