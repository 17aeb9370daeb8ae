using UnityEngine;
using System.Collections;

/// <summary>
/// Keeps a sprite animating by itself: clip plays, and a twitching one plays twitchClip every
/// minDelay to maxDelay seconds before going back to clip.
/// </summary>
public class AnimationPlay : MonoBehaviour
{
	public string clip;
	public string twitchClip;
	public bool looping = true;
	public bool twitching;
	public float minDelay = 2;
	public float maxDelay = 8;
	tk2dSpriteAnimator animator;

	void Start ()
	{
		animator = GetComponent<tk2dSpriteAnimator> ();
		if (!string.IsNullOrEmpty (clip)) {
			animator.Play (clip);
		}
		if (twitching) {
			StartCoroutine (twitch ());
		}
	}

	IEnumerator twitch ()
	{
		while (twitching) {
			yield return new WaitForSeconds (Random.Range (minDelay, maxDelay));
			animator.Play (twitchClip);
			yield return StartCoroutine (OnAniFinish ());
		}
	}

	/// <summary>
	/// Waits for the current clip's last frame; a looping one then goes back to clip.
	/// </summary>
	IEnumerator OnAniFinish ()
	{
		animator = GetComponent<tk2dSpriteAnimator> ();
		while (animator.CurrentFrame < animator.CurrentClip.frames.Length - 1) {
			yield return null;
		}
		if (looping && !string.IsNullOrEmpty (clip)) {
			animator.Play (clip);
		}
	}
}
