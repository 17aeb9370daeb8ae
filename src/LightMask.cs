using UnityEngine;

public class LightMask : MonoBehaviour {
	
	public bool showing ;
	
	tk2dClippedSprite sprite ;
	/// <summary>
	/// Alpha step per second: alpha 0 to 1 takes about 3.3 seconds.
	/// </summary>
	float interval = 0.3f;
	// Use this for initialization
	void Start () {
		
		sprite = GetComponent<tk2dClippedSprite>();
	}
	
	// Update is called once per frame
	void Update () {
		
		if (showing) {
			
			// Alpha target is the ambient background's red channel.
			if (sprite.color.a < Core.ambientCamera.backgroundColor.r) {
			sprite.color = sprite.color + new Color(interval,interval,interval,interval) * Time.deltaTime;
			}
		}
		
		if (!showing) {
		
			if (sprite.color.a > 0) {
			sprite.color = sprite.color - new Color(interval,interval,interval,interval) * Time.deltaTime;
			}
		}
	}
}
