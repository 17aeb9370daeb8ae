/*
 * Pulses a blood sprite's alpha while the player is below two thirds health. Alpha climbs to a
 * target set by missing health, then falls back to zero, and the cycle repeats.
 */
using UnityEngine;

public class BloodOverlay : MonoBehaviour {

	public float destAlpha = 0f;
	public float currentAlpha = 0f;
	public bool rising = false;
	private tk2dSprite sprite;
	
	private float width = 1024f;
	private float height = 768f;
	
	// Use this for initialization
	void Start () {
		sprite = GetComponent<tk2dSprite>();
	}
	
	public void scaleMe()
	{
		float wRatio = Screen.width/width;
		float hRatio = Screen.height/height;
		
		float ratio = 0f;
		
		if(wRatio >= hRatio)
		{
			ratio = wRatio;
		}
		else
		{
			ratio = hRatio;
		}
		
		sprite.scale = new Vector3(ratio, ratio, 1);
		
		transform.localPosition = new Vector3(Screen.width / 2 ,-30,-Screen.height / 2);
	}
	
	// Update is called once per frame
	void Update () {
	
		if(rising){
			if(currentAlpha > destAlpha){
				rising = false;
				destAlpha = 0f;
			}else{
				// Lower health gives a faster rate, and Max keeps the divisor at least 1: health 4
				// gives 0.2 per second.
				currentAlpha = currentAlpha + (0.8f/Mathf.Max(Core.Player.health, 1f))*Time.deltaTime;
			}
		}else{
			if(currentAlpha <= 0f){
				if(Core.Player.health < (Core.Player.maxHealth/3)*2){
					
                    // Health 20 of 100 gives a target of 0.5, shown as 0.25 because the colour
                    // alpha is halved.
                    destAlpha = 0.7f - (Core.Player.health/Core.Player.maxHealth);
					rising = true;
				}
			}else{
				currentAlpha = currentAlpha - (0.8f/Mathf.Max(Core.Player.health, 1f))*Time.deltaTime;
			}
		}

		sprite.color = new Color(1f,1f,1f,currentAlpha/2);
	}
	
}
