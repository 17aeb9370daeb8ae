/*
 * Drives a vertical scroll handle. While the left mouse button is held over its collider, the
 * handle follows the cursor's screen y, and positionButtonDirection moves it in steps of 250 per
 * unit. Each move clamps the handle to half the collider's depth either side and maps its height
 * onto the inputs container's z, kept within 140 to 587.
 */
using UnityEngine;

public class ControlsSlider : MonoBehaviour {

	public Transform button;
	public Transform inputs;
	private float inputsSize;
	private float boundsY;
	public float currentPos;

	void Awake()
	{
		// The full collider depth along z sets the handle's travel range.
		boundsY = GetComponent<Collider>().bounds.extents.z*2;
	}

	void Start () {
	}
	
	void Update () {
		Ray mouseRay = Core.CamUI.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;

		if (GetComponent<Collider>().Raycast (mouseRay,out hit, 2000)) {
			if (Input.GetMouseButton(0))
			{
				positionButton(Input.mousePosition.y);
			}
		}
	}

	public void positionButton(float _destPos)
	{

		button.localPosition = new Vector3(0, Mathf.Clamp(_destPos-transform.position.z, -boundsY/2, boundsY/2), -5);	//moves the button
		// With the handle at 0 this gives z = 170 + boundsY/2 before clamping.
		inputs.localPosition = new Vector3(0, 0, Mathf.Clamp((170-(button.localPosition.y*(460/boundsY))+(boundsY/2)),140f,587f));	//moves the input

	}

	public void positionButtonDirection(float direction)
	{
		button.localPosition = new Vector3(0, Mathf.Clamp(button.localPosition.y+direction*250, -boundsY/2, boundsY/2), -5);	//moves the button
		inputs.localPosition = new Vector3(0, 0, Mathf.Clamp((170-(button.localPosition.y*(460/boundsY))+(boundsY/2)),140f,587f));	//moves the input
	}

}
