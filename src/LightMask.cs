using UnityEngine;

public class LightMask : MonoBehaviour {
	
	public bool showing ;
	
	tk2dClippedSprite sprite ;
	/// <summary>
	/// Per-frame step: alpha 0 to 1 takes 200 frames, so fade speed follows frame rate.
	/// </summary>
	float interval = 0.005f;
	// Use this for initialization
	void Start () {
		
		sprite = GetComponent<tk2dClippedSprite>();
	}
	
	// Update is called once per frame
	void Update () {
		
		if (showing) {
			
			// Alpha target is the ambient background's red channel.
			if (sprite.color.a < Core.ambientCamera.backgroundColor.r) {
			sprite.color = sprite.color + new Color(interval,interval,interval,interval);
			}
		}
		
		if (!showing) {
		
			if (sprite.color.a > 0) {
			sprite.color = sprite.color - new Color(interval,interval,interval,interval);
			}
		}
	}
}
