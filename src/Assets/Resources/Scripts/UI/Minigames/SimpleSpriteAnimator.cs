/*
 * Loops a named list of sprite frames on a SpriteRenderer at each animation's own FPS, and can
 * play one animation once before returning to the looping one and invoking a callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

[RequireComponent(typeof(SpriteRenderer))]
public class SimpleSpriteAnimator : MonoBehaviour
{
    [SerializeField] private SpriteRenderer image;
    [SerializeField] private List<SpriteAnimation> animations;

    /// <summary>
    /// Index of the looping animation to resume after a one-shot; -1 means no one-shot is running.
    /// </summary>
    private int nextAnimation = -1;
    private int AnimationsIndex = 0;
    private int currentFrameIndex = 0;
    private float lastUpdate = 0;

    private Action onAnimationComplete;

    [Serializable]
    public struct SpriteAnimation
    {
        public string Name;
        public List<Sprite> Sprites;
        public int FPS;
    }

    void Update()
    {
        // Advances only after 1/FPS seconds: at 12 FPS about 0.083 s per frame, while FPS 0 gives
        // an endless wait.
        if (Mathf.Abs(Time.time - lastUpdate) < (1f / animations[AnimationsIndex].FPS))
        {
            return;
        }
        
        currentFrameIndex++;

        if (currentFrameIndex >= animations[AnimationsIndex].Sprites.Count)
        {
            currentFrameIndex = 0;
        }

        image.sprite = animations[AnimationsIndex].Sprites[currentFrameIndex];
        lastUpdate = Time.time;

        // Wrapping to index 0 marks one full pass; the callback is copied and cleared before it
        // runs, so it may start another one-shot.
        if (currentFrameIndex == 0) // oneshot anim completed
        {
            if (nextAnimation >= 0)
            {
                StartAnimation(nextAnimation);
                nextAnimation = -1;
                Action onComplete = onAnimationComplete;
                onAnimationComplete = null;
                onComplete?.Invoke();
            }
        }
    }

    public void StartAnimation(int index)
    {
        // Indices past the list end are ignored.
        if (index < animations.Count)
        {
            AnimationsIndex = index;
            currentFrameIndex = 0;
            image.sprite = animations[AnimationsIndex].Sprites[currentFrameIndex];
            lastUpdate = Time.time;
        }
    }

    public void StartAnimation(string name)
    {
        for (int i = 0; i < animations.Count; i++)
        {
            if (animations[i].Name == name)
            {
                StartAnimation(i);
            }
        }
    }

    public void StartOneShotAnimation(string name, Action OnComplete = null)
    {
        onAnimationComplete = OnComplete;
        // If a one-shot is already running, its return target is kept, so chained one-shots still
        // end on the looping animation.
        nextAnimation = nextAnimation >= 0 ? nextAnimation : AnimationsIndex;
        StartAnimation(name);
    }

    public void SetFPS(string name, int fps)
    {
        for (int i = 0; i < animations.Count; i++)
        {
            if (animations[i].Name == name)
            {
                // The list indexer returns a copy of the struct, so the copy is changed and
                // written back.
                SpriteAnimation tempStrct = animations[i];
                tempStrct.FPS = fps;
                animations[i] = tempStrct;
            }
        }
    }
}
