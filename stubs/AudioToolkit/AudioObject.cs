// Stand-in for the audio toolkit's AudioObject: one playing audio item on its own object, with its id, volume,
// play time (advancing in real time times pitch), delay and fades. No sound is made.
using UnityEngine;

public class AudioObject : MonoBehaviour
{
	public delegate void AudioEventDelegate(AudioObject audioObject);

	public string audioID;
	/// <summary>
	/// Every item lasts this long here, one second unless it is set; in the toolkit the length
	/// comes from the clip being played.
	/// </summary>
	public float clipLength = 1f;
	public float audioTime;
	public float pitch = 1f;
	public float volumeItem = 1f;
	public float _volumeFromScriptCall = 1f;
	public AudioEventDelegate completelyPlayedDelegate;

	internal float delay;
	bool playing, stopWhenFaded;
	float fade = 1f, fadeSpeed;

	public float volume
	{
		get { return _volumeFromScriptCall; }
		set { _volumeFromScriptCall = value; }
	}

	public bool isFadingOut { get { return fadeSpeed < 0f; } }

	public bool IsPlaying() { return playing; }

	public void Play(float delay)
	{
		this.delay = delay;
		audioTime = 0f;
		playing = true;
		stopWhenFaded = false;
		fade = 1f;
		fadeSpeed = 0f;
	}

	public void FadeIn(float fadeInTime)
	{
		fade = 0f;
		fadeSpeed = fadeInTime > 0f ? 1f / fadeInTime : 0f;
		if (fadeSpeed == 0f) fade = 1f;
		stopWhenFaded = false;
	}

	public void FadeOut(float fadeOutTime)
	{
		if (fadeOutTime > 0f) fadeSpeed = -fade / fadeOutTime;
		else fade = 0f;
	}

	public void Stop()
	{
		playing = false;
		Destroy(gameObject);
	}

	public void Stop(float fadeOutTime)
	{
		if (fadeOutTime <= 0f || fade == 0f) { Stop(); return; }
		FadeOut(fadeOutTime);
		stopWhenFaded = true;
	}

	protected void Update()
	{
		if (!playing) return;
		float dt = Time.unscaledDeltaTime;
		if (fadeSpeed != 0f)
		{
			fade = Mathf.Clamp01(fade + fadeSpeed * dt);
			if (fade == 0f || fade == 1f)
			{
				fadeSpeed = 0f;
				if (fade == 0f && stopWhenFaded) { Stop(); return; }
			}
		}
		if (delay > 0f) { delay -= dt; return; }
		audioTime += dt * pitch;
		if (audioTime >= clipLength)
		{
			playing = false;
			if (completelyPlayedDelegate != null) completelyPlayedDelegate(this);
			Destroy(gameObject);
		}
	}
}
