/*
 * Drives a flare's light. On a fresh start it schedules flicker at a 0.03 interval and waitToDie
 * after longevity seconds. It also tweens an intensity multiplier up to 2 and back to 1. When it
 * dies, it fades and destroys the light and stops its particles, sounds and flicker.
 */
using UnityEngine;
using System;
using DG.Tweening;


public class Flare : MonoBehaviourExt
{
	public Light2D light2D;
	public tk2dSprite lightFlare;

	Color lightFlareOriginalColor; //just to apply the same kind of flickeryness

	public float longevity = 3;
	public float tweenIntensity = 1;

	bool killingLight;

	void Start()
	{
		if (!Core.loadingGame)
		{
			lightFlareOriginalColor = lightFlare.color;

			startRoutine(flicker, 0.03f, true); 
			startRoutine(waitToDie, longevity, false);
            DOTween.To(() => tweenIntensity, x => tweenIntensity = x, 2, 2);
		    // This tween is delayed 2 seconds so it begins as the rise ends, giving a 2-second
		    // rise and then a 6-second fall.
		    DOTween.To(() => tweenIntensity, x => tweenIntensity = x, 1, 6).SetDelay(2);
		}
	}

	public override void Update()
	{
		base.Update();
		// While the body is awake, the flare sprite is held at a fixed 90-degree X rotation
		// however the body tumbles.
		if (!GetComponent<Rigidbody>().IsSleeping())
		{
			if (lightFlare != null)
			{
				lightFlare.gameObject.transform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
			}
		}
	}

	void waitToDie() 
	{
        DOTween.To(()=> light2D.LightIntensity, x=> light2D.LightIntensity = x, 0, 2).OnComplete(()=>{
            Destroy(light2D.gameObject);
        }); 

        ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particles.Length; i++)
		{
			if (particles[i] != null)
			{
		  	   particles[i].Stop();
			   // Emission stops first, and destruction waits one start lifetime so particles
			   // already emitted can finish.
			   Destroy(particles[i], particles[i].startLifetime);
			   Destroy(particles[i].gameObject, particles[i].startLifetime);
			} 
		}

		AudioObject[] audios = GetComponentsInChildren<AudioObject>();
		for (int i = 0; i < audios.Length; i++)
		{
			audios[i].Stop(1);
		}

		stopRoutine(flicker, true);

		Destroy(lightFlare);
	}

	void flicker()
	{
		float intensity = UnityEngine.Random.Range(0.9f, 1f);
		
		if (light2D != null && light2D.transform != null)
		{
			// A random factor from 0.9 to 1 scales the tweened multiplier, so the flicker rides on
			// the rise and fall. For example, 0.95 at multiplier 2 gives 1.9.
			light2D.LightIntensity = intensity * tweenIntensity;
			light2D.transform.localScale = new Vector3(intensity, intensity, intensity);    
		}

		if (lightFlare != null)
		{
            lightFlare.color = lightFlareOriginalColor * intensity;
            if (light2D != null && light2D.transform != null)
            {
            	light2D.transform.localScale = new Vector3(intensity, intensity, intensity);
            }
		}
	}
}
