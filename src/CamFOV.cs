/*
 * Renders this object's camera into a render texture sized to the screen at Awake, with a 24-bit
 * depth buffer. It collects every object tagged Character once at Start, and Update does nothing.
 */
using UnityEngine;

public class CamFOV : MonoBehaviour {
	public RenderTexture renderTexture;
	public Transform _transform;
	public Vector3 position;
	public Camera fovCamera;
	Matrix4x4 mInverseMVP;
	public GameObject[] chars;
	
	void Awake(){
		fovCamera = GetComponent<Camera>();
		_transform = transform;

		renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
		fovCamera.targetTexture = renderTexture;
	}

	void Start (){
		chars = GameObject.FindGameObjectsWithTag("Character");
	}
	
	// Update is called once per frame
	void Update () {
	}
}
