/*
 * Drives lightning flashes. strike picks one of four distance profiles at random, and each profile
 * sets a target brightness, a ramp speed and a delayed thunder sound. Update ramps strength up to
 * the target and back down, then writes it to the camera background and, tripled, to the global
 * _LightningIntensity shader value. Start collects the children of a LightningMasks object if one
 * exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class Lightning : MonoBehaviour {
	
	public float strength;
	public bool striking;
	public float destStrength;
	
	public float tweenSpeed;
	
	public GameObject topLayer;
	
	public List<GameObject> lightningMasks;
	
	public int currentFlash;
	public int flashAmount;
	
	public float length;

	// Use this for initialization
	void Start () {
		
		GameObject lmParent = GameObject.Find("LightningMasks");
		if(lmParent != null) {
			for(int i = 0; i < lmParent.transform.childCount; i ++) {
				lightningMasks.Add(lmParent.transform.GetChild(i).gameObject);
			}
		}
		
	}
	
	// Update is called once per frame
	void Update () {
		if(striking) {
				strength += tweenSpeed * Time.deltaTime;
			// The ramp can overshoot destStrength by one frame's step before it turns around.
			if(strength >= destStrength) {
				striking = false;
			}
		} else {
			if(strength > 0)
				strength -= tweenSpeed * Time.deltaTime;
		}
		
		// The decrement can take strength below zero, and the clamp holds it between 0 and 2.
		strength = Mathf.Clamp(strength, 0, 2);
		
		Color lightningColor = new Color(strength, strength, strength, strength);
		GetComponent<Camera>().backgroundColor = lightningColor;
		Shader.SetGlobalFloat("_LightningIntensity", strength*3);
	}
	
	public void strike() {
		// Each band covers a quarter of 0..1. For example, 0.6 selects strikeFar, with a thunder
		// delay of 1.5 to 3 s.
		float rand = Random.Range(0f,1f);
		
		if(rand >= 0 && rand < 0.25f)
			strikeClose();
		else if(rand >= 0.25f && rand < 0.5f)
			strikeMedium();
		else if(rand >= 0.5f && rand < 0.75f)
			strikeFar();
		else if(rand >= 0.75f && rand <= 1f)
			strikeVeryFar();
		
		striking = true;
	}
	
	public void strikeClose() {
		float thunderDelay = Random.Range(0.1f,.7f);
		
		destStrength = Random.Range(0.8f,1f);
		tweenSpeed = 10f;
			
		AudioController.Play("thunder_close", 1f, thunderDelay, 0);
	}
	
	void strikeMedium() {
		float thunderDelay = Random.Range(1f,1.9f);
		
		destStrength = Random.Range(0.5f,0.7f);
		tweenSpeed = 4f;
			
		AudioController.Play("thunder_medium", 1f, thunderDelay, 0);
	}
	
	void strikeFar() {
		float thunderDelay = Random.Range(1.5f, 3f);
		
		destStrength = Random.Range(0.3f, 0.5f);
		tweenSpeed = 0.7f;
			
		AudioController.Play("thunder_far", 1f, thunderDelay, 0);
	}
	
	public void strikeVeryFar() {
		float thunderDelay = Random.Range(2f, 3f);
		
		destStrength = Random.Range(0f, 0.3f);
		tweenSpeed = 0.5f;

		AudioController.Play("thunder_veryFar", 1f, thunderDelay, 0);
	}
}
