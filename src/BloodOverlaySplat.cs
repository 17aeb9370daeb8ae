/*
 * Places a blood splat sprite in one random screen corner, just below the UI's height, and turns
 * it by a different multiple of 90 degrees for each corner.
 */
using UnityEngine;

public class BloodOverlaySplat : MonoBehaviour {
	
	private tk2dSprite sprite;
	
	void Awake () {
		sprite = GetComponent<tk2dSprite>();
	}

	// Use this for initialization
	void Start () {
		int rand = Random.Range(0,4);
		if(rand == 0){//Top Left Corner
			// Bound maxima inset the sprite from the screen edges. The third coordinate is counted
			// from screen height for top corners and from zero for bottom ones.
			transform.position = new Vector3(sprite.GetBounds().max.x, Core.UI.transform.position.y-5,Screen.height - sprite.GetBounds().max.y);
			transform.rotation = Quaternion.Euler(90,180,0);
		}else if(rand == 1){//Top Right Corner
			transform.position = new Vector3(Screen.width - sprite.GetBounds().max.x, Core.UI.transform.position.y-5,Screen.height - sprite.GetBounds().max.y);
			transform.rotation = Quaternion.Euler(90,270,0);
		}else if(rand == 2){//Bottom Right Corner
			transform.position = new Vector3(Screen.width - sprite.GetBounds().max.x, Core.UI.transform.position.y-5,sprite.GetBounds().max.y);
			transform.rotation = Quaternion.Euler(90,0,0);
		}else if(rand == 3){//Bottom Left Corner
			transform.position = new Vector3(sprite.GetBounds().max.x, Core.UI.transform.position.y-5,sprite.GetBounds().max.y);
			transform.rotation = Quaternion.Euler(90,90,0);
		}
	}

}
