/*
 * Plays the attack animation once and passes its end to AnimationPlay's OnAniFinish coroutine. One
 * second after the attack, it turns this object's collider into a trigger.
 */
using UnityEngine;
using System.Collections;

public class Zombie : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{
	
	}
	
	public void attack()
	{
		AnimationPlay aniPlay = GetComponent<AnimationPlay>();
		// Stopping AnimationPlay's coroutines and clearing looping and twitching comes before the
		// attack clip starts.
		aniPlay.StopAllCoroutines();
		aniPlay.looping = false;
		aniPlay.twitching = false;
		tk2dSpriteAnimator animator = GetComponent<tk2dSpriteAnimator>();
		animator.Play("male_attack");
		animator.Resume();
		aniPlay.StartCoroutine("OnAniFinish");
		StartCoroutine(triggerCollider());
	}
	
	IEnumerator triggerCollider()
	{
		yield return new WaitForSeconds(1);
		GetComponent<Collider>().isTrigger = true;
	}
}
