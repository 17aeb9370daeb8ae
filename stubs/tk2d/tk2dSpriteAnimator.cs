// Stand-in for the 2D Toolkit plug-in's sprite animation: libraries of clips (fps, frames, wrap mode, frame events)
// played frame by frame on scaled time (unscaled for tk2dUISpriteAnimator), showing each frame's sprite on the
// object's tk2dBaseSprite and raising the frame-event and completed callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class tk2dSpriteAnimationTrigger
{
	public string eventInfo = "";
	public int eventInt;
	public float eventFloat;
}

[Serializable]
public class tk2dSpriteAnimationFrame
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
	public bool triggerEvent;
	public string eventInfo = "";
	public int eventInt;
	public float eventFloat;
	public List<tk2dSpriteAnimationTrigger> triggers = new List<tk2dSpriteAnimationTrigger>();
}

[Serializable]
public class tk2dSpriteAnimationClip
{
	public enum WrapMode { Loop, Once, PingPong, ClampForever }

	public string name;
	public float fps = 30f;
	public WrapMode wrapMode;
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];

	public tk2dSpriteAnimationFrame GetFrame(int frame)
	{
		return frames[frame];
	}
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		return Array.Find(clips, c => c.name == name);
	}
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimation Library;
	public int DefaultClipId;
	public bool playAutomatically;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;

	tk2dSpriteAnimationClip clip;
	int frame, step;
	float clipTime;
	bool playing, paused;

	public tk2dSpriteAnimationClip CurrentClip { get { return clip; } }
	public int CurrentFrame { get { return frame; } }

	public tk2dSpriteAnimationClip DefaultClip
	{
		get { return Library != null && DefaultClipId >= 0 && DefaultClipId < Library.clips.Length ? Library.clips[DefaultClipId] : null; }
	}

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		return Library != null ? Library.GetClipByName(name) : null;
	}

	protected virtual float deltaTime { get { return Time.deltaTime; } }

	protected void Start()
	{
		if (playAutomatically && clip == null) Play();
	}

	public void Play() { Play(clip ?? DefaultClip); }
	public void Play(string name) { Play(GetClipByName(name)); }

	// Playing the clip that already plays changes nothing; otherwise the clip starts from its first frame.
	public void Play(tk2dSpriteAnimationClip c)
	{
		if (c == null || (c == clip && playing)) return;
		start(c, 0);
	}

	public void PlayFromFrame(int frame) { start(clip ?? DefaultClip, frame); }
	public void PlayFromFrame(string name, int frame) { start(GetClipByName(name), frame); }

	public void Stop() { playing = false; }
	public void Pause() { paused = true; }
	public void Resume() { paused = false; }

	void start(tk2dSpriteAnimationClip c, int startFrame)
	{
		if (c == null || c.frames.Length == 0) return;
		clip = c;
		playing = true;
		step = startFrame;
		clipTime = startFrame;
		enter(startFrame);
	}

	protected void Update()
	{
		if (!playing || paused || clip == null) return;
		clipTime += deltaTime * clip.fps;
		// Every frame passed is entered in turn, so no frame event is skipped on a long step.
		while (playing && step + 1 <= (int)clipTime)
		{
			step++;
			int n = clip.frames.Length;
			if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop)
				enter(step % n);
			else if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.PingPong)
			{
				int p = n > 1 ? step % (2 * n - 2) : 0;
				enter(p < n ? p : 2 * n - 2 - p);
			}
			else if (step < n)
				enter(step);
			else if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.ClampForever)
				break;
			else
			{
				playing = false;
				if (AnimationCompleted != null) AnimationCompleted(this, clip);
			}
		}
	}

	void enter(int f)
	{
		frame = f;
		tk2dSpriteAnimationFrame data = clip.frames[f];
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null && data.spriteCollection != null) sprite.SetSprite(data.spriteCollection, data.spriteId);
		if (data.triggerEvent && AnimationEventTriggered != null) AnimationEventTriggered(this, clip, f);
	}
}

public class tk2dUISpriteAnimator : tk2dSpriteAnimator
{
	protected override float deltaTime { get { return Time.unscaledDeltaTime; } }
}
