/*
 * Keeps one persistent instance that drives the prototype menu and minigame restarts. Enabling it
 * shows the first scene root, shows or hides the train and freezes time. Each scene load after
 * that hides every root and resumes time at scale 1. The Start methods store a ruleset in
 * CurrentRules and reload the active scene. Because the instance survives loads, the optional
 * train coroutine started with the reload keeps running into the new scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class PrototypeManager : MonoBehaviour
{
    private static PrototypeManager _instance;

    [System.Serializable]
    public enum MinigameRuleset { Survive, GetRings, Race};

    [SerializeField]
    private List<GameObject> sceneRoots;

    [Header("THE TRAIN")]
    public bool doTrain;
    [SerializeField]
    private SpriteRenderer trainRenderer;
    [SerializeField]
    private Sprite trainBack;
    [SerializeField]
    private Sprite trainFront;
    public MinigameRuleset CurrentRules;
    public int RingsToWin;

    public static PrototypeManager Instance
    {
        get { return _instance; }
    }

    private void OnEnable()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);
        }

        ShowScene(0);
        trainRenderer.gameObject.SetActive(doTrain);
        // Time stays frozen until OnSceneLoaded sets the scale back to 1, so the first root is
        // shown over a paused game.
        Time.timeScale = 0;
    }

    private void Start()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        HideAllScenes();

        Time.timeScale = 1f;
    }

    public void ShowScene(int index)
    {
        // A null list or an index past the end leaves the current roots as they are.
        if (sceneRoots == null || index >= sceneRoots.Count)
        {
            return;
        }

        HideAllScenes();

        sceneRoots[index].SetActive(true);

    }

    private void HideAllScenes()
    {
        foreach (GameObject root in sceneRoots)
        {
            root.SetActive(false);
        }
    }

    public void StartSurvivalMiniGame()
    {
        CurrentRules = MinigameRuleset.Survive;
        RetryMinigame();
    }

    public void StartCollectMiniGame()
    {
        CurrentRules = MinigameRuleset.GetRings;
        RetryMinigame();
    }

    public void StartRaceMiniGame()
    {
        CurrentRules = MinigameRuleset.Race;
        RetryMinigame();
    }

    public void RetryMinigame()
    {
        // Reloading by build index restarts whichever scene is active, using the CurrentRules
        // value set just before.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);

        if (doTrain)
        {
            StartCoroutine(TrainKickflipRoutine());
        }
    }

    private IEnumerator TrainKickflipRoutine()
    {
        float originalY = trainRenderer.transform.localPosition.y;

        // WaitForSeconds counts scaled time, so this wait only advances while timeScale is
        // nonzero.
        yield return new WaitForSeconds(2f);

        // Both tweens sit on one timeline. At 0 s the train rises to local y 10.49 over 0.3 s and
        // switches to the front sprite. At 1 s it drops back to its starting y over 0.3 s and
        // shakes the main camera with intensity 20, if the camera has a ScreenShake.
        Sequence seq = DOTween.Sequence();
        seq.Insert(0f,
            trainRenderer.transform.DOLocalMoveY(10.49f, 0.3f).SetEase(Ease.OutCubic).OnComplete(delegate
            {
                trainRenderer.sprite = trainFront;
            })
        );
        seq.Insert(1f,
            trainRenderer.transform.DOLocalMoveY(originalY, 0.3f).SetEase(Ease.InCubic).OnComplete(delegate
            {
                ScreenShake cameraShake = Camera.main.GetComponent<ScreenShake>();
                if (cameraShake != null)
                {
                    cameraShake.Shake(20);
                }
            })
        );
    }

    public void Quit()
    {
        Application.Quit();
    }
}
