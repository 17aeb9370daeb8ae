/*
 * One wheel of the padlock interface. Each frame it casts a ray from the mouse through the UI
 * camera. On a left click over its collider it steps its digit up or down, wraps it into 0 to 9,
 * swaps the sprite and plays a sound. Padlock reads number back when checking.
 */
using UnityEngine;

public class PadlockNumber : MonoBehaviour {

    public tk2dBaseSprite sprite;
    public int number;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	    RaycastHit hit;
        Ray blockRay = Core.CamUI.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
        if(GetComponent<Collider>().Raycast(blockRay, out hit, 2000)) {
            if(Input.GetMouseButtonDown(0)) {
                if(transform.position.z < Input.mousePosition.y) {
                    number--;
                } else {
                    number++;
                }
                onClick();
            }
        }
    }

    private void onClick() {
        // The digit wraps around: 9 plus one becomes 0, and 0 minus one becomes 9.
        if(number > 9) {
            number = 0;
        }
        if(number < 0) {
            number = 9;
        }
        sprite.SetSprite("padlock_" + number);
        AudioController.Play("padlock_changeNumber");
    }
}
