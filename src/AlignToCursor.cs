using UnityEngine;

public class AlignToCursor : MonoBehaviour {

	private Transform _transform;

	// Use this for initialization
	void Start () {

		_transform = transform;
	
	}
	
	// Update is called once per frame
	void Update () {

		// Skipped while time scale is zero, so paused frames leave it put.
		if(Time.timeScale > 0f)_transform.position = Core.mouseWorldPosition();
	
	}

}
