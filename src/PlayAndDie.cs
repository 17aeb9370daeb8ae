/*
 * Plays a pooled effect's animation once and then hands it back to the pool. Awake records the
 * sprite colour, and OnSpawned restores it and restarts the animation from frame 0 on each reuse.
 * When the clip completes, the effect either just pauses, or pauses and then fades its alpha to
 * zero with DOTween before returning to the pool, or returns right away.
 */
using UnityEngine;
using DG.Tweening;

public class PlayAndDie : MonoBehaviourExt {
    public tk2dSpriteAnimator animator;
    public tk2dSprite sprite;

    private Color startColor;

    private bool played;

    public bool smoothToTransparent;
    public float fadeTime;
    public float stayTime;

    public bool justStop = false;

	void Awake () {
	    if(sprite != null) {
            startColor = sprite.color;
        }
    }

    void Start() {
        if(animator != null) {
            // Subscribing in Start, which runs once per object, keeps pooled reuse from adding
            // duplicate handlers.
            animator.AnimationEventTriggered += animationTriggerListener;
            animator.AnimationCompleted += animationCompleted;
        }
    }

    private void OnSpawned() {
        if(animator != null) {
            animator.PlayFromFrame(0);
            animator.Resume();
        }

        if(sprite != null) {
            sprite.color = startColor;
        }
    }

    void animationTriggerListener(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frameNum) {

    }

    void animationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip) {
        onEnd();
    }

    void onEnd() {
        if(justStop) {
            // With justStop the effect stays paused on its last frame and is not returned to the
            // pool here.
            animator.Pause();
        } else if(smoothToTransparent) {
            animator.Pause();
            startRoutine(waitToDisappear, stayTime, false);
        }
        else {
            Core.RemovePooledPrefab(transform);
        }
    }

    void waitToDisappear() {
        DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0, fadeTime).OnComplete(onFadedOut);
    }

    void onFadedOut() {
        Core.RemovePooledPrefab(transform);
    }

}
