/*
 * Scrolls the renderer's material texture offset every frame at speedX and speedY per second. The
 * flag chooses between Core.timeKeeper's delta and Unity's delta time.
 */
using UnityEngine;

public class animateTiling : MonoBehaviour {

	public float speedX;
	public float speedY;

	public bool timeScaleIndependent = true;

	// Update is called once per frame
	void Update () {
		if (timeScaleIndependent == true) {
			GetComponent<Renderer>().material.mainTextureOffset += new Vector2 (speedX, speedY)*Core.timeKeeper.deltaTime;
		} else {
			GetComponent<Renderer>().material.mainTextureOffset += new Vector2 (speedX, speedY)*Time.deltaTime;
		}
	}
}
